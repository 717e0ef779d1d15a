/*
 * Fits and evaluates a quadratic from measurement to concentration under type index 2.
 * CalculateParameters passes degree 2 to the base Polyfit helper and stores three coefficients,
 * constant first, which EquationFunction and EquationString read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Capture96Classes
{
    [Serializable()]
    public class CurveEquation_PQR : CurveEquation
    {
        public CurveEquation_PQR()
        {

        }

        public override int GetEquationTypeIndex
        {
            get
            {
                return 2;
            }
        }

        public override Func<double, double> EquationFunction
        {
            get
            {
                // With {1, 0, 3}, x = 2 gives 3·4 + 1 = 13; any count other than three returns
                // null.
                if (Parameters.Count == 3)
                    return xValue => (Parameters[2] * Math.Pow(xValue, 2) + Parameters[1] * xValue + Parameters[0]);
                else
                    return null;
            }
        }

        public override List<double> CalculateParameters(List<Concentration> concentrationList)
        {
            // Three points for three coefficients; fewer leave Parameters empty.
            if (concentrationList.Count < 3)
                Parameters = new List<double>();
            else
            {
                double[] xValues, yValues;
                GetXYArraysFromConcentrations(concentrationList, out xValues, out yValues);
                Parameters = GetPolyParameterList(xValues, yValues, 2);
            }

            return Parameters;
        }

        public override string EquationString
        {
            get
            {
                // Highest power first, the reverse of the storage order.
                if (Parameters.Count == 3)
                    return "y(x) = " + ShortParameterString(Parameters[2]) + " * x^2 + " + ShortParameterString(Parameters[1]) + " * x + " + ShortParameterString(Parameters[0]);
                else
                    return "";
            }
        }

        /// <summary>
        /// Matches the three-point minimum in CalculateParameters.
        /// </summary>
        public override bool ValidateConcentrationCount(List<Concentration> concentrationList)
        {
            if (concentrationList.Count > 2)
                return true;
            else
                return false;
        }
    }
}

/*
 * Fits and evaluates a cubic from measurement to concentration under type index 1.
 * CalculateParameters passes degree 3 to the base Polyfit helper and stores four coefficients,
 * constant first, which EquationFunction and EquationString read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Capture96Classes
{
    [Serializable()]
    public class CurveEquation_PCR : CurveEquation
    {
        public CurveEquation_PCR()
        {

        }

        public override int GetEquationTypeIndex
        {
            get
            {
                return 1;
            }
        }

        public override Func<double, double> EquationFunction
        {
            get
            {
                // Coefficients run constant first, so {1, 0, 0, 2} at x = 2 gives 2·8 + 1 = 17;
                // any other count returns null.
                if (Parameters.Count == 4)
                    return xValue => (Parameters[3] * Math.Pow(xValue, 3) + Parameters[2] * Math.Pow(xValue, 2) + Parameters[1] * xValue + Parameters[0]);
                else
                    return null;
            }
        }

        public override List<double> CalculateParameters(List<Concentration> concentrationList)
        {
            // Four points are the minimum for four coefficients; fewer leave Parameters empty,
            // which also makes EquationFunction null.
            if (concentrationList.Count < 4)
                Parameters = new List<double>();
            else
            {
                double[] xValues, yValues;
                GetXYArraysFromConcentrations(concentrationList, out xValues, out yValues);
                Parameters = GetPolyParameterList(xValues, yValues, 3);
            }

            return Parameters;
        }

        public override string EquationString
        {
            get
            {
                // Written with the highest power first, the reverse of the storage order.
                if (Parameters.Count == 4)
                    return "y(x) = " + ShortParameterString(Parameters[3]) + " * x^3 + " + ShortParameterString(Parameters[2]) + " * x^2 + " + ShortParameterString(Parameters[1]) + " * x + " + ShortParameterString(Parameters[0]);
                else
                    return "";
            }
        }

        public override bool ValidateConcentrationCount(List<Concentration> concentrationList)
        {
            if (concentrationList.Count > 3)
                return true;
            else
                return false;
        }
    }
}

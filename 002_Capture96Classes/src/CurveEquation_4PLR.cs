using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Capture96Classes
{
    [Serializable()]
    public class CurveEquation_4PLR : CurveEquation
    {
        public CurveEquation_4PLR()
        {

        }

        public override int GetEquationTypeIndex
        {
            get
            {
                return 4;
            }
        }

        public override Func<double, double> EquationFunction
        {
            get
            {
                if (Parameters.Count == 4)
                    return xValue => (Parameters[1] + (Parameters[0] - Parameters[1]) / (Math.Pow( (1 + xValue * Parameters[2]) ,  Parameters[3]) ));
                else
                    return null;
            }
        }

        /// <summary>
        /// With fewer than four points, Parameters is cleared, so EquationFunction gives null and
        /// EquationString gives "".
        /// </summary>
        public override List<double> CalculateParameters(List<Concentration> concentrationList)
        {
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
                // The printed form follows EquationFunction term for term, with each value cut to
                // three decimals.
                if (Parameters.Count == 4)
                    return "y(x) = " + ShortParameterString(Parameters[1]) + " + (" + ShortParameterString(Parameters[0]) + " - " + ShortParameterString(Parameters[1]) + ") / ( 1 + x*" + ShortParameterString(Parameters[2]) + " ) ^" + ShortParameterString(Parameters[3]);
                else
                    return "";
            }
        }

        /// <summary>
        /// Uses the same four-point minimum as CalculateParameters.
        /// </summary>
        public override bool ValidateConcentrationCount(List<Concentration> concentrationList)
        {
            if (concentrationList.Count > 3)
                return true;
            else
                return false;
        }
    }
}

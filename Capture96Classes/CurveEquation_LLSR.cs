/*
 * Fits and evaluates a straight line from measurement to concentration under type index 0.
 * CalculateParameters stores {intercept, slope} from the base least-squares helper, and
 * EquationFunction and EquationString use them once exactly two coefficients exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Capture96Classes
{
    [Serializable()]
    public class CurveEquation_LLSR : CurveEquation
    {
        public CurveEquation_LLSR()
        {

        }

        public override int GetEquationTypeIndex
        {
            get
            {
                return 0;
            }
        }

        public override Func<double, double> EquationFunction
        {
            get
            {
                // With Parameters {1, 2}, a measurement of 3 maps to 1 + 2·3 = 7; a fit on fewer
                // than two points leaves Parameters empty, and this returns null.
                if (Parameters.Count == 2)
                    return xValue => (Parameters[0] + Parameters[1] * xValue);
                else
                    return null;
            }
        }

        public override List<double> CalculateParameters(List<Concentration> concentrationList)
        {
            if (concentrationList.Count < 2)
                Parameters = new List<double>();
            else
            {
                double[] xValues, yValues;
                GetXYArraysFromConcentrations(concentrationList, out xValues, out yValues);
                Parameters = GetLinearParameterArray(xValues, yValues);
            }

            return Parameters;
        }

        public override string EquationString
        {
            get
            {
                // The slope is printed before the intercept, and each is cut to three decimals by
                // ShortParameterString.
                if (Parameters.Count == 2)
                    return "f(x) = " + ShortParameterString(Parameters[1]) + " * x " + ShortParameterString(Parameters[0]);
                else
                    return "";
            }
        }

        public override bool ValidateConcentrationCount(List<Concentration> concentrationList)
        {
            if (concentrationList.Count > 1)
                return true;
            else
                return false;
        }
    }
}

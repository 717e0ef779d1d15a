/*
 * Fits a straight line between transformed values: CalculateParameters regresses ln(concentration)
 * on the logit of measurement/4 through GetLinearParameterArrayLL and stores {intercept, slope}.
 * isLogit reports true, and EquationFunction applies the line to whatever x it receives, so its
 * input and output are on the transformed scales. EquationString is always empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Capture96Classes
{
    [Serializable()]
    public class CurveEquation_LogitLog : CurveEquation
    {
        public CurveEquation_LogitLog()
        {

        }
        public override bool isLogit
        {
            get
            {
                return true;
            }
        }
        public override int GetEquationTypeIndex
        {
            get
            {
                return 3;
            }
        }

        
        public override Func<double, double> EquationFunction
        {
            get
            {
                // With {0, 1}, a measurement of 2 has logit(2/4) = 0, so the line gives 0 and the
                // concentration is e^0 = 1.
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
                GetXYArraysFromConcentrationsLL(concentrationList, out xValues, out yValues);
                Parameters = GetLinearParameterArrayLL(xValues, yValues);
            }

            return Parameters;
        }
        
        public override string EquationString
        {
            get
            {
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

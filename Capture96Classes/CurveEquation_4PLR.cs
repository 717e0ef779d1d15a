/*
 * Fits and evaluates the four-parameter curve y = P1 + (P0 - P1) / (1 + x·P2)^P3, with measurement
 * as x and concentration as y. CalculateParameters runs a Levenberg–Marquardt least-squares fit
 * and stores the four results in Parameters, which EquationFunction and EquationString read. With
 * fewer than four points, Parameters is left empty, so those two return null or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Optimization;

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

        /// <summary>
        /// At x = 0 the curve equals Parameters[0]; with Parameters {10, 0, 1, 1} and x = 1 it
        /// gives 0 + 10 / 2 = 5. The lambda reads Parameters on each call, not when it is created.
        /// </summary>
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

        public override List<double> CalculateParameters(List<Concentration> concentrationList)
        {
            if (concentrationList.Count < 4)
                Parameters = new List<double>();
            else
            {
                double[] xValues, yValues;
                GetXYArraysFromConcentrations(concentrationList, out xValues, out yValues);
                // least squares fit of EquationFunction's form, with Parameters[2] fitted as its logarithm so that
                // 1 + x*Parameters[2] stays positive, starting from a curve that runs from the first point to the last
                var model = ObjectiveFunction.NonlinearModel((Vector<double> p, double x) => p[1] + (p[0] - p[1]) / Math.Pow(1 + x * Math.Exp(p[2]), p[3]), new DenseVector(xValues), new DenseVector(yValues));
                // P2 starts at e^0 = 1 and the exponent at 1, so the order of the list decides the
                // initial P0 and P1.
                Vector<double> fit = new LevenbergMarquardtMinimizer().FindMinimum(model, new DenseVector(new[] { yValues.First(), yValues.Last(), 0, 1 })).MinimizingPoint;
                // Exponentiating the fitted logarithm keeps the stored Parameters[2] from ever
                // being negative.
                Parameters = new List<double>() { fit[0], fit[1], Math.Exp(fit[2]), fit[3] };
            }

            return Parameters;
        }

        public override string EquationString
        {
            get
            {
                if (Parameters.Count == 4)
                    return "y(x) = " + ShortParameterString(Parameters[1]) + " + (" + ShortParameterString(Parameters[0]) + " - " + ShortParameterString(Parameters[1]) + ") / ( 1 + x*" + ShortParameterString(Parameters[2]) + " ) ^" + ShortParameterString(Parameters[3]);
                else
                    return "";
            }
        }

        /// <summary>
        /// Four points, one per coefficient, matching the threshold in CalculateParameters.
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

/*
 * Checks each curve fit against a series with a known exact answer. The linear and polynomial fits
 * run on concentration = 3 + 2 * measurement and must return 3 and 2, with any higher coefficients
 * 0. The four-parameter and logit-log fits get series built from their own formulas. Each test
 * reads Parameters, evaluates EquationFunction at one point and checks the form of EquationString.
 * AssertNoFitWithFewerPoints must come last, because it refits with too few points and expects
 * every result to be cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Capture96Classes.Tests
{
    public class CurveEquationTests
    {
        // one small standard series: the concentration is 3 + 2 * measurement
        private static readonly double[] Measurements = { 0.2, 0.5, 1.0, 1.5, 2.0, 3.0 };

        /// <summary>
        /// Takes the first count measurements, names them S1, S2 and so on, and puts each
        /// concentration exactly on the line, so 0.5 gives 4. A count above 6 still yields six
        /// points.
        /// </summary>
        private static List<Concentration> Series(int count)
        {
            return Measurements.Take(count).Select((x, i) => new Concentration("S" + (i + 1)) { Value_measurement = x, Value_concentration = 3 + 2 * x }).ToList();
        }

        /// <summary>
        /// Compares to six decimal places, because fitted values come out of floating-point
        /// arithmetic and need not be exact.
        /// </summary>
        private static void AssertParameters(double[] expected, List<double> actual)
        {
            Assert.Equal(expected.Length, actual.Count);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], actual[i], 6);
        }

        /// <summary>
        /// Tries one point fewer than the minimum, for example 1 for the linear fit. Validation
        /// must fail there and pass at the minimum. A fit on too few points must leave Parameters
        /// empty, EquationFunction null and EquationString empty, even after an earlier good fit on
        /// the same object.
        /// </summary>
        private static void AssertNoFitWithFewerPoints(CurveEquation curveEquation, int minimum)
        {
            Assert.False(curveEquation.ValidateConcentrationCount(Series(minimum - 1)));
            Assert.True(curveEquation.ValidateConcentrationCount(Series(minimum)));
            curveEquation.CalculateParameters(Series(minimum - 1));
            Assert.Empty(curveEquation.Parameters);
            Assert.Null(curveEquation.EquationFunction);
            Assert.Equal("", curveEquation.EquationString);
        }

        [Fact]
        public void LinearFitGivesInterceptThenSlope()
        {
            CurveEquation_LLSR curveEquation = new CurveEquation_LLSR();
            curveEquation.CalculateParameters(Series(6));

            // Intercept comes first, so f(1) = 3 + 2 * 1 = 5.
            AssertParameters(new double[] { 3, 2 }, curveEquation.Parameters);
            Assert.Equal(5, curveEquation.EquationFunction(1), 6);
            // The pattern accepts 2 or 1.999 and 3 or 2.999, so a printed value just under the
            // exact one also passes.
            Assert.Matches(@"^f\(x\) = (2|1\.999) \* x (3|2\.999)$", curveEquation.EquationString);
            AssertNoFitWithFewerPoints(curveEquation, 2);
        }

        [Fact]
        public void QuadraticFitGivesCoefficientsLowestPowerFirst()
        {
            CurveEquation_PQR curveEquation = new CurveEquation_PQR();
            curveEquation.CalculateParameters(Series(6));

            // The coefficients run x^0, x^1, x^2, so f(2) = 3 + 4 + 0 = 7.
            AssertParameters(new double[] { 3, 2, 0 }, curveEquation.Parameters);
            Assert.Equal(7, curveEquation.EquationFunction(2), 6);
            Assert.StartsWith("y(x) = ", curveEquation.EquationString);
            Assert.Contains(" * x^2 + ", curveEquation.EquationString);
            AssertNoFitWithFewerPoints(curveEquation, 3);
        }

        [Fact]
        public void CubicFitGivesCoefficientsLowestPowerFirst()
        {
            CurveEquation_PCR curveEquation = new CurveEquation_PCR();
            curveEquation.CalculateParameters(Series(6));

            // The squared and cubed terms fit to 0, so f(3) = 3 + 6 = 9.
            AssertParameters(new double[] { 3, 2, 0, 0 }, curveEquation.Parameters);
            Assert.Equal(9, curveEquation.EquationFunction(3), 6);
            Assert.Contains(" * x^3 + ", curveEquation.EquationString);
            AssertNoFitWithFewerPoints(curveEquation, 4);
        }

        [Fact]
        public void FourParameterFitUsesItsParametersInTheLogisticForm()
        {
            // concentration = 60 + (0.5 - 60) / (1 + 0.8 * measurement)^2
            Func<double, double> model = x => 60 + (0.5 - 60) / Math.Pow(1 + 0.8 * x, 2);
            CurveEquation_4PLR curveEquation = new CurveEquation_4PLR();
            curveEquation.CalculateParameters(Measurements.Select((x, i) => new Concentration("S" + (i + 1)) { Value_measurement = x, Value_concentration = model(x) }).ToList());

            // Rounded to two places before comparing. Read against the model, the parameters are
            // the value at 0 (0.5), the upper value (60), the factor on x (0.8) and the power (2).
            AssertParameters(new double[] { 0.5, 60, 0.8, 2 }, curveEquation.Parameters.Select(p => Math.Round(p, 2)).ToList());
            // Checked at 0.7, a measurement not in the series, to three places only.
            Assert.Equal(model(0.7), curveEquation.EquationFunction(0.7), 3);
            Assert.StartsWith("y(x) = ", curveEquation.EquationString);
            Assert.Contains(") / ( 1 + x*", curveEquation.EquationString);
            AssertNoFitWithFewerPoints(curveEquation, 4);
        }

        [Fact]
        public void LogitLogFitsLogConcentrationAgainstLogitOfQuarterReading()
        {
            // ln(concentration) = 2 + 1.5 * logit(measurement / 4)
            double[] readings = { 0.5, 1.0, 2.0, 3.0 };
            List<Concentration> series = readings.Select((x, i) => new Concentration("S" + (i + 1))
            {
                Value_measurement = x,
                Value_concentration = Math.Exp(2 + 1.5 * Math.Log(x / 4 / (1 - x / 4)))
            }).ToList();
            CurveEquation_LogitLog curveEquation = new CurveEquation_LogitLog();
            curveEquation.CalculateParameters(series);

            Assert.True(curveEquation.isLogit);
            AssertParameters(new double[] { 2, 1.5 }, curveEquation.Parameters);
            // EquationFunction works on an already transformed x, so at 0.3 it must give 2 + 1.5 *
            // 0.3 without applying the logit itself.
            Assert.Equal(2 + 1.5 * 0.3, curveEquation.EquationFunction(0.3), 6);
            Assert.Equal("", curveEquation.EquationString);
            // the series itself is left as it was
            Assert.Equal(0.5, series[0].Value_measurement);
            AssertNoFitWithFewerPoints(curveEquation, 2);
        }
    }
}

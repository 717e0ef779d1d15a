/*
 * Fits calibration curves that map a measured value to a concentration, and the five derived
 * equation types override the virtual members here. CalculateParameters copies each
 * Concentration's Value_measurement into x and its Value_concentration into y. It fits them
 * through the protected polynomial, linear or logit-log least-squares helpers and stores the
 * coefficients in Parameters, which EquationFunction and EquationString then read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Double.Factorization;
using MathNet.Numerics.LinearAlgebra;


namespace Capture96Classes
{
    /// <summary>
    /// Lets XmlSerializer handle a CurveEquation-typed member that holds any of these derived
    /// types; Parameters, the only read-write public property, carries the fitted state.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(CurveEquation_PQR))]
    [System.Xml.Serialization.XmlInclude(typeof(CurveEquation_PCR))]
    [System.Xml.Serialization.XmlInclude(typeof(CurveEquation_LLSR))]
    [System.Xml.Serialization.XmlInclude(typeof(CurveEquation_4PLR))]
    [System.Xml.Serialization.XmlInclude(typeof(CurveEquation_LogitLog))]

    [Serializable()]
    public class CurveEquation
    {
        /// <summary>
        /// Coefficients, with the constant term first for the polynomial and linear types; every
        /// fit replaces the whole list rather than editing it.
        /// </summary>
        private List<double> _parameterList;
        public List<double> Parameters
        {
            get
            {
                return _parameterList;
            }
            set
            {
                _parameterList = value;
            }
        }
        
        public CurveEquation()
        {
            this.Parameters = new List<double>();
        }

        public virtual int GetEquationTypeIndex
        {
            get
            {
                return -1;
            }
        }

        public virtual bool isLogit
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Null here and in each derived type whose Parameters count doesn't match its equation, so
        /// callers must check for null before invoking it.
        /// </summary>
        public virtual Func<double, double> EquationFunction
        {
            get
            {
                return null;
            }
        }

        public virtual List<double> CalculateParameters(List<Concentration> concentrationList)
        {
            this.Parameters = new List<double>();
            return this.Parameters;
        }

        /// <summary>
        /// Element i of both arrays comes from the same Concentration, so the measurement is the
        /// independent variable and the concentration is the fitted value.
        /// </summary>
        protected void GetXYArraysFromConcentrations(List<Concentration> concentrationList, out double[] xValues, out double[] yValues)
        {
            xValues = new double[concentrationList.Count];
            yValues = new double[concentrationList.Count];

            for (int i = 0; i < concentrationList.Count; i++)
            {
                xValues[i] = concentrationList[i].Value_measurement;
                yValues[i] = concentrationList[i].Value_concentration;
            }
        }

        /// <summary>
        /// Fills the arrays as the plain version does; the logit and log transforms come later, in
        /// GetLinearParameterArrayLL.
        /// </summary>
        protected void GetXYArraysFromConcentrationsLL(List<Concentration> concentrationList, out double[] xValues, out double[] yValues)
        {
            xValues = new double[concentrationList.Count];
            yValues = new double[concentrationList.Count];

            for (int i = 0; i < concentrationList.Count; i++)
            {
                xValues[i] = concentrationList[i].Value_measurement;
                yValues[i] = concentrationList[i].Value_concentration;
            }
        }

        protected List<double> GetPolyParameterList(double[] xValues, double[] yValues, int degree)
        {
            List<double> returnList = new List<double>();

            double[] lsResults = Polyfit(xValues, yValues, degree);

            foreach (double value in lsResults)
            {
                returnList.Add(value);
            }

            return returnList;
        }

        /// <summary>
        /// Least-squares polynomial fit where row i holds xValues[i] raised to the powers 0 to
        /// degree. With A = QR, the top square block R1 gives A R1⁻¹ = Q1, so the result R1⁻¹ Q1ᵀ y
        /// lists the coefficients constant first. It needs at least degree + 1 distinct x values;
        /// points (0,1), (1,3), (2,5) with degree 1 give {1, 2}.
        /// </summary>
        protected double[] Polyfit(double[] xValues, double[] yValues, int degree)
        {
            var matrix = new DenseMatrix(xValues.Length, degree + 1);
            for (int i = 0; i < matrix.RowCount; i++)
            {
                for (int j = 0; j <= degree; j++)
                {
                    matrix[i, j] = Math.Pow(xValues[i], j);
                }
            }

            var vector = new DenseVector(yValues).ToColumnMatrix();

            var qr = matrix.QR();
            var rsqr = qr.R.SubMatrix(0, degree + 1, 0, degree + 1);

            var estMatrix = matrix.Multiply(rsqr.Inverse());
            var back = rsqr.Inverse().Multiply(estMatrix.TransposeThisAndMultiply(vector));
            return back.Column(0).ToArray();
        }

        /// <summary>
        /// Straight-line least squares with a column of ones and a column of x, returning
        /// {intercept, slope}; x {1, 2, 3} and y {2, 4, 6} give {0, 2}.
        /// </summary>
        protected List<double> GetLinearParameterArray(double[] xValues, double[] yValues)
        {
            var matrix = DenseMatrix.OfColumnVectors(DenseVector.Create(xValues.Length, 1), new DenseVector(xValues));
            var c = new DenseVector(yValues);
            var x = matrix.QR().Solve(c);

            return new List<double>() { x[0], x[1] };
        }

        /// <summary>
        /// Overwrites the caller's arrays in place, turning x into ln((x/4) / (1 - x/4)) and y into
        /// ln(y), before running the same straight-line fit as GetLinearParameterArray. A
        /// measurement outside the open range 0 to 4, or a concentration at or below 0, becomes NaN
        /// or infinity.
        /// </summary>
        protected List<double> GetLinearParameterArrayLL(double[] xValues, double[] yValues)
        {
            // Transform the Measurement and Conc values. Take the logarithm of the conc and take the logit of the measurement
            for (int i = 0; i < xValues.Length; i++)
            {
                xValues[i] = Math.Log(xValues[i] / 4 / (1 - (xValues[i] / 4)));            

            }

            for (int i = 0; i < yValues.Length; i++)
            {
                yValues[i] = Math.Log(yValues[i]);     
            }

            var matrix = DenseMatrix.OfColumnVectors(DenseVector.Create(xValues.Length, 1), new DenseVector(xValues));
            var c = new DenseVector(yValues);
            var x = matrix.QR().Solve(c);

            return new List<double>() { x[0], x[1] };
        }

        public virtual string EquationString
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Cuts the text to three digits after the separator without rounding, and also handles a
        /// comma separator. For example, 1.23456 gives "1.234" and 5 stays "5"; an exponent is kept,
        /// so 1.23456E-05 gives "1.234E-05".
        /// </summary>
        protected string ShortParameterString(double parameter)
        {
            string returnString = parameter.ToString();
            string exponent = returnString.Contains('E') ? returnString.Substring(returnString.IndexOf('E')) : "";
            // ToString follows the current culture, which is why the comma case exists; the
            // exponent is split off first so the digit cut cannot drop it.
            returnString = returnString.Substring(0, returnString.Length - exponent.Length);

            // This truncates rather than rounds: -0.98765 keeps four characters starting at the
            // separator and gives "-0.987".
            if (returnString.Contains('.'))
                returnString = returnString.Substring(0, Math.Min(returnString.Length, returnString.IndexOf('.') + 4));
            else if (returnString.Contains(','))
                returnString = returnString.Substring(0, Math.Min(returnString.Length, returnString.IndexOf(',') + 4));
            
            return returnString + exponent;
        }

        /// <summary>
        /// At least one point here; each derived type instead requires as many points as it has
        /// coefficients.
        /// </summary>
        public virtual bool ValidateConcentrationCount(List<Concentration> concentrationList)
        {
            if (concentrationList.Count > 0)
                return true;
            else
                return false;
        }
    }
}

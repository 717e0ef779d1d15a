/*
 * Static helpers imported into Method's calculation context, so formulas can call them by name,
 * such as Avg(POS;NEG).
 */
using System;

namespace Capture96Classes
{
    public class StaticMathFunctions
    {
        // functions used in formulas eg. in cutoff and validation list

        public static double Avg(params double[] values)
        {
            double avg = 0;
            foreach (double element in values)
            {
                avg += element;
            }
            // An empty argument list gives 0/0, so the result is NaN.
            avg /= values.Length;
            return avg;
        }

        public static double Min(params double[] values)
        {
            // Reading the first element makes an empty call throw IndexOutOfRangeException; Max
            // behaves the same.
            double min = values[0];
            foreach (double element in values)
            {
                if (element < min) min = element;
            }
            return min;
        }

        public static double Max(params double[] values)
        {
            double max = values[0];
            foreach (double element in values)
            {
                if (element > max) max = element;
            }
            return max;
        }


        public static Double Ln(double value)
        {
            // Natural logarithm: 0 gives negative infinity and a negative input gives NaN.
            return Math.Log(value);
        }

        public static double Var(params double[] values)
        {
            double var = 0;
            double avg = Avg(values);
            foreach (double element in values)
            {
                var += (element - avg) * (element - avg);
            }
            // Divides by the count, not count minus one. For 2 and 4 the mean is 3 and the result
            // is (1+1)/2 = 1, so Std is 1.
            var /= values.Length;
            return var;
        }

        public static double Std(params double[] values)
        {
            return Math.Sqrt(Var(values));
        }

    }
}
// StaticMathFunctions.cs

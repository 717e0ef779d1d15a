/*
 * Builds Method objects with a fixed plate layout for the Method tests. Readings returns a grid of
 * 12 columns by 8 rows, all holding one value and indexed [column][row] like MethodFieldMatrix.
 */
using System.Collections.Generic;

namespace Capture96Classes.Tests
{
    /// <summary>
    /// Test helper: methods laid out as the method editor lays them out.
    /// </summary>
    internal static class TestMethods
    {
        public static void SetField(Method method, int column, int row, FieldType type, int index)
        {
            // Copies a new field into the existing cell rather than replacing the cell object, and
            // the layouts pass -1 for controls that carry no number.
            method.MethodFieldMatrix[column][row].CloneMethodField(new MethodField(type, index, ""));
        }

        /// <summary>
        /// Column 0: BLK, BLK, CUT, CUT, POS, NEG, QN1, QN2; columns 1 and 2: S1..S5 (twice each);
        /// column 3: QV1..QV3. Standards 10, 20, 30, 40, 50; cut-offs around CUT.
        /// </summary>
        public static Method CreateMethod(CurveEquation curveEquation, int standardCount)
        {
            Method method = new Method();
            method.CurveEquationRef = curveEquation;
            FieldType[] column0 = { FieldType.BLK, FieldType.BLK, FieldType.CUT, FieldType.CUT, FieldType.POS, FieldType.NEG, FieldType.QN, FieldType.QN };
            for (int row = 0; row < 8; row++)
                SetField(method, 0, row, column0[row], row >= 6 ? row - 5 : -1);
            for (int s = 1; s <= standardCount; s++)
            {
                SetField(method, 1, s - 1, FieldType.S, s);
                SetField(method, 2, s - 1, FieldType.S, s);
                // Standard s sits in row s - 1 of columns 1 and 2, so for s = 3 that is row 2,
                // named S3, with a concentration of 30.
                method.ConcentrationList.Add(new Concentration("S" + s) { Value_concentration = 10 * s });
            }
            for (int q = 1; q <= 3; q++)
                SetField(method, 3, q - 1, FieldType.QV, q);
            // Category names alternate with formulas based on CUT, starting and ending with a
            // category.
            method.CutOffList.AddRange(new List<string> { "negative", "CUT*0.9", "grey", "CUT*1.1", "positive" });
            return method;
        }

        public static double[][] Readings(double value)
        {
            double[][] readings = new double[12][];
            for (int c = 0; c < 12; c++)
            {
                readings[c] = new double[8];
                for (int r = 0; r < 8; r++)
                    readings[c][r] = value;
            }
            return readings;
        }
    }
}

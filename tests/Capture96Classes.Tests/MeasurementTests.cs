/*
 * Builds Measurement objects directly from reading matrices, without a reader, and checks the
 * evaluation the constructor performs: blank subtraction, averaged standards, the curve fit,
 * concentrations and cut-off classes. Readings are indexed [column][row], 12 by 8, as
 * TestMethods.Readings returns them. MethodReadings fills the wells that TestMethods.CreateMethod
 * lays out. The last two tests cover the encrypted file round trip and the CSV and clipboard text.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Capture96Classes.Tests
{
    public class MeasurementTests
    {
        /// <summary>
        /// Every well not set otherwise reads this value, and the two blanks average to it, so a
        /// plain well reads 0 after subtraction, as wells[8][4] does.
        /// </summary>
        private const double Blank = 0.1;

        /// <summary>
        /// Readings for TestMethods.CreateMethod: blanks 0.08 and 0.12, S<n> 0.2 * n (± 0.01)
        /// above the blank, CUT 1.0, POS 2.0, NEG 0.05, QN1 0.5, QN2 0.9, QV 0.5, 1.0 and 1.5,
        /// all above the blank; the other wells read the blank.
        /// </summary>
        private static double[][] MethodReadings()
        {
            double[][] readings = TestMethods.Readings(Blank);
            // Column 1 from top to bottom: two blanks averaging exactly Blank, two CUT wells, then
            // POS, NEG, QN1 and QN2.
            readings[0] = new[] { 0.08, 0.12, Blank + 1.0, Blank + 1.0, Blank + 2.0, Blank + 0.05, Blank + 0.5, Blank + 0.9 };
            for (int s = 1; s <= 5; s++)
            {
                // A standard's two wells sit 0.01 below and above its target, so after the blank
                // each averages exactly 0.2 * s; for example, S3 averages 0.6.
                readings[1][s - 1] = Blank + 0.2 * s - 0.01;
                readings[2][s - 1] = Blank + 0.2 * s + 0.01;
            }
            // A4 to C4 are the QV wells, placed below, between and above the cut-offs.
            readings[3][0] = Blank + 0.5;
            readings[3][1] = Blank + 1.0;
            readings[3][2] = Blank + 1.5;
            return readings;
        }

        [Fact]
        public void DefaultMeasurementCarriesValuesOnly()
        {
            Settings settings = new Settings();
            settings.MeasurementSettingsRef.MeasurementID = "Plate 7";
            double[][] readings = TestMethods.Readings(0.25);
            // Without a method, a negative reading is expected to pass through unchanged, so H12
            // stays -0.01.
            readings[11][7] = -0.01;

            Measurement measurement = new Measurement(new Method(settings.MeasurementSettingsRef), readings);

            Assert.Equal("Plate 7", measurement.MethodRef.MeasurementSettingsRef.MeasurementID);
            Assert.Equal(0.25, measurement.MeasurementFieldMatrix[0][0].Value_combined, 9);
            Assert.Equal(-0.01, measurement.MeasurementFieldMatrix[11][7].Value_combined, 9);
            // A plain well in a default measurement is expected to show the flag pattern false,
            // false, true, false, whereas a method sample well is expected to show all four true.
            Assert.True(measurement.MeasurementFieldMatrix[5][3].CheckGivenConstellation(false, false, true, false));
            Assert.Equal("", measurement.MeasurementFieldMatrix[5][3].AdditionalInformation);
        }

        [Fact]
        public void MethodMeasurementIsEvaluated()
        {
            Method method = TestMethods.CreateMethod(new CurveEquation_LLSR(), 5);
            Measurement measurement = new Measurement(method, MethodReadings());
            MeasurementField[][] wells = measurement.MeasurementFieldMatrix;

            // blank average 0.1 taken off every well
            Assert.Equal(-0.02, wells[0][0].Value_combined, 9);
            Assert.Equal(1.0, wells[0][2].Value_combined, 9);
            Assert.Equal(0.0, wells[8][4].Value_combined, 9);
            Assert.Equal(FieldType.QN, wells[0][7].FieldTypeHandle);
            Assert.Equal(2, wells[0][7].IndexHandle);

            // standards averaged over their two wells, controls into their standard samples
            Assert.Equal(new[] { 0.2, 0.4, 0.6, 0.8, 1.0 }, method.ConcentrationList.Select(c => Math.Round(c.Value_measurement, 9)));
            // S1 is laid out in two wells, and its PrecisionIndex is expected to be 2.
            Assert.Equal(2, method.ConcentrationList[0].PrecisionIndex);
            Assert.Equal(1.0, method.StandardSampleList.Find(s => s.TypeHandle == FieldType.CUT).Value, 9);
            Assert.Equal(2.0, method.StandardSampleList.Find(s => s.TypeHandle == FieldType.POS).Value, 9);
            Assert.Equal(4, method.CalculationContext.Variables.Count);

            // concentration = 50 * value
            Assert.Equal(25.0, (double)wells[0][6].AdditionalInformation, 6);
            Assert.Equal(45.0, (double)wells[0][7].AdditionalInformation, 6);
            Assert.Equal(50 * 0.19, (double)wells[1][0].AdditionalInformation, 6);
            Assert.True(wells[0][6].CheckGivenConstellation(true, true, true, true));

            // cut-offs at 0.9 and 1.1
            Assert.Equal("negative", wells[3][0].AdditionalInformation);
            Assert.Equal("grey", wells[3][1].AdditionalInformation);
            Assert.Equal("positive", wells[3][2].AdditionalInformation);
            Assert.Equal("", wells[0][2].AdditionalInformation);
        }

        [Fact]
        public void TooFewStandardsGiveNoCurveAndNoConcentration()
        {
            // Only two standards against the four points the cubic fit needs, so no curve is
            // fitted. Values are still blank-corrected and the cut-off class is still set.
            Method method = TestMethods.CreateMethod(new CurveEquation_PCR(), 2);
            Measurement measurement = new Measurement(method, MethodReadings());

            Assert.Empty(method.CurveEquationRef.Parameters);
            Assert.Equal("", measurement.MeasurementFieldMatrix[0][6].AdditionalInformation);
            Assert.Equal("", measurement.MeasurementFieldMatrix[1][0].AdditionalInformation);
            Assert.Equal(0.5, measurement.MeasurementFieldMatrix[0][6].Value_combined, 9);
            Assert.Equal("grey", measurement.MeasurementFieldMatrix[3][1].AdditionalInformation);
        }

        [Fact]
        public void LogitLogStandardsCarryLogConcentrationAndSamplesTheConcentration()
        {
            Method method = TestMethods.CreateMethod(new CurveEquation_LogitLog(), 5);
            // ln(concentration) = 2 + logit(value / 4) for the averaged standards
            foreach (Concentration concentration in method.ConcentrationList)
            {
                // Takes the standard's number from its name, so S3 gives 3 and an averaged value
                // of 0.6.
                double value = 0.2 * Convert.ToInt32(concentration.Name.Substring(1));
                concentration.Value_concentration = Math.Exp(2 + Logit(value));
            }
            Measurement measurement = new Measurement(method, MethodReadings());

            Assert.Equal(2, method.CurveEquationRef.Parameters[0], 6);
            Assert.Equal(1, method.CurveEquationRef.Parameters[1], 6);
            // Standard wells are expected to carry the log value, 2 + logit(0.19) from their own
            // reading, while sample wells carry the concentration itself, exp(2 + logit(0.5)) for
            // QN1.
            Assert.Equal(2 + Logit(0.19), (double)measurement.MeasurementFieldMatrix[1][0].AdditionalInformation, 6);
            Assert.Equal(Math.Exp(2 + Logit(0.5)), (double)measurement.MeasurementFieldMatrix[0][6].AdditionalInformation, 6);
        }

        private static double Logit(double value)
        {
            // Defined only for 0 < value < 4; every value used here lies between 0.19 and 1.0.
            return Math.Log(value / 4 / (1 - value / 4));
        }

        [Fact]
        public void CryptoFileIsNotPlainTextAndReadsBackWhole()
        {
            Method method = TestMethods.CreateMethod(new CurveEquation_LLSR(), 5);
            Measurement measurement = new Measurement(method, MethodReadings());
            measurement.User = "lab user";
            measurement.Readerserial = "4711";
            string fileName = Path.GetTempFileName();

            measurement.SaveToCryptoFile(fileName);
            // After saving, neither the user name nor a member name may appear as plain text.
            Assert.DoesNotContain("lab user", File.ReadAllText(fileName));
            Assert.DoesNotContain("MeasurementFieldMatrix", File.ReadAllText(fileName));
            Measurement read = (Measurement)Serializer.DeserializeObjectFromCryptoFile(fileName, typeof(Measurement));

            Assert.Equal("lab user", read.User);
            Assert.Equal("4711", read.Readerserial);
            Assert.Equal(measurement.TimeStamp_local, read.TimeStamp_local);
            Assert.Equal(measurement.MeasurementFieldMatrix[0][6].Value_combined, read.MeasurementFieldMatrix[0][6].Value_combined);
            Assert.Equal(25.0, (double)read.MeasurementFieldMatrix[0][6].AdditionalInformation, 6);
            Assert.Equal("grey", read.MeasurementFieldMatrix[3][1].AdditionalInformation);
            Assert.Equal(FieldType.QV, read.MeasurementFieldMatrix[3][1].FieldTypeHandle);
            Assert.Equal(1.0, read.MethodRef.StandardSampleList.Find(s => s.TypeHandle == FieldType.CUT).Value, 9);
            Assert.IsType<CurveEquation_LLSR>(read.MethodRef.CurveEquationRef);
            // the file stays encrypted after reading
            Assert.DoesNotContain("lab user", File.ReadAllText(fileName));

            // and after a read that fails, here for another type
            Assert.Throws<InvalidOperationException>(() => Serializer.DeserializeObjectFromCryptoFile(fileName, typeof(Method)));
            Assert.DoesNotContain("lab user", File.ReadAllText(fileName));
            Assert.Equal("lab user", ((Measurement)Serializer.DeserializeObjectFromCryptoFile(fileName, typeof(Measurement))).User);
        }

        [Fact]
        public void ExportAndClipboardTextCarryEachWellsValue()
        {
            double[][] readings = TestMethods.Readings(0);
            // Each value encodes its position as column index plus row index / 10, so column 6,
            // row D holds 5.3 and a cell in the wrong place fails the comparison.
            for (int c = 0; c < 12; c++)
                for (int r = 0; r < 8; r++)
                    readings[c][r] = c + r / 10.0;
            Measurement measurement = new Measurement(new Method(new Settings().MeasurementSettingsRef), readings);
            string fileName = Path.GetTempFileName();

            measurement.ExportToCSV(fileName);
            string[] csvLines = File.ReadAllLines(fileName);
            string[] clipboardLines = measurement.GetMeasurementString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // Both texts are expected to hold a header line followed by one line for each row A to
            // H.
            Assert.Equal(9, csvLines.Length);
            Assert.Equal(9, clipboardLines.Length);
            for (int r = 0; r < 8; r++)
            {
                // The CSV separates cells with ';' and the clipboard text with tabs, and the first
                // cell of each CSV row is its row letter.
                string[] csvCells = csvLines[r + 1].Split(';');
                string[] clipboardCells = clipboardLines[r + 1].Split('\t');
                Assert.Equal(((char)('A' + r)).ToString(), csvCells[0]);
                for (int c = 0; c < 12; c++)
                {
                    Assert.Equal(c + r / 10.0, Convert.ToDouble(csvCells[c + 1]), 9);
                    Assert.Equal(c + r / 10.0, Convert.ToDouble(clipboardCells[c + 1]), 9);
                }
            }
        }
    }
}

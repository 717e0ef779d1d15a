/*
 * Turns one plate's readings into evaluated wells by applying a Method, and writes the result out
 * as text, CSV or a crypto file. The evaluating constructor runs in a fixed order. It validates
 * the method, copies each method well with its reading and sums the blanks. It then corrects every
 * well by the blank value and adds standards and controls into the method's lists. Finally it fits
 * the curve for concentrations and sorts QV wells into cut-off categories. These steps write into
 * MethodRef's concentration and standard-sample objects, so the method passed in is changed by the
 * evaluation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Capture96Classes
{
    /// <summary>
    /// A measured plate: the wells of the method that was measured, each with its reading and what
    /// the method makes of it.
    /// </summary>
    [Serializable()]
    public class Measurement
    {
        private MeasurementField[][] _measurementFieldMatrix;
        /// <summary>
        /// Indexed [column][row], 12 by 8.
        /// </summary>
        public MeasurementField[][] MeasurementFieldMatrix
        {
            get
            {
                return _measurementFieldMatrix;
            }
            set
            {
                _measurementFieldMatrix = value;
            }
        }

        private Method _methodRef;
        public Method MethodRef
        {
            get
            {
                return _methodRef;
            }
            set
            {
                _methodRef = value;
            }
        }

        private DateTime _timeStamp_local;
        public DateTime TimeStamp_local
        {
            get
            {
                return _timeStamp_local;
            }
            set
            {
                _timeStamp_local = value;
            }
        }

        private string _user;
        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
            }
        }

        private string _readerserial;
        public string Readerserial
        {
            get
            {
                return _readerserial;
            }
            set
            {
                _readerserial = value;
            }
        }

        /// <summary>
        /// Gives an empty 12 by 8 plate, a new Method, the current local time and an empty user and
        /// reader serial; the evaluating constructor starts from this.
        /// </summary>
        public Measurement()
        {
            InitFieldMatrix(ref _measurementFieldMatrix);
            MethodRef = new Method();
            TimeStamp_local = DateTime.Now;
            User = "";
            Readerserial = "";
        }

        /// <summary>
        /// Evaluates the readings ([column][row]; measurement filter minus reference filter) with
        /// the method: blank correction, standards and controls, the fitted curve's concentrations
        /// and the cut-off categories.
        /// </summary>
        public Measurement(Method method, double[][] readings) : this()
        {
            // The method is kept by reference, so the evaluation below changes its concentrations
            // and standard samples in place.
            MethodRef = method;
            try
            {
                // Validate builds the StandardSampleList before it checks anything.
                MethodRef.Validate();
            }
            catch (Exception ex) when (ex.Message == "methodValidationConcentrationError")
            {
                // too few standards: measured without curve and concentrations
            }
            // Only that validation error is tolerated, and any other error leaves the constructor.
            // Values are reset because each concentration collects a sum over its wells, and
            // PrecisionIndex counts those wells.
            foreach (Concentration concentration in MethodRef.ConcentrationList)
            {
                concentration.Value_measurement = 0;
                concentration.PrecisionIndex = 0;
            }

            // The BLK standard sample receives the sum of all blank wells; for example, blanks of
            // 0.04, 0.05 and 0.06 give 0.15.
            StandardSample blanks = GetStandardSample(FieldType.BLK);
            for (int c = 0; c < 12; c++)
                for (int r = 0; r < 8; r++)
                {
                    // Each well starts as a copy of the method's well at the same position and
                    // then takes its reading.
                    MeasurementField field = new MeasurementField(MethodRef.MethodFieldMatrix[c][r]);
                    field.Value_combined = readings[c][r];
                    MeasurementFieldMatrix[c][r] = field;
                    if (field.FieldTypeHandle == FieldType.BLK)
                        blanks.Value += field.Value_combined;
                }

            // Called after every blank is summed and before any well is corrected, so the
            // correction uses whatever value this leaves in blanks.Value.
            MethodRef.AverageBlanksBeforeSubstraction();
            foreach (MeasurementField field in AllFields())
            {
                if (blanks != null)
                    field.Value_combined -= blanks.Value;

                if (field.FieldTypeHandle == FieldType.S)
                {
                    // A standard well joins the concentration named "S" followed by its index, so
                    // index 3 joins "S3"; a well with no such concentration is ignored.
                    Concentration concentration = MethodRef.ConcentrationList.Find(element => element.Name == "S" + field.IndexHandle);
                    if (concentration != null)
                    {
                        concentration.Value_measurement += field.Value_combined;
                        concentration.PrecisionIndex++;
                    }
                }
                else if (field.FieldTypeHandle != FieldType.BLK)
                {
                    // Other types are added to their standard sample only when the method has one
                    // for that type.
                    StandardSample standardSample = GetStandardSample(field.FieldTypeHandle);
                    if (standardSample != null)
                        standardSample.Value += field.Value_combined;
                }
            }
            // Both run once every well has been added, so they see the complete sums.
            MethodRef.CalculateFieldInformationLists();
            MethodRef.AddStandardSamplesToCalculationContext();

            CalculateConcentrations();
            ClassifyQVFields();
        }

        /// <summary>
        /// Returns the first standard sample of the given type, or null when the method has none.
        /// </summary>
        private StandardSample GetStandardSample(FieldType type)
        {
            return MethodRef.StandardSampleList.Find(element => element.TypeHandle == type);
        }

        /// <summary>
        /// Yields wells column by column: A1 to H1, then A2, and so on.
        /// </summary>
        private IEnumerable<MeasurementField> AllFields()
        {
            for (int c = 0; c < 12; c++)
                for (int r = 0; r < 8; r++)
                    yield return MeasurementFieldMatrix[c][r];
        }

        /// <summary>
        /// Stores a result from the fitted curve in AdditionalInformation for each S and QN well.
        /// With too few concentrations or no equation, the wells keep what they already had.
        /// </summary>
        private void CalculateConcentrations()
        {
            CurveEquation curveEquation = MethodRef.CurveEquationRef;
            if (!curveEquation.ValidateConcentrationCount(MethodRef.ConcentrationList))
                return;
            curveEquation.CalculateParameters(MethodRef.ConcentrationList);
            Func<double, double> equation = curveEquation.EquationFunction;
            if (equation == null)
                return;

            foreach (MeasurementField field in AllFields())
            {
                if (field.FieldTypeHandle != FieldType.S && field.FieldTypeHandle != FieldType.QN)
                    continue;
                double value = field.Value_combined;
                // LogitLog works on the logit of value/4 and gives the log concentration
                double result = curveEquation.isLogit ? equation(Math.Log(value / 4 / (1 - value / 4))) : equation(value);
                // QN results are turned into concentrations with exp, while S wells keep the
                // curve's raw result.
                if (field.FieldTypeHandle == FieldType.QN && curveEquation.isLogit)
                    result = Math.Exp(result);
                field.AdditionalInformation = result;
            }
        }

        /// <summary>
        /// A QV well takes the category of the lowest limit that its value is below, or the last
        /// category when it is at or above every limit.
        /// </summary>
        private void ClassifyQVFields()
        {
            // The cut-off list alternates category, limit, category and so on, so one limit needs
            // at least three entries.
            if (MethodRef.CutOffList.Count < 3)
                return;
            MethodRef.OrderCutOffs();
            List<string> cutOffs = MethodRef.CutOffList;
            SortedList<double, string> categoryBelowLimit = new SortedList<double, string>();
            // Each limit at an odd index maps to the category before it. The SortedList orders the
            // limits from lowest up, and a later equal limit replaces an earlier one. With [neg,
            // 0.3, grey, 0.5, pos], 0.2 is neg, 0.4 is grey and 0.6 is pos.
            for (int i = 1; i < cutOffs.Count; i += 2)
                categoryBelowLimit[MethodRef.EvaluateCutOff(i)] = cutOffs[i - 1];

            foreach (MeasurementField field in AllFields())
            {
                if (field.FieldTypeHandle != FieldType.QV)
                    continue;
                field.AdditionalInformation = cutOffs[cutOffs.Count - 1];
                foreach (KeyValuePair<double, string> limit in categoryBelowLimit)
                {
                    if (field.Value_combined < limit.Key)
                    {
                        field.AdditionalInformation = limit.Value;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the referenced array with a new 12 by 8 array of empty fields, indexed
        /// [column][row].
        /// </summary>
        public static void InitFieldMatrix(ref MeasurementField[][] measurementFieldMatrix)
        {
            measurementFieldMatrix = new MeasurementField[12][];
            for (int c = 0; c < 12; c++)
            {
                measurementFieldMatrix[c] = new MeasurementField[8];
                for (int r = 0; r < 8; r++)
                    measurementFieldMatrix[c][r] = new MeasurementField();
            }
        }

        public void SaveToCryptoFile(string fileName)
        {
            // Passes the whole object, its method included, to the serializer's crypto file
            // writer.
            Serializer.SerializeObjectToCryptoFile(this, fileName);
        }

        /// <summary>
        /// The plate as text: a header with the columns, then one line per row (A to H), the values
        /// separated by the separator.
        /// </summary>
        private string GetMeasurementString(string separator)
        {
            // The output is a header of the measurement ID then the numbers 1 to 12, then rows A
            // to H with twelve values each. The text runs row by row even though the matrix is
            // indexed by column.
            StringBuilder text = new StringBuilder();
            text.Append(MethodRef.MeasurementSettingsRef.MeasurementID);
            for (int c = 0; c < 12; c++)
                text.Append(separator + (c + 1));
            text.AppendLine();
            for (int r = 0; r < 8; r++)
            {
                text.Append((char)('A' + r));
                for (int c = 0; c < 12; c++)
                    text.Append(separator + MeasurementFieldMatrix[c][r].Value_combinedString);
                text.AppendLine();
            }
            return text.ToString();
        }

        public string GetMeasurementString()
        {
            return GetMeasurementString("\t");
        }

        public void ExportToCSV(string fileName)
        {
            // Semicolons separate the values, and File.WriteAllText replaces any existing file.
            File.WriteAllText(fileName, GetMeasurementString(";"));
        }
    }
}

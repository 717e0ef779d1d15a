using System;

namespace Capture96Classes
{
    /// <summary>
    /// A measured well: the method field with its reading and, for a method measurement, a
    /// concentration or a cut-off category. A well that was not measured has NaN as its value.
    /// </summary>
    [Serializable()]
    public class MeasurementField : MethodField
    {
        private double _value_combined;
        public double Value_combined
        {
            get
            {
                return _value_combined;
            }
            set
            {
                _value_combined = value;
            }
        }

        /// <summary>
        /// The value in the current culture, so Convert.ToDouble reads it back; "" without a value.
        /// </summary>
        public string Value_combinedString
        {
            get
            {
                if (double.IsNaN(Value_combined))
                    return "";
                return Math.Round(Value_combined, 4).ToString();
            }
        }

        private object _additionalInformation;
        public object AdditionalInformation
        {
            get
            {
                return _additionalInformation;
            }
            set
            {
                _additionalInformation = value ?? "";
            }
        }

        public MeasurementField()
        {
            this.Value_combined = double.NaN;
            this.AdditionalInformation = "";
        }

        public MeasurementField(MethodField methodField) : this()
        {
            CloneMethodField(methodField);
        }

        /// <summary>
        /// True when the well has exactly these things to show: a type, an index or ID, a value and
        /// information.
        /// </summary>
        public bool CheckGivenConstellation(bool type, bool index, bool value, bool information)
        {
            bool hasType = FieldTypeHandle != FieldType.undefiend;
            bool hasIndex = IndexHandle > 0 || !string.IsNullOrEmpty(FieldID);
            bool hasValue = !double.IsNaN(Value_combined);
            bool hasInformation = AdditionalInformation.ToString() != "";

            return hasType == type && hasIndex == index && hasValue == value && hasInformation == information;
        }
    }
}

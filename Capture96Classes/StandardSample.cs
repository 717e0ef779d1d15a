using System;

namespace Capture96Classes
{
    /// <summary>
    /// The wells of one control type (or the blanks): their readings are summed into Value and
    /// counted in PrecisionIndex.
    /// </summary>
    [Serializable()]
    public class StandardSample
    {
        private double _value;
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        private int _precisionIndex;
        public int PrecisionIndex
        {
            get
            {
                return _precisionIndex;
            }
            set
            {
                _precisionIndex = value;
            }
        }

        private FieldType _typeHandle;
        public FieldType TypeHandle
        {
            get
            {
                return _typeHandle;
            }
            set
            {
                _typeHandle = value;
            }
        }
    }
}

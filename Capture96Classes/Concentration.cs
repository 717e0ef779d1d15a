using System;

namespace Capture96Classes
{
    /// <summary>
    /// One standard concentration of a method, named "S" plus its index. During a measurement the
    /// readings of its wells are summed into Value_measurement and counted in PrecisionIndex.
    /// </summary>
    [Serializable()]
    public class Concentration
    {
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        private double _value_concentration;
        public double Value_concentration
        {
            get
            {
                return _value_concentration;
            }
            set
            {
                _value_concentration = value;
            }
        }

        private double _value_measurement;
        public double Value_measurement
        {
            get
            {
                return _value_measurement;
            }
            set
            {
                _value_measurement = value;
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

        public Concentration()
        {
            this.Name = "";
        }

        public Concentration(string name)
        {
            this.Name = name;
        }
    }
}

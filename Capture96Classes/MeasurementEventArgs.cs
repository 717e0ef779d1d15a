/*
 * Event data that passes a Measurement reference to handlers; the parameterless constructor leaves
 * it null until set.
 */
using System;

namespace Capture96Classes
{
	public class MeasurementEventArgs : EventArgs
	{
        private Measurement _measurementRef;
        public Measurement MeasurementRef
		{
            get
			{
                return _measurementRef;
			}
            set
			{
                _measurementRef = value;
			}
		}

        public MeasurementEventArgs()
		{

		}
	}
}

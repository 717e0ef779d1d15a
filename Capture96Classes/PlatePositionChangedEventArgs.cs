/*
 * Event data carrying a plate's current PlateTransportPosition, taken from the constructor
 * argument or, when there is none, set to PlateTransportPosition.Unknown; the property stays
 * settable after construction.
 */
using System;

namespace Capture96Classes
{
	public class PlatePositionChangedEventArgs : EventArgs
	{
        private PlateTransportPosition _position;

        public PlateTransportPosition CurrentPlatePosition
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        public PlatePositionChangedEventArgs()
		{
            this.CurrentPlatePosition = PlateTransportPosition.Unknown;
		}

        public PlatePositionChangedEventArgs(PlateTransportPosition platePosition)
        {
            this.CurrentPlatePosition = platePosition;
        }
    }
}

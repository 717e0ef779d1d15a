/*
 * Holds a serial number together with a port name; as a struct it is copied on assignment, and a
 * default instance has both strings null.
 */
namespace Capture96Classes
{
    public struct Ledetect96Port
    {
        private string _serialNumber;
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
            }
        }
        private string _portName;
        public string PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                _portName = value;
            }
        }
    }
}

/*
 * Gathers the program's settings into one serialisable object: user preferences, what the
 * connected reader reported, the default measurement parameters, the six light cylinder slots and
 * the plate position. MeasurementSettings is held by reference, so code that reads
 * MeasurementSettingsRef and changes its properties changes these settings. The constructor gives
 * every reference-typed member a value, so no string, settings object or slot starts null. Each
 * slot starts with a serial number and wavelength equal to its slot number.
 */
using System;

namespace Capture96Classes
{
    /// <summary>
    /// The program's settings and what it knows of the connected reader. Ledetect96 keeps them
    /// between runs in an XML file.
    /// </summary>
    [Serializable()]
    public class Settings
    {
        public enum ShakeMode
        {
            None,
            Low,
            Medium,
            High
        }

        /// <summary>
        /// One of the reader's six light cylinder slots. A serial number of 6 or less is an empty
        /// slot.
        /// </summary>
        [Serializable()]
        public class LightCylinder
        {
            /// <summary>
            /// A public field rather than a property, which the tests read and set directly, for
            /// example 2222 after a new cylinder is read into slot 3.
            /// </summary>
            public int serialnumber;
            /// <summary>
            /// The connection test expects the wavelengths the reader reports to overwrite this,
            /// for example 450 and 620 for slots 1 and 2, while slots 3 to 6 keep 3 to 6.
            /// </summary>
            public int wavelength;
        }

        /// <summary>
        /// Serialised as part of Settings, so the tests expect a MeasFilter of 492 to read back
        /// from a new Ledetect96 after Close.
        /// </summary>
        [Serializable()]
        public class MeasurementSettings
        {
            private int _measFilter;
            public int MeasFilter
            {
                get
                {
                    return _measFilter;
                }
                set
                {
                    _measFilter = value;
                }
            }

            /// <summary>
            /// The default measurement test expects each well's value to be its reading at
            /// MeasFilter minus its reading at this filter, so A1 gives 0.5 - 0.6 = -0.1. A method
            /// test that leaves this at 0 expects no MNaf0 command to be sent.
            /// </summary>
            private int _refFilter;
            public int RefFilter
            {
                get
                {
                    return _refFilter;
                }
                set
                {
                    _refFilter = value;
                }
            }

            /// <summary>
            /// With mode Low and a value of 2, the tests expect the command SH1:002.
            /// </summary>
            private int _shakeTime_secs;
            public int ShakeTime_secs
            {
                get
                {
                    return _shakeTime_secs;
                }
                set
                {
                    _shakeTime_secs = value;
                }
            }

            private ShakeMode _shakeModeHandle;
            public ShakeMode ShakeModeHandle
            {
                get
                {
                    return _shakeModeHandle;
                }
                set
                {
                    _shakeModeHandle = value;
                }
            }

            private bool _isSP;
            public bool IsSP
            {
                get
                {
                    return _isSP;
                }
                set
                {
                    _isSP = value;
                }
            }

            private bool _isTiter;
            public bool IsTiter
            {
                get
                {
                    return _isTiter;
                }
                set
                {
                    _isTiter = value;
                }
            }

            /// <summary>
            /// The tests expect a measurement's method to report whatever is set here, for example
            /// "Plate 12".
            /// </summary>
            private string _measurementID;
            public string MeasurementID
            {
                get
                {
                    return _measurementID;
                }
                set
                {
                    _measurementID = value;
                }
            }

            /// <summary>
            /// Only the mode and the ID are set here, so both filters and the shake time start at 0
            /// and both flags start false.
            /// </summary>
            public MeasurementSettings()
            {
                this.ShakeModeHandle = ShakeMode.None;
                this.MeasurementID = "Plate";
            }
        }

        private string _language;
        public string Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
            }
        }

        private bool _showMeassageBoxOnError;
        public bool ShowMeassageBoxOnError
        {
            get
            {
                return _showMeassageBoxOnError;
            }
            set
            {
                _showMeassageBoxOnError = value;
            }
        }

        /// <summary>
        /// Starts empty; the connection test expects the serial number the reader reports, for
        /// example "4711".
        /// </summary>
        private string _instrument;
        public string Instrument
        {
            get
            {
                return _instrument;
            }
            set
            {
                _instrument = value;
            }
        }

        /// <summary>
        /// Starts empty; after connecting, the tests expect "1.00" here.
        /// </summary>
        private string _firmware;
        public string Firmware
        {
            get
            {
                return _firmware;
            }
            set
            {
                _firmware = value;
            }
        }

        /// <summary>
        /// Starts empty; the tests expect the port of the last successful connection.
        /// </summary>
        private string _serialPortName;
        public string SerialPortName
        {
            get
            {
                return _serialPortName;
            }
            set
            {
                _serialPortName = value;
            }
        }

        /// <summary>
        /// The tests turn this and AutoYI on together. They then expect the connection attempt to
        /// be followed by a PlateTransportInit block and then a Calibration_silent block, after
        /// which the plate is In.
        /// </summary>
        private bool _autoPI;
        public bool AutoPI
        {
            get
            {
                return _autoPI;
            }
            set
            {
                _autoPI = value;
            }
        }

        private bool _autoYI;
        public bool AutoYI
        {
            get
            {
                return _autoYI;
            }
            set
            {
                _autoYI = value;
            }
        }

        private bool _isDeafultMeasurementDialogEnabled;
        public bool IsDeafultMeasurementDialogEnabled
        {
            get
            {
                return _isDeafultMeasurementDialogEnabled;
            }
            set
            {
                _isDeafultMeasurementDialogEnabled = value;
            }
        }

        private bool _isMethodMeasurementDialogEnabled;
        public bool IsMethodMeasurementDialogEnabled
        {
            get
            {
                return _isMethodMeasurementDialogEnabled;
            }
            set
            {
                _isMethodMeasurementDialogEnabled = value;
            }
        }

        /// <summary>
        /// Assigning a new object replaces what later measurements read, while callers that kept
        /// the old reference keep the old values.
        /// </summary>
        private MeasurementSettings _measurementSettingsRef;
        public MeasurementSettings MeasurementSettingsRef
        {
            get
            {
                return _measurementSettingsRef;
            }
            set
            {
                _measurementSettingsRef = value;
            }
        }

        /// <summary>
        /// Always six slots, slot n at index n - 1.
        /// </summary>
        private LightCylinder[] _lightCylinders;
        /// <summary>
        /// Replacing the array replaces all slots at once. The tests expect six slots to read back
        /// after a restart, and index 1 to hold slot 2's serial number, for example 1235.
        /// </summary>
        public LightCylinder[] LightCylinders
        {
            get
            {
                return _lightCylinders;
            }
            set
            {
                _lightCylinders = value;
            }
        }

        /// <summary>
        /// The tests expect this to stay Unknown after connecting, and to become In or Out only
        /// after a plate command, an initialisation or a measurement has moved the plate.
        /// </summary>
        private PlateTransportPosition _platePosition;
        public PlateTransportPosition PlatePosition
        {
            get
            {
                return _platePosition;
            }
            set
            {
                _platePosition = value;
            }
        }

        /// <summary>
        /// Starts false; the tests expect a Calibration command to clear it.
        /// </summary>
        private bool _isCalibrationNeeded;
        public bool IsCalibrationNeeded
        {
            get
            {
                return _isCalibrationNeeded;
            }
            set
            {
                _isCalibrationNeeded = value;
            }
        }

        public Settings()
        {
            this.Language = "";
            this.ShowMeassageBoxOnError = true;
            this.Instrument = "";
            this.Firmware = "";
            this.SerialPortName = "";
            this.AutoYI = true; // a new reader answers "RP:U" until its plate transport is initialised
            this.IsDeafultMeasurementDialogEnabled = true;
            this.IsMethodMeasurementDialogEnabled = true;
            this.MeasurementSettingsRef = new MeasurementSettings();
            // Exactly six slots are created and each one is filled, so no entry is null after
            // construction.
            this.LightCylinders = new LightCylinder[6];
            for (int i = 0; i < 6; i++)
                this.LightCylinders[i] = new LightCylinder() { serialnumber = i + 1, wavelength = i + 1 };
            this.PlatePosition = PlateTransportPosition.Unknown;
        }
    }
}

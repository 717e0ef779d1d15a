/*
 * Runs a plate reader over a serial port from one background worker. Public calls only queue jobs,
 * and the worker runs them one at a time, writing what it learns into the shared Settings object
 * and reporting through events. Connect opens the port and queues the connection attempt, which
 * reads the serial number, firmware, light cylinders and plate position. Close stops the worker,
 * closes the port and saves the settings. Every command goes through SendCommand, which resends
 * after busy replies, and Transceive, which writes the command and polls for the reply. A
 * transport failure empties both queues and raises ConnectionLost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Threading;

namespace Capture96Classes
{
    /*
     * The Ledetect96 plate reader on its serial port. One worker thread talks to the reader;
     * commands are queued to it (high priority before normal) and events are raised through
     * DispatcherRef when it is set.
     *
     * Wire protocol: ASCII commands ending in CR, each reply read until CR. A reply containing
     * "RY" means the reader is busy: send the command again.
     *   RS            serial number                 "RS:nnnn" (the 4 characters before the CR)
     *   RF            firmware version              "RF:<version>"
     *   RLsf<n>       light cylinder slot n (1..6)  "RLsf<n>:<serial, 4>:<wavelength, 3>" (wavelength
     *                 at characters 11-13; an empty slot answers its slot number for both)
     *   EL<n>         eject light cylinder slot n   "EL<n>"
     *   RP            plate position                "RP:I" in, "RP:O" out, "RP:U" unknown
     *   OD            plate out                     "OD"
     *   ID            plate in                      "ID"
     *   YI            plate transport init          "YI" (the plate is in afterwards)
     *   PI            calibration                   "PI"
     *   SH<m>:<sss>   shake in mode m (1 low, 2 medium, 3 high) for sss seconds   "SH"
     *   MNaf<wl>      measure the plate at wavelength wl                          "MN"
     *   RN            read the last plate: row r (0..7), column c (0..11) is the 5 characters at
     *                 21 + 6r + 54c, "-" and 4 digits when negative, in 1/10000 OD
     */
    public class Ledetect96
    {
        #region Static members

        /// <summary>
        /// The open port; the QC windows talk through it themselves while comIsBlockedByCheckplatetest
        /// is set.
        /// </summary>
        public static SerialPort _serialPort_unit = null;
        /// <summary>
        /// While true, Enqueue refuses new jobs and WorkerLoop leaves queued jobs waiting, so the
        /// worker does not write to the port while another window is using it.
        /// </summary>
        public static bool comIsBlockedByCheckplatetest = false;
        /// <summary>
        /// Set from the last RS reply by StoreSerialNumber; because it is static, every instance
        /// shares it.
        /// </summary>
        public static string serialNumber = "";

        /// <summary>
        /// Reply timeouts are 3 s for queries and 60 s for commands that move hardware, and shaking
        /// adds its own duration. Scanning waits 500 ms per port, and connecting waits 1 s per try.
        /// </summary>
        private const int DefaultReplyTimeout_ms = 3000;
        private const int MovementReplyTimeout_ms = 60000;
        private const int ScanReplyTimeout_ms = 500;
        private const int ConnectionAttemptReplyTimeout_ms = 1000;

        public static string GetMeasurementsDefaultDirectoryPath(string sub)
        {
            return GetDefaultDirectoryPath("Measurements", sub);
        }

        public static string GetMethodsDefaultDirectoryPath(string sub)
        {
            return GetDefaultDirectoryPath("Methods", sub);
        }

        private static string GetDefaultDirectoryPath(string folder, string sub)
        {
            // sub is appended by plain concatenation, not Path.Combine, so it must start with a
            // separator to name a subfolder: a sub of "\Plates" gives
            // ...\Capture96\Measurements\Plates, and an empty sub gives the folder itself.
            // CreateDirectory creates every missing level and does nothing when the folder already
            // exists.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Capture96", folder) + sub;
            Directory.CreateDirectory(path);
            return path;
        }

        private static string GetSettingsFilePath()
        {
            // The settings file lives under the application data folder, apart from the documents
            // folders used for measurements and methods.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Capture96", "Settings.xml");
        }

        #endregion

        #region Events

        /// <summary>
        /// Every event is raised through Raise: on the dispatcher thread when DispatcherRef is set,
        /// otherwise synchronously on the worker thread.
        /// </summary>
        public delegate void dNewLogEntry(object sender, LogEntryEventArgs e);
        public event dNewLogEntry NewLogEntry;
        public delegate void dOperationBlockStarted(object sender, OperationBlockEventArgs e);
        public event dOperationBlockStarted OperationBlockStarted;
        public delegate void dOperationBlockFinished(object sender, OperationBlockEventArgs e);
        public event dOperationBlockFinished OperationBlockFinished;
        public delegate void dNewMeasurement(object sender, MeasurementEventArgs e);
        public event dNewMeasurement NewMeasurement;
        public delegate void dConnectionLost(object sender, EventArgs e);
        public event dConnectionLost ConnectionLost;
        public delegate void dConnectionAttemptWarning(object sender, EventArgs e);
        public event dConnectionAttemptWarning ConnectionAttemptWarning;
        public delegate void dLightCylinderChanged(object sender, EventArgs e);
        public event dLightCylinderChanged LightCylinderChanged;
        public delegate void dPlatePositionChanged(object sender, PlatePositionChangedEventArgs e);
        public event dPlatePositionChanged PlatePositionChanged;

        #endregion

        #region Properties

        private Settings _settingsRef;
        /// <summary>
        /// Shared with callers. The worker writes the reader's serial number, firmware, light
        /// cylinders, plate position and calibration flag into it, and Close saves it to disk.
        /// </summary>
        public Settings SettingsRef
        {
            get
            {
                return _settingsRef;
            }
            set
            {
                _settingsRef = value;
            }
        }

        private Dispatcher _dispatcherRef;
        /// <summary>
        /// Set this before Connect to receive events on the UI thread; while it is null, handlers
        /// run on the worker thread and hold it up.
        /// </summary>
        public Dispatcher DispatcherRef
        {
            get
            {
                return _dispatcherRef;
            }
            set
            {
                _dispatcherRef = value;
            }
        }

        private bool _isConnected;
        /// <summary>
        /// Set by Connect and cleared only by Close.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
        }

        #endregion

        /// <summary>
        /// _queueLock guards both queues and is the monitor the worker waits on; every enqueue
        /// pulses it.
        /// </summary>
        private readonly object _queueLock = new object();
        private readonly Queue<Action> _highPriorityQueue = new Queue<Action>();
        private readonly Queue<Action> _normalPriorityQueue = new Queue<Action>();
        private Thread _workerThread;
        /// <summary>
        /// Volatile because Close sets it from another thread while the worker and Transceive keep
        /// polling it.
        /// </summary>
        private volatile bool _isClosing;

        /// <summary>
        /// Starts from default settings and replaces them with the saved file when one exists; no
        /// port is opened here.
        /// </summary>
        public Ledetect96()
        {
            SettingsRef = new Settings();
            try
            {
                if (File.Exists(GetSettingsFilePath()))
                    SettingsRef = (Settings)Serializer.DeserializeObjectFromFile(GetSettingsFilePath(), typeof(Settings));
            }
            catch (Exception)
            {
                // an unreadable settings file gives the defaults
            }
        }

        #region Connection

        /// <summary>
        /// An earlier connection is closed first, which also saves the settings. If the new port
        /// fails to open, the exception reaches the caller before any connection state changes.
        /// </summary>
        public void Connect(string portName)
        {
            if (IsConnected)
                Close();

            SerialPort serialPort = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
            serialPort.Open();

            // State is set only after Open succeeds, and the port name is stored in the settings
            // so it is saved with them.
            _serialPort_unit = serialPort;
            SettingsRef.SerialPortName = portName;
            _isConnected = true;
            _isClosing = false;
            // Jobs left over from an earlier connection are dropped. The connection attempt
            // becomes the only high-priority job, so it runs before anything queued later.
            lock (_queueLock)
            {
                _highPriorityQueue.Clear();
                _normalPriorityQueue.Clear();
                _highPriorityQueue.Enqueue(() => ExecuteUnitCommand(true, InternalUnitCommands.ConnectionAttempt));
            }
            // A background thread does not keep the process alive when the application exits.
            _workerThread = new Thread(WorkerLoop);
            _workerThread.IsBackground = true;
            _workerThread.Start();
        }

        /// <summary>
        /// Stops the worker, closes the port and saves the settings.
        /// </summary>
        public void Close()
        {
            // Setting the flag first makes the wait loop, and any Transceive polling the unit
            // port, stop. The pulse wakes a worker that is blocked in Monitor.Wait.
            _isClosing = true;
            lock (_queueLock)
                Monitor.PulseAll(_queueLock);
            // The worker is not joined when Close runs on it, for example from a handler called
            // synchronously, because a thread cannot wait for itself. Otherwise the wait is
            // limited to 5 s.
            if (_workerThread != null && _workerThread != Thread.CurrentThread)
                _workerThread.Join(5000);
            _workerThread = null;

            if (_serialPort_unit != null)
            {
                // Errors while closing the port are ignored, so the settings are still saved.
                try
                {
                    _serialPort_unit.Close();
                }
                catch (Exception)
                {
                }
                _serialPort_unit = null;
            }
            _isConnected = false;

            // Runs even when there was no connection; the folder is created first so the file can
            // be written the first time.
            Directory.CreateDirectory(Path.GetDirectoryName(GetSettingsFilePath()));
            Serializer.SerializeObjectToFile(SettingsRef, GetSettingsFilePath());
        }

        /// <summary>
        /// Probes every serial port with RS, waiting 500 ms each, and lists those that give a
        /// non-busy reply of at least 5 characters. Ports that fail to open, time out or throw are
        /// skipped. It uses its own short-lived ports and changes no connection state.
        /// </summary>
        public List<Ledetect96Port> GetCurrentlyConnectedLedetect96s()
        {
            List<Ledetect96Port> ledetectList = new List<Ledetect96Port>();

            foreach (string portName in SerialPort.GetPortNames())
            {
                try
                {
                    using (SerialPort serialPort = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One))
                    {
                        serialPort.Open();
                        string reply = Transceive(serialPort, "RS", ScanReplyTimeout_ms);
                        // A reply such as "RS:1234" followed by CR gives serial 1234, the four
                        // characters before the trailing CR.
                        if (!reply.Contains("RY") && reply.Length >= 5)
                            ledetectList.Add(new Ledetect96Port() { PortName = portName, SerialNumber = reply.Substring(reply.Length - 5, 4) });
                    }
                }
                catch (Exception)
                {
                    // not a port that a reader answers on
                }
            }
            return ledetectList;
        }

        #endregion

        #region Queueing

        /// <summary>
        /// Returns false and drops the command when not connected or while the QC block is set;
        /// otherwise the worker runs it later.
        /// </summary>
        public bool PerformUnitCommand(bool ensureMessageDelivery, Priority priority, InternalUnitCommands internalCommand)
        {
            return Enqueue(priority, () => ExecuteUnitCommand(ensureMessageDelivery, internalCommand));
        }

        /// <summary>
        /// Queues a measurement: with a method it is evaluated by the method, with null it is a
        /// default measurement with the measurement settings.
        /// </summary>
        public void ProcessMeasurement(bool ensureMessageDelivery, Method method)
        {
            // The result of Enqueue is not passed on, so the caller is not told when a measurement
            // is dropped while disconnected or blocked.
            Enqueue(Priority.normal, () => ExecuteMeasurement(ensureMessageDelivery, method));
        }

        private bool Enqueue(Priority priority, Action job)
        {
            if (!IsConnected || comIsBlockedByCheckplatetest)
                return false;
            lock (_queueLock)
            {
                if (priority == Priority.high)
                    _highPriorityQueue.Enqueue(job);
                else
                    _normalPriorityQueue.Enqueue(job);
                // PulseAll wakes the worker at once instead of at its next 100 ms timeout.
                Monitor.PulseAll(_queueLock);
            }
            return true;
        }

        /// <summary>
        /// Runs on the worker thread until Close. It takes one job at a time and runs it outside
        /// the lock, so callers can enqueue while a job runs.
        /// </summary>
        private void WorkerLoop()
        {
            while (!_isClosing)
            {
                Action job;
                lock (_queueLock)
                {
                    // The 100 ms timeout rechecks comIsBlockedByCheckplatetest, a plain static
                    // field whose change pulses nothing, and _isClosing.
                    while (!_isClosing && (comIsBlockedByCheckplatetest || (_highPriorityQueue.Count == 0 && _normalPriorityQueue.Count == 0)))
                        Monitor.Wait(_queueLock, 100);
                    if (_isClosing)
                        return;
                    // High-priority jobs always go first, and normal jobs run only when none is
                    // waiting. Each queue is first in, first out.
                    job = _highPriorityQueue.Count > 0 ? _highPriorityQueue.Dequeue() : _normalPriorityQueue.Dequeue();
                }

                try
                {
                    job();
                }
                catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is InvalidOperationException)
                {
                    // Timeouts, port I/O errors and a closed port count as a lost reader. During
                    // Close the thread simply ends. Otherwise every pending job is dropped and
                    // ConnectionLost is raised.
                    if (_isClosing)
                        return;
                    lock (_queueLock)
                    {
                        _highPriorityQueue.Clear();
                        _normalPriorityQueue.Clear();
                    }
                    AddLogEntry(LogEntryType.Warning, "Connection lost: " + ex.Message);
                    Raise(ConnectionLost, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    // Any other error, such as a busy reader refusing a command or a reply that
                    // does not parse, is only logged, and the next job runs.
                    AddLogEntry(LogEntryType.Error, ex.Message);
                }
            }
        }

        #endregion

        #region Unit commands

        /// <summary>
        /// Maps a queued command to its reader commands. Moves and calibration run as operation
        /// blocks, so listeners see when they start and finish.
        /// </summary>
        private void ExecuteUnitCommand(bool ensureMessageDelivery, InternalUnitCommands internalCommand)
        {
            switch (internalCommand)
            {
                case InternalUnitCommands.ConnectionAttempt:
                    PerformConnectionAttempt();
                    break;
                case InternalUnitCommands.Calibration:
                    // The number is the estimated duration in milliseconds that the block events
                    // report.
                    PerformOperationBlock(OperationBlockType.Calibration, 20000, () => Calibrate(ensureMessageDelivery));
                    break;
                case InternalUnitCommands.PlateTransportInit:
                    PerformOperationBlock(OperationBlockType.PlateTransportInit, 10000, () => SendCommand(ensureMessageDelivery, "YI", MovementReplyTimeout_ms));
                    break;
                case InternalUnitCommands.PlateOut:
                    PerformOperationBlock(OperationBlockType.PlateOut, 4000, () => SendCommand(ensureMessageDelivery, "OD", MovementReplyTimeout_ms));
                    break;
                case InternalUnitCommands.PlateIn:
                    PerformOperationBlock(OperationBlockType.PlateIn, 4000, () => SendCommand(ensureMessageDelivery, "ID", MovementReplyTimeout_ms));
                    break;
                case InternalUnitCommands.RequestPlatePosition:
                    RequestPlatePosition(ensureMessageDelivery);
                    break;
                case InternalUnitCommands.RequestFirmWareVersion:
                    RequestFirmwareVersion(ensureMessageDelivery);
                    break;
                case InternalUnitCommands.RequestSerialNumber:
                    StoreSerialNumber(SendCommand(ensureMessageDelivery, "RS", DefaultReplyTimeout_ms));
                    break;
                default:
                    // The slot is the offset from the first member of the range plus one, so the
                    // six members must be declared in slot order; the third member sends "EL3".
                    if (internalCommand >= InternalUnitCommands.EjectLightCylinder_1 && internalCommand <= InternalUnitCommands.EjectLightCylinder_6)
                        SendCommand(ensureMessageDelivery, "EL" + (internalCommand - InternalUnitCommands.EjectLightCylinder_1 + 1), MovementReplyTimeout_ms);
                    else if (internalCommand >= InternalUnitCommands.LoadLightCylinderInformation_1 && internalCommand <= InternalUnitCommands.LoadLightCylinderInformation_6)
                    {
                        // The event is raised after that slot's entry in SettingsRef is replaced,
                        // so handlers read the new values.
                        RequestLightCylinder(ensureMessageDelivery, internalCommand - InternalUnitCommands.LoadLightCylinderInformation_1 + 1);
                        Raise(LightCylinderChanged, EventArgs.Empty);
                    }
                    break;
            }
        }

        /// <summary>
        /// Raises OperationBlockStarted and OperationBlockFinished around the action; afterwards the
        /// plate position is read again.
        /// </summary>
        private void PerformOperationBlock(OperationBlockType type, int estimatedDuration_ms, Action action)
        {
            // Finished is raised in finally, so it pairs with Started even when the action throws.
            // The plate position is read again only after the action succeeds, and always with
            // guaranteed delivery.
            Raise(OperationBlockStarted, new OperationBlockEventArgs(type, estimatedDuration_ms));
            try
            {
                action();
                RequestPlatePosition(true);
            }
            finally
            {
                Raise(OperationBlockFinished, new OperationBlockEventArgs(type, estimatedDuration_ms));
            }
        }

        private void Calibrate(bool ensureMessageDelivery)
        {
            SendCommand(ensureMessageDelivery, "PI", MovementReplyTimeout_ms);
            // The flag is cleared only once PI has been answered; a timeout or a busy failure
            // leaves it set.
            SettingsRef.IsCalibrationNeeded = false;
        }

        /// <summary>
        /// Retries RS every second until the reader answers, raising ConnectionAttemptWarning after
        /// each silent try. It then reads the serial number, firmware, all six light cylinders and
        /// the plate position inside one ConnectionAttempt block.
        /// </summary>
        private void PerformConnectionAttempt()
        {
            Raise(OperationBlockStarted, new OperationBlockEventArgs(OperationBlockType.ConnectionAttempt, -1));
            try
            {
                string reply = null;
                while (reply == null)
                {
                    try
                    {
                        reply = SendCommand(true, "RS", ConnectionAttemptReplyTimeout_ms);
                    }
                    catch (TimeoutException)
                    {
                        // Close ends this otherwise endless retry: the rethrown timeout reaches
                        // WorkerLoop, which returns because _isClosing is set.
                        if (_isClosing)
                            throw;
                        Raise(ConnectionAttemptWarning, EventArgs.Empty);
                    }
                }
                StoreSerialNumber(reply);
                RequestFirmwareVersion(true);
                // A single LightCylinderChanged covers all six slots.
                for (int slot = 1; slot <= 6; slot++)
                    RequestLightCylinder(true, slot);
                Raise(LightCylinderChanged, EventArgs.Empty);
                RequestPlatePosition(true);
            }
            finally
            {
                Raise(OperationBlockFinished, new OperationBlockEventArgs(OperationBlockType.ConnectionAttempt, -1));
            }

            // These run after the connection block has finished, each as its own block: plate
            // transport init first, then calibration reported as Calibration_silent.
            if (SettingsRef.AutoYI)
                ExecuteUnitCommand(true, InternalUnitCommands.PlateTransportInit);
            if (SettingsRef.AutoPI)
                PerformOperationBlock(OperationBlockType.Calibration_silent, 20000, () => Calibrate(true));
        }

        private void StoreSerialNumber(string reply)
        {
            // The reply still ends in CR, so the four characters before it are taken: "RS:1234"
            // plus CR stores "1234". A reply shorter than 5 characters throws.
            serialNumber = reply.Substring(reply.Length - 5, 4);
            SettingsRef.Instrument = serialNumber;
        }

        private void RequestFirmwareVersion(bool ensureMessageDelivery)
        {
            // When there is no ':', IndexOf returns -1, so the whole trimmed reply is stored.
            string reply = SendCommand(ensureMessageDelivery, "RF", DefaultReplyTimeout_ms).TrimEnd('\r');
            SettingsRef.Firmware = reply.Substring(reply.IndexOf(':') + 1);
        }

        private void RequestLightCylinder(bool ensureMessageDelivery, int slot)
        {
            string reply = SendCommand(ensureMessageDelivery, "RLsf" + slot, DefaultReplyTimeout_ms);
            // For "RLsf2:1234:560", characters 6 to 9 are the serial and 11 to 13 the wavelength.
            // A non-numeric field throws FormatException, which the worker only logs.
            SettingsRef.LightCylinders[slot - 1] = new Settings.LightCylinder()
            {
                serialnumber = Convert.ToInt32(reply.Substring(6, 4)),
                wavelength = Convert.ToInt32(reply.Substring(11, 3))
            };
        }

        private void RequestPlatePosition(bool ensureMessageDelivery)
        {
            string reply = SendCommand(ensureMessageDelivery, "RP", DefaultReplyTimeout_ms);
            // Anything other than In or Out, "RP:U" included, counts as Unknown. The event is
            // raised on every read, whether the position changed or not.
            if (reply.Contains("RP:I"))
                SettingsRef.PlatePosition = PlateTransportPosition.In;
            else if (reply.Contains("RP:O"))
                SettingsRef.PlatePosition = PlateTransportPosition.Out;
            else
                SettingsRef.PlatePosition = PlateTransportPosition.Unknown;
            Raise(PlatePositionChanged, new PlatePositionChangedEventArgs(SettingsRef.PlatePosition));
        }

        #endregion

        #region Measurement

        /// <summary>
        /// Makes sure the plate is in and shakes it if the settings ask. It measures at the
        /// measurement filter and, if set, subtracts the reference filter. It then builds and
        /// evaluates a Measurement and raises NewMeasurement.
        /// </summary>
        private void ExecuteMeasurement(bool ensureMessageDelivery, Method method)
        {
            OperationBlockType blockType = method == null ? OperationBlockType.Measurement_default : OperationBlockType.Measurement_method;
            Raise(OperationBlockStarted, new OperationBlockEventArgs(blockType, -1));
            try
            {
                if (method == null)
                    method = new Method(SettingsRef.MeasurementSettingsRef);
                Settings.MeasurementSettings measurementSettings = method.MeasurementSettingsRef;
                // Assigns the current measurement ID from the global settings to the method's
                // settings, replacing the method's own value.
                measurementSettings.MeasurementID = SettingsRef.MeasurementSettingsRef.MeasurementID;

                // read from the reader: the QC windows move the plate without Ledetect96
                RequestPlatePosition(ensureMessageDelivery);
                // The plate is moved in whenever it is not reported In, so an Unknown position
                // also sends ID.
                if (SettingsRef.PlatePosition != PlateTransportPosition.In)
                {
                    SendCommand(ensureMessageDelivery, "ID", MovementReplyTimeout_ms);
                    RequestPlatePosition(ensureMessageDelivery);
                }
                // Shaking is skipped when the mode is None or the time is zero. The timeout grows
                // by the shake time: mode 2 for 30 s sends "SH2:030" and waits up to 60000 + 30000
                // = 90000 ms.
                if (measurementSettings.ShakeModeHandle != Settings.ShakeMode.None && measurementSettings.ShakeTime_secs > 0)
                    SendCommand(ensureMessageDelivery, "SH" + (int)measurementSettings.ShakeModeHandle + ":" + measurementSettings.ShakeTime_secs.ToString("000"),
                                MovementReplyTimeout_ms + measurementSettings.ShakeTime_secs * 1000);

                double[][] readings = MeasurePlate(ensureMessageDelivery, measurementSettings.MeasFilter);
                // A RefFilter of 0 means no reference. Otherwise each well becomes the measurement
                // OD minus the reference OD, for example 0.5000 - 0.0400 = 0.4600.
                if (measurementSettings.RefFilter != 0)
                {
                    double[][] referenceReadings = MeasurePlate(ensureMessageDelivery, measurementSettings.RefFilter);
                    for (int c = 0; c < 12; c++)
                        for (int r = 0; r < 8; r++)
                            readings[c][r] -= referenceReadings[c][r];
                }

                // The Measurement constructor performs the whole evaluation. If it throws, the
                // worker logs the error and no NewMeasurement is raised, but the finally block
                // still reports the block as finished.
                Measurement measurement = new Measurement(method, readings);
                measurement.User = Environment.UserName;
                measurement.Readerserial = SettingsRef.Instrument;
                Raise(NewMeasurement, new MeasurementEventArgs() { MeasurementRef = measurement });
            }
            finally
            {
                Raise(OperationBlockFinished, new OperationBlockEventArgs(blockType, -1));
            }
        }

        /// <summary>
        /// Measures the plate at the wavelength and returns its ODs as [column][row].
        /// </summary>
        private double[][] MeasurePlate(bool ensureMessageDelivery, int wavelength)
        {
            // MN is answered before RN is sent, so RN returns this wavelength's values.
            SendCommand(ensureMessageDelivery, "MNaf" + wavelength, MovementReplyTimeout_ms);
            string reply = SendCommand(ensureMessageDelivery, "RN", DefaultReplyTimeout_ms);

            double[][] readings = new double[12][];
            for (int c = 0; c < 12; c++)
            {
                readings[c] = new double[8];
                for (int r = 0; r < 8; r++)
                    readings[c][r] = Convert.ToInt32(reply.Substring(21 + 6 * r + 54 * c, 5)) / 10000.0;
            }
            return readings;
        }

        #endregion

        #region Port communication

        /// <summary>
        /// Sends the command to the connected reader and returns its reply. A reply containing "RY"
        /// sends it again: until it is answered otherwise with ensureMessageDelivery, once at most
        /// without.
        /// </summary>
        private string SendCommand(bool ensureMessageDelivery, string command, int timeout_ms)
        {
            int busyReplies = 0;
            while (true)
            {
                // Both directions are logged, so every resend shows in the log. With
                // ensureMessageDelivery, a reader that stays busy keeps this loop going, and only
                // a timeout on some try ends it.
                AddLogEntry(LogEntryType.ControlCommand, "-> " + command);
                string reply = Transceive(_serialPort_unit, command, timeout_ms);
                AddLogEntry(LogEntryType.ControlCommand, "<- " + reply);
                if (!reply.Contains("RY"))
                    return reply;

                busyReplies++;
                if (!ensureMessageDelivery && busyReplies > 1)
                    throw new Exception("The reader did not accept the command " + command + ": it is busy.");
            }
        }

        /// <summary>
        /// Writes the command with a CR and polls the reply until CR; throws TimeoutException when
        /// none comes in time or the reader is closing.
        /// </summary>
        private string Transceive(SerialPort serialPort, string command, int timeout_ms)
        {
            // Stale bytes from an earlier, late reply are discarded so they are not taken as this
            // command's answer.
            serialPort.DiscardInBuffer();
            serialPort.Write(command + "\r");
            string reply = "";
            // The deadline counts from the write across all partial reads, and the 10 ms sleep
            // keeps the polling from spinning.
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout_ms);
            while (!reply.Contains("\r"))
            {
                // _isClosing aborts only on the unit's port, so scans of other ports in
                // GetCurrentlyConnectedLedetect96s do not react to Close.
                if (DateTime.Now > deadline || (_isClosing && serialPort == _serialPort_unit))
                    throw new TimeoutException("The reader did not answer " + command + ".");
                Thread.Sleep(10);
                reply += serialPort.ReadExisting();
            }
            // Keeps everything up to and including the first CR; anything read after it is
            // dropped.
            return reply.Substring(0, reply.IndexOf('\r') + 1);
        }

        private void AddLogEntry(LogEntryType type, string entry)
        {
            Raise(NewLogEntry, new LogEntryEventArgs(type, entry));
        }

        /// <summary>
        /// Takes the event's delegate as it is at the call, and null means there is no subscriber.
        /// BeginInvoke queues the call and returns at once, so handlers run later on the dispatcher
        /// thread and the worker does not wait. DynamicInvoke runs them immediately on this thread.
        /// </summary>
        private void Raise(Delegate handler, EventArgs e)
        {
            if (handler == null)
                return;
            if (DispatcherRef != null)
                DispatcherRef.BeginInvoke(handler, this, e);
            else
                handler.DynamicInvoke(this, e);
        }

        #endregion
    }
}

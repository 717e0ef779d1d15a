/*
 * Runs Ledetect96 end to end against a ReaderStandIn on a serial port and checks the commands it
 * sends, the events it raises and the settings it fills in. The constructor points XDG_CONFIG_HOME
 * at a fresh temporary folder, creates one Ledetect96 and records its events through RaisedEvents
 * as strings such as "Finished:PlateOut" or "Log:ControlCommand:-> OD". Tests wait for a block's
 * Finished event before asserting on settings or events. Dispose clears the static blocking flag,
 * closes the connection and disposes the ReaderStandIn, because static state would otherwise carry
 * over into the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Xunit;

namespace Capture96Classes.Tests
{
    public class Ledetect96Tests : IDisposable
    {
        /// <summary>
        /// Arguments for ReaderStandIn: serial number 4711 and two slots, each given as
        /// slot:serial:wavelength. Slots 3 to 6 are not given, so they keep their default values.
        /// </summary>
        private const string Slots = "--serial 4711 --slot 1:1234:450 --slot 2:1235:620";

        /// <summary>
        /// Not readonly, because Connect creates it; it stays null in tests that never connect, and
        /// Dispose checks for that.
        /// </summary>
        private ReaderStandIn _standIn;
        private readonly Ledetect96 _ledetect96;
        private readonly RaisedEvents _events;

        public Ledetect96Tests()
        {
            // the settings file goes to a folder of the tests' own
            string configHome = Path.Combine(Path.GetTempPath(), "Capture96Tests");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            // Deleting the folder makes each test start from a new Settings, unless a test itself
            // restarts Ledetect96 on the same folder.
            if (Directory.Exists(configHome))
                Directory.Delete(configHome, true);
            _ledetect96 = new Ledetect96();
            _ledetect96.SettingsRef.AutoYI = false; // the tests move the plate themselves
            _events = new RaisedEvents(_ledetect96);
        }

        public void Dispose()
        {
            // This flag is static and outlives the instance, so a test that fails while the flag
            // is set must not block the tests after it.
            Ledetect96.comIsBlockedByCheckplatetest = false;
            _ledetect96.Close();
            if (_standIn != null)
                _standIn.Dispose();
        }

        /// <summary>
        /// Waits for the connection attempt's Finished event, because the tests then read settings
        /// that the attempt fills in.
        /// </summary>
        private void Connect(string arguments = Slots)
        {
            _standIn = new ReaderStandIn(arguments);
            _ledetect96.Connect(_standIn.PortName);
            _events.WaitFor("Finished:ConnectionAttempt");
        }

        [Fact]
        public void ConnectReadsTheReaderInOneConnectionAttemptBlock()
        {
            Connect();

            Assert.True(_ledetect96.IsConnected);
            Assert.Equal("4711", _ledetect96.SettingsRef.Instrument);
            Assert.Equal("4711", Ledetect96.serialNumber);
            Assert.Equal("1.00", _ledetect96.SettingsRef.Firmware);
            Assert.Equal(_standIn.PortName, _ledetect96.SettingsRef.SerialPortName);
            // Slots 1 and 2 take the wavelengths the reader reported, while slots 3 to 6 keep
            // their default wavelength, equal to the slot number.
            Assert.Equal(new[] { 450, 620, 3, 4, 5, 6 }, _ledetect96.SettingsRef.LightCylinders.Select(l => l.wavelength));
            Assert.Equal(1235, _ledetect96.SettingsRef.LightCylinders[1].serialnumber);
            Assert.Equal(PlateTransportPosition.Unknown, _ledetect96.SettingsRef.PlatePosition);
            var blockEvents = _events.All.Where(e => !e.StartsWith("Log:")).ToList();
            // With log events removed, exactly these four events must arrive in this order. The
            // plate position is reported as Unknown rather than left unreported.
            Assert.Equal(new[] { "Started:ConnectionAttempt:-1", "LightCylinderChanged", "PlatePositionChanged:Unknown", "Finished:ConnectionAttempt" }, blockEvents);
            Assert.Contains("Log:ControlCommand:-> RS", _events.All);
        }

        [Fact]
        public void PortThatCannotBeOpenedThrows()
        {
            // Connect is expected to throw at once for a port that cannot be opened, rather than
            // report the failure through events.
            Exception ex = Record.Exception(() => _ledetect96.Connect("/dev/no-such-port"));

            Assert.NotNull(ex);
            Assert.False(string.IsNullOrEmpty(ex.Message));
            Assert.False(_ledetect96.IsConnected);
        }

        [Fact]
        public void AutoInitAndAutoCalibrationFollowTheConnectionAttempt()
        {
            _ledetect96.SettingsRef.AutoYI = new Settings().AutoYI; // on for a first connection
            _ledetect96.SettingsRef.AutoPI = true;
            Connect();

            _events.WaitFor("Finished:Calibration_silent");
            var blocks = _events.All.Where(e => e.StartsWith("Started:")).ToList();
            // The blocks must run one after another in this order, with the plate transport
            // initialised before the silent calibration.
            Assert.Equal(new[] { "Started:ConnectionAttempt:-1", "Started:PlateTransportInit:10000", "Started:Calibration_silent:20000" }, blocks);
            Assert.Equal(PlateTransportPosition.In, _ledetect96.SettingsRef.PlatePosition);
        }

        [Fact]
        public void PlateOutThenInMovesThePlateInTwoBlocks()
        {
            Connect();

            Assert.True(_ledetect96.PerformUnitCommand(false, Priority.normal, InternalUnitCommands.PlateOut));
            _events.WaitFor("Finished:PlateOut");
            Assert.Equal(PlateTransportPosition.Out, _ledetect96.SettingsRef.PlatePosition);
            Assert.True(_ledetect96.PerformUnitCommand(false, Priority.normal, InternalUnitCommands.PlateIn));
            _events.WaitFor("Finished:PlateIn");

            Assert.Equal(PlateTransportPosition.In, _ledetect96.SettingsRef.PlatePosition);
            // Skips everything up to and including the connection's Finished event, so only the
            // two plate blocks remain.
            var afterConnect = _events.All.Where(e => !e.StartsWith("Log:")).SkipWhile(e => e != "Finished:ConnectionAttempt").Skip(1);
            Assert.Equal(new[] { "Started:PlateOut:4000", "PlatePositionChanged:Out", "Finished:PlateOut",
                                 "Started:PlateIn:4000", "PlatePositionChanged:In", "Finished:PlateIn" }, afterConnect);
        }

        [Fact]
        public void CalibrationClearsIsCalibrationNeeded()
        {
            Connect();
            // Set by hand so the test can see the calibration clear it.
            _ledetect96.SettingsRef.IsCalibrationNeeded = true;

            _ledetect96.PerformUnitCommand(false, Priority.high, InternalUnitCommands.Calibration);
            _events.WaitFor("Finished:Calibration");

            Assert.False(_ledetect96.SettingsRef.IsCalibrationNeeded);
            Assert.Contains("Log:ControlCommand:-> PI", _events.All);
        }

        /// <summary>
        /// Writes the plate that ReaderStandIn is given with --plate: for each filter, a wavelength
        /// line followed by 8 rows of 12 values. At 450 a well reads 0.5 + row / 10 + column / 100,
        /// so D8 reads 0.5 + 0.3 + 0.07. At 620 every well reads 0.6.
        /// </summary>
        private static string WritePlateFile()
        {
            string fileName = Path.GetTempFileName();
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                writer.WriteLine("450");
                for (int r = 0; r < 8; r++)
                    writer.WriteLine(string.Join(" ", Enumerable.Range(0, 12).Select(c => (0.5 + r / 10.0 + c / 100.0).ToString(System.Globalization.CultureInfo.InvariantCulture))));
                writer.WriteLine("620");
                for (int r = 0; r < 8; r++)
                    writer.WriteLine(string.Join(" ", Enumerable.Repeat("0.6", 12)));
            }
            return fileName;
        }

        [Fact]
        public void DefaultMeasurementIsMeasurementMinusReference()
        {
            Connect(Slots + " --plate " + WritePlateFile());
            _ledetect96.SettingsRef.MeasurementSettingsRef.MeasFilter = 450;
            _ledetect96.SettingsRef.MeasurementSettingsRef.RefFilter = 620;
            _ledetect96.SettingsRef.MeasurementSettingsRef.ShakeModeHandle = Settings.ShakeMode.Low;
            _ledetect96.SettingsRef.MeasurementSettingsRef.ShakeTime_secs = 2;
            _ledetect96.SettingsRef.MeasurementSettingsRef.MeasurementID = "Plate 12";

            _ledetect96.ProcessMeasurement(true, null);
            _events.WaitFor("Finished:Measurement_default");

            Measurement measurement = Assert.Single(_events.Measurements);
            // D8 reads 0.87 at 450, minus 0.6 at 620.
            Assert.Equal(0.5 + 0.3 + 0.07 - 0.6, measurement.MeasurementFieldMatrix[7][3].Value_combined, 9);
            Assert.Equal(-0.1, measurement.MeasurementFieldMatrix[0][0].Value_combined, 9);
            Assert.Equal("Plate 12", measurement.MethodRef.MeasurementSettingsRef.MeasurementID);
            Assert.Equal("4711", measurement.Readerserial);
            Assert.Equal(PlateTransportPosition.In, _ledetect96.SettingsRef.PlatePosition);
            // Shake mode Low with 2 seconds is expected as SH1:002, and the reference filter as
            // its own MNaf620 command.
            Assert.Contains("Log:ControlCommand:-> SH1:002", _events.All);
            Assert.Contains("Log:ControlCommand:-> MNaf620", _events.All);
        }

        [Fact]
        public void MethodMeasurementCarriesTheEvaluatedMethod()
        {
            Connect(Slots + " --plate " + WritePlateFile());
            _ledetect96.SettingsRef.MeasurementSettingsRef.MeasurementID = "Method plate";
            // The method's RefFilter is never set, so it stays 0.
            Method method = TestMethods.CreateMethod(new CurveEquation_LLSR(), 5);
            method.MeasurementSettingsRef.MeasFilter = 450;

            _ledetect96.ProcessMeasurement(true, method);
            _events.WaitFor("Finished:Measurement_method");

            Measurement measurement = Assert.Single(_events.Measurements);
            Assert.Same(method, measurement.MethodRef);
            Assert.Equal("Method plate", method.MeasurementSettingsRef.MeasurementID);
            // the blanks A1 (0.5) and B1 (0.6) average 0.55
            Assert.Equal(0.5 + 0.7 - 0.55, measurement.MeasurementFieldMatrix[0][7].Value_combined, 9);
            Assert.NotEmpty(method.CurveEquationRef.Parameters);
            Assert.IsType<double>(measurement.MeasurementFieldMatrix[0][7].AdditionalInformation);
            // With no reference filter on the method, no measurement at filter 0 may be sent.
            Assert.DoesNotContain("Log:ControlCommand:-> MNaf0", _events.All);
        }

        [Fact]
        public void MeasurementAfterThePlateWasMovedOutBehindItsBackBringsItInFirst()
        {
            Connect(Slots + " --plate " + WritePlateFile());
            _ledetect96.SettingsRef.MeasurementSettingsRef.MeasFilter = 450;
            _ledetect96.PerformUnitCommand(false, Priority.normal, InternalUnitCommands.PlateIn);
            _events.WaitFor("Finished:PlateIn");

            // as the QC windows do: the plate goes out through the port while Ledetect96 is blocked
            Ledetect96.comIsBlockedByCheckplatetest = true;
            // Writes OD straight to the static port and reads until a carriage return ends the
            // reply. Ledetect96 does not see the move, so its PlatePosition still reads In.
            Ledetect96._serialPort_unit.Write("OD\r");
            string reply = "";
            while (!reply.Contains("\r"))
                reply += Ledetect96._serialPort_unit.ReadExisting();
            Ledetect96.comIsBlockedByCheckplatetest = false;
            Assert.Equal(PlateTransportPosition.In, _ledetect96.SettingsRef.PlatePosition);

            _ledetect96.ProcessMeasurement(true, null);
            _events.WaitFor("Finished:Measurement_default");

            var commands = _events.All.SkipWhile(e => e != "Started:Measurement_default:-1").Where(e => e.StartsWith("Log:ControlCommand:->")).ToList();
            // Before measuring, the tests expect Ledetect96 to query the position with RP, send
            // ID, query again, and only then measure at 450.
            Assert.Equal(new[] { "Log:ControlCommand:-> RP", "Log:ControlCommand:-> ID", "Log:ControlCommand:-> RP", "Log:ControlCommand:-> MNaf450" }, commands.Take(4));
            // Fresh settings leave RefFilter at 0, so A1 keeps its 0.5 with nothing taken off.
            Assert.Equal(0.5, Assert.Single(_events.Measurements).MeasurementFieldMatrix[0][0].Value_combined, 9);
        }

        [Fact]
        public void LightCylinderChangeReadsTheSlotAgain()
        {
            Connect();

            _ledetect96.PerformUnitCommand(false, Priority.normal, InternalUnitCommands.EjectLightCylinder_3);
            // Waits for the reader's answer to the eject before changing the slot, so the new
            // cylinder can only be read afterwards.
            _events.WaitFor("Log:ControlCommand:<- EL3");
            // Steers ReaderStandIn to place serial 2222 with wavelength 492 in slot 3.
            _standIn.Steer("slot 3 2222 492");
            _ledetect96.PerformUnitCommand(false, Priority.normal, InternalUnitCommands.LoadLightCylinderInformation_3);
            // Waits for the second LightCylinderChanged event in all, because the first one came
            // from connecting.
            _events.WaitFor("LightCylinderChanged", 2);

            Assert.Contains("Log:ControlCommand:-> EL3", _events.All);
            Assert.Equal(492, _ledetect96.SettingsRef.LightCylinders[2].wavelength);
            Assert.Equal(2222, _ledetect96.SettingsRef.LightCylinders[2].serialnumber);
        }

        [Fact]
        public void UnitCommandsAreRefusedWhenNotConnectedOrWhileBlocked()
        {
            // Refused before any connection exists.
            Assert.False(_ledetect96.PerformUnitCommand(true, Priority.normal, InternalUnitCommands.PlateOut));
            Connect();

            Ledetect96.comIsBlockedByCheckplatetest = true;
            // Refused again while the static flag is set, even though a connection exists.
            Assert.False(_ledetect96.PerformUnitCommand(true, Priority.normal, InternalUnitCommands.PlateOut));
            Ledetect96.comIsBlockedByCheckplatetest = false;
            Assert.True(_ledetect96.PerformUnitCommand(true, Priority.normal, InternalUnitCommands.PlateOut));
        }

        [Fact]
        public void BusyReplyIsSentAgainOnceOrUntilDelivered()
        {
            Connect();

            _standIn.Steer("busy 2");
            _ledetect96.PerformUnitCommand(false, Priority.normal, InternalUnitCommands.PlateOut);
            _events.WaitFor("Finished:PlateOut");
            // With false, the command is sent again only once. Two busy replies use up both tries,
            // an error naming OD is logged, and the plate stays Unknown.
            Assert.Equal(2, _events.All.Count(e => e == "Log:ControlCommand:-> OD"));
            Assert.Contains(_events.All, e => e.StartsWith("Log:Error:") && e.Contains("OD"));
            Assert.Equal(PlateTransportPosition.Unknown, _ledetect96.SettingsRef.PlatePosition);

            _standIn.Steer("busy 3");
            _ledetect96.PerformUnitCommand(true, Priority.normal, InternalUnitCommands.PlateOut);
            _events.WaitFor("Finished:PlateOut", 2);
            // With true, the command is sent until it goes through: three busy replies and a
            // fourth send that succeeds make four more OD sends, six in all.
            Assert.Equal(2 + 4, _events.All.Count(e => e == "Log:ControlCommand:-> OD"));
            Assert.Equal(PlateTransportPosition.Out, _ledetect96.SettingsRef.PlatePosition);
        }

        [Fact]
        public void ConnectionLostWhenTheReaderStopsAnswering()
        {
            Connect();

            // Disposing ReaderStandIn leaves the port without answers. The next command is
            // expected to raise ConnectionLost while IsConnected is left as it was.
            _standIn.Dispose();
            _ledetect96.PerformUnitCommand(false, Priority.normal, InternalUnitCommands.PlateOut);

            _events.WaitFor("ConnectionLost");
            Assert.True(_ledetect96.IsConnected);
        }

        [Fact]
        public void SettingsAreKeptFromOneLedetect96ToTheNext()
        {
            _ledetect96.SettingsRef.Language = "de";
            _ledetect96.SettingsRef.MeasurementSettingsRef.MeasFilter = 492;
            _ledetect96.SettingsRef.LightCylinders[4].wavelength = 340;
            // Close is expected to write the settings, because the next Ledetect96 reads them back
            // from the same folder.
            _ledetect96.Close();

            Settings settings = new Ledetect96().SettingsRef;

            Assert.Equal("de", settings.Language);
            Assert.Equal(492, settings.MeasurementSettingsRef.MeasFilter);
            Assert.Equal(6, settings.LightCylinders.Length);
            Assert.Equal(340, settings.LightCylinders[4].wavelength);
        }

        [Fact]
        public void ScanFindsTheReaderAmongThePorts()
        {
            Connect();
            // Closes the connection first, because the scanning process opens the ports from
            // outside this one.
            _ledetect96.Close();
            string[] ports = SerialPort.GetPortNames();
            Assert.NotEmpty(ports);

            // in a mount namespace of its own, every port reads /dev/null but the first, which is the stand-in
            string mounts = "mount --bind " + _standIn.PortName + " " + ports[0];
            foreach (string port in ports.Skip(1))
                mounts += " && mount --bind /dev/null " + port;
            // CodeBase is a file URI, so LocalPath turns it into a path that mono can run.
            string exe = new Uri(typeof(Program).Assembly.CodeBase).LocalPath;
            // The bind mounts exist only inside the child's own mount namespace, so the ports seen
            // by this process are left as they are.
            Process scan = Process.Start(new ProcessStartInfo("unshare", "-m sh -c \"" + mounts + " && exec mono '" + exe + "'\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            string output = scan.StandardOutput.ReadToEnd();
            scan.WaitForExit();

            // Standard error becomes the failure message, so a failed scan shows why it failed.
            Assert.True(scan.ExitCode == 0, scan.StandardError.ReadToEnd());
            // The program is expected to print only the port it found and the serial number,
            // joined by "=".
            Assert.Equal(ports[0] + "=4711", output.Trim());
        }
    }
}

/*
 * Main window of an instrument-control client: it owns one _ledetect96 worker and turns the
 * worker's events into button states, a progress bar, log lists and measurement windows. The
 * window starts hidden and disabled behind the connection window and becomes usable only after a
 * successful Connect. OperationBlockStarted and OperationBlockFinished bracket every device
 * operation. While _isOperationRunning is set, the plate-position logic leaves the buttons alone;
 * ResetGUIDisabling restores them afterwards. Child windows are kept in fields that their Closed
 * handlers set back to null, and a non-null field means that window already exists. License files
 * are checked against the instrument setting after each connection attempt to decide whether the
 * upgrade button is shown.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using Microsoft.Win32;
using Capture96Classes;
using System.Xml.Serialization;
using System.Text;
using System.Security.Cryptography;

namespace Capture96
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Single method editor, shared by the button here and the buttons in the connection and
        /// settings windows; null when none is open.
        /// </summary>
        private MethodWindow _methodWindow = null;
        
        /// <summary>
        /// Settings window, or null. Its view state switches between Light_View while only the
        /// connection window shows and Normal_View once connected.
        /// </summary>
        private SettingsWindow _settingsWindow = null;
        private ConnectionWindow _connectionWindow = null;
        private ExtendedLogWindow _extendedLogWindow = null;
        /// <summary>
        /// While this is non-null, Measure refuses to start another measurement;
        /// _measurementDialog_Closed and CloseUnshownMeasurementDialog set it back to null.
        /// </summary>
        private MeasurementDialog _measurementDialog = null;
        private QCplateDialog _QCplateDialog = null;
        /// <summary>
        /// Every measurement window opened here, kept so they can all be closed when the main
        /// window closes; each one removes itself on Closed.
        /// </summary>
        private List<MeasurementWindow> _measurementWindowList = null;

        /// <summary>
        /// Rolling log history, capped at 1000 entries, handed to the settings window and replayed
        /// into a newly opened extended log window.
        /// </summary>
        private List<LogEntryEventArgs> _log = null;

        private Ledetect96 _ledetect96 = null;
        /// <summary>
        /// True from OperationBlockStarted to OperationBlockFinished. While it is set,
        /// PlateInOutButtonInitialization changes nothing, so an error or lost connection cannot
        /// re-enable buttons mid-operation.
        /// </summary>
        private bool _isOperationRunning;
        /// <summary>
        /// Set first thing in _mainWindow_Closing so that closing the connection window from there
        /// does not call Close on this window again.
        /// </summary>
        private bool _isMainWindowClosing;

        public MainWindow()
        {
            _log = new List<LogEntryEventArgs>();
            _measurementWindowList = new List<MeasurementWindow>();
 
            // Ledetect96 instance
            _ledetect96 = new Ledetect96();
            // The worker gets the dispatcher of the thread building this window, which is the UI
            // thread. The handlers below touch WPF controls directly, and WPF allows that only on
            // that thread.
            _ledetect96.DispatcherRef = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _ledetect96.NewLogEntry += new Ledetect96.dNewLogEntry(_ledetect96_NewLogEntry);
            _ledetect96.OperationBlockStarted += new Ledetect96.dOperationBlockStarted(_ledetect96_OperationBlockStarted);
            _ledetect96.OperationBlockFinished += new Ledetect96.dOperationBlockFinished(_ledetect96_OperationBlockFinished);
            _ledetect96.NewMeasurement += new Ledetect96.dNewMeasurement(_ledetect96_NewMeasurement);
            _ledetect96.ConnectionLost += new Ledetect96.dConnectionLost(_ledetect96_ConnectionLost);
            _ledetect96.ConnectionAttemptWarning += new Ledetect96.dConnectionAttemptWarning(_ledetect96_ConnectionAttemptWarning);
            _ledetect96.PlatePositionChanged += new Ledetect96.dPlatePositionChanged(_ledetect96_PlatePositionChanged);
            _ledetect96.LightCylinderChanged += new Ledetect96.dLightCylinderChanged(_ledetect96_LightCylinderChanged);

            // The stored language is applied before the connection window and this window's
            // components are created.
            if (_ledetect96.SettingsRef.Language != "")
                App.Instance.SwitchLanguage(_ledetect96.SettingsRef.Language);

            // Called before InitializeComponent, so this window starts disabled and collapsed and
            // the connection window is the first thing the user sees.
            ShowUpConnectionWindow();

            InitializeComponent();

            // These overlays and the progress bar appear only in response to worker events, so
            // they start hidden.
            _border_lostConnectionInfoScreen.Visibility = Visibility.Collapsed;
            _border_connectingInfoScreen.Visibility = Visibility.Collapsed;
            _progressBar_process.Visibility = Visibility.Collapsed;

            _isOperationRunning = false;
            _isMainWindowClosing = false;
        }

        /// <summary>
        /// Hides and disables the main window and brings up the connection window. It is used both
        /// at startup and after Disconnect.
        /// </summary>
        private void ShowUpConnectionWindow()
        {
            IsEnabled = false;
            Visibility = Visibility.Collapsed; // needed for automatic reopen after lost of connection problems

            // The connection window is created once and reused. On later calls it is made visible
            // again, and its COM port list is reloaded because ports may have changed since the
            // last connection.
            if (_connectionWindow == null)
            {
                _connectionWindow = new ConnectionWindow(_ledetect96);
                // The connection window's edit, open and settings buttons are wired to the same
                // handlers as the main window's buttons.
                _connectionWindow._button_editMethod.Click += new RoutedEventHandler(_button_editMethod_Click);
                _connectionWindow._button_openMeasurement.Click += new RoutedEventHandler(_button_openMeasurement_Click);
                _connectionWindow.LedetectConnection += new ConnectionWindow.LedetectConnectionEventHandler(_connectionWindow_LedetectConnection);
                _connectionWindow._button_settings.Click += new RoutedEventHandler(_button_settings_Click);
                _connectionWindow.Closed += new EventHandler(_connectionWindow_Closed);
                // A settings window that is already open is switched to the reduced view while no
                // device is connected.
                if (_settingsWindow != null)
                    _settingsWindow.SettingsViewStateHandle = SettingsViewState.Light_View;
                _connectionWindow.Show();
            }
            else
            {
                _connectionWindow.Visibility = Visibility.Visible;
                _connectionWindow.Focus();
                _connectionWindow.LoadCOMPortNames();
                if (_settingsWindow != null)
                    _settingsWindow.SettingsViewStateHandle = SettingsViewState.Light_View;
            }
        }

        private void _connectionWindow_LedetectConnection(Object sender, LedetectConnectionEventArgs e)
        {
            try
            {
                // Connect may throw, for example on a bad port. The catch then shows the message
                // and the main window stays hidden behind the connection window.
                _ledetect96.Connect(e.PortName);
                _connectionWindow.Hide(); // to set focus on main window - otherwise messagebox would be opened as owned by connection window -> error because of disable of 96 Capture GUI

                IsEnabled = true;
                Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, FindResource("messageBoxCaption_error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        private void _connectionWindow_Closed(Object sender, EventArgs e)
        {
            // During _mainWindow_Closing this window is itself closed from there, and WPF throws
            // when Close is called on a window that is already closing.
            if (!_isMainWindowClosing) // if otherwise Close() is not working when closed from X-Button
                Close();
        }
        
        // handler for events raised by serial port worker
        private void _ledetect96_NewLogEntry(Object sender, LogEntryEventArgs e)
        {
            // Every entry is added to _log and forwarded to any open log views before the cap is
            // applied. Error entries can also raise a message box, depending on
            // ShowMeassageBoxOnError.
            _log.Add(e);
            if (e.Type == LogEntryType.Error)
            {
                if(_ledetect96.SettingsRef.ShowMeassageBoxOnError)
                    MessageBox.Show(e.Entry, FindResource("messageBoxCaption_error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            if (_settingsWindow != null)
            { 
                _settingsWindow.AddLogItemToList(LogEntryEventArgs.GetLogEntryItem(e)); // _log is also completely loaded, so there is no problem while opening settings window
            }
            if (_extendedLogWindow != null)
            {
                _extendedLogWindow.AddLogItemToList(LogEntryEventArgs.GetLogEntryItem(e));
            }
            // Trimming after each add keeps _log at 1000 entries: the 1001st add removes the
            // oldest.
            if (_log.Count > 1000)
                _log.RemoveAt(0);
            if (e.Type == LogEntryType.Error)
            {
                // After an error the calibrate button is re-enabled and the progress bar hidden.
                // Plate buttons are restored only if no operation is marked running.
                ResetGUIDisabling();
            }
        }

        /// <summary>
        /// Disables every operation button, then re-enables only the one for the running block and
        /// moves the progress bar onto it by copying that button's margin.
        /// </summary>
        private void _ledetect96_OperationBlockStarted(Object sender, OperationBlockEventArgs e)
        {
            _isOperationRunning = true;

            _button_plateOut.IsEnabled = false;
            _button_plateIn.IsEnabled = false;
            _button_calibrate.IsEnabled = false;
            _button_QCplate.IsEnabled = false;
            _button_measurement_default.IsEnabled = false;
            _button_measurement_method.IsEnabled = false;
            if (_settingsWindow != null)
                _settingsWindow._button_changeLightCylinder.IsEnabled = false;

            switch (e.Type)
            {
                case OperationBlockType.Calibration:
                    _button_calibrate.IsEnabled = true;
                    _progressBar_process.Margin = _button_calibrate.Margin;
                    break;
                case OperationBlockType.Calibration_silent:
                    _button_calibrate.IsEnabled = true;
                    _progressBar_process.Margin = _button_calibrate.Margin;
                    break;
                case OperationBlockType.PlateOut:
                    _button_plateOut.IsEnabled = true;
                    _progressBar_process.Margin = _button_plateOut.Margin;
                    break;
                case OperationBlockType.PlateIn:
                    _button_plateIn.IsEnabled = true;
                    _progressBar_process.Margin = _button_plateIn.Margin;
                    break;
                case OperationBlockType.Measurement_default:
                    _button_measurement_default.IsEnabled = true;
                    _progressBar_process.Margin = _button_measurement_default.Margin;
                    break;
                case OperationBlockType.Measurement_method:
                    _button_measurement_method.IsEnabled = true;
                    _progressBar_process.Margin = _button_measurement_method.Margin;
                    break;
                // A connection attempt has no own button, so the bar sits over the settings button
                // and the connection-attempt button is shown.
                case OperationBlockType.ConnectionAttempt:
                    _progressBar_process.Margin = _button_settings.Margin;
                    _button_connectionAttempt.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
            _progressBar_process.Visibility = Visibility.Visible;
            Duration duration;
            // A negative estimated duration means the time is not known: the bar runs
            // indeterminate and the countdown animation gets zero length. For example, 5000 ms
            // makes the value fall from 100 to 0 over five seconds, drawn right to left.
            if (e.EstimatedDuration_ms < 0)
            {
                _progressBar_process.FlowDirection = FlowDirection.LeftToRight;
                _progressBar_process.IsIndeterminate = true;
                duration = new Duration(TimeSpan.FromMilliseconds(0));
            }
            else
            {
                _progressBar_process.FlowDirection = FlowDirection.RightToLeft;
                _progressBar_process.IsIndeterminate = false;
                duration = new Duration(TimeSpan.FromMilliseconds(e.EstimatedDuration_ms));
            }
            System.Windows.Media.Animation.DoubleAnimation doubleanimation = new System.Windows.Media.Animation.DoubleAnimation(100, 0, duration);
            _progressBar_process.BeginAnimation(ProgressBar.ValueProperty, doubleanimation); 
        }

        /// <summary>
        /// Undoes per-block side effects, then clears _isOperationRunning before ResetGUIDisabling
        /// so the plate buttons can be set from the current position.
        /// </summary>
        private void _ledetect96_OperationBlockFinished(Object sender, OperationBlockEventArgs e)
        {
            switch (e.Type)
            {
                case OperationBlockType.ConnectionAttempt:
                    _border_connectingInfoScreen.Visibility = Visibility.Collapsed;
                    // Normal_View is restored only when the connection window is hidden, which
                    // _connectionWindow_LedetectConnection does after a successful Connect.
                    if (_settingsWindow != null && _connectionWindow.Visibility == Visibility.Hidden)
                        _settingsWindow.SettingsViewStateHandle = SettingsViewState.Normal_View;
                    // The upgrade button is offered only while no license file matches the
                    // configured instrument.
                    if (!CheckLicenseFiles())
                        _button_upgrade.Visibility = Visibility.Visible;
                    else
                        _button_upgrade.Visibility = Visibility.Collapsed;
                    break;
                case OperationBlockType.Calibration:
                    // Calibration completing clears the label set by
                    // _button_changeLightCylinder_Click.
                    _label_calibrationRequired.Visibility = Visibility.Collapsed;
                    break;
                case OperationBlockType.PlateOut:
                    // Measure disables the dialog's measurement button while the plate is being
                    // moved out; it becomes clickable once that move finishes.
                    if (_measurementDialog != null)
                    {
                        _measurementDialog._button_measurement.IsEnabled = true;
                    }
                    break;
                default:
                    break;
            }
            _isOperationRunning = false;
            ResetGUIDisabling();
        }

        /// <summary>
        /// Scans the license folder and all its subfolders for *.license files. It returns true on
        /// the first file whose decrypted text equals SettingsRef.Instrument, and false when the
        /// folder is missing or nothing matches.
        /// </summary>
        private bool CheckLicenseFiles()
        {
            string path = GetLicensePath();
            if (Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path, "*.license", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    if (_ledetect96.SettingsRef.Instrument == DecryptLicenseFile(file))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static string GetLicensePath()
        {
            // The parent of the roaming application data folder is taken. From Windows major
            // version 6 on it is taken once more to reach the user profile folder, to which the
            // Licenses path below is appended.
            string path = Directory.GetParent(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)).FullName;

            // if windows existing with a version later than XP
            if (!(Environment.OSVersion.Version.Major < 6))
            {
                path = Directory.GetParent(path).FullName;
            }

            string dir = path + "\\AppData\\Local\\Capture96\\Licenses";
            return dir;
        }

        /// <summary>
        /// Non-ASCII characters are encoded as '?' by ASCIIEncoding.
        /// </summary>
        private byte[] StringToByteArray(string str)
        {
            ASCIIEncoding enc = new ASCIIEncoding();
            return enc.GetBytes(str);
        }

        /// <summary>
        /// Returns the license text of one file, or an empty string when the file does not exist or
        /// decryption or trimming throws.
        /// </summary>
        private string DecryptLicenseFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                byte[] Key = StringToByteArray("LICENSE_KEY_PLACEHOLDER_32_CHARS");
                byte[] IV = StringToByteArray("IV_PLACEHOLDER16");
                string mystring = "";
                try
                {
                    mystring = DecryptStringFromBytes(File.ReadAllBytes(fileName), Key, IV);
                    // The first 20 characters of the plaintext are dropped and the trailing NULs
                    // left by zero padding are trimmed. Plaintext shorter than 20 characters makes
                    // Substring throw, which the catch turns into an empty result.
                    mystring = mystring.Substring(20).TrimEnd('\0');
                }
                catch (Exception)
                {
                    return "";
                }
                return mystring;
            }
            return "";
        }

        /// <summary>
        /// AES-style Rijndael decryption in CBC mode. The whole decrypted stream is read as text
        /// with StreamReader's default encoding.
        /// </summary>
        private static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("Key");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create a RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;
                rijAlg.Mode = CipherMode.CBC;
                // With zero padding, no padding bytes are removed on decryption, so the plaintext
                // keeps its trailing zero bytes up to the block boundary.
                rijAlg.Padding = PaddingMode.Zeros;
                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }

        private void _ledetect96_NewMeasurement(Object sender, MeasurementEventArgs e)
        {
            // Measurements produced by the device open in a window titled with the localized
            // new-measurement name.
            OpenAndHandleMeasurementWindow(e.MeasurementRef, "");
        }

        private void _ledetect96_ConnectionLost(Object sender, EventArgs e)
        {
            ResetGUIDisabling();
            // The lost-connection overlay is shown only while the worker still reports itself
            // connected.
            if (_ledetect96.IsConnected)
                _border_lostConnectionInfoScreen.Visibility = Visibility.Visible;
        }

        private void _ledetect96_ConnectionAttemptWarning(Object sender, EventArgs e)
        {
            _border_connectingInfoScreen.Visibility = Visibility.Visible;
        }
        
        void _ledetect96_PlatePositionChanged(object sender, PlatePositionChangedEventArgs e)
        {
            PlateInOutButtonInitialization(e.CurrentPlatePosition);
        }

        void _ledetect96_LightCylinderChanged(object sender, EventArgs e)
        {
            if (_settingsWindow != null)
                _settingsWindow.UpdateLightCylinderContent();
        }

        /// <summary>
        /// Returns the controls to their idle state after an operation ends, an error is logged or
        /// the connection is lost.
        /// </summary>
        public void ResetGUIDisabling()
        {
            PlateInOutButtonInitialization(_ledetect96.SettingsRef.PlatePosition);
            _button_calibrate.IsEnabled = true;
            if(_settingsWindow != null)
                _settingsWindow._button_changeLightCylinder.IsEnabled = true;
            _button_connectionAttempt.Visibility = Visibility.Collapsed;
            _progressBar_process.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the plate and measurement buttons from the plate position. An unknown position
        /// disables all of them, and In or Out enables the opposite plate move plus measurements.
        /// It does nothing while an operation is running, so the single button kept active by
        /// OperationBlockStarted stays the only one.
        /// </summary>
        private void PlateInOutButtonInitialization(PlateTransportPosition platePosition)
        {
            if (_isOperationRunning)
                return;
            switch (platePosition)
            {
                case PlateTransportPosition.Unknown:
                    _button_plateOut.IsEnabled = false;
                    _button_plateIn.IsEnabled = false;
                    _button_measurement_default.IsEnabled = false;
                    _button_measurement_method.IsEnabled = false;
                    _button_QCplate.IsEnabled = false;
                    break;
                case PlateTransportPosition.Out:
                    _button_plateOut.IsEnabled = false;
                    _button_plateIn.IsEnabled = true;
                    _button_measurement_default.IsEnabled = true;
                    _button_measurement_method.IsEnabled = true;
                    _button_QCplate.IsEnabled = true;
                    break;
                case PlateTransportPosition.In:
                    _button_plateOut.IsEnabled = true;
                    _button_plateIn.IsEnabled = false;
                    _button_measurement_default.IsEnabled = true;
                    _button_measurement_method.IsEnabled = true;
                    _button_QCplate.IsEnabled = true;
                    break;
                default:
                    break;
            } 
        }

        /// <summary>
        /// Opens each selected measurement file through the crypto deserializer. A file that throws
        /// stops the loop, so the files after it are not opened, and the message is shown.
        /// </summary>
        private void _button_openMeasurement_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = FindResource("measurementFilter").ToString();
            dialog.Multiselect = true;
            dialog.InitialDirectory = Ledetect96.GetMeasurementsDefaultDirectoryPath("");
            if (dialog.ShowDialog() == true)
            { 
                try
                {
                    foreach(string path in dialog.FileNames)
                        OpenAndHandleMeasurementWindow((Measurement)Serializer.DeserializeObjectFromCryptoFile(path, typeof(Measurement)), path);          
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies the chosen license files into the license folder, creating it if needed.
        /// Overwrite is false, so a file with a name already present throws, the catch skips it,
        /// and the information message appears either way.
        /// </summary>
        private void _button_upgrade_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "License-Files (*.license)|*.license";
            if (dialog.ShowDialog() == true)
            {
                string path = GetLicensePath();
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                foreach (string file in dialog.FileNames)
                {
                    try
                    {
                        File.Copy(file, path + "\\" + System.IO.Path.GetFileName(file), false);
                    }
                    catch (Exception)
                    {
                    }
                }
                MessageBox.Show(FindResource("information1").ToString(), FindResource("information").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void _button_plateOut_Click(object sender, RoutedEventArgs e)
        {
            _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal, 
                                           internalCommand: InternalUnitCommands.PlateOut);
        }

        private void _button_plateIn_Click(object sender, RoutedEventArgs e)
        {
            _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal, 
                                           internalCommand: InternalUnitCommands.PlateIn);
        }

        private void _button_calibrate_Click(object sender, RoutedEventArgs e)
        {
            _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal, 
                                           internalCommand: InternalUnitCommands.Calibration);
        }

        private void _button_measurement_default_Click(object sender, RoutedEventArgs e)
        {
            // The default measurement runs with no method file; whether its dialog is shown
            // depends on a setting.
            Measure(isDialogEnabled: _ledetect96.SettingsRef.IsDeafultMeasurementDialogEnabled);
        }

        private void _button_measurement_method_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = FindResource("methodFilter").ToString();
            dialog.InitialDirectory = Ledetect96.GetMethodsDefaultDirectoryPath("");
            if (dialog.ShowDialog() != true)
                return;
            
            Measure(isDialogEnabled: _ledetect96.SettingsRef.IsMethodMeasurementDialogEnabled, methodFileName: dialog.FileName, methodSafeFileName: dialog.SafeFileName);
        }

        /// <summary>
        /// Starts a measurement, optionally driven by a method file. Only one measurement dialog
        /// can exist at a time. When the plate is not In, PlateOut is sent first so a plate can be
        /// loaded. For example, with the plate In and the dialog setting off, no dialog appears and
        /// ProcessMeasurement starts at once.
        /// </summary>
        private void Measure(bool isDialogEnabled, string methodFileName = "", string methodSafeFileName = "")
        {
            Method methodLoaded = null;
            if (_measurementDialog != null)
                return;
            // loaded before the dialog exists, so a file that cannot be read leaves no dialog behind
            try
            {
                if (methodFileName != "")
                    methodLoaded = (Method) Serializer.DeserializeObjectFromFile(methodFileName, typeof(Method));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            _measurementDialog = new MeasurementDialog(_ledetect96.SettingsRef);
            _measurementDialog.Closed += new EventHandler(_measurementDialog_Closed);
            _measurementDialog.Owner = this;

            if (methodFileName != "")
            {
                // With a method, the dialog shows the method's settings read-only and its file
                // name without the .meth extension.
                _measurementDialog.DisableValueControls();
                _measurementDialog.UpdateMeasurementSettings(methodLoaded.MeasurementSettingsRef);
                _measurementDialog.Information = "(Method: " + methodSafeFileName.Replace(".meth", "") + ")";
            }

            bool isPlateIn = _ledetect96.SettingsRef.PlatePosition == PlateTransportPosition.In;
            if (!isPlateIn)
            {
                // PlateOut is sent for every position other than In, Unknown included. If the
                // command is refused, the dialog, never shown, is closed and nothing starts.
                if(!_ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.PlateOut))
                {
                    CloseUnshownMeasurementDialog();
                    return;
                }
                // The measurement button stays disabled until OperationBlockFinished for PlateOut
                // enables it.
                _measurementDialog._button_measurement.IsEnabled = false;
            }
            else
            {
                _measurementDialog._button_measurement.IsEnabled = true;
            }
            // The dialog shows where it is enabled, and where the plate must first come out for loading.
            if (isDialogEnabled || !isPlateIn)
            {
                // Cancelling returns without measuring. The dialog's Closed handler has already
                // cleared _measurementDialog.
                if (_measurementDialog.ShowDialog() != true)
                    return;
            }
            else
                CloseUnshownMeasurementDialog();

            if (_settingsWindow != null)
                _settingsWindow.LoadMeasurementSettings_Default();
            // methodLoaded is null for a default measurement.
            _ledetect96.ProcessMeasurement(true, methodLoaded);
        }

        private void _measurementDialog_Closed(Object sender, EventArgs e)
        {
            _measurementDialog = null;
        }

        /// <summary>
        /// A dialog that is not shown is closed and cleared here, or later measurements are refused.
        /// </summary>
        private void CloseUnshownMeasurementDialog()
        {
            _measurementDialog.Close(); // leaves Application.Windows, so the program can still end with its last window
            _measurementDialog = null;
        }

        /// <summary>
        /// Opens the settings window in Normal_View when this window is loaded and visible, in
        /// Light_View when only the connection window is visible, and not at all otherwise. A
        /// second click focuses the existing window.
        /// </summary>
        private void _button_settings_Click(object sender, RoutedEventArgs e)
        {
            if (_settingsWindow == null)
            {
                // _isOperationRunning is passed as it is at this moment, and _log is passed as the
                // same list instance.
                if (this.IsLoaded && Visibility == Visibility.Visible)
                    _settingsWindow = new SettingsWindow(_ledetect96.SettingsRef, _log, _isOperationRunning, SettingsView.General_General, SettingsViewState.Normal_View); 
                else if (_connectionWindow != null && _connectionWindow.Visibility == Visibility.Visible)
                    _settingsWindow = new SettingsWindow(_ledetect96.SettingsRef, _log, _isOperationRunning, SettingsView.General_General, SettingsViewState.Light_View);	
                else
                    return;

                _settingsWindow._button_changeLightCylinder.Click += new RoutedEventHandler(_button_changeLightCylinder_Click);
                _settingsWindow._button_editMethod.Click += new RoutedEventHandler(_button_editMethod_Click);
                _settingsWindow._button_expand.Click += new RoutedEventHandler(_button_expand_Click);
                _settingsWindow.Closed += new EventHandler(_settingsWindow_Closed);
                _settingsWindow.Show();
            }
            else
                _settingsWindow.Focus();
        }

        private void _button_expand_Click(object sender, RoutedEventArgs e)
        {
            // A new extended log window is shown first and then filled from _log, so it starts
            // with at most the last 1000 entries; later entries arrive through
            // _ledetect96_NewLogEntry.
            if (_extendedLogWindow == null)
            {
                _extendedLogWindow = new ExtendedLogWindow();
                _extendedLogWindow.Closed += new EventHandler(_extendedLogWindow_Closed);
                _extendedLogWindow.Show();
                foreach (LogEntryEventArgs logEntry in _log)
                    _extendedLogWindow._listBox_log.Items.Add(LogEntryEventArgs.GetLogEntryItem(logEntry));
            }
            else
            {
                _extendedLogWindow.Visibility = Visibility.Visible;
                _extendedLogWindow.Focus();
            }
        }

        private void _extendedLogWindow_Closed(Object sender, EventArgs e)
        {
            _extendedLogWindow = null;
        }

        private void _settingsWindow_Closed(Object sender, EventArgs e)
        {
            _settingsWindow = null;
        }

        /// <summary>
        /// Closes the device connection, hides every connection-related overlay and label, and
        /// returns to the connection window.
        /// </summary>
        private void _button_disconnect_Click(object sender, RoutedEventArgs e)
        {
            _ledetect96.Close();
            _border_lostConnectionInfoScreen.Visibility = Visibility.Collapsed;
            _border_connectingInfoScreen.Visibility = Visibility.Collapsed;
            _button_upgrade.Visibility = Visibility.Collapsed;
            _label_calibrationRequired.Visibility = Visibility.Collapsed;
            ShowUpConnectionWindow();
        }
        
        /// <summary>
        /// An empty file name marks a measurement without a file and gets the localized
        /// new-measurement title. A window whose constructor throws is not added to the list.
        /// </summary>
        private void OpenAndHandleMeasurementWindow(Measurement measurement, string fileName)
        {
            if (fileName == "")
                fileName = FindResource("newMeasurement").ToString();
            try
            {
                MeasurementWindow measurementWindow = new MeasurementWindow(measurement, fileName);
                _measurementWindowList.Add(measurementWindow);
                measurementWindow.Closed += new EventHandler(measurementWindow_Closed);
                measurementWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void _button_editMethod_Click(object sender, RoutedEventArgs e)
        {
            if (_methodWindow == null)
            {
                _methodWindow = new MethodWindow();
                _methodWindow.Closed += new EventHandler(_methodWindow_Closed);
                _methodWindow.Show();
            }
            else
                _methodWindow.Focus();
        }

        /// <summary>
        /// Each click opens a new modeless dialog; the field keeps only the latest one.
        /// </summary>
        private void _button_QCplate_Click(object sender, RoutedEventArgs e)
        {
            _QCplateDialog = new QCplateDialog( ); 
            _QCplateDialog.Show();
        }

        /// <summary>
        /// Changes the light cylinder selected in the settings window. The selection index 0 to 5
        /// maps to cylinders 1 to 6, and no selection (index -1) gives 0, which returns without
        /// doing anything. The button sits in the settings window, so that window exists when this
        /// runs.
        /// </summary>
        private void _button_changeLightCylinder_Click(object sender, RoutedEventArgs e)
        {
            LccDialog lccDlg = new LccDialog();
            lccDlg.Owner = this;

            bool lcc_access = false;
            switch (_settingsWindow._listBox_lightCylinders.SelectedIndex + 1)
            {
                case 1:
                    // Order matters: the cylinder is ejected, the modal dialog waits while the
                    // user swaps it, and only then is the new cylinder's information loaded.
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.EjectLightCylinder_1);
                    lccDlg.ShowDialog();
                    lcc_access = true;
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.LoadLightCylinderInformation_1);
                    break;
                case 2:
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.EjectLightCylinder_2);
                    lccDlg.ShowDialog();
                    lcc_access = true;
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.LoadLightCylinderInformation_2);
                    break;
                case 3:
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.EjectLightCylinder_3);
                    lccDlg.ShowDialog();
                    lcc_access = true;
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.LoadLightCylinderInformation_3);
                    break;
                case 4:
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.EjectLightCylinder_4);
                    lccDlg.ShowDialog();
                    lcc_access = true;
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.LoadLightCylinderInformation_4);
                    break;
                case 5:
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.EjectLightCylinder_5);
                    lccDlg.ShowDialog();
                    lcc_access = true;
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.LoadLightCylinderInformation_5);
                    break;
                case 6:
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.EjectLightCylinder_6);
                    lccDlg.ShowDialog();
                    lcc_access = true;
                    _ledetect96.PerformUnitCommand(ensureMessageDelivery: false, priority: Priority.normal,
                                                   internalCommand: InternalUnitCommands.LoadLightCylinderInformation_6);
                    break;
                default:
                    return;
            }

            // Any cylinder change marks calibration as needed and shows the calibration label
            // until a calibration block finishes.
            if (lcc_access)
            {
                _ledetect96.SettingsRef.IsCalibrationNeeded = true;
                _label_calibrationRequired.Visibility = Visibility.Visible;
            }
        }

        private void measurementWindow_Closed(Object sender, EventArgs e)
        {
            _measurementWindowList.Remove((MeasurementWindow)sender);
        }

        private void _methodWindow_Closed(Object sender, EventArgs e)
        {
            _methodWindow = null;
        }

        /// <summary>
        /// Sets the closing flag, then closes every child window, and closes the device connection
        /// last.
        /// </summary>
        private void _mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) 
        {
            _isMainWindowClosing = true;
            
            if(_methodWindow != null)
                _methodWindow.Close();
            if(_connectionWindow != null)
                _connectionWindow.Close();
            if(_settingsWindow != null)
                _settingsWindow.Close(); 
            if (_extendedLogWindow != null)
            {
                _extendedLogWindow.ShouldClose = true;
                _extendedLogWindow.Close();
            }
            // Closing a window removes it from the list (measurementWindow_Closed), so close from a copy.
            _measurementWindowList.ToList().ForEach(mw => mw.Close());
            // The measurement windows' Closed handlers have already emptied the list; the list is
            // cleared again here.
            _measurementWindowList.Clear();

            _ledetect96.Close();
        }
    }
}

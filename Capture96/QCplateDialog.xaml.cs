/*
 * Runs a check-plate test on the instrument over the shared serial port. Construction takes the
 * port, sets the shared flag that blocks the port for this test and sends "OD"; a reply containing
 * "OD" enables the start button. Start reads the wavelengths of six light cylinders and goes on
 * only if one is 450 nm. It then asks for a .checkplate nominals file, decrypts it, closes this
 * dialog and opens a QCplateResults window with the text. Load does the same with a .QCtest file.
 * The close button and a missing 450 nm filter clear the blocking flag.
 */
using System;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using System.IO;
using System.Threading;
using System.Windows.Interop;
using System.Timers;
using System.IO.Ports;

using System.Security;
using System.Security.Cryptography;

namespace Capture96
{
    public partial class QCplateDialog : Window  
    {
        private delegate void NoArgDelegate();
        
        /// <summary>
        /// Invokes empty delegates synchronously at ApplicationIdle and Background priority, so the
        /// call returns only after the dispatchers have processed queued work of higher priority,
        /// such as layout and rendering.
        /// </summary>
        public static void refresh(DependencyObject obj)
        {
            obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new NoArgDelegate(delegate {  })); Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }) );
        }

        private SerialPort serialPort;
        private QCplateResults _QCplateResults;
        /// <summary>
        /// Wavelengths read from the six light cylinder slots, one per RLsf1 to RLsf6 command.
        /// </summary>
        int[]LCs = new int[6];
        /// <summary>
        /// Starts true and becomes false only when readOutLCs finds a 450 nm filter. The start
        /// handler opens the nominals file dialog only while it is false.
        /// </summary>
        bool stopCheckingFor450andNominals = true;
        /// <summary>
        /// Static, so the last decrypted file text is shared by every instance of this dialog.
        /// </summary>
        private static string nominalsFromFile=null;

        public QCplateDialog()
        {
			this.InitializeComponent();
            this.serialPort = Capture96Classes.Ledetect96._serialPort_unit;
            _QC_plate_pic.Visibility = System.Windows.Visibility.Visible;
            Capture96Classes.Ledetect96.comIsBlockedByCheckplatetest = true;
            // sendCommand blocks the UI thread until a CR arrives or a minute passes, so the
            // window may not respond while it waits.
            sendCommand("OD");

        }

        private void _button_QCClick(object sender, RoutedEventArgs e)
        {
            readOutLCs();
            if (!stopCheckingFor450andNominals)
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "Nominals-data (*.checkplate)|*.checkplate";
                Nullable<bool> result = openFileDialog.ShowDialog();
                // Cancelling resets the flag, so the next start must find the 450 nm filter again
                // before a file is asked for.
                if (!(bool)result)
                {
                    stopCheckingFor450andNominals = true;
                }
                else
                {
                    StreamReader tr = new StreamReader(openFileDialog.FileName);
                    string encryptedString = tr.ReadToEnd();
                    tr.Close();
                    encryptedString = Decrypt(encryptedString);
                    nominalsFromFile = encryptedString;
                    this.Close();
                    // The two-argument constructor also receives the nominals file path; the load
                    // handler passes only the text.
                    _QCplateResults = new QCplateResults(nominalsFromFile, openFileDialog.FileName);
                    _QCplateResults.Show();
                }
            }
               
        }

        private void _button_QCloadClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "QCtest (*.QCtest)|*.QCtest";
            Nullable<bool> result = openFileDialog.ShowDialog();
            if ((bool)result)
            {
                StreamReader tr = new StreamReader(openFileDialog.FileName);
                string encryptedString = tr.ReadToEnd();
                tr.Close();
                encryptedString = Decrypt(encryptedString);
                nominalsFromFile = encryptedString;
                this.Close();
                _QCplateResults = new QCplateResults(nominalsFromFile);
                _QCplateResults.Show();
            }           
        }

        public static string Decrypt(string cipherText)
        {
            string passPhrase = "PLACEHOLDER_PASSWORD";
            // Restores plus signs that were turned into spaces, since a space is not valid Base64
            // and FromBase64String would throw.
            cipherText = cipherText.Replace(" ", "+");
            byte[] initVectorBytes = new byte[13]; // the salt of QCplateResults.Encrypt
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                // Key and IV both come from the pass phrase and this salt through PBKDF2, so
                // decryption works only with the same phrase, salt and iteration count used for
                // encryption.
                var key = new Rfc2898DeriveBytes(passPhrase, initVectorBytes);
                // The key takes the first KeySize/8 bytes and the IV the next BlockSize/8 bytes of
                // the same derived stream, e.g. 32 and then 16 bytes with the default AES-256.
                aes.Key = key.GetBytes(aes.KeySize / 8);
                aes.IV = key.GetBytes(aes.BlockSize / 8);
                using (MemoryStream encryptStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(encryptStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(cipherTextBytes, 0, cipherTextBytes.Length);
                        // Closing the CryptoStream decrypts the final block and strips its padding
                        // before the buffer is read, so a wrong key or damaged input usually
                        // throws here.
                        cryptoStream.Close();
                    }
                    // The plaintext is read as UTF-16, so the encrypting side must have encoded
                    // its text with Encoding.Unicode.
                    cipherText = Encoding.Unicode.GetString(encryptStream.ToArray());
                }
            }
            return cipherText;
        }

        //načtení aktuálních hodnot LC, při nalezení filtru 450nm povolí pokračování testu
        private void readOutLCs()
        {
            for (int i = 0; i < 6; i++)
            {
                // The wavelength must be the three characters starting at index 11 of the reply. A
                // shorter reply throws ArgumentOutOfRangeException, and non-digits make
                // Convert.ToInt32 throw FormatException.
                LCs[i] = Convert.ToInt32(sendCommand("RLsf" + (i + 1)).Substring(11, 3));

                // Once any slot reads 450, the flag stays false for the rest of the loop.
                if (LCs[i] == 450)
                    stopCheckingFor450andNominals = false;
            }
            if (stopCheckingFor450andNominals)
            {
                MessageBox.Show("No Filter 450nm found.\r A 450nm plugin is required for LEDetect check.");
                Capture96Classes.Ledetect96.comIsBlockedByCheckplatetest = false;
                // Closing here still returns to _button_QCClick, which then skips the file dialog
                // because the flag is still true.
                this.Close();
            }
                
        }

        private void _button_QCclose_Click(object sender, RoutedEventArgs e)
        {
            Capture96Classes.Ledetect96.comIsBlockedByCheckplatetest = false;
            this.Close();
        }

        /// <summary>
        /// Sends the command with a trailing CR, waits 100 ms, then blocks the calling thread until
        /// the accumulated reply contains a CR, or for a minute at most (as long as a plate movement
        /// may take); then the reply so far is returned.
        /// </summary>
        private string sendCommand(string data)
        {
            serialPort.Write(data+"\r");
            Thread.Sleep(100);
            string reply = "";
            DateTime deadline = DateTime.Now.AddMilliseconds(60000);
            while (!reply.Contains("\r") && DateTime.Now < deadline) { Thread.Sleep(10); reply += serialPort.ReadExisting(); }
            // A reply containing "RY" resends the same command recursively, and each retry gets
            // its own one-minute wait.
            if (reply.Contains("RY")) reply =  sendCommand(data);
            // Any reply containing "OD" enables the start button, not only the reply to the "OD"
            // sent at construction.
            if (reply.Contains("OD")) _button_QCStart.IsEnabled = true;
			return reply;
		}// sendCommand


        /// <summary>
        /// A left-button press anywhere on the window starts dragging it.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e) { if (e.ChangedButton == MouseButton.Left) this.DragMove(); }
	}
}

/*
 * Runs a checkplate QC test on the plate reader over a serial link, or redisplays a saved test,
 * and lets the user print the result or save it as encrypted Base64 text. The two-argument
 * constructor parses nominal values into static arrays and starts a BackgroundWorker. Its DoWork
 * reads the reader's filter list, runs a position test at 450 and then accuracy and precision
 * checks on five repeated reads per filter. Every result line reaches the UI thread through
 * ReportProgress, and bw_ProgressChanged puts it in the list box chosen by the last "step = ..."
 * marker. Device I/O goes through sendCommand, and readings are integers in ten-thousandths of an
 * OD.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO.Ports;
using System.IO;

namespace Capture96
{
    /// <summary>
    /// Interaction logic for QCplateResults.xaml
    /// </summary>
    public partial class QCplateResults : Window
    {
        /// <summary>
        /// Five 8-row by 12-column buffers, one per repeat read, indexed [row, col]; being static,
        /// they are shared by every instance of the window.
        /// </summary>
        static int[,] repeatResults0 = new int[8, 12];
        static int[,] repeatResults1 = new int[8, 12];
        static int[,] repeatResults2 = new int[8, 12];
        static int[,] repeatResults3 = new int[8, 12];
        static int[,] repeatResults4 = new int[8, 12];

        /// <summary>
        /// Six values parsed from device replies by bw_DoWork, then sorted ascending so the
        /// per-filter checks run in numeric order.
        /// </summary>
        int[] LCs = new int[6];
        /// <summary>
        /// Per-row nominal values for each wavelength's four glass levels, filled by
        /// readOutNominals; being static, a new window overwrites those left by an earlier one.
        /// </summary>
        static int[] nominals2OD450 = new int[8];
        static int[] nominals1OD450 = new int[8];
        static int[] nominals06OD450 = new int[8];
        static int[] nominals03OD450 = new int[8];

        static int[] nominals2OD492 = new int[8];
        static int[] nominals1OD492 = new int[8];
        static int[] nominals06OD492 = new int[8];
        static int[] nominals03OD492 = new int[8];

        static int[] nominals2OD620 = new int[8];
        static int[] nominals1OD620 = new int[8];
        static int[] nominals06OD620 = new int[8];
        static int[] nominals03OD620 = new int[8];

        /// <summary>
        /// Filled only when the nominals string reaches this last block; otherwise it keeps its
        /// earlier contents, zeros on first use.
        /// </summary>
        static int[] nominals340 = new int[8];

        /// <summary>
        /// Borrowed from Capture96Classes.Ledetect96._serialPort_unit; this window never opens or
        /// closes it.
        /// </summary>
        private System.IO.Ports.SerialPort serialPort;
        
        /// <summary>
        /// Holds references to the five static buffers, so writing through repeatResults[i] changes
        /// those arrays and loops can address a repeat by index.
        /// </summary>
        private int[][,] repeatResults = new int[][,] { repeatResults0, repeatResults1, repeatResults2, repeatResults3, repeatResults4 };
        /// <summary>
        /// Single buffer that getMeasurmentValues rewrites and returns on every call, so callers
        /// must copy it out before the next read.
        /// </summary>
        private int[,] result = new int[8, 12];

        /// <summary>
        /// Created fresh for each save and closed right after writing.
        /// </summary>
        private static StreamWriter file;

        private System.ComponentModel.BackgroundWorker bw;


        /// <summary>
        /// Current log section, written only in bw_ProgressChanged on the UI thread; it stays null
        /// until the first marker arrives.
        /// </summary>
        private string step;


        /// <summary>
        /// Header fields set by the two-argument constructor; serial also builds the default save
        /// file name, so a window made with the one-argument constructor never has it set.
        /// </summary>
        private static string serial;
        private static string plateID;
        private static DateTime localDate;
        private static string user;

        /// <summary>
        /// getMeasurmentValues sets this true on entry and false before returning; since the
        /// measurement loops call it on the same thread, their spin waits find it already false.
        /// </summary>
        private bool waitingForAnswer = true;

        /// <summary>
        /// Needs plateSerial of at least 15 characters: plateID is the four characters starting 15
        /// from the end, so a 20-character serial gives Substring(5, 4). The display takes four
        /// characters starting five from the end of the "RS" reply; for a reply that ends in the
        /// carriage return, this leaves out the final character.
        /// </summary>
        public QCplateResults(string nominals, string plateSerial)
        {
            InitializeComponent();
            serialPort = Capture96Classes.Ledetect96._serialPort_unit;
            localDate = DateTime.Now;
            serial = sendCommand("RS");
            plateID = plateSerial.Substring(plateSerial.Length - 15, 4);
            user = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            

            _QC_data.Content = "Ledetect96: " + serial.Substring(serial.Length - 5, 4) + " - Checkplate: " + plateID + "\r" + user + " - " + localDate.ToString();
            
            // Print and Save stay disabled until the worker reports "step = finish".
            _button_QCResultsPrint.IsEnabled = false;
            _button_QCResultsSave.IsEnabled = false;

            this.bw = new System.ComponentModel.BackgroundWorker();
            this.bw.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bw_DoWork);
            this.bw.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bw_ProgressChanged);
            this.bw.WorkerSupportsCancellation = true;
            this.bw.WorkerReportsProgress = true;
            // Runs before RunWorkerAsync so the nominal arrays are complete before the worker
            // reads them; a parse failure here throws out of the constructor and the test never
            // starts.
            this.readOutNominals(nominals);
            this.bw.RunWorkerAsync();
            
        }

        /// <summary>
        /// Rebuilds the window from a log in the plain-text layout that _button_QCResultsSave_Click
        /// builds before encryption. Each "€" becomes a line break, so every entry turns into its
        /// own lines. Each section is added as a single list item: the text after "Position" plus
        /// "\r\n" (10 characters), up to one character before "Accuracy". The same is done for
        /// Accuracy and for Precision (11 characters), whose item runs to the end. The header is
        /// everything before "Position". Save is disabled, but Print stays enabled.
        /// </summary>
        public QCplateResults(string nominals)
        {
            InitializeComponent();

            nominals = nominals.Replace("€", "\r\n");
            int pos = nominals.IndexOf("Position");
            int acc = nominals.IndexOf("Accuracy");
            int prec = nominals.IndexOf("Precision");

            _QC_data.Content = nominals.Substring(0, pos);

            _Position_log.Items.Add(nominals.Substring(pos + 10, acc - pos - 11));
            _Accuracy_log.Items.Add(nominals.Substring(acc + 10, prec - acc - 11));
            _Precision_log.Items.Add(nominals.Substring(prec + 11, nominals.Length - (prec + 11)));
            _button_QCResultsSave.IsEnabled = false;
        }
        
        /// <summary>
        /// Reads a fixed-width layout of 13 blocks, each holding 8 records of 18 characters, so
        /// blocks start 144 apart. Each value is the 5 characters at offset 11 of its record. For
        /// example, nominals1OD450[2] comes from 155 + 36 = 191, characters 191 to 195. The blocks
        /// run 450, 492, then 620, each in the order 2, 1, 0.6, 0.3, and then 340. Convert.ToInt16
        /// throws on non-numeric text or on values outside -32768..32767.
        /// </summary>
        private void readOutNominals(string nominals)
        {
            for (int i = 0; i < 8; i++)
            {
                nominals2OD450[i] = Convert.ToInt16(nominals.Substring(11 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals1OD450[i] = Convert.ToInt16(nominals.Substring(155 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals06OD450[i] = Convert.ToInt16(nominals.Substring(299 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals03OD450[i] = Convert.ToInt16(nominals.Substring(443 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals2OD492[i] = Convert.ToInt16(nominals.Substring(587 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals1OD492[i] = Convert.ToInt16(nominals.Substring(731 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals06OD492[i] = Convert.ToInt16(nominals.Substring(875 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals03OD492[i] = Convert.ToInt16(nominals.Substring(1019 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals2OD620[i] = Convert.ToInt16(nominals.Substring(1163 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals1OD620[i] = Convert.ToInt16(nominals.Substring(1307 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals06OD620[i] = Convert.ToInt16(nominals.Substring(1451 + 18 * i, 5));
            }

            for (int i = 0; i < 8; i++)
            {
                nominals03OD620[i] = Convert.ToInt16(nominals.Substring(1595 + 18 * i, 5));
            }

            // Only this last block is guarded, so a string that ends before offset 1739 still
            // loads the twelve blocks before it.
            try
            {
                for (int i = 0; i < 8; i++)
                {
                    nominals340[i] = Convert.ToInt16(nominals.Substring(1739 + 18 * i, 5));
                }
            }
            catch (Exception)
            {

                
            }
        }

        #region BacgroundWorker 

        /// <summary>
        /// Runs on the UI thread, which BackgroundWorker provides for ProgressChanged when it is
        /// created there. A message matching a "step = ..." marker only changes the section; any
        /// other message goes to the list box for the current section. Messages in the startingLog
        /// section, or sent before any marker, are dropped. "step = finish" enables the Close,
        /// Print and Save buttons.
        /// </summary>
        private void bw_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            bool stepChanged = false;
            switch (e.UserState.ToString())
            {
                case "step = startinLog":
                    step = "startingLog";
                    stepChanged = true;
                    break;
                case "step = positionLog":
                    step = "positionLog";
                    stepChanged = true;
                    break;
                case "step = accuracyLog":
                    step = "accuracyLog";
                    stepChanged = true;
                    break;
                case "step = precisionLog":
                    step = "precisionLog";
                    stepChanged = true;
                    break;
                case "step = finish":
                    _button_QCResultsClose.IsEnabled = true;
                    _button_QCResultsPrint.IsEnabled = true;
                    _button_QCResultsSave.IsEnabled = true;
                    stepChanged = true;
                    break;
                default:
                    break;
            }

            if (!stepChanged)
            {
                switch (step)
                {
                    case ("startingLog"):
                        break;
                    case ("positionLog"):
                        _Position_log.Items.Add(e.UserState.ToString());
                        break;
                    case ("accuracyLog"):
                        _Accuracy_log.Items.Add(e.UserState.ToString());
                        break;
                    case ("precisionLog"):
                        
                        _Precision_log.Items.Add(e.UserState.ToString());
                        break;
                }
            }
        }
        
        private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            bw.CancelAsync();
        }
        /// <summary>
        /// Runs on the worker thread, so it never touches controls directly; every UI update goes
        /// through ReportProgress. It reads six values by sending the command with suffixes 1 to 6
        /// and parsing reply characters 11 to 13 as a number. It then sorts them and runs the
        /// position test. Each value of 450, 492 or 620 then gets accuracyAndprecision with its
        /// nominals, 0 to 6 are skipped, and any other value gets mirrorOnly. Finally it sends "OD"
        /// and clears Ledetect96.comIsBlockedByCheckplatetest.
        /// </summary>
        private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;

            for (int i = 0; i < 6; i++)
            {
                LCs[i] = Convert.ToInt32(sendCommand("RLsf" + (i + 1).ToString()).Substring(11, 3));
            }
            // Ascending order puts skipped values 0 to 6 first, and a value that appears twice is
            // tested twice.
            Array.Sort(LCs);

            // Sent before positionTest so its lines land in _Position_log.
            worker.ReportProgress(1, "step = positionLog");
            positionTest(worker);

            foreach (int LC in LCs)
            {
                switch (LC)
                {
                    case 0:
                        break;
                    case 1:
                        break;
                    case 2:
                        break;
                    case 3:
                        break;
                    case 4:
                        break;
                    case 5:
                        break;
                    case 6:
                        break;
                    case 450:
                        accuracyAndprecision(LC, nominals2OD450, nominals1OD450, nominals06OD450, nominals03OD450, worker);
                        break;
                    case 492:
                        accuracyAndprecision(LC, nominals2OD492, nominals1OD492, nominals06OD492, nominals03OD492, worker);
                        break;
                    case 620:
                        accuracyAndprecision(LC, nominals2OD620, nominals1OD620, nominals06OD620, nominals03OD620, worker);
                        break;
                    default:
                        mirrorOnly(LC, worker);
                        break;
                }
            }

            // Sent before the final command so the buttons become usable as soon as all results
            // are listed.
            worker.ReportProgress(1, "step = finish");
            sendCommand("OD");
            Capture96Classes.Ledetect96.comIsBlockedByCheckplatetest = false;
        }
        #endregion

        /// <summary>
        /// Sends "YI", then reads one plate at 450 and compares wells with fixed limits. Some wells
        /// must read at most 100 or 110 (0.010 or 0.011 OD), and others at least 38000 (3.8 OD).
        /// The messages call column index c "row c+1", so res[i, 0] is "row 1". Each group reports
        /// one warning at most: the first failing well in the loops, and the last failing one in
        /// the chess pattern.
        /// </summary>
        private void positionTest(System.ComponentModel.BackgroundWorker worker)
        {
            sendCommand("YI");
            int[,] res = getMeasurmentValues(450);

            #region Row_1 & 12 Test

            bool ok = true;

            // For example, res[3, 0] = 150 stops the loop with "Holes row 1 WARNING -> 0.015 OD".
            for (int i = 0; i < 8; i++)
            {
                if (res[i, 0] > 100)
                {
                    ok = false;
                    worker.ReportProgress(1, "Holes row 1 \t WARNING \r-> " + ((Convert.ToDouble(res[i, 0])) / 10000).ToString("0.000") + " OD");
                    break;
                }
            }
            if (ok)worker.ReportProgress(1, "Holes - row 1 \t OK");
            
            ok = true;
            // Only the two corner wells of the last column are checked, and each can add its own
            // warning, so this group may report twice.
            if (res[0, 11] > 110)
            {
                ok = false;
                worker.ReportProgress(1, "Holes - row 12 \t WARNING\r-> " + ((Convert.ToDouble(res[0, 11])) / 10000).ToString("0.000") + " OD");
            }

            if (res[7, 11] > 110)
            {
                ok = false;
                worker.ReportProgress(1, "Holes - row 12 \t WARNING\r-> " + ((Convert.ToDouble(res[7, 11])) / 10000).ToString("0.000") + " OD");
            }
            if (ok)worker.ReportProgress(1, "Holes - row 12 \t OK");
            #endregion
            #region Chess_Pattern test
            // Column index 1 must read low at even rows and high at odd rows; column index 10 is
            // the reverse, high at even rows and low at odd rows.
            ok = true;
            int errVal = 0;

            if (res[0, 1] > 110)
            {
                ok = false;
                errVal = res[0, 1];
            }
            if (res[1, 1] < 38000)
            {
                ok = false;
                errVal = res[1, 1];
            }
            if (res[2, 1] > 110)
            {
                ok = false;
                errVal = res[2, 1];
            }
            if (res[3, 1] < 38000)
            {
                ok = false;
                errVal = res[3, 1];
            }
            if (res[4, 1] > 110)
            {
                ok = false;
                errVal = res[4, 1];
            }
            if (res[5, 1] < 38000)
            {
                ok = false;
                errVal = res[5, 1];
            }
            if (res[6, 1] > 110)
            {
                ok = false;
                errVal = res[6, 1];
            }
            if (res[7, 1] < 38000)
            {
                ok = false;
                errVal = res[7, 1];
            }
            if (res[0, 10] < 38000)
            {
                ok = false;
                errVal = res[0, 10];
            }
            if (res[1, 10] > 110)
            {
                ok = false;
                errVal = res[1, 10];
            }
            if (res[2, 10] < 38000)
            {
                ok = false;
                errVal = res[2, 10];
            }
            if (res[3, 10] > 110)
            {
                ok = false;
                errVal = res[3, 10];
            }
            if (res[4, 10] < 38000)
            {
                ok = false;
                errVal = res[4, 10];
            }
            if (res[5, 10] > 110)
            {
                ok = false;
                errVal = res[5, 10];
            }
            if (res[6, 10] < 38000)
            {
                ok = false;
                errVal = res[6, 10];
            }
            if (res[7, 10] > 110)
            {
                ok = false;
                errVal = res[7, 10];
            }
            // errVal keeps the last failing check in the order above: if res[1, 1] = 20000 and
            // res[7, 10] = 500 both fail, the message shows 0.050 OD.
            if (!ok)
            {
                worker.ReportProgress(1, "Chess-pattern \t WARNING\r-> " + ((Convert.ToDouble(errVal)) / 10000).ToString("0.000") + " OD");
            }
            else
            {
                worker.ReportProgress(1, "Chess-pattern \t OK");
            }
            #endregion
            #region Row_3
            ok = true;

            // Column index 2, like column index 8 below, must read at least 38000 in every row.
            for (int i = 0; i < 8; i++)
            {
                if (res[i, 2] < 38000)
                {
                    ok = false;
                    worker.ReportProgress(1, "Block - row 3 \t WARNING \r-> " + ((Convert.ToDouble(res[i, 2])) / 10000).ToString("0.000") + " OD");
                    break;
                }
            }
            if (ok)worker.ReportProgress(1, "Block - row 3 \t OK");
            #endregion
            #region Row_9
            ok = true;

            for (int i = 0; i < 8; i++)
            {
                if (res[i, 8] < 38000)
                {
                    ok = false;
                    worker.ReportProgress(1, "Block - row 9 \t WARNING \r-> " + ((Convert.ToDouble(res[i, 8])) / 10000).ToString("0.000") + " OD");
                    break;
                }
            }
            if (ok) worker.ReportProgress(1, "Block - row 9 \t OK");
            #endregion
            #region Row_10
            ok = true;

            // Column index 9 must read at most 110 in every row.
            for (int i = 0; i < 8; i++)
            {
                if (res[i, 9] > 110)
                {
                    ok = false;
                    worker.ReportProgress(1, "Blanks - row 10 \t WARNING \r-> " + ((Convert.ToDouble(res[i, 9])) / 10000).ToString("0.000") + " OD");
                    break;
                }
            }
            if (ok)worker.ReportProgress(1, "Blanks - row 10 \t OK");
            #endregion
        }

        /// <summary>
        /// Takes five reads at wavelength WL, averages them per well, and checks only column index
        /// 3. The accuracy check needs each row's mean within 7800..11000 inclusive (0.780 to 1.100
        /// OD). The precision check needs the CV from calcCv to be at most 0.8%.
        /// </summary>
        private void mirrorOnly(int WL, System.ComponentModel.BackgroundWorker worker)
        {
            bool warnings = false;
            bool resultWarnings = false;

            for(int i = 0; i < 5; i++)
            {
                int[,] tmp = getMeasurmentValues(WL);
                while (this.waitingForAnswer)
                {
                }
                // The copy is needed because tmp is the shared result array; without it, all five
                // repeats would end up holding the last read.
                for (int col = 0; col < 12; col++)
                {
                    for (int row = 0; row < 8; row++)
                    {
                        repeatResults[i][row, col] = tmp[row, col];
                    }
                }
            }
            // The new array starts at zero, so the loop below sums straight into it; five readings
            // fit easily within int range.
            int[,] AverageOfFiveMeasurements = new int[8, 12];

            for (int i = 0; i < 5; i++)
            {
                for (int col = 0; col < 12; col++)
                {
                    for (int row = 0; row < 8; row++)
                    {
                        AverageOfFiveMeasurements[row, col] = AverageOfFiveMeasurements[row, col] + repeatResults[i][row, col];
                    }
                }
            }
            
            for (int col = 0; col < 12; col++)
            {
                for (int row = 0; row < 8; row++)
                {

                    // Integer division truncates toward zero: a sum of 49998 gives 9999, and -7
                    // gives -1.
                    AverageOfFiveMeasurements[row, col] = AverageOfFiveMeasurements[row, col] / 5;
                }
            }

            // Switches the log section so the following lines go to _Accuracy_log, and the marker
            // before the CV loop switches to _Precision_log.
            worker.ReportProgress(1, "step = accuracyLog");

            for (int i = 0; i < 8; i++)
            {
                if (AverageOfFiveMeasurements[i, 3] < 7800 || AverageOfFiveMeasurements[i, 3] > 11000)
                {
                    warnings = true;
                    worker.ReportProgress(1, WL.ToString() + "nm - Mirror \t WARNING\r-> " + ((Convert.ToDouble(AverageOfFiveMeasurements[i, 3])) / 10000).ToString("0.000") + " OD");
                    break;
                }
            }
            if (!warnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - Mirror \t OK");
            }

            worker.ReportProgress(1, "step = precisionLog");

            for (int i = 0; i < 8; i++)
            {
                double cvMirror = calcCv(i, repeatResults, AverageOfFiveMeasurements, 3, worker);
                if (cvMirror > 0.8)
                {
                    resultWarnings = true;
                    worker.ReportProgress(1, WL.ToString() + "nm - Mirror \t WARNING \r-> " + cvMirror.ToString("0.00") + " CV% ");
                    break;
                }
            }
            if (!resultWarnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - Mirror \t OK");
            }
        }

        /// <summary>
        /// Shares the five-read averaging of mirrorOnly, then checks columns 4, 5, 6 and 7,
        /// labelled 2, 1, 0.6 and 0.3 OD, against the row nominals. The tolerances are ±300, ±250,
        /// ±210 and ±180 with inclusive bounds: a nominal of 20000 passes at 20300 and warns at
        /// 20301. For precision, columns 4 to 6 need a CV of at most 0.6%. Column 7 instead needs
        /// each row's largest single-read deviation from the mean to be at most 50 (0.005 OD).
        /// </summary>
        private void accuracyAndprecision(int WL, int[] nominal2OD, int[] nominal1OD, int[] nominal06OD, int[] nominal03OD, System.ComponentModel.BackgroundWorker worker)
        {
            bool warnings = false;
            bool resultWarnings = false;

            // Per-row largest absolute deviation at column 7; it starts at zero, so a row whose
            // reads all equal the mean stays at zero.
            int[] res_max = new int[8];

            for (int i = 0; i < 5; i++)
            {
                int[,] tmp = getMeasurmentValues(WL);
                while (this.waitingForAnswer)
                {
                }
                for (int col = 0; col < 12; col++)
                {
                    for (int row = 0; row < 8; row++)
                    {
                        repeatResults[i][row, col] = tmp[row, col];
                    }
                }
            }

            int[,] AverageOfFiveMeasurements = new int[8, 12];

            for (int i = 0; i < 5; i++)
            {
                for (int col = 0; col < 12; col++)
                {
                    for (int row = 0; row < 8; row++)
                    {
                        AverageOfFiveMeasurements[row, col] = AverageOfFiveMeasurements[row, col] + repeatResults[i][row, col];
                    }
                }
            }
            
            for (int col = 0; col < 12; col++)
            {
                for (int row = 0; row < 8; row++)
                {

                    AverageOfFiveMeasurements[row, col] = AverageOfFiveMeasurements[row, col] / 5;
                }
            }

            #region 2OD
            // 2OD
            worker.ReportProgress(1, "step = accuracyLog");
            warnings = false;
            for (int i = 0; i < 8; i++)
            {
                if (AverageOfFiveMeasurements[i, 4] < nominal2OD[i] - 300 || AverageOfFiveMeasurements[i, 4] > nominal2OD[i] + 300)
                {
                    worker.ReportProgress(1, WL.ToString() + "nm - 2 OD \t WARNING \r-> Nom: " + ((Convert.ToDouble(nominal2OD[i])) / 10000).ToString("0.000") + " Result: " + ((Convert.ToDouble(AverageOfFiveMeasurements[i, 4])) / 10000).ToString("0.000"));
                    warnings = true;
                    break;
                }
            }
            if (!warnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - 2 OD \t OK");
            }
            #endregion
            // 1OD
            warnings = false;
            for (int i = 0; i < 8; i++)
            {
                if (AverageOfFiveMeasurements[i, 5] < nominal1OD[i] - 250 || AverageOfFiveMeasurements[i, 5] > nominal1OD[i] + 250)
                {
                    worker.ReportProgress(1, WL.ToString() + "nm - 1 OD \t WARNING \r-> Nom: " + ((Convert.ToDouble(nominal1OD[i])) / 10000).ToString("0.000") + " Result: " + ((Convert.ToDouble(AverageOfFiveMeasurements[i, 5])) / 10000).ToString("0.000"));
                    warnings = true;
                    break;
                }
            }
            if (!warnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - 1 OD \t OK");
            }
            // 0,6OD
            warnings = false;
            for (int i = 0; i < 8; i++)
            {
                if (AverageOfFiveMeasurements[i, 6] < nominal06OD[i] - 210 || AverageOfFiveMeasurements[i, 6] > nominal06OD[i] + 210)
                {
                    worker.ReportProgress(1, WL.ToString() + "nm - 0.6 OD \t WARNING \r-> Nom: " + ((Convert.ToDouble(nominal06OD[i])) / 10000).ToString("0.000") + " Result: " + ((Convert.ToDouble(AverageOfFiveMeasurements[i, 6])) / 10000).ToString("0.000"));
                    warnings = true;
                    break;
                }
            }
            if (!warnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - 0.6 OD \t OK");
            }
            // 0,3OD
            warnings = false;
            for (int i = 0; i < 8; i++)
            {
                if (AverageOfFiveMeasurements[i, 7] < nominal03OD[i] - 180 || AverageOfFiveMeasurements[i, 7] > nominal03OD[i] + 180)
                {
                    worker.ReportProgress(1, WL.ToString() + "nm - 0.3 OD \t WARNING \r-> Nom: " + ((Convert.ToDouble(nominal03OD[i])) / 10000).ToString("0.000") + " Result: " + ((Convert.ToDouble(AverageOfFiveMeasurements[i, 7])) / 10000).ToString("0.000"));
                    warnings = true;
                    break;
                }
            }
            if (!warnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - 0.3 OD \t OK");
            }
            worker.ReportProgress(1, "step = precisionLog");
            resultWarnings = false;

            // 2OD
            for (int i = 0; i < 8; i++)
            {
                double cv2od = calcCv(i, repeatResults, AverageOfFiveMeasurements, 4, worker);
                if (cv2od > 0.6)
                {
                    resultWarnings = true;
                    worker.ReportProgress(1, WL.ToString() + "nm - 2 OD \t WARNING \r-> " + cv2od.ToString("0.00") + " CV% ");
                    break;
                }
            }
            if (!resultWarnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - 2 OD \t OK");
            }
            // 1OD
            resultWarnings = false;
            for (int i = 0; i < 8; i++)
            {
                double cv1od = calcCv(i, repeatResults, AverageOfFiveMeasurements, 5, worker);
                if (cv1od > 0.6)
                {
                    resultWarnings = true;
                    worker.ReportProgress(1, WL.ToString() + "nm - 1 OD \t WARNING \r-> " + cv1od.ToString("0.00") + " CV% ");
                    break;
                }
            }
            if (!resultWarnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - 1 OD \t OK");
            }
            // 06OD
            resultWarnings = false;
            for (int i = 0; i < 8; i++)
            {
                double cv06od = calcCv(i, repeatResults, AverageOfFiveMeasurements, 6, worker);
                if (cv06od > 0.6)
                {
                    resultWarnings = true;
                    worker.ReportProgress(1, WL.ToString() + "nm - 0.6 OD \t WARNING \r-> " + cv06od.ToString("0.00") + " CV% ");
                    break;
                }
            }
            if (!resultWarnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - 0.6 OD \t OK");
            }
            // 03OD
            resultWarnings = false;
            // For example, reads of 3000, 3010, 2990, 3060 and 2990 have a mean of 3010 and
            // deviations 10, 0, 20, 50, 20. The maximum of 50 is not above the limit, so that row
            // passes.
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (Math.Abs(repeatResults[i][j, 7] - AverageOfFiveMeasurements[j, 7]) > res_max[j])
                    {
                        res_max[j] = Math.Abs(repeatResults[i][j, 7] - AverageOfFiveMeasurements[j, 7]);
                    }
                }
            }
            resultWarnings = false;
            for (int j = 0; j < 8; j++)
            {
                if (res_max[j] > 50)
                {
                    resultWarnings = true;
                    worker.ReportProgress(1, WL.ToString() + "nm - 0.3 OD \t WARNING \r -> " + (Convert.ToDouble(res_max[j]) / 10000).ToString("0.000") + " OD");
                    break;
                }
            }
            if (!resultWarnings)
            {
                worker.ReportProgress(1, WL.ToString() + "nm - 0.3 OD \t OK");
            }
        }
        
        /// <summary>
        /// Returns the coefficient of variation in percent for row i at column glass. It uses the
        /// sample standard deviation (dividing by 4 for five reads) around the truncated integer
        /// mean. For example, 10000, 10010, 9990, 10000, 10000 give squared deviations summing to
        /// 200, 200/4 = 50, an SD of about 7.07 and a CV of 0.0707%. A zero mean gives positive
        /// infinity when the reads differ, or NaN when they are all zero; NaN fails every
        /// greater-than test.
        /// </summary>
        private double calcCv(int i, int[][,] repeatResults, int[,] averageOfFiveMeasurements, int glass, System.ComponentModel.BackgroundWorker worker)
        {
            double standardDeviation = Math.Sqrt((double)1/4 *((Math.Pow((double)repeatResults[0][i, glass] - averageOfFiveMeasurements[i, glass],2))+(Math.Pow((double)repeatResults[1][i, glass] - averageOfFiveMeasurements[i, glass], 2)) + (Math.Pow((double)repeatResults[2][i, glass] - averageOfFiveMeasurements[i, glass], 2)) + (Math.Pow((double)repeatResults[3][i, glass] - averageOfFiveMeasurements[i, glass], 2)) + (Math.Pow((double)repeatResults[4][i, glass] - averageOfFiveMeasurements[i, glass], 2))));
            return (standardDeviation / (double)averageOfFiveMeasurements[i, glass]) * 100;
        }

        /// <summary>
        /// Lays the window out in the printable area less 60 on each axis, offset by 30, and
        /// switches it to dark text on a light background. It hides the buttons and icons, then
        /// prints if the dialog is confirmed. The restore steps below run whether or not printing
        /// happened, and the window is rearranged at the origin afterward.
        /// </summary>
        private void _button_QCResultsPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            Size pageSize = new Size(printDialog.PrintableAreaWidth - 60, printDialog.PrintableAreaHeight - 60);
            this.Measure(pageSize);
            this.Arrange(new Rect(30, 30, pageSize.Width, pageSize.Height));

            BrushConverter bc = new BrushConverter();
            _grid_QCqualitativeResults.Background = Brushes.White;
            _button_QCResultsPrint.Visibility = Visibility.Hidden;
            _button_QCResultsSave.Visibility = Visibility.Hidden;
            _button_QCResultsClose.Visibility = Visibility.Hidden;
            _QC_PrintIcon.Visibility = Visibility.Hidden;
            _QC_SaveIcon.Visibility = Visibility.Hidden;
            _QC_header.Foreground = Brushes.Black;
            _QC_data.Foreground = Brushes.Black;
            _QC_header_position.Foreground = Brushes.Black;
            _QC_header_Accuracy.Foreground = Brushes.Black;
            _QC_header_Precision.Foreground = Brushes.Black;
            _Position_log.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#FFF9F9F9");
            _Accuracy_log.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#FFF9F9F9");
            _Precision_log.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#FFF9F9F9");

            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual(this, "Checkplate QC test");
            }
            
            _QC_header.Foreground = Brushes.White;
            _QC_data.Foreground = Brushes.White;
            _QC_header_Accuracy.Foreground = Brushes.White;
            _QC_header_position.Foreground = Brushes.White;
            _QC_header_Precision.Foreground = Brushes.White;
            _button_QCResultsPrint.Visibility = Visibility.Visible;
            _button_QCResultsSave.Visibility = Visibility.Visible;
            _button_QCResultsClose.Visibility = Visibility.Visible;
            _QC_PrintIcon.Visibility = Visibility.Visible;
            _QC_SaveIcon.Visibility = Visibility.Visible;
            _grid_QCqualitativeResults.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#CC1E1E1E");
            _Position_log.Background = Brushes.White;
            _Accuracy_log.Background = Brushes.White;
            _Precision_log.Background = Brushes.White;
            
            this.Arrange(new Rect(0, 0, pageSize.Width, pageSize.Height));
        }

        /// <summary>
        /// Builds the log in the layout the one-argument constructor parses. That layout is the
        /// header, then each heading on its own line, with every item followed by "\r\n€". The text
        /// is encrypted and then written. The default file name uses the same four serial
        /// characters as the header.
        /// </summary>
        private void _button_QCResultsSave_Click(object sender, RoutedEventArgs e)
        {
            
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = serial.Substring(serial.Length - 5, 4) + ".QCtest";
            saveFileDialog.Filter = FindResource("QCtestFilter").ToString();
            
            if (saveFileDialog.ShowDialog() == true)
            {
                
                // Overwrites any existing file at the chosen path.
                file = new System.IO.StreamWriter(saveFileDialog.FileName);
                string log = "";
                log = log + _QC_data.Content.ToString() + "\r\n";
                log = log + "Position" + "\r\n";
                foreach (var item in _Position_log.Items)
                {
                    log = log + item.ToString() + "\r\n€";
                }
                log = log + "Accuracy" + "\r\n";
                foreach (var item in _Accuracy_log.Items)
                {
                    log = log + item.ToString() + "\r\n€";
                }
                log = log + "Precision" + "\r\n";
                foreach (var item in _Precision_log.Items)
                {
                    log = log + item.ToString() + "\r\n€";
                }
                
                string encryptTxt = Encrypt(log);
                
                file.Write(encryptTxt);
                file.Close();
            }
        }

        /// <summary>
        /// Clears the shared flag so other code can use the serial port again, then closes the
        /// window.
        /// </summary>
        private void _button_QCResultsClose_Click(object sender, RoutedEventArgs e)
        {
            Capture96Classes.Ledetect96.comIsBlockedByCheckplatetest = false;
            this.Close();
        }

        /// <summary>
        /// Sends the measurement command with the wavelength, then reads the full plate with "RN".
        /// The reply holds 12 column blocks of 54 characters, each with 8 six-character fields
        /// starting at offset 21. A field is either "-" followed by four digits or five digits. For
        /// example, row 2 of column 1 starts at 21 + 12 + 54 = 87, and "-0012" becomes -12.
        /// </summary>
        private int[,] getMeasurmentValues(int WL)
        {
            waitingForAnswer = true;
            sendCommand("MNaf" + WL.ToString());
            string res = sendCommand("RN");
            
            for (int col = 0; col < 12; col++)
            {
                for (int row = 0; row < 8; row++)
                {
                    if (res.Substring(21 + 6 * row + 54 * col, 1) == "-")
                    {
                        result[row, col] = Convert.ToInt32(res.Substring(22 + 6 * row + 54 * col, 4)) * -1;
                    }
                    else
                    { 
                        result[row, col] = Convert.ToInt32(res.Substring(21 + 6 * row + 54 * col, 5));
                    }
                }
            }
            waitingForAnswer = false;
            return result;
        }

        /// <summary>
        /// Appends a carriage return to the command, waits 100 ms, then keeps appending
        /// ReadExisting until the text contains a carriage return. The returned text can include
        /// characters past that first carriage return. Any exception makes it return null.
        /// </summary>
        private string sendCommand(string data)
        {
            try
            {
                serialPort.Write(data + "\r");
                System.Threading.Thread.Sleep(100);
                string returnValue = "";
                while (!returnValue.Contains("\r"))
                {
                    returnValue += serialPort.ReadExisting();

                }
                return returnValue;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets a left-button press anywhere on the window drag it.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        /// <summary>
        /// Encodes the text as UTF-16 and encrypts it with AES under a key and IV taken from one
        /// Rfc2898DeriveBytes stream with a fixed salt, then returns it as Base64. The key is the
        /// first 32 derived bytes and the IV the next 16, so equal input always gives equal output.
        /// Reading a saved file needs the same password, salt and derivation order.
        /// </summary>
        public static string Encrypt(string clearText)
        {

            string Password = "PLACEHOLDER_PASSWORD";

            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            using (System.Security.Cryptography.Aes encryptor = System.Security.Cryptography.Aes.Create())
            {
                System.Security.Cryptography.Rfc2898DeriveBytes pdb = new System.Security.Cryptography.Rfc2898DeriveBytes(Password, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, encryptor.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing the CryptoStream writes the final padded block into ms; it must
                        // happen before ms.ToArray, or the output would be cut short.
                        cs.Close();
                    }
                    clearText = Convert.ToBase64String(ms.ToArray());
                }
            }
            return clearText;
        }
    }

}

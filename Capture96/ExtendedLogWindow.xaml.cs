using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;

// This code block adds an extra window that will display debug information.
// Its main function is to allow viewing of details that can only be obtained at runtime.

namespace Capture96 {
    public partial class ExtendedLogWindow : Window {

        /// <summary>
        /// Closing only proceeds when this is true; set it before Close() to really close the
        /// window, otherwise it just hides.
        /// </summary>
        public bool ShouldClose { get; set; }
        public ExtendedLogWindow() {
            ShouldClose = false;
            InitializeComponent();
            this.Closing += ExtendedLogWindow_Closing;    // Assign the closing handler.
        }

        public void AddLogItemToList(Object logEntryItem)
        {
            this._listBox_log.Items.Add(logEntryItem);
            this._listBox_log.ScrollIntoView(logEntryItem);

            // If more than 500 lines in the window, remove the first 
            if (this._listBox_log.Items.Count > 500)
            {
                // Trims after adding, so the list holds at most 500 items, dropping the oldest one
                // per call.
                this._listBox_log.Items.RemoveAt(0);
            }
        }

        // -----------------------------------------------------------------
        void ExtendedLogWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // if closing request comes, don't close; only hide the window.
            // Only close when ShouldClose has been set

            if (ShouldClose == false) {
                // Cancelling keeps the window instance and its log alive so it can be shown again.
                e.Cancel = true;    // Cancel the close event	
                this.Visibility = Visibility.Hidden;
            }
        }

        // -----------------------------------------------------------------
        private void _button_collapse_Click(object sender, RoutedEventArgs e) {
            this.Visibility = Visibility.Hidden;
        }

        // -----------------------------------------------------------------
        private void _button_save_Click(object sender, RoutedEventArgs e) {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "TXT (*.txt)|*.txt";           // only allow txt files

            // ShowDialog returns bool?; null or false means no file was chosen.
            if (dlg.ShowDialog() == true) {
                // Overwrites any existing file of that name.
                System.IO.StreamWriter sw = new StreamWriter(dlg.FileName);

                foreach (object logEntryItem in _listBox_log.Items) {
                    sw.WriteLine(logEntryItem.ToString());
                }
                sw.Close();
            }
        }
    }
} // end namespace

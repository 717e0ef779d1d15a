/*
 * Asks the user for a new ID in a modal dialog. The OK button and the Return key both copy the
 * text box into IDfield, set DialogResult to true and close. The close button sets DialogResult to
 * false. A caller reads IDfield after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Capture96Classes;

namespace Capture96 {
    /// <summary>
    /// Interaction logic for IDChangeDialog.xaml
    /// </summary>
    public partial class IDChangeDialog : Window {

        /// <summary>
        /// Stays null unless OK or Return was used, so read it only after a true dialog result.
        /// </summary>
        public string IDfield { get; set; }

        // ---------------------------------------------------------------------------
        public IDChangeDialog() {
            InitializeComponent();
            // Called after InitializeComponent so the text box exists and typing can start at
            // once.
            _newIDfield.Focus();
        }

        // ---------------------------------------------------------------------------
        void _button_IDClick(object sender, RoutedEventArgs e) {

            IDfield = _newIDfield.Text;
            DialogResult = true;
            this.Close();
        }

        // ---------------------------------------------------------------------------
        private void _button_IDclose_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            this.Close();
        }

        // ---------------------------------------------------------------------------
        // -------------- H a n d l e   k b d   i n p u t -------------------------
        // ---------------------------------------------------------------------------
        void OnKeyDownHandler(object sender, KeyEventArgs e) {
            // Return repeats the OK button path; every other key is ignored.
            if (e.Key == Key.Return) {
                IDfield = _newIDfield.Text;
                DialogResult = true;
                this.Close();
            }
        }

    } // end class
} // end namespace

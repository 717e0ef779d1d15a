using System.Windows;

namespace Capture96
{
    /// <summary>
    /// Edits one validation formula; the opener reads ValidationFormula back when the window closes.
    /// </summary>
    public partial class EditValidationFormulaWindow : Window
    {
        public EditValidationFormulaWindow()
        {
            InitializeComponent();
        }

        public string ValidationFormula
        {
            get
            {
                return _textBox_validationFormula.Text;
            }
        }

        public void ReloadValidationFormula(string validationFormula)
        {
            _textBox_validationFormula.Text = validationFormula;
        }

        private void _button_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

using System.Windows;

namespace Capture96
{
    /// <summary>
    /// Edits one cut-off formula; the opener reads Formula back when the window closes.
    /// </summary>
    public partial class EditFormulaWindow : Window
    {
        public EditFormulaWindow()
        {
            InitializeComponent();
        }

        public string Formula
        {
            get
            {
                return _textBox_formula.Text;
            }
        }

        public void ReloadFormula(string formula)
        {
            _textBox_formula.Text = formula;
        }

        private void _button_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

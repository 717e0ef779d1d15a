/*
 * A WPF window that loads its layout from the paired XAML and closes itself when its finish button
 * is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Capture96
{
    /// <summary>
    /// Interaction logic for LccDialog.xaml
    /// </summary>
    public partial class LccDialog : Window
    {
        public LccDialog()
        {
            InitializeComponent();
        }

        private void _button_finish_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * A WPF window that edits a Method's curve equation type, its cut-off list, its validation
 * formulas and its concentration values. The Reload methods copy the Method's data into the list
 * boxes, and the Load methods write it back only when OK or Apply is pressed. Each list box row is
 * cloned from a XAML resource template. A formula button opens one editor window at a time, and
 * that editor's text goes back into the clicked button when the editor closes. After a successful
 * write-back the window raises CutOffCountChanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Xml;

using Capture96Classes;
using System.ComponentModel;

namespace Capture96
{
    /// <summary>
    /// Interaction logic for MethodAdvancedSettingsWindow.xaml
    /// </summary>
    public partial class MethodAdvancedSettingsWindow : Window
    {
        /// <summary>
        /// Signature of the notification raised after the settings have been written into the
        /// Method.
        /// </summary>
        public delegate void dCutOffCountChanged(object sender, EventArgs e);
        /// <summary>
        /// Raised only when every step of LoadSettingsInMethod finishes without an exception, after
        /// both OK and Apply.
        /// </summary>
        public event dCutOffCountChanged CutOffCountChanged;

        /// <summary>
        /// At most one editor of each kind is open at a time; the field is null while no editor
        /// window exists, and the Closed handlers reset it.
        /// </summary>
        private EditFormulaWindow _editFormulaWindow;
        private EditValidationFormulaWindow _editValidationFormulaWindow;

        /// <summary>
        /// The row button whose Content receives the edited formula when the matching editor
        /// closes.
        /// </summary>
        private Button _currentFormulaSender;
        private Button _currentValidationFormulaSender;

        /// <summary>
        /// Rows edited in the window reach this Method only through LoadSettingsInMethod.
        /// </summary>
        private Method _method;

        /// <summary>
        /// InitializeComponent must run before ReloadFromMethod, because the reload methods use the
        /// named controls it creates.
        /// </summary>
        public MethodAdvancedSettingsWindow(Method method)
        {
            _method = method;

            _currentFormulaSender = null;
            _currentValidationFormulaSender = null;

            InitializeComponent();
            ReloadFromMethod();
        }

        /// <summary>
        /// The incoming sender is ignored, and the event always reports this window as its sender.
        /// </summary>
        private void CutOffCountChangedEvent(object sender, EventArgs e)
        {
            if (CutOffCountChanged != null)
                CutOffCountChanged(this, new EventArgs());
        }

        /// <summary>
        /// Cut-off rows alternate between a category text box at even indices and a formula button
        /// at odd indices. An empty list gets "", "0", "" (category, formula, category), and a list
        /// of 3 grows to 5. The list therefore starts and ends with a category.
        /// </summary>
        private void _button_addCutOff_Click(object sender, RoutedEventArgs e)
        {
            _grid_cutOffInformationScreen.Visibility = System.Windows.Visibility.Hidden;

            if (!(_listBox_cutOff.Items.Count > 0))
            {
                AddAndSetCutOffListBoxItem("");
            }

            AddAndSetCutOffListBoxItem("0");
            AddAndSetCutOffListBoxItem("");
        }

        public void ReloadFromMethod()
        {
            // The curve type is read first, and the concentration merge comes last so that it can
            // enable or disable the fill-series button.
            ReloadCurveEquationType();
            ReloadCutOffListFromMethod();
            ReloadValidationFromMethod();
            ReloadConcentrationListFromMethod();
        }

        public void ReloadCurveEquationType()
        {
            // The combo box order must match the switch in LoadSettingsInMethod, where index 0 is
            // LLSR and index 4 is 4PLR.
            _comboBox_curveEquationType.SelectedIndex = _method.CurveEquationRef.GetEquationTypeIndex;
        }

        public void ReloadCutOffListFromMethod()
        {
            // The list is rebuilt from scratch, so each row's template is chosen again by its
            // position parity.
            _listBox_cutOff.Items.Clear();

            foreach (string cutOff in _method.CutOffList)
            {
                AddAndSetCutOffListBoxItem(cutOff);
            }

            // Only shows the hint when the list is empty; the add button hides it again.
            if (!(_method.CutOffList.Count > 0))
                _grid_cutOffInformationScreen.Visibility = System.Windows.Visibility.Visible;
        }

        public void ReloadValidationFromMethod()
        {
            _listBox_validation.Items.Clear();

            foreach (string validation in _method.ValidationList)
            {
                AddAndSetValidationListBoxItem(validation);
            }

            if (!(_method.ValidationList.Count > 0))
                _grid_validationInformationScreen.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Unlike the other reloads, this merges rather than clears, so rows that still match a
        /// concentration name keep any values typed into them. First, rows are added for names not
        /// yet shown. Then rows whose label matches no concentration name are removed.
        /// </summary>
        public void ReloadConcentrationListFromMethod()
        {
            foreach (Concentration concentration in _method.ConcentrationList)
            {
                bool duplicate = false;

                foreach (Grid listBoxItem in _listBox_concentrations.Items)
                {
                    // Children[1] of a concentration row is the Label holding the concentration
                    // name, and rows are compared by that name.
                    if (((Label)listBoxItem.Children[1]).Content.ToString() == concentration.Name)
                        duplicate = true;
                }

                if (!duplicate)
                    AddAndSetConcentrationListBoxItem(concentration.Name, concentration.Value_concentration.ToString());
            }

            for (int i = 0; i < _listBox_concentrations.Items.Count; i++)
            {
                Grid listBoxItem = (Grid)_listBox_concentrations.Items[i];
                int delete = i; // stays set when the method has no concentrations left
                bool match = false;

                foreach (Concentration concentration in _method.ConcentrationList)
                {
                    if (((Label)listBoxItem.Children[1]).Content.ToString() == concentration.Name)
                    {
                        match = true;
                        break;
                    }
                    else
                        delete = i;
                }

                // After a removal, the next row shifts into slot i, so i is decremented to check
                // that slot again.
                if (delete != -1 && !match)
                {
                    _listBox_concentrations.Items.RemoveAt(delete);
                    i--;
                }
            }

            // The fill-series button reads Items[0], so it is disabled when the Method has no
            // concentrations.
            if (_method.ConcentrationList.Count < 1)
                _button_fillSeries.IsEnabled = false;
            else
                _button_fillSeries.IsEnabled = true;
        }

        private void AddAndSetCutOffListBoxItem(string content)
        {
            // Schablone finden
            Grid gridListBoxItem;

            // Parity of the current count picks the template: with 0 rows a category text box is
            // added, and with 1 row a formula button is added.
            if (_listBox_cutOff.Items.Count % 2 == 0)
            {
                gridListBoxItem = GetGridListBoxItemFromResource("cutOffListBoxItem_category");
                ((TextBox)gridListBoxItem.Children[0]).Text = content;
                _listBox_cutOff.Items.Add(gridListBoxItem);
            }
            else
            {
                gridListBoxItem = GetGridListBoxItemFromResource("cutOffListBoxItem_formula");
                ((Button)gridListBoxItem.Children[0]).Content = content;
                _listBox_cutOff.Items.Add(gridListBoxItem);
            }
        }

        private void AddAndSetConcentrationListBoxItem(string name, string concentration)
        {
            // Schablone finden
            Grid gridListBoxItem = GetGridListBoxItemFromResource("concentrationListBoxItem");
            ((TextBox)gridListBoxItem.Children[0]).Text = concentration;
            ((Label)gridListBoxItem.Children[1]).Content = name;
            _listBox_concentrations.Items.Add(gridListBoxItem);
        }

        /// <summary>
        /// Returns a fresh row by saving the shared resource Grid to XAML and loading it back. A
        /// single element instance cannot sit in several list rows.
        /// </summary>
        private Grid GetGridListBoxItemFromResource(string key)
        {
            Grid copy;

            string xaml = System.Windows.Markup.XamlWriter.Save(this.FindResource(key) as Grid);
            StringReader stringReader = new StringReader(xaml);
            XmlReader xmlReader = XmlReader.Create(stringReader);
            copy = (Grid)System.Windows.Markup.XamlReader.Load(xmlReader);

            // XamlWriter does not keep event handlers, so the Click handler of a formula button is
            // attached to each copy.
            if (copy.Children[0].GetType() == typeof(Button))
                ((Button)copy.Children[0]).Click += new RoutedEventHandler(FormulaButton_Click);

            return copy;
        }

        /// <summary>
        /// A click while an editor is open only focuses it and does not retarget it to the new
        /// button. The clicked button is recorded after Show, and its text is loaded into the
        /// editor.
        /// </summary>
        private void FormulaButton_Click(object sender, RoutedEventArgs e)
        {
            if (_editFormulaWindow == null)
            {
                _editFormulaWindow = new EditFormulaWindow();
                _editFormulaWindow.Closing += new CancelEventHandler(_editFormulaWindow_Closing);
                _editFormulaWindow.Closed += new EventHandler(_editFormulaWindow_Closed);
                _editFormulaWindow.Show();

                Button button = (Button)sender;
                _currentFormulaSender = button;
                _editFormulaWindow.ReloadFormula(button.Content.ToString());
            }
            else
                _editFormulaWindow.Focus();
        }

        /// <summary>
        /// Copies the editor's formula into the recorded button on every close, whatever the way
        /// the editor is closed.
        /// </summary>
        private void _editFormulaWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_currentFormulaSender != null)
            {
                _currentFormulaSender.Content = _editFormulaWindow.Formula;
            }
        }

        private void _editFormulaWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the field lets the next formula click create a new editor.
            _editFormulaWindow = null;
        }

        /// <summary>
        /// Removes the last formula/category pair, so 5 rows become 3. With 3 or fewer rows the
        /// list is cleared, because one category alone is not kept.
        /// </summary>
        private void _button_deleteCutOff_Click(object sender, RoutedEventArgs e)
        {
            if (_listBox_cutOff.Items.Count > 3)
            {
                _listBox_cutOff.Items.RemoveAt(_listBox_cutOff.Items.Count - 1);
                _listBox_cutOff.Items.RemoveAt(_listBox_cutOff.Items.Count - 1);
            }
            else
            {
                _listBox_cutOff.Items.Clear();
            }

            if (!(_listBox_cutOff.Items.Count > 0))
                _grid_cutOffInformationScreen.Visibility = System.Windows.Visibility.Visible;
        }

        private void _button_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// LoadSettingsInMethod catches its own errors, so the window closes even when writing back
        /// failed after the error message.
        /// </summary>
        private void _button_ok_Click(object sender, RoutedEventArgs e)
        {
            LoadSettingsInMethod();
            Close();
        }

        private void _button_apply_Click(object sender, RoutedEventArgs e)
        {
            LoadSettingsInMethod();
        }

        /// <summary>
        /// Cut-offs and validations are replaced before concentrations are parsed. A bad number
        /// stops the sequence at that point, which leaves the lists replaced but the curve type
        /// unchanged and the event not raised. An index outside 0–4 keeps the current curve
        /// equation.
        /// </summary>
        private void LoadSettingsInMethod()
        {
            try
            {
                LoadCutOffSettingsInMethod();
                LoadValidationSettingsInMethod();
                LoadConcentrationSettingsInMethod();

                switch(_comboBox_curveEquationType.SelectedIndex)
                {
                    case 0: { _method.CurveEquationRef = new CurveEquation_LLSR(); break; }
                    case 1: { _method.CurveEquationRef = new CurveEquation_PCR(); break; }
                    case 2: { _method.CurveEquationRef = new CurveEquation_PQR(); break; }
                    case 3: { _method.CurveEquationRef = new CurveEquation_LogitLog(); break; }
                    case 4: { _method.CurveEquationRef = new CurveEquation_4PLR(); break; }
                }

                CutOffCountChangedEvent(this, new EventArgs());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.FindResource("messageBoxCaption_warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The list index comes from the row's name after its first character, minus one, so a
        /// label "A3" gives "3" and index 2. A non-numeric value throws FormatException, which the
        /// caller reports.
        /// </summary>
        private void LoadConcentrationSettingsInMethod()
        {
            foreach (Grid gridBoxItem in _listBox_concentrations.Items)
            {
                int j = Convert.ToInt32(((Label)gridBoxItem.Children[1]).Content.ToString().Substring(1)) - 1;
                _method.ConcentrationList[j].Value_concentration = Convert.ToDouble(((TextBox)gridBoxItem.Children[0]).Text);
            }
        }

        /// <summary>
        /// Rows are written in list order, so the stored list keeps the category/formula
        /// alternation that the reload rebuilds by parity.
        /// </summary>
        private void LoadCutOffSettingsInMethod()
        {
            _method.CutOffList.Clear();

            foreach (Grid gridBoxItem in _listBox_cutOff.Items)
            {
                if (gridBoxItem.Children[0].GetType() == typeof(TextBox))
                    _method.CutOffList.Add(((TextBox)gridBoxItem.Children[0]).Text);
                else if (gridBoxItem.Children[0].GetType() == typeof(Button))
                    _method.CutOffList.Add(((Button)gridBoxItem.Children[0]).Content.ToString());
            }
        }

        private void LoadValidationSettingsInMethod()
        {
            _method.ValidationList.Clear();

            foreach (Grid gridBoxItem in _listBox_validation.Items)
            {
                if (gridBoxItem.Children[0].GetType() == typeof(TextBox))
                    _method.ValidationList.Add(((TextBox)gridBoxItem.Children[0]).Text);
                else if (gridBoxItem.Children[0].GetType() == typeof(Button))
                    _method.ValidationList.Add(((Button)gridBoxItem.Children[0]).Content.ToString());
            }
        }

        /// <summary>
        /// The first row's value is kept, and each later row gets the previous value divided by the
        /// divisor: 100 with divisor 2 gives 100, 50, 25. A divisor of 0 yields Infinity from the
        /// second row on.
        /// </summary>
        private void _button_fillSeries_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double divisor = Convert.ToDouble(_textBox_divisor.Text);

                // Items[0] must exist, which is why the button is disabled when there are no
                // concentrations.
                double concentration = Convert.ToDouble(((TextBox)((Grid)_listBox_concentrations.Items[0]).Children[0]).Text);

                foreach (Grid gridBoxItem in _listBox_concentrations.Items)
                {
                    ((TextBox)gridBoxItem.Children[0]).Text = concentration.ToString();

                    concentration /= divisor;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.FindResource("messageBoxCaption_warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each validation row is a formula button that starts empty.
        /// </summary>
        private void _button_addValidation_Click(object sender, RoutedEventArgs e)
        {
            _grid_validationInformationScreen.Visibility = System.Windows.Visibility.Hidden;

            AddAndSetValidationListBoxItem("");
        }

        private void AddAndSetValidationListBoxItem(string content)
        {
            // Schablone finden
            Grid gridListBoxItem = GetValidationGridListBoxItemFromResource("validationListBoxItem_formula");
            ((Button)gridListBoxItem.Children[0]).Content = content;
            _listBox_validation.Items.Add(gridListBoxItem);
        }

        private void _button_deleteValidation_Click(object sender, RoutedEventArgs e)
        {
            // Removes only the last validation row, one at a time.
            if (_listBox_validation.Items.Count > 0)
                _listBox_validation.Items.RemoveAt(_listBox_validation.Items.Count - 1);
            
            if (!(_listBox_validation.Items.Count > 0))
                _grid_validationInformationScreen.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Same XAML cloning as GetGridListBoxItemFromResource, but formula buttons open the
        /// validation editor.
        /// </summary>
        private Grid GetValidationGridListBoxItemFromResource(string key)
        {
            Grid copy;

            string xaml = System.Windows.Markup.XamlWriter.Save(this.FindResource(key) as Grid);
            StringReader stringReader = new StringReader(xaml);
            XmlReader xmlReader = XmlReader.Create(stringReader);
            copy = (Grid)System.Windows.Markup.XamlReader.Load(xmlReader);

            if (copy.Children[0].GetType() == typeof(Button))
                ((Button)copy.Children[0]).Click += new RoutedEventHandler(ValidationFormulaButton_Click);

            return copy;
        }

        /// <summary>
        /// Same single-editor rule as FormulaButton_Click, using the validation editor and its own
        /// recorded button.
        /// </summary>
        private void ValidationFormulaButton_Click(object sender, RoutedEventArgs e)
        {
            if (_editValidationFormulaWindow == null)
            {
                _editValidationFormulaWindow = new EditValidationFormulaWindow();
                _editValidationFormulaWindow.Closing += new CancelEventHandler(_editValidationFormulaWindow_Closing);
                _editValidationFormulaWindow.Closed += new EventHandler(_editValidationFormulaWindow_Closed);
                _editValidationFormulaWindow.Show();

                Button button = (Button)sender;
                _currentValidationFormulaSender = button;
                _editValidationFormulaWindow.ReloadValidationFormula(button.Content.ToString());
            }
            else
                _editValidationFormulaWindow.Focus();
        }

        /// <summary>
        /// Writes the edited validation formula into the recorded button on every close.
        /// </summary>
        private void _editValidationFormulaWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_currentValidationFormulaSender != null)
            {
                _currentValidationFormulaSender.Content = _editValidationFormulaWindow.ValidationFormula;
            }
        }

        private void _editValidationFormulaWindow_Closed(object sender, EventArgs e)
        {
            // Allows the next validation button click to open a new editor.
            _editValidationFormulaWindow = null;
        }
    }
}

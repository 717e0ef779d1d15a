/*
 * Shows a settings dialog whose tree view on the left picks one of several content grids, all
 * stacked in the same cell of the main grid. Each control writes its value straight into the
 * Settings held in _settings, which the constructor sets to the caller's instance, so there is no
 * separate save step. The constructor fills the log, lays out and hides the grids, then sets the
 * view and the view state; the view-state setter enables tree branches and refreshes content. A
 * language change goes through App.Instance and then rebuilds the light cylinder text.
 * LedetectConnectionEventArgs is a small event-data class holding a port name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Capture96
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        //Handles

        public Capture96Classes.Settings _settings = new Capture96Classes.Settings();



        //Internal Fields

        private SettingsView _settingsView;
        /// <summary>
        /// Last applied view state; SettingsViewStateHandle stores it here and then enables tree
        /// branches and refreshes controls to match.
        /// </summary>
        private SettingsViewState _settingsViewState;



        //Constructors

        public SettingsWindow
            (
            Capture96Classes.Settings settings
            , List<Capture96Classes.LogEntryEventArgs> log
            , bool isOperationRunning
            , SettingsView startView
            , SettingsViewState startViewState 
            )
        {
            // Must run first: every named control used below is created by InitializeComponent.
            InitializeComponent();

            // From here on, every handler reads and writes the caller's Settings instance, not the
            // default one created by the field initializer.
            _settings = settings;
            _button_close.Tag = "close";
            // The list box is cleared and refilled only when entries exist, so an empty log leaves
            // it untouched; AddLogItemToList also applies its 300-item cap while refilling.
            if (log.Count > 0)
            {
                _listBox_log.Items.Clear();
                foreach (Capture96Classes.LogEntryEventArgs entry in log)
                    AddLogItemToList(Capture96Classes.LogEntryEventArgs.GetLogEntryItem(entry));
            }

            // SetUpContent fills the language combo box before the view-state setter tries to
            // select the current culture in it, and all grids are hidden before a view is
            // selected, so only the selected pane becomes visible.
            SetUpContent();
            HideAllGrids();

            // The view is set before the state so that Light_View can redirect a view it disables
            // back to General_General.
            SettingsViewHandle = startView;
            SettingsViewStateHandle = startViewState;

            // While an operation runs, the user cannot start a light cylinder change from this
            // window.
            if (isOperationRunning)
                _button_changeLightCylinder.IsEnabled = false;
        }



        //Property Handlers

        public SettingsView SettingsViewHandle
        {
            get { return _settingsView; }
            set
            {
                _settingsView = value;

                // Only the tree's direct items are deselected here; the switch below then selects
                // the target item, and that selection is what lets _treeView_settings_ItemSelected
                // show the matching grid.
                foreach (TreeViewItem item in _treeView_settings.Items)
                    item.IsSelected = false;

                // A SettingsView value not listed here is still stored, but no tree item gets
                // selected.
                switch (_settingsView)
                {
                    case SettingsView.General_General: _treeViewItem_general_general.IsSelected = true; break;
                    case SettingsView.Setup_General: _treeViewItem_setup_general.IsSelected = true; break;
                    case SettingsView.Setup_LightCylinders: _treeViewItem_setup_lightCylinders.IsSelected = true; break;
                    case SettingsView.MeasurementSettings_Default: _treeViewItem_measurementSettings_default.IsSelected = true; break;
                    case SettingsView.MeasurementSettings_Method: _treeViewItem_measurementSettings_method.IsSelected = true; break;
                    case SettingsView.Log_Entries: _treeViewItem_log_entries.IsSelected = true; break;
                }
            }
        }

        public SettingsViewState SettingsViewStateHandle
        {
            get { return _settingsViewState; }
            set
            {
                _settingsViewState = value;

                // Selects the entry whose tag occurs in the UI culture name; for example, tag "de"
                // matches "de-DE". If several tags match, the last one in the list wins.
                foreach (ComboBoxItem item in _comboBox_language.Items)
                {
                    if (System.Globalization.CultureInfo.CurrentUICulture.Name.Contains(item.Tag.ToString()))
                        _comboBox_language.SelectedItem = item;
                }

                // Any state other than these two only updates the language selection above.
                switch (_settingsViewState)
                {
                    // Light view locks the light cylinder and measurement branches and refreshes
                    // only the instrument information, not the cylinder list.
                    case SettingsViewState.Light_View:
                        _treeViewItem_general.IsEnabled = true;
                        _treeViewItem_setup_general.IsEnabled = true;
                        _treeViewItem_setup_lightCylinders.IsEnabled = false;
                        _treeViewItem_measurementSettings.IsEnabled = false;
                        _treeViewItem_log.IsEnabled = true;
                        UpdateLedetect96Information();
                        // The current view is moved off any pane that was just disabled, so the
                        // user never sees a locked grid.
                        if (SettingsViewHandle == SettingsView.MeasurementSettings_Default
                            || SettingsViewHandle == SettingsView.MeasurementSettings_Method
                            || SettingsViewHandle == SettingsView.Setup_LightCylinders)
                            SettingsViewHandle = SettingsView.General_General;
                        break;

                    case SettingsViewState.Normal_View:
                        _treeViewItem_general.IsEnabled = true;
                        _treeViewItem_setup_general.IsEnabled = true;
                        _treeViewItem_setup_lightCylinders.IsEnabled = true;
                        _treeViewItem_measurementSettings.IsEnabled = true;
                        _treeViewItem_log.IsEnabled = true;
                        // Rebuilds the filter lists, reloads the stored measurement defaults and
                        // refreshes the instrument information.
                        UpdateLightCylinderContent();
                        break;
                }
            }
        }



        //Method Handlers

        public void AddLogItemToList(object logEntryItem)
        {
            // Each new item is scrolled into view. When the count passes 300, the oldest item is
            // dropped, so adding the 301st item leaves 300.
            _listBox_log.Items.Add(logEntryItem);
            _listBox_log.ScrollIntoView(logEntryItem);
            if (_listBox_log.Items.Count > 300)
                _listBox_log.Items.RemoveAt(0);
        }

        private void SetUpContent()
        {
            // Fixed starting size of the window in device-independent units.
            Height = 300;
            Width = 510;

            // Every direct child of _grid_main whose exact type is Grid is moved into row 1,
            // column 1 with single spans and no margin. The panes therefore overlap, and
            // visibility alone decides which one shows.
            foreach (object item in _grid_main.Children)
            {
                if (item.GetType() == typeof(Grid))
                {
                    ((Grid)item).Margin = new Thickness(0, 0, 0, 0);
                    Grid.SetColumn(item as Grid, 1);
                    Grid.SetColumnSpan(item as Grid, 1);
                    Grid.SetRow(item as Grid, 1);
                    Grid.SetRowSpan(item as Grid, 1);
                }
            }

            // Offers "0" to "999" as strings; LoadMeasurementSettings_Default selects by
            // ShakeTime_secs.ToString(), so a stored value outside this range matches no item.
            for (int i = 0; i < 1000; i++)
                _comboBox_shakeLength.Items.Add(i.ToString());

            SetupLanguageRessources();
        }

        private void SetupLanguageRessources()
        {
            // The current tag is saved before Items.Clear so that the same language can be
            // reselected after the rebuild.
            string currentLang = "";

            if (_comboBox_language.SelectedItem != null)
                currentLang = ((ComboBoxItem)_comboBox_language.SelectedItem).Tag.ToString();

            _comboBox_language.Items.Clear();

            // Each subfolder of "Language Dictionaries" next to the executing assembly becomes one
            // language item. Directory.GetDirectories throws if that folder is missing.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Language Dictionaries";
            string[] directories = Directory.GetDirectories(path);

            for (int i = 0; i < directories.Length; i++)
            {
                // Strips the parent path and separator, so "...\Language Dictionaries\en" becomes
                // the tag "en", shown to the user as "EN".
                directories[i] = directories[i].Replace(path + "\\", "");
                var item = new ComboBoxItem();
                item.VerticalContentAlignment = VerticalAlignment.Center;
                item.Content = directories[i].ToUpper();
                item.Tag = directories[i];
                _comboBox_language.Items.Add(item);
                // Index i matches the item just added, because the list was cleared and items are
                // added in the same order. On the first call currentLang is empty, so nothing is
                // selected here.
                if (currentLang == directories[i])
                    _comboBox_language.SelectedIndex = i;
            }
        }

        public void UpdateLightCylinderContent()
        {
            _listBox_lightCylinders.Items.Clear();
            _comboBox_measFilter.Items.Clear();
            _comboBox_refFilter.Items.Clear();
            // The reference filter list always starts with "0", so a RefFilter of 0 always has a
            // matching item; the measurement filter list does not get this entry.
            _comboBox_refFilter.Items.Add("0");
            // Counts every entry, placeholders included, so the displayed positions follow the
            // entry order starting at 1.
            int staticPosIndex = 1;
            foreach (Capture96Classes.Settings.LightCylinder entry in _settings.LightCylinders)
            {
                // Entries with serialnumber 6 or lower are listed as "--- :: ---" and are not
                // offered as filters.
                if (entry.serialnumber > 6)
                {
                    // The labels come from the "waveLength" and "serialNumber" resources, which is
                    // why a language switch calls this method again. FindResource throws if a key
                    // is absent.
                    _listBox_lightCylinders.Items.Add((staticPosIndex).ToString() + "  ::  " + this.FindResource("waveLength").ToString() +
                                                       ": " + entry.wavelength + "  ::  " + this.FindResource("serialNumber").ToString()
                                                       + ": " + entry.serialnumber);
                    _comboBox_measFilter.Items.Add(entry.wavelength.ToString());
                    _comboBox_refFilter.Items.Add(entry.wavelength.ToString());
                }
                else
                    _listBox_lightCylinders.Items.Add("--- :: ---");

                staticPosIndex++;
            }

            // The filter boxes were just rebuilt, so the stored filter values are selected again.
            LoadMeasurementSettings_Default();
            UpdateLedetect96Information();
        }

        private void UpdateLedetect96Information()
        {
            _label_instrument.Content = _settings.Instrument;
            _label_firmware.Content = _settings.Firmware;
            _label_comPort.Content = _settings.SerialPortName;

            // Setting IsChecked can raise the Checked or Unchecked handlers; if they are attached,
            // they only write the same value back.
            _checkBox_messageBoxWhenError.IsChecked = _settings.ShowMeassageBoxOnError;
            _checkBox_autoCalib.IsChecked = _settings.AutoPI;
            _checkBox_autoInit.IsChecked = _settings.AutoYI;
            _checkBox_defaultMeasurementDialog.IsChecked = _settings.IsDeafultMeasurementDialogEnabled;
            _checkBox_methodMeasurementDialog.IsChecked = _settings.IsMethodMeasurementDialogEnabled;
        }

        public void LoadMeasurementSettings_Default()
        {
            // Selects by matching the stored filter as a string. If nothing matches, the first
            // wavelength is selected instead, and the selection-changed handler copies it into
            // MeasFilter; with no wavelengths at all, MeasFilter is reset to 0.
            _comboBox_measFilter.SelectedItem = _settings.MeasurementSettingsRef.MeasFilter.ToString();
            if(_comboBox_measFilter.SelectedItem == null)
            {
                if(_comboBox_measFilter.Items.Count > 0)
                    _comboBox_measFilter.SelectedIndex = 0;
                else
                    _settings.MeasurementSettingsRef.MeasFilter = 0;
            }

            // There is no fallback here: an unmatched RefFilter leaves the selection empty and the
            // stored value unchanged.
            _comboBox_refFilter.SelectedItem = _settings.MeasurementSettingsRef.RefFilter.ToString();
            // The enum's numeric value is used as the index, so the combo box items must stay in
            // ShakeMode order; the mode handler casts back the same way.
            _comboBox_shakeMode.SelectedIndex = Convert.ToInt32(_settings.MeasurementSettingsRef.ShakeModeHandle);
            _comboBox_shakeLength.SelectedItem = _settings.MeasurementSettingsRef.ShakeTime_secs.ToString();
        }



        //Widget Event Handlers

        private void _button_close_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved here, because each control already wrote its value into _settings
            // when it changed.
            Close();
        }

        private void HideAllGrids()
        {
            // Hides the same set of Grid children that SetUpContent positioned.
            foreach (object item in _grid_main.Children)
            {
                if (item.GetType() == typeof(Grid))
                    ((Grid)item).Visibility = Visibility.Hidden;
            }
        }

        private void _treeView_settings_ItemSelected(object sender, RoutedEventArgs e)
        {
            HideAllGrids();

            // The sender's name decides which grid to show. An unknown name leaves every grid
            // hidden.
            string senderName = ((TreeViewItem)sender).Name;
            switch (senderName)
            {
                case "_treeViewItem_general_general":
                    _grid_general_general.Visibility = Visibility.Visible;
                    // Assigns the field rather than SettingsViewHandle, whose setter would select
                    // tree items again.
                    _settingsView = SettingsView.General_General;
                    break;
                case "_treeViewItem_setup_general":
                    _grid_setup_general.Visibility = Visibility.Visible;
                    _settingsView = SettingsView.Setup_General;
                    break;
                case "_treeViewItem_setup_lightCylinders":
                    _grid_setup_lightCylinders.Visibility = Visibility.Visible;
                    _settingsView = SettingsView.Setup_LightCylinders;
                    break;
                case "_treeViewItem_measurementSettings_default":
                    _grid_measurementSettings_default.Visibility = Visibility.Visible;
                    _settingsView = SettingsView.MeasurementSettings_Default;
                    break;
                case "_treeViewItem_measurementSettings_method":
                    _grid_measurementSettings_method.Visibility = Visibility.Visible;
                    _settingsView = SettingsView.MeasurementSettings_Method;
                    break;
                case "_treeViewItem_log_entries":
                    _grid_log_entries.Visibility = Visibility.Visible;
                    _settingsView = SettingsView.Log_Entries;
                    break;
            }
        }

        private void _comboBox_measFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 occurs while the items are cleared during a rebuild; returning early
            // keeps the stored filter from being overwritten.
            if (_comboBox_measFilter.SelectedIndex == -1)
                return;
            else
                _settings.MeasurementSettingsRef.MeasFilter = Convert.ToInt32((string)_comboBox_measFilter.SelectedItem);
        }

        private void _comboBox_refFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_comboBox_refFilter.SelectedIndex == -1)
                return;
            else
                _settings.MeasurementSettingsRef.RefFilter = Convert.ToInt32((string)_comboBox_refFilter.SelectedItem);
        }

        private void _comboBox_shakeLength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_comboBox_shakeLength.SelectedIndex == -1)
                return;
            else
                _settings.MeasurementSettingsRef.ShakeTime_secs = Convert.ToInt32(_comboBox_shakeLength.SelectedItem);
        }

        private void _comboBox_shakeMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_comboBox_shakeMode.SelectedIndex == -1)
                return;
            else
                _settings.MeasurementSettingsRef.ShakeModeHandle = (Capture96Classes.Settings.ShakeMode)_comboBox_shakeMode.SelectedIndex;
        }

        private void _checkBox_messageBoxWhenError_Checked(object sender, RoutedEventArgs e)
        {
            // Each Checked/Unchecked pair below copies its checkbox state into one setting.
            _settings.ShowMeassageBoxOnError = true;
        }

        private void _checkBox_messageBoxWhenError_Unchecked(object sender, RoutedEventArgs e)
        {
            _settings.ShowMeassageBoxOnError = false;
        }

        private void _checkBox_autoInit_Checked(object sender, RoutedEventArgs e)
        {
            _settings.AutoYI = true;
        }

        private void _checkBox_autoInit_Unchecked(object sender, RoutedEventArgs e)
        {
            _settings.AutoYI = false;
        }

        private void _checkBox_autoCalib_Checked(object sender, RoutedEventArgs e)
        {
            _settings.AutoPI = true;
        }

        private void _checkBox_autoCalib_Unchecked(object sender, RoutedEventArgs e)
        {
            _settings.AutoPI = false;
        }

        private void _checkBox_defaultMeasurementDialog_Checked(object sender, RoutedEventArgs e)
        {
            _settings.IsDeafultMeasurementDialogEnabled = true;
        }

        private void _checkBox_defaultMeasurementDialog_Unchecked(object sender, RoutedEventArgs e)
        {
            _settings.IsDeafultMeasurementDialogEnabled = false;
        }

        private void _checkBox_methodMeasurementDialog_Checked(object sender, RoutedEventArgs e)
        {
            _settings.IsMethodMeasurementDialogEnabled = true;
        }

        private void _checkBox_methodMeasurementDialog_Unchecked(object sender, RoutedEventArgs e)
        {
            _settings.IsMethodMeasurementDialogEnabled = false;
        }

        private void _comboBox_language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while SetupLanguageRessources clears the items.
            if (_comboBox_language.SelectedItem == null)
                return;

            string lang = ((ComboBoxItem)_comboBox_language.SelectedItem).Tag.ToString();

            // Reselecting the saved language, such as when the view-state setter matches the
            // current culture, does not trigger a switch.
            if (_settings.Language == lang)
                return;

            // The handler is attached only for the duration of SwitchLanguage, so it runs only if
            // the event is raised during that call.
            App.Instance.LanguageChangedEvent += new System.EventHandler(Instance_LanguageChangedEvent);
            App.Instance.SwitchLanguage(lang);
            App.Instance.LanguageChangedEvent -= Instance_LanguageChangedEvent; // needed for this switch only
            _settings.Language = lang;
        }

        void Instance_LanguageChangedEvent(object sender, System.EventArgs e)
        {
            // Rebuilds the light cylinder lines so their resource text appears in the new
            // language; this also reloads the defaults and the instrument information.
            UpdateLightCylinderContent();
        }
    }

    public class LedetectConnectionEventArgs : EventArgs
    {
        public string PortName { get; set; }
    }
}

/*
 * Edits the measurement part of a Settings object: measurement and reference filter, shake mode,
 * shake length and measurement ID. Construction fills the filter lists from light cylinders with
 * serial number above 6 and fills shake lengths 0 to 999. It then selects the values already
 * stored in _settings.MeasurementSettingsRef. The measurement button writes the selections back
 * into that object and closes with DialogResult true, while the back button closes with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Capture96 
{
	/// <summary>
	/// Interaction logic for MeasurementDialog    
	/// </summary>

	public partial class MeasurementDialog :Window
	{
		private Capture96Classes.Settings _settings; // handle Capture96Classes.Settings
		private string _information;
		
		public MeasurementDialog(Capture96Classes.Settings settings)
		{
			// _settings must be stored before InitializeContent runs, because that method reads
			// the light cylinders and measurement settings from it.
			this._settings = settings;
			InitializeComponent();
			InitializeContent();

			// The Information setter also writes to the label, so this empties the label on
			// screen.
			this.Information = "";
		}

		private void _button_measurement_Click(object sender, RoutedEventArgs e)   
		{
			// With no measurement filter selected, MeasFilter keeps its old value. An unselected
			// reference filter is reset to 0 instead.
			if(_comboBox_measFilter.SelectedIndex!=-1)
				_settings.MeasurementSettingsRef.MeasFilter=  System.Convert.ToInt32((string)_comboBox_measFilter.SelectedItem);
			if(_comboBox_refFilter.SelectedIndex!=-1)    
			{
                _settings.MeasurementSettingsRef.RefFilter = System.Convert.ToInt32((string)_comboBox_refFilter.SelectedItem);
			}
			else 
			{
				_settings.MeasurementSettingsRef.RefFilter = 0;
			}
            if (_comboBox_shakeMode.SelectedIndex != -1)
                _settings.MeasurementSettingsRef.ShakeModeHandle = (Capture96Classes.Settings.ShakeMode)_comboBox_shakeMode.SelectedIndex;
            // Shake length items are the strings "0" to "999", so the selected text converts
            // directly to seconds, e.g. "30" gives 30.
            if (_comboBox_shakeLength.SelectedIndex != -1)
                _settings.MeasurementSettingsRef.ShakeTime_secs = System.Convert.ToInt32(_comboBox_shakeLength.SelectedItem);

			// An empty ID is stored as "Plate".
			if(ID.Text.Equals(""))
			{
				_settings.MeasurementSettingsRef.MeasurementID = "Plate";
			}
			else
			{
                _settings.MeasurementSettingsRef.MeasurementID = ID.Text;
			}

			this.DialogResult = true;
			this.Close();
		}
     
		private void _button_back_Click(object sender, RoutedEventArgs e) 
		{
			DialogResult=false; 
			this.Close();
		}
	
		private void InitializeContent()
		{
			int i;
			this._comboBox_measFilter.Items.Clear();
			this._comboBox_refFilter.Items.Clear();
			// The reference list always begins with "0", so it is never empty and "no reference
			// filter" can always be chosen.
			_comboBox_refFilter.Items.Add("0");

			foreach(Capture96Classes.Settings.LightCylinder lightCylinder in _settings.LightCylinders)     
			{
				// Only cylinders with serial number above 6 contribute, each adding its wavelength
				// text to both lists. For example, wavelengths 450 and 620 give the measurement
				// list "450", "620" and the reference list "0", "450", "620".
				if(lightCylinder.serialnumber>6)
				{
					this._comboBox_measFilter.Items.Add( ""+lightCylinder.wavelength);
					this._comboBox_refFilter.Items.Add( ""+lightCylinder.wavelength);
				}              
			}
            for (i = 0; i < 1000; i++) _comboBox_shakeLength.Items.Add(i.ToString()); // BUGFIX 2013_02_12


			// With nothing selected, the first entry is picked. With an empty list, MeasFilter is
			// reset to 0. UpdateMeasurementSettings then reselects both lists from the stored
			// values.
			if(_comboBox_measFilter.SelectedItem==null)
				if(_comboBox_measFilter.Items.Count>0) _comboBox_measFilter.SelectedIndex = 0;
				else _settings.MeasurementSettingsRef.MeasFilter =  0;

			if(_comboBox_refFilter.SelectedItem==null)
				if(_comboBox_refFilter.Items.Count>0) _comboBox_refFilter.SelectedIndex = 0;
				else _settings.MeasurementSettingsRef.RefFilter =  0;

           

			this.UpdateMeasurementSettings(_settings.MeasurementSettingsRef);

		}
		// nastaví ovládací prvky podle hodnot v measurementSettings

		public void UpdateMeasurementSettings(Capture96Classes.Settings.MeasurementSettings measurementSettings)
		{
			// Selects the list entries whose text equals the stored filter numbers, e.g.
			// MeasFilter 450 selects "450".
			if((_comboBox_measFilter.SelectedItem = measurementSettings.MeasFilter.ToString())!=null && (_comboBox_refFilter.SelectedItem = measurementSettings.RefFilter.ToString())!=null)
			{
			}
			else 
			{
				MessageBox.Show(this.FindResource("measurementDialogSettingsError").ToString(),this.FindResource("messageBoxCaption_error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
				this.Close();
			}

            // The shake mode list index mirrors the ShakeMode enum value, the reverse of the cast
            // in the measurement button handler.
            _comboBox_shakeMode.SelectedIndex  = System.Convert.ToInt32( measurementSettings.ShakeModeHandle);
            // The shake length is selected by its text, so a stored 45 seconds selects "45".
            _comboBox_shakeLength.SelectedItem = measurementSettings.ShakeTime_secs.ToString();
		}
	 	
		public string Information
		{	
			get { return this._information;	}
			set	{ this._information = value; _label_information.Content = this._information; }
		}


		/// <summary>
		/// Only the four value lists are disabled, so the ID box and the buttons stay usable.
		/// </summary>
		public void DisableValueControls()
		{			
			_comboBox_measFilter.IsEnabled = false;
			_comboBox_refFilter.IsEnabled = false;
			_comboBox_shakeLength.IsEnabled = false;
			_comboBox_shakeMode.IsEnabled = false;
						
		}

		private void ID_TextChanged(object sender, TextChangedEventArgs e)
		{

		}


	}
}

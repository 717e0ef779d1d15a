/*
 * Starts the WPF application as a single instance and manages its localized resources. If another
 * copy of the same executable is running, the new process kills itself. Otherwise the constructor
 * records the install folder, loads the language dictionary for the current culture, and then
 * merges the theme stylesheet. SwitchLanguage sets the thread cultures, swaps in another language
 * dictionary and notifies subscribers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;

namespace Capture96
{
	public partial class App : System.Windows.Application
	{
		public static App Instance;
		public static string Directory;

		public event EventHandler LanguageChangedEvent;
		
		public App() {
			if (App.PriorProcess() != null) {
				System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
				currentProcess.Kill();
			}
			else {
				// These fields must be set before the language pack loads: its failure path shuts
				// down through Instance, and every path is built from Directory.
				App.Instance = this;
				App.Directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
				this.SetLanguageResourceDictionary(
					this.GetLocXAMLFilePath("Language Dictionaries",
					System.Globalization.CultureInfo.CurrentCulture.Name)
				);
				ResourceDictionary lResDictionary = new ResourceDictionary();
				lResDictionary.Source = new System.Uri(System.IO.Path.Combine(App.Directory, @"Themes\StyleSheet.xaml"));
				this.Resources.MergedDictionaries.Add(lResDictionary);
			}
		}
		public static System.Diagnostics.Process PriorProcess() {
			var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
			// Only another process started from the same executable file counts as a prior copy; a
			// same-named program elsewhere does not, nor one whose file this user may not read
			// (another user's, an elevated or an other-bitness process).
			var lRetVal = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName).FirstOrDefault(e => {
				try { return e.Id != currentProcess.Id && e.MainModule.FileName == currentProcess.MainModule.FileName; }
				catch (System.ComponentModel.Win32Exception) { return false; }
			});
			// Null when no other copy is found.
			return lRetVal;
		}
		
		public void SwitchLanguage(string inFiveCharLang) {
			var culture = new System.Globalization.CultureInfo(inFiveCharLang);
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
			this.SetLanguageResourceDictionary(this.GetLocXAMLFilePath("Language Dictionaries", inFiveCharLang));
			// Raised after the dictionary swap, so handlers read the new language's resources.
			if (null != this.LanguageChangedEvent) { this.LanguageChangedEvent(this, new EventArgs()); }
		}
		private string GetLocXAMLFilePath(string additional, string inFiveCharLang) {
			// Only the language part is used, so "de-DE" gives Language
			// Dictionaries\de\LocalizationDictionary.de.xaml; the input needs at least two
			// characters.
			var twoLetterLang = inFiveCharLang.Substring(0, 2);
			var locFileName = "LocalizationDictionary." + twoLetterLang + ".xaml";
			return System.IO.Path.Combine(App.Directory, additional, twoLetterLang, locFileName);
		}
		private void SetLanguageResourceDictionary(string inFile) {
			// A missing file falls back to English. If that is missing too, the user is told and
			// the application shuts down without changing any resources.
			if (!System.IO.File.Exists(inFile))
			{
				inFile = this.GetLocXAMLFilePath("Language Dictionaries", "en");
				if (!System.IO.File.Exists(inFile))
				{
					System.Windows.MessageBox.Show("No language pack found. Application will exit.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					App.Instance.Shutdown();
					return;
				}
			}

			var lNewDictionary = new ResourceDictionary { Source = new Uri(inFile) };
			var lFoundIndex = -1;
			// Finds the first merged dictionary whose ResourceDictionaryName starts with "Loc-". A
			// switch then replaces the current language pack in place instead of adding another.
			for (var i = 0; i < this.Resources.MergedDictionaries.Count; i++) {
				var lTmpRD = this.Resources.MergedDictionaries[i];
				if (lTmpRD.Contains("ResourceDictionaryName"))
				{
					if (lTmpRD["ResourceDictionaryName"].ToString().StartsWith("Loc-"))
					{
						lFoundIndex = i;
						break;
					}
				}
			}
			if (lFoundIndex == -1) { this.Resources.MergedDictionaries.Add(lNewDictionary); }
			else { this.Resources.MergedDictionaries[lFoundIndex] = lNewDictionary; }
		}
	}
}

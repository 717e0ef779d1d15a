/*
 * Asks the user for a field type and a mark type and hands both back through properties after the
 * dialog closes. One click handler serves the field buttons: it parses the pressed button's Tag
 * into a FieldType, casts the list box index into a MarkType, and closes with DialogResult true.
 * The close button returns false and sets neither property. The static FieldTypeColor entries pair
 * an ARGB background with white or black text for the field types.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.IO.IsolatedStorage;

namespace Capture96
{
    /// <summary>
    /// Interaction logic for MarkDialog.xaml
    /// </summary>

    public partial class MarkDialog :Window
    {

        private MarkType _markTypeHandle;
        private Capture96Classes.FieldType _fieldTypeHandle;
        private string _IDfield;

        public MarkType MarkTypeHandle { get { return _markTypeHandle; } set { _markTypeHandle = value; } }
        public Capture96Classes.FieldType FieldTypeHandle { get{return _fieldTypeHandle;} set {_fieldTypeHandle = value;}}
        public string IDfield { get { return _IDfield; } set { _IDfield = value; } }

        /// <summary>
        /// fieldBrush_undefiend uses the same white background and black text as fieldBrush_QN and
        /// fieldBrush_QV.
        /// </summary>
        public static FieldTypeColor fieldBrush_undefiend = new FieldTypeColor(FieldTypeColor.ConvertToBrush("#FFFFFFFF"),Brushes.Black);

        public static FieldTypeColor fieldBrush_S = new FieldTypeColor (FieldTypeColor.ConvertToBrush ("#FF620078"),Brushes.White);
        public static FieldTypeColor fieldBrush_QN = new FieldTypeColor(FieldTypeColor.ConvertToBrush("#FFFFFFFF"), Brushes.Black);
        public static FieldTypeColor fieldBrush_LPOS = new FieldTypeColor (FieldTypeColor.ConvertToBrush("#FF500000"),Brushes.White);
        public static FieldTypeColor fieldBrush_POS = new FieldTypeColor (FieldTypeColor.ConvertToBrush("#FF780000"),Brushes.White);
        public static FieldTypeColor fieldBrush_HPOS = new FieldTypeColor (FieldTypeColor.ConvertToBrush("#FFC80000"),Brushes.White);
        public static FieldTypeColor fieldBrush_LNEG = new FieldTypeColor(FieldTypeColor.ConvertToBrush("#FF000050"), Brushes.White); 
        public static FieldTypeColor fieldBrush_NEG = new FieldTypeColor (FieldTypeColor.ConvertToBrush("#FF000078"),Brushes.White );
        public static FieldTypeColor fieldBrush_HNEG = new FieldTypeColor(FieldTypeColor.ConvertToBrush("#FF0000C8"), Brushes.White);
        public static FieldTypeColor fieldBrush_BLK = new FieldTypeColor(FieldTypeColor.ConvertToBrush("#FF50321E"), Brushes.White);
        public static FieldTypeColor fieldBrush_CUT = new FieldTypeColor (FieldTypeColor.ConvertToBrush("#FFDC9600"),Brushes.White);
        public static FieldTypeColor fieldBrush_QV = new FieldTypeColor (FieldTypeColor.ConvertToBrush("#FFFFFFFF"),Brushes.Black);

        public MarkDialog()
        {

            this.InitializeComponent( );
             // Starting at index 0 means a field button pressed before the list is touched still
             // casts a valid index into MarkType.
             _listBox_selectionType.SelectedIndex = 0;
              _listBox_selectionType.Focus();
        }
		
        
        private void _button_close_Click(object sender, RoutedEventArgs e)
        {
           // After a false result, FieldTypeHandle and MarkTypeHandle keep whatever values they
           // had before.
           DialogResult = false; this.Close(); 
        }

        private void _button_Click(object sender, RoutedEventArgs e)
        {
			// Each button's Tag must exactly match a FieldType member name, and case matters.
			// CLEAR uses "undefiend". Any other Tag makes Enum.Parse throw ArgumentException.
			this.FieldTypeHandle =  (Capture96Classes.FieldType)Enum.Parse(typeof(Capture96Classes.FieldType), ((Button)sender).Tag.ToString());
			// The index is cast straight into MarkType, so the list's item order must follow the
			// enum values: the third item becomes the MarkType member whose value is 2.
			this.MarkTypeHandle = (MarkType)_listBox_selectionType.SelectedIndex; 		
			// When the window is shown with ShowDialog, setting DialogResult closes it and makes
			// ShowDialog return true.
			DialogResult = true;
			this.Close();
        }


        // BUGFIX 2013_02_14
        private void _listBox_selectionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any cleared selection is put back on index 0, so SelectedIndex never stays at -1,
            // which _button_Click would otherwise cast into MarkType.
            if (_listBox_selectionType.SelectedIndex == -1) _listBox_selectionType.SelectedIndex = 0; 
        }
        
	}
}

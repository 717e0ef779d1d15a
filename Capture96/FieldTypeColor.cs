/*
 * Pairs a background brush with a text brush for one kind of field. The default is white with
 * black text. A static helper turns colour strings into brushes through WPF's BrushConverter, and
 * MarkDialog's colour table is built with it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Capture96
{
    public class FieldTypeColor
    {
            private Brush _backgroundColor;
            private Brush _foreColor;

            public Brush BackgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }
            public Brush ForeColor { get { return _foreColor; } set { _foreColor = value; } }

            public FieldTypeColor()
            {
                this.BackgroundColor = Brushes.White;
                this.ForeColor = Brushes.Black;
            }
 
            public FieldTypeColor(Brush backgroundColor,Brush foreColor)
            {
                this.BackgroundColor = backgroundColor;
                this.ForeColor = foreColor;
            }
 
            /// <summary>
            /// Strings such as "#FF620078" are read as ARGB. The "as" cast returns null for a
            /// converted brush that is not a SolidColorBrush, and a string the converter cannot
            /// parse throws instead.
            /// </summary>
            public static Brush ConvertToBrush(string brush)
            {
                BrushConverter converter = new BrushConverter();
                return converter.ConvertFromString(brush) as SolidColorBrush;
            }   
               

    }
}

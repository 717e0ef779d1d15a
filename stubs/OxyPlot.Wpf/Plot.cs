// Stand-in for the Plot control of OxyPlot.Wpf (not served by the registries here). It shows the
// PlotModel it is given as a picture that OxyPlot.SkiaSharp renders at the control's size.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class Plot : ContentControl
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(Plot), new PropertyMetadata(null, (d, e) => ((Plot)d).Render()));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public Plot()
        {
            SizeChanged += (s, e) => Render();
        }

        private void Render()
        {
            if (Model == null || ActualWidth < 1 || ActualHeight < 1)
            {
                Content = null;
                return;
            }

            MemoryStream png = new MemoryStream();
            new OxyPlot.SkiaSharp.PngExporter { Width = (int)ActualWidth, Height = (int)ActualHeight }.Export(Model, png);
            png.Position = 0;
            BitmapImage picture = new BitmapImage();
            picture.BeginInit();
            picture.CacheOption = BitmapCacheOption.OnLoad;
            picture.StreamSource = png;
            picture.EndInit();
            Content = new Image { Source = picture };
        }
    }
}

// Stand-in for OxyPlot.Wpf.PlotView: holds the PlotModel bound to it and shows the model's title.
// It draws no plot; there is no renderer behind it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView),
                                        new PropertyMetadata(null, (d, e) => ((PlotView)d).Content = ((PlotModel)e.NewValue)?.Title));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public PlotView()
        {
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
        }
    }
}

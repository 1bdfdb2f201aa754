// WPF stand-in for OxyPlot.Wpf's PlotView (OxyPlot.Wpf is not served here): a plain control that
// holds the plot model and shows its series' titles and last values. It draws no plot.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using OxyPlot.Series;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView)d).InvalidatePlot()));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public void InvalidatePlot()
        {
            Content = Model == null ? null : string.Join("\n", Model.Series.OfType<LineSeries>()
                .Select(x => x.Title + ": " + (x.Points.Count > 0 ? x.Points.Last().Y.ToString() : "-")));
        }
    }
}

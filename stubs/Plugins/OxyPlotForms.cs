// Stands in for the OxyPlot.Xamarin.Forms package (with its Android renderer's Init): the view
// that holds a plot model of the real OxyPlot.Core. Instead of drawing the model it shows it as
// lines of text: the model's title, then each series' points.
using System.Globalization;
using System.Linq;
using global::Xamarin.Forms;
using OxyPlot.Series;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : ContentView
    {
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView),
            propertyChanged: (view, oldModel, newModel) => ((PlotView)view).Show((PlotModel)newModel));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        void Show(PlotModel model)
        {
            var lines = new StackLayout();
            if (model != null)
            {
                lines.Children.Add(new Label { Text = model.Title });
                int number = 0;
                foreach (var series in model.Series)
                {
                    var points = (series as DataPointSeries)?.Points.Select(p => "(" + Number(p.X) + "; " + Number(p.Y) + ")");
                    lines.Children.Add(new Label { Text = "series " + ++number + ": " + string.Join(" ", points ?? Enumerable.Empty<string>()) });
                }
            }
            Content = lines;
        }

        static string Number(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}

namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public static class PlotViewRenderer
    {
        public static void Init()
        {
        }
    }
}

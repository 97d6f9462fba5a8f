// Stand-in for OxyPlot's Xamarin.Forms control (not served for this target): a plain view that
// holds the plot model it is given so a host can show it. The app imports only its namespace.
using Xamarin.Forms;

namespace OxyPlot.Forms
{
    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}

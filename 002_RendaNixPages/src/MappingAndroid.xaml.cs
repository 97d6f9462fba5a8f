/*
 * A Xamarin.Forms page whose layout is defined in XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MappingAndroid : ContentPage
    {
        public MappingAndroid()
        {
            // Builds the XAML-defined layout; named elements are unusable until this call runs.
            InitializeComponent();
        }
    }
}

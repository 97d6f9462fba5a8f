/*
 * A page type with an empty constructor that carries a text FieldTime and a numeric Amount as
 * plain settable properties.
 */
using Xamarin.Forms;
using OxyPlot;
using Xamarin.Forms.Xaml;
using OxyPlot.Series;
using OxyPlot.Axes;
using RendaNix.CustomRender;

namespace RendaNix.Pages
{
    public class LDPlotModel : ContentPage
    {
        public LDPlotModel()
        {           
        }

        public string FieldTime { get; set; }
        public double Amount { get; set; }
    }
}

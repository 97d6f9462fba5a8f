// Stand-in for Syncfusion's SfChart for Xamarin.Forms (not served by any registry): a plain
// control that holds its series and their data so the app's code runs and a host can show it.
// Only the members that the app's code and XAML use.
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        public ObservableCollection<FastLineSeries> Series { get; } = new ObservableCollection<FastLineSeries>();
    }

    public class FastLineSeries : BindableObject
    {
        IEnumerable itemsSource;

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; OnPropertyChanged(); }
        }

        /* The item properties that give a point's x and y. */
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
    }
}

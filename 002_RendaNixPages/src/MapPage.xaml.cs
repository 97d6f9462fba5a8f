/*
 * Builds a map page in code. After the XAML loads, it creates a map centred on a fixed position
 * with a one-mile radius and adds two place pins. It then puts the map into the XAML-declared
 * stackRef layout, which becomes the page content.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace RendaNix.Pages
{
    public partial class MapPage : ContentPage

    {
       
        public MapPage()

        {

            // This must run first, because it assigns stackRef from the XAML; the later
            // Children.Add would otherwise hit a null reference.
            InitializeComponent();

            var map = new Xamarin.Forms.Maps.Map(
            MapSpan.FromCenterAndRadius(
                    new Position(37.7194, 97.2929), Distance.FromMiles(1.0)))
            {
                IsShowingUser = true,
                HeightRequest = 100,
                WidthRequest = 960,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The first pin uses the same coordinates as the map centre, so it sits in the middle
            // of the initial view. The second pin is about 0.04 degrees of latitude away.
            var spainPosition = new Position(37.7194, 97.2929);
            var cataloniaPosition = new Position(37.678, 97.3661);
            var spain = new Pin()
            {
                Type = PinType.Place,
                Position = spainPosition,
                Label = "first",
                Address = "first"
            };

            var catalonia = new Pin()
            {
                Type = PinType.Place,
                Position = cataloniaPosition,
                Label = "second",
                Address = "second"
            };

            map.Pins.Add(spain);
            map.Pins.Add(catalonia);

            stackRef.Children.Add(map);

            this.Content = stackRef;


        }
    }

}

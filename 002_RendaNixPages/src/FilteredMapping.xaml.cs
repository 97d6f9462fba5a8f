/*
 * Shows a full-page map with a pin for each filtered tank that has a position, labelled with its
 * ID, zone status and product name. The constructor starts a device location lookup, which fills
 * currentLat and currentLong, or a fixed fallback point on failure. It then builds the map at once
 * from those fields. Because the lookup is not awaited, the map centre is whatever the fields hold
 * at that moment, which is 0,0 until the lookup finishes. The finished map replaces the page's
 * Content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Map = Xamarin.Forms.Maps.Map;

namespace RendaNix.Pages
{
    public partial class FilteredMapping: ContentPage
    {
        string username;
        string clientID;
        double currentLat;
        double currentLong;

        public FilteredTanks selectedTankInfo;

        public FilteredMapping(List<FilteredTanks> filterTankDetails)
        {
            InitializeComponent();
            GetCurrentLocationInfo();
            GetTankGPS(filterTankDetails);
        }

        public void GetTankGPS(List<FilteredTanks> filterTankDetails)
        {
            // Centred on the current coordinate fields with a 500-mile radius; later changes to
            // those fields do not move this map.
            var currentMap = new Map(
                MapSpan.FromCenterAndRadius(
                    new Position(currentLat, currentLong),Distance.FromMiles(500)))
            {
                HasZoomEnabled = true,
                IsShowingUser = true,
                HeightRequest = 100,
                WidthRequest = 960,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var mapPage = currentMap;

            var stack = new StackLayout { Spacing = 0 };
            stack.Children.Add(mapPage);
            Content = stack;

            foreach (var tank in filterTankDetails)
            {
                // A latitude string of exactly "0" marks a tank with no position and gets no pin.
                // Any other text, even "0.0", is parsed.
                if(tank.GPSLat != "0")
                {
                    // Parsing uses the invariant culture, so a decimal point is required. A comma
                    // or non-numeric text throws FormatException, and with no catch here the
                    // exception leaves the constructor.
                    var pinPosition = new Position(Convert.ToDouble(tank.GPSLat, CultureInfo.InvariantCulture), Convert.ToDouble(tank.GPSLong, CultureInfo.InvariantCulture));

                    var marker = new Pin
                    {
                        Type = PinType.Place,
                        Position = pinPosition,
                        Label = "Tank ID: " + tank.TankID,
                        Address = "Status: " + tank.ZoneStatus + " Product Name: " + tank.ProductName
                    };
                    mapPage.Pins.Add(marker);
                }
            }
        }

        public async void GetCurrentLocationInfo()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(2)));

                if (location != null)
                {
                    currentLat = location.Latitude;
                    currentLong = location.Longitude;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // All four failure cases fall back to the same fixed coordinate before showing the
                // alert.
                currentLat = 37.6569046292386;
                currentLong = -97.3744025260552;
                await DisplayAlert("Warning", "Cannot get location because this device is not supported. Please contact Contoso.", "OK");
            }
            catch (FeatureNotEnabledException fneEx)
            {
                currentLat = 37.6569046292386;
                currentLong = -97.3744025260552;
                await DisplayAlert("Warning", "Cannot get location because it is not enabled yet. Please go to setting and turn on location permission or contact Contoso.", "OK");
            }
            catch (PermissionException pEx)
            {
                currentLat = 37.6569046292386;
                currentLong = -97.3744025260552;
                await DisplayAlert("Warning", "Permission error. Please contact Contoso.", "OK");
            }
            catch (Exception ex)
            {
                currentLat = 37.6569046292386;
                currentLong = -97.3744025260552;
                await DisplayAlert("Warning", "Unable to get location.", "OK");
            }
        }
    }
}

/*
 * Shows a map of every tank position for the signed-in user's client. GetSiteGPS makes two chained
 * requests on one HttpClient: it turns the username into a client ID, then uses that ID to fetch
 * the tank GPS list into siteGPS. It then builds a fixed-centre map, sets it as Content and adds a
 * pin for each tank with a position. GetCurrentLocationInfo runs alongside and only records the
 * device position, or 0,0 on failure, in currentLat and currentLong.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Map = Xamarin.Forms.Maps.Map;

namespace RendaNix.Pages
{
    public partial class Mapping : ContentPage
    {
        string username;
        string clientID;
        double currentLat;
        double currentLong;

        List<SiteGPSModel> siteGPS = new List<SiteGPSModel>();

        public Mapping(string userNameRef)
        {
            GetCurrentLocationInfo();
            // username must be set before GetSiteGPS starts, because that method reads it to build
            // its first URL before any await.
            username = userNameRef;
            GetSiteGPS();
        }

        public async void GetSiteGPS()
        {
            try
            {
                var client = new HttpClient();
                // EscapeDataString throws on a null username, and the catch turns that into the
                // generic alert.
                var uri = "http://api.tanklevels.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(username);
                var response = await client.GetStringAsync(uri);
                var result = JsonConvert.DeserializeObject<List<ClientIDInfo>>(response);
                var cid = result.ToList();
                // Only the first entry is used. An empty list throws here, and no map is shown.
                clientID = cid[0].ClientID.ToString();

                var uri2 = "http://api.tanklevels.example/MultipleAPIs.aspx?Code=GetTankGPS&ClientID=" + clientID;
                var response2 = await client.GetStringAsync(uri2);
                var gps = JsonConvert.DeserializeObject<List<SiteGPSModel>>(response2);
                siteGPS = gps.ToList();

                // The map uses a fixed centre with a 500-mile radius; the device position fields
                // are not read.
                var currentMap = new Map(
                    MapSpan.FromCenterAndRadius(
                        new Position(37.6569046292386, -97.3744025260552),Distance.FromMiles(500)))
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
                // Content is set before any pins are added. If a coordinate fails to parse partway
                // through the loop, the map stays visible with the pins placed so far and the
                // alert appears.
                Content = stack;


                foreach (var tank in siteGPS)
                {
                    // Exactly "0" means no position. Parsing uses the invariant culture, so
                    // coordinates must use a decimal point.
                    if(tank.GpsLat != "0")
                    {
                        var pinPosition = new Position(Convert.ToDouble(tank.GpsLat, CultureInfo.InvariantCulture), Convert.ToDouble(tank.GpsLong, CultureInfo.InvariantCulture));

                        var marker = new Pin
                        {
                            Type = PinType.Place,
                            Position = pinPosition,
                            Label = "Tank ID: " + tank.TankID.ToString()
                        };
                        mapPage.Pins.Add(marker);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Something went wrong. Please try again.", "OK");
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
                // Each failure case sets the device coordinates to 0,0 before showing the alert.
                currentLat = 0;
                currentLong = 0;
                await DisplayAlert("Warning", "Cannot get location because this device is not supported. Please contact Contoso.", "OK");
            }
            catch (FeatureNotEnabledException fneEx)
            {
                currentLat = 0;
                currentLong = 0;
                await DisplayAlert("Warning", "Cannot get location because it is not enabled yet. Please go to setting and turn on location permission or contact Contoso.", "OK");
            }
            catch (PermissionException pEx)
            {
                currentLat = 0;
                currentLong = 0;
                await DisplayAlert("Warning", "Permission error. Please contact Contoso.", "OK");
            }
            catch (Exception ex)
            {
                currentLat = 0;
                currentLong = 0;
                await DisplayAlert("Warning", "Unable to get location.", "OK");
            }
        }
    }
}

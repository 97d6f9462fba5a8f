/*
 * Shows one tank's five zone thresholds, fetched from a web API, and lets the user submit new
 * ones. The constructor stores the tank ID and starts the fetch. The save handler sends all five
 * entered values, then fetches again so the labels show the stored values. Any request or parsing
 * failure shows a generic alert instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Net.Http;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TankZoneStatus : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and reused by the save handler, so both the save and the
        /// refresh target the same tank.
        /// </summary>
        private string TankIDObj;

        public TankZoneStatus(string TankIDRef)
        {
            InitializeComponent();
            TankIDObj = TankIDRef;
            Title = "Tank Status";
            // Not awaited, so construction finishes first and the labels fill in once the response
            // arrives.
            GetTankZoneStatus(TankIDObj); //API call for Tank status
        }

        public async void GetTankZoneStatus(string TankID)
        {
            try
            {
                //API call to get Tank status using tank ID input
                HttpClient client = new HttpClient();
                // A null ID is sent as empty, and escaping keeps characters such as '&' from
                // splitting the query.
                string response = await client.GetStringAsync("http://tankapi.example/MultipleAPIs.aspx?Code=" + "GetTankZoneStatus&TankID=" + Uri.EscapeDataString(TankID ?? string.Empty));

                // Only the first record is used below; an empty list makes First() throw, which
                // lands in the catch and shows the alert.
                List<TankZoneStatusModel> zoneStatus = JsonConvert.DeserializeObject<List<TankZoneStatusModel>>(response).ToList();

                //line 1
                MaxFillLabel.Text = "Current Max Fill value: " + zoneStatus.Select(x => x.MaxFillGallons).First().ToString();

                //line 2
                FullLabel.Text = "Current Full value: " + zoneStatus.Select(x => x.FullGallons).First().ToString();

                //line 3
                LowLabel.Text = "Current Low value: " + zoneStatus.Select(x => x.LowGallons).First().ToString();

                //line 4
                CriticalLabel.Text = "Current Critical value: " + zoneStatus.Select(x => x.CriticalGallons).First().ToString();

                //line 5
                HeelLabel.Text = "Current Heel value: " + zoneStatus.Select(x => x.MinCapacityGallons).First().ToString();
            }
            catch (Exception)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        async void SaveNewTankZoneStatusButton_Clicked(object sender, System.EventArgs e)
        {
            // The save only goes ahead when all five entries are non-empty; their contents are not
            // checked as numbers here.
            if (!string.IsNullOrEmpty(EnterNewMaxFillEntry.Text) && !string.IsNullOrEmpty(EnterNewFullEntry.Text) && !string.IsNullOrEmpty(EnterNewLowEntry.Text) && !string.IsNullOrEmpty(EnterNewCriticalEntry.Text) && !string.IsNullOrEmpty(EnterNewHeelEntry.Text))
            {
                try
                {
                    //API call to update the tank zone status info
                    HttpClient client = new HttpClient();
                    await client.GetAsync("http://tankapi.example/MultipleAPIs.aspx?Code=" + "SaveTankZoneStatus&TankID=" + Uri.EscapeDataString(TankIDObj ?? string.Empty) + "&MaxFill=" + Uri.EscapeDataString(EnterNewMaxFillEntry.Text) + "&Full=" + Uri.EscapeDataString(EnterNewFullEntry.Text) + "&Low=" + Uri.EscapeDataString(EnterNewLowEntry.Text) + "&Critical=" + Uri.EscapeDataString(EnterNewCriticalEntry.Text) + "&Heel=" + Uri.EscapeDataString(EnterNewHeelEntry.Text));
                    // The refresh runs unawaited and handles its own errors, so its failure
                    // doesn't reach this catch.
                    GetTankZoneStatus(TankIDObj);
                }
                catch (Exception)
                {
                    await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                }
            }
            else
            {
                await DisplayAlert("Warning", "One of the fields is empty. Please complete before submit.", "OK");
            }
        }
    }
}

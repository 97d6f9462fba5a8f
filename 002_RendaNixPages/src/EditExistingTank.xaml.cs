/*
 * Lets a user pick one tank of a site, load its settings from the tank-levels web API into entry
 * fields and pickers, edit them and send them back as a query string. The constructor starts two
 * independent loads without waiting for them: the tank ID list for getTankPicker and the battery
 * type list kept in tankBatteryTypeList. Choosing a tank fills the form and records the chosen ID
 * in tankIDToViewInfo. Saving combines siteid with that ID, then re-runs the selection handler to
 * reload the form. Each handler catches its own failures and shows an alert, leaving the fields as
 * they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RendaNix.Pages
{
    public partial class EditExistingTank: ContentPage
    {
        string siteid;
        /// <summary>
        /// Holds the first two characters of the selected picker item. It is set on selection and
        /// appended to siteid to form the TankID for both loading and saving.
        /// </summary>
        string tankIDToViewInfo;

        /// <summary>
        /// Battery types from the last successful GetTankBatteryType call.
        /// BatteryIDPicker_SelectedIndexChanged searches this list to turn a chosen type into a
        /// battery ID.
        /// </summary>
        List<TankBatteryTypeModel> tankBatteryTypeList = new List<TankBatteryTypeModel>();

        public EditExistingTank(string SiteIDRef)
        {
            InitializeComponent();
            siteid = SiteIDRef;
            // Both calls are async void and neither is awaited, so they run alongside each other
            // and the page can appear before either picker is filled.
            GetTank(siteid);
            GetTankBatteryType();
        }

        public async void GetTank(string SiteID)
        {
            try
            {
                var client = new HttpClient();
                var uri = "http://api.tanklevels.example/gettankapi.aspx?SiteID=" + SiteID;
                var response = await client.GetStringAsync(uri);
                var result = JsonConvert.DeserializeObject<List<SiteModel>>(response);

                var tankNumber = result.ToList();

                // An empty result disables the picker, so no selection and no edit form can
                // follow.
                if (tankNumber.Any() == false)
                {
                    getTankPicker.Title = "No Tank For This Site";
                    getTankPicker.IsEnabled = false;
                    getTankPicker.SelectedIndex = -1;
                }
                else
                {
                    getTankPicker.Title = "Tank";
                    // IDs are trimmed before display; the selection handler later reads only their
                    // first two characters.
                    var tankIDList = tankNumber.Select(t => t.TankID.Trim()).ToList();
                    getTankPicker.ItemsSource = tankIDList;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Edit tank failed. Please try again or contact Contoso.", "OK");
            }
        }

        private async void GetTankPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // With no selection the form is still made visible below, but its fields keep
                // their previous contents.
                if(getTankPicker.SelectedIndex != -1)
                {
                    // Example: siteid "S5" and item "03" give TankID "S503" in the request below.
                    // An item shorter than two characters throws here and lands in the catch.
                    tankIDToViewInfo = getTankPicker.Items[getTankPicker.SelectedIndex].Substring(0, 2);
                    var client = new HttpClient();
                    var uri = "http://api.tanklevels.example/MultipleAPIs.aspx?code=GetTankInfoToEdit&TankID="+ siteid + tankIDToViewInfo;
                    var response = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<List<TankModelForEdit>>(response);
                    var tankInfo = result.ToList();

                    // Only the first record is used. An empty response makes First throw on this
                    // line, so the alert is shown and the fields stay unchanged.
                    TankNameEntry.Text = tankInfo.Select(x => x.TankName).First();
                    // Picker values are assigned as strings, so an entry is selected only when the
                    // text matches one of the picker's items.
                    TankActiveStatusPicker.SelectedItem = tankInfo.Select(x => x.Active).First().ToString();
                    TransmittalIDEntry.Text = tankInfo.Select(x => x.TransmittalID).First();
                    CustomerTankIDEntry.Text = tankInfo.Select(x => x.CustomerTankID).First();
                    ContactNameEntry.Text = tankInfo.Select(x => x.ContactName).First();
                    ConeGallonsPicker.SelectedItem = tankInfo.Select(x => x.ConeGallons).First().ToString();
                    BatteryIDEntry.Text = tankInfo.Select(x => x.BatteryID).First().ToString();
                    ZeroCountEntry.Text = tankInfo.Select(x => x.C_Bconstant).First().ToString();
                    CurrentCountsEntry.Text = tankInfo.Select(x => x.C_Mconstant).First().ToString();
                    CurrentInchesEntry.Text = tankInfo.Select(x => x.C_MInchLevel).First().ToString();
                    CStatusEntry.Text = tankInfo.Select(x => x.C_Status).First().ToString();
                    TankLatitudeEntry.Text = tankInfo.Select(x => x.GpsLat).First().ToString();
                    TankLongitudeEntry.Text = tankInfo.Select(x => x.GpsLong).First().ToString();
                }
                EditTankStackLayout.IsVisible = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Edit tank failed. Please try again or contact Contoso.", "OK");
            }
        }

        private async void SaveChangeTankEditButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var client = new HttpClient();
                // All values travel in a GET query string. Free-text fields are escaped, and null
                // becomes empty. The two picker values are not escaped, and a picker with nothing
                // selected throws here before any request is sent.
                var uri = "http://api.tanklevels.example/MultipleAPIs.aspx?code=SaveEditTankChange&TankID="+ siteid + tankIDToViewInfo + "&TankName="+ Uri.EscapeDataString(TankNameEntry.Text ?? string.Empty) + "&Active="+ TankActiveStatusPicker.SelectedItem.ToString() + "&TransmittalID="+ Uri.EscapeDataString(TransmittalIDEntry.Text ?? string.Empty) + "&CustomerTankID="+ Uri.EscapeDataString(CustomerTankIDEntry.Text ?? string.Empty) + "&ContactName="+ Uri.EscapeDataString(ContactNameEntry.Text ?? string.Empty) + "&ConeGallons="+ ConeGallonsPicker.SelectedItem.ToString() + "&BatteryID="+ Uri.EscapeDataString(BatteryIDEntry.Text ?? string.Empty) + "&C_Bconstant="+ Uri.EscapeDataString(ZeroCountEntry.Text ?? string.Empty) + "&C_Mconstant="+ Uri.EscapeDataString(CurrentCountsEntry.Text ?? string.Empty) + "&C_MInchLevel="+ Uri.EscapeDataString(CurrentInchesEntry.Text ?? string.Empty) + "&C_Status=" + Uri.EscapeDataString(CStatusEntry.Text ?? string.Empty) + "&GpsLat=" + Uri.EscapeDataString(TankLatitudeEntry.Text ?? string.Empty) + "&GpsLong=" + Uri.EscapeDataString(TankLongitudeEntry.Text ?? string.Empty);
                var response = await client.GetAsync(uri);
                // Success is judged only by the HTTP status code; the response body is not read.
                var result = response.IsSuccessStatusCode;

                if(result == true)
                {
                    await DisplayAlert("Notification", "Edit tank is successfully saved.", "OK");
                }
                else
                {
                    await DisplayAlert("Warning", "Edit tank failed. Please try again or contact Contoso.", "OK");
                }

                // Reloads the form from the server after either outcome, so it shows what is
                // actually stored. The call is not awaited.
                GetTankPicker_SelectedIndexChanged(sender, e);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Edit tank failed. Please try again or contact Contoso.", "OK");
            }
        }

        public async void GetTankBatteryType()
        {
            try
            {
                var uri = "http://api.tanklevels.example/MultipleAPIs.aspx?code=GetTankBatteryType";
                var client = new HttpClient();
                var response = await client.GetStringAsync(uri);
                // Replaces the shared list in one assignment, so the battery handler always
                // searches a single complete response.
                tankBatteryTypeList = JsonConvert.DeserializeObject<List<TankBatteryTypeModel>>(response).ToList();
                BatteryTypeIDPicker.ItemsSource = tankBatteryTypeList;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Edit tank failed. Please try again or contact Contoso.", "OK");
            }
        }

        private void BatteryIDPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var btypeidx = BatteryTypeIDPicker.SelectedIndex;
            // Matches the picker's displayed text at the chosen index against BatteryType1 and
            // copies that entry's BatteryID. This needs a valid index and a matching type;
            // otherwise the indexer or First throws out of the handler.
            BatteryIDEntry.Text = tankBatteryTypeList.Where(x => x.BatteryType1 == BatteryTypeIDPicker.Items[btypeidx]).Select(x => x.BatteryID).First().ToString();
        }

        private async void GetTankGPSLocationButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Asks for medium accuracy with a 2-second timeout. A null result leaves the
                // coordinate fields unchanged.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(2)));

                if (location != null)
                {
                    TankLatitudeEntry.Text = location.Latitude.ToString();
                    TankLongitudeEntry.Text = location.Longitude.ToString();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Each failure path writes "0", the same value the mapping pages' pin loops skip
                // as having no position.
                TankLatitudeEntry.Text = "0";
                TankLongitudeEntry.Text = "0";
                await DisplayAlert("Warning", "Cannot get location because this device is not supported. Please contact your administration.", "OK");
            }
            catch (FeatureNotEnabledException fneEx)
            {
                TankLatitudeEntry.Text = "0";
                TankLongitudeEntry.Text = "0";
                await DisplayAlert("Warning", "Cannot get location because it is not enabled yet. Please go to setting and turn on location permission or contact your administration.", "OK");
            }
            catch (PermissionException pEx)
            {
                TankLatitudeEntry.Text = "0";
                TankLongitudeEntry.Text = "0";
                await DisplayAlert("Warning", "Permission error. Please contact Contoso.", "OK");
            }
            catch (Exception ex)
            {
                TankLatitudeEntry.Text = "0";
                TankLongitudeEntry.Text = "0";
                await DisplayAlert("Warning", "Unable to get location.", "OK");
            }
        }
    }
}

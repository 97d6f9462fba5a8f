/*
 * Lets the user register a new device. The constructor calls GetClientID, which looks up the
 * client ID for the stored user name and only then loads the available serial numbers, because
 * both that request and the add request need clientID. The add button validates the form and fills
 * defaults for the optional fields. It pads the device ID to four digits, rejects IDs already used
 * by the client's sites, and then sends the add request. The GPS button fills the coordinate
 * entries, and the timezone picker handler records a name and offset in the page fields.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCAddNewDevice : ContentPage
    {
        /// <summary>
        /// Set only by timezonePicker_SelectedIndexChanged; they keep their empty strings until a
        /// listed picker entry is chosen.
        /// </summary>
        String timezone = "", timeoffset = "";

        /// <summary>
        /// Stays null when no user name is stored, and string concatenation then inserts it as an
        /// empty string.
        /// </summary>
        public string clientID;
        public RCAddNewDevice()
        {
            InitializeComponent();
            GetClientID();
        }
        async void GetListofSerialNumber()
        {
            //Get select serial for device
            try
            {
                HttpClient client = new HttpClient();
                // The response is expected to be a JSON array of serial number models; a null or
                // malformed body throws and ends in the catch below.
                var httpResponse = await client.GetStringAsync("http://pogo.rendanix.example/MultipleAPIs.aspx?code=RCGetSerialNumberList&ClientID=" + clientID + "");
                var json = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SerialNumberListModel>>(httpResponse);
                List<SerialNumberListModel> serialNumbers = json.ToList<SerialNumberListModel>();
                SerialNumberPicker.ItemsSource = serialNumbers;
                // Items reflects the ItemsSource just assigned, so a count of zero means the
                // server returned an empty list.
                if (SerialNumberPicker.Items.Count == 0)
                {
                    await DisplayAlert("Warning", "There is no available serial number to create new device.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        /// <summary>
        /// This is async void and called from the constructor without awaiting, so the page can
        /// appear before the picker is filled.
        /// </summary>
        public async void GetClientID()
        {
            //Get clientID
            try
            {
                if (Application.Current.Properties.ContainsKey("userName"))
                {
                    string username = Application.Current.Properties["userName"].ToString();
                    string password = Application.Current.Properties["password"].ToString();
                    HttpClient client = new HttpClient();
                    var httpResponse = await client.GetStringAsync("http://pogo.rendanix.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(username) + "");
                    var json = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ClientIDInfo>>(httpResponse);
                    List<ClientIDInfo> clientIDs = json.ToList<ClientIDInfo>();
                    // Takes the first match only; an empty list throws here, so the alert is shown
                    // and the serial number list is never loaded.
                    clientID = clientIDs[0].ClientID.ToString();
                }
                // Runs after the awaited lookup, so clientID is already set when the serial number
                // request is built.
                GetListofSerialNumber();
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        private async void Button_Clicked_AddNewDevice(object sender, EventArgs e)
        {
            // DeviceID must be all digits and not an all-zero value of one to four characters;
            // notes and GPS may be blank and get defaults below.
            if (SerialNumberPicker.SelectedIndex == -1 || timezonePicker.SelectedIndex == -1 || 
                String.IsNullOrEmpty(LocationEntry.Text) || String.IsNullOrEmpty(DeviceIDEntry.Text) || String.IsNullOrEmpty(CityEntry.Text) ||
                String.IsNullOrEmpty(StateEntry.Text) || IsDigitsOnly(DeviceIDEntry.Text) == false || DeviceIDEntry.Text == "0" || DeviceIDEntry.Text == "00" || DeviceIDEntry.Text == "000" || DeviceIDEntry.Text == "0000")
            {
                await DisplayAlert("Warning", "One of the fields is empty (except Add Note and GPS are optional) and/or invalid value (DeviceID and GPS is digit only)", "OK");
            }
            else
            {
                HttpClient addDeviceClient = new HttpClient();
                //Add Note
                if ((AddANoteEntry.Text ?? string.Empty) == "")
                {
                    // The defaults are written into the entries themselves, so a retry after a
                    // failed request sends the same values.
                    AddANoteEntry.Text = "No Note";
                }
                //GPSLatEntry
                if ((GPSLatEntry.Text ?? string.Empty) == "")
                {
                    GPSLatEntry.Text = "0";
                }
                //GPSLongEntry
                if ((GPSLongEntry.Text ?? string.Empty) == "")
                {
                    GPSLongEntry.Text = "0";
                }
                // Left-pads to four digits, for example "7" becomes "0007" and "42" becomes
                // "0042"; IDs of four or more digits are left as they are.
                switch (DeviceIDEntry.Text.Length)
                {
                    case 1:
                        DeviceIDEntry.Text = "000" + DeviceIDEntry.Text;
                        break;
                    case 2:
                        DeviceIDEntry.Text = "00" + DeviceIDEntry.Text;
                        break;
                    case 3:
                        DeviceIDEntry.Text = "0" + DeviceIDEntry.Text;
                        break;
                }
                //Compare with Existing Device ID
                try
                {
                    HttpClient siteListClient = new HttpClient();
                    var httpResponse = await siteListClient.GetStringAsync("http://pogo.rendanix.example/GetSiteAPI.aspx?ClientID=" + clientID + "&Code=WithoutSiteName");
                    var json = JsonConvert.DeserializeObject<List<GetSiteModel>>(httpResponse); //Get Site by clientID
                    // Dropping null IDs means a null from FirstOrDefault below can only mean that
                    // no site matches.
                    json.RemoveAll(x => x.SiteID == null);
                    List<GetSiteModel> sites = json.ToList(); //Convert to list
                    var deviceIDList = sites.Select(x => x.SiteID).ToList();
                    // Compares against the padded text, so entering "42" matches an existing
                    // "0042".
                    var contains = deviceIDList.Where(x => x.ToString() == DeviceIDEntry.Text).FirstOrDefault();
                    if (contains != null)
                    {
                        await DisplayAlert("Warning", "Device ID that you chose already exists. Please try a different ID.", "OK");
                    }
                    else
                    {
                        // Location, city, state and note are URL-escaped; DeviceID, the picker
                        // texts and the GPS strings are inserted unchanged. The timezone sent is
                        // the picker's display text, not the timezone field.
                        var addDeviceResponse = await addDeviceClient.GetAsync("http://pogo.rendanix.example/MultipleAPIs.aspx?code=RCAddNewDevice&ClientID=" + clientID + "&DeviceID=" + DeviceIDEntry.Text + "&SerialNumber=" + SerialNumberPicker.Items[SerialNumberPicker.SelectedIndex].ToString() + "&Location=" + Uri.EscapeDataString(LocationEntry.Text) + "&City=" + Uri.EscapeDataString(CityEntry.Text) + "&State=" + Uri.EscapeDataString(StateEntry.Text) + "&timezone=" + timezonePicker.Items[timezonePicker.SelectedIndex].ToString() + "&AddANote=" + Uri.EscapeDataString(AddANoteEntry.Text) + "&GPSLat=" + GPSLatEntry.Text + "&GPSLong=" + GPSLongEntry.Text + "&ACDetection=" + acDetectionAddPicker.Items[acDetectionAddPicker.SelectedIndex].ToString() + "");
                        if (addDeviceResponse.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Notification", "New device is successfully saved.", "OK");
                            // Replacing MainPage discards this page rather than navigating back,
                            // so the form is not left on a stack.
                            Application.Current.MainPage = new MainPageCS();
                        }
                        else
                        {
                            await DisplayAlert("Warning", "Add new device failed. Please try again or contact Contoso.", "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("OOPS", "Add new device failed. Please try again or contact Contoso.", "OK");
                }
            }
        }
        //Validate numeric entry
        internal static bool IsDigitsOnly(string str)
        {
            // An empty string returns true because the loop never runs; the add handler rules it
            // out first with IsNullOrEmpty.
            foreach (char c in str)
            {
                // Only ASCII '0' to '9' count, so signs, decimal points and non-ASCII digits all
                // fail.
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }
        private void GetLocationButton_Clicked(object sender, EventArgs e)
        {
            GetLocationInfo();
        }
        //Get GPS location
        public async void GetLocationInfo()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium);
                // Returns null when no location is available, and in that case the entries are
                // left unchanged.
                var location = await Geolocation.GetLocationAsync(request);
                
                if (location != null)
                {
                    GPSLatEntry.Text = location.Latitude.ToString();
                    GPSLongEntry.Text = location.Longitude.ToString();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                GPSLatEntry.Text = "0";
                // Every failure path writes "0", the same value the add handler uses for blank GPS
                // fields.
                GPSLongEntry.Text = "0";
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                GPSLatEntry.Text = "0";
                GPSLongEntry.Text = "0";
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                GPSLatEntry.Text = "0";
                GPSLongEntry.Text = "0";
            }
            catch (Exception ex)
            {
                // Unable to get location
                GPSLatEntry.Text = "0";
                GPSLongEntry.Text = "0";
            }
        }
        private void timezonePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Maps the picker's display text to a name and offset pair; text that matches no case
            // leaves both fields as they were.
            String selected = timezonePicker.Items[timezonePicker.SelectedIndex];
          
            switch (selected)
            {
                case "Alaskan Standard Time (AKT)":
                    timezone = "Alaskan Standard Time";
                    timeoffset = "-3.000";
                    break;
                case "Pacific Standard Time (PT)":
                    timezone = "Pacific Standard Time";
                    timeoffset = "-2.000";
                    break;
                case "Central Standard Time (CT)":
                    timezone = "Central Standard Time";
                    timeoffset = "0.000";
                    break;
                case "Eastern Standard Time (ET)":
                    timezone = "Eastern Standard Time";
                    timeoffset = "1.000";
                    break;
                case "Mountain Standard Time (MT)":
                    timezone = "Mountain Standard Time";
                    timeoffset = "-1.000";
                    break;
                case "Hawaiian Standard Time (HAT)":
                    timezone = "Hawaiian Standard Time";
                    timeoffset = "-5.000";
                    break;
            }
        }
    }
}

/*
 * Lets the user view, edit or delete one remote device and register a new one, by reading and
 * writing device records through HTTP GET requests whose query strings carry every value. The
 * constructor stores the device's ID, serial number and location, then starts the edit load at
 * once. That load fetches the client ID, the free serial numbers, the alert status and the
 * device's fields, and fills the edit controls. The add panel loads its own serial list, and both
 * loads set the shared clientID that the add request later sends. The timeoffset field is set by
 * the edit load or by the time zone picker and is read by the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Net.Http;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteContactorAddEditDeletePage : ContentPage
    {
        /// <summary>
        /// timezone holds the picker's zone name, and timeoffset holds the offset string sent as
        /// TimeZone on save; both start empty, so a save before any zone is known sends an empty
        /// TimeZone.
        /// </summary>
        private string timezone = "";
        private string timeoffset = "";
        /// <summary>
        /// clientID is filled by whichever of the two serial-number loads finishes last; the other
        /// three come from the constructor and are not reassigned in this page.
        /// </summary>
        public string clientID, DeviceID, serialnumber, location;
        public RemoteContactorAddEditDeletePage(string DeviceIDRef, string serialnumberRef, string locationref)
        {
            DeviceID = DeviceIDRef;
            serialnumber = serialnumberRef;
            location = locationref;
            // InitializeComponent has to run before the handler below is attached and the fields
            // are loaded, because it creates HelperBtn and the other named controls.
            InitializeComponent();
            HelperBtn.Clicked += async (sender, e) =>
            {
                await DisplayAlert("Device Info Guide", "This page allows you to view and edit the device's basic info. Click SAVE CHANGE button after you make changes or CANCEL button if you wish to go back to Home Page." + "\n" + "* If you want your device's GPS location saved, click GET LOCATION button." + "\n" + "*If you want to set up report AutoSend schedule, click AUTO SEND button." + "\n" + "*If you want to add personal notes about this device, click NOTES button.", "OK");
            };
            // The title shows at most the last four characters: for "120045", Math.Max(0, 6-4)=2
            // gives "0045"; for "45" the start is 0 and the whole ID shows.
            Title = "Edit Device ID: " + DeviceID.Substring(Math.Max(0, DeviceID.Length - 4));
            // Passing nulls works because the handler ignores its arguments; since it is async
            // void, the constructor returns before the load finishes, so the edit fields fill in
            // later.
            EditButton_Clicked(null, null);
        }

        async private void Button_Clicked_1(object sender, EventArgs e)//CANCEL button on ADD tab
        {
            // Hides all three panels before leaving the page.
            AddStackLayOut.IsVisible = false;
            EditStackLayOut.IsVisible = false;
            DeleteStackLayOut.IsVisible = false;
            await Navigation.PopAsync();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Shows the add panel and starts the serial-number load without awaiting it, so the
            // picker fills in after the click returns.
            AddStackLayOut.IsVisible = true;

            GetListofSerialNumber();
        }
        /// <summary>
        /// Writes the device's position into the add panel's GPS entries. A null result leaves the
        /// entries as they were, while any exception writes "0" to both, the same default the add
        /// request uses for empty GPS fields.
        /// </summary>
        public async void GetLocationInfo()
        {
            try
            {
                Location location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
                if (location != null)
                {
                    GPSLatEntry.Text = location.Latitude.ToString();
                    GPSLongEntry.Text = location.Longitude.ToString();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                GPSLatEntry.Text = "0";
                GPSLongEntry.Text = "0";
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException fneEx)
            {
                GPSLatEntry.Text = "0";
                GPSLongEntry.Text = "0";
                // Handle not enabled on device exception
            }
            catch (PermissionException pEx)
            {
                GPSLatEntry.Text = "0";
                GPSLongEntry.Text = "0";
                // Handle permission exception
            }
            catch (Exception ex)
            {
                GPSLatEntry.Text = "0";
                GPSLongEntry.Text = "0";
                // Unable to get location
            }
        }
        private void GetLocationButton_Clicked(object sender, EventArgs e)
        {
            GetLocationInfo();
        }

        /// <summary>
        /// Resolves the client ID from the stored user name, then fills the add picker with the
        /// serial numbers the server lists for that client; when no user name is stored it does
        /// nothing.
        /// </summary>
        async void GetListofSerialNumber()
        {
            try
            {
                if (Application.Current.Properties.ContainsKey("userName"))
                {

                    var inputUserName = Application.Current.Properties["userName"].ToString();
                    var inputPasswordText = Application.Current.Properties["password"].ToString();
                    var httpClient1 = new HttpClient();
                    // Only the user name goes into this lookup, escaped so that characters such as
                    // spaces or '&' stay inside the parameter.
                    string clientIDContent = await httpClient1.GetStringAsync("http://devices.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(inputUserName));
                    List<ClientIDInfo> getClientIDQueryResult = JsonConvert.DeserializeObject<List<ClientIDInfo>>(clientIDContent);//result of ClientID
                    // Only the first entry counts; an empty list makes [0] throw, which lands in
                    // the catch below and shows the generic alert.
                    clientID = getClientIDQueryResult[0].ClientID.ToString();

                    var httpClient2 = new HttpClient();
                    string s = await httpClient2.GetStringAsync("http://devices.example/MultipleAPIs.aspx?code=RCGetSerialNumberList&ClientID=" + clientID);
                    List<SerialNumberListModel> serialnumberlist = JsonConvert.DeserializeObject<List<SerialNumberListModel>>(s);
                    SerialNumberPicker.ItemsSource = serialnumberlist;

                    // Items reflects the new ItemsSource, so zero means the server returned no
                    // serial numbers; the page then closes because a device can't be added without
                    // one.
                    if (SerialNumberPicker.Items.Count == 0)
                    {
                        await DisplayAlert("Warning", "There is no available serial number to create new device.", "OK");
                        await Navigation.PopAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        //Register new Device
        async private void Button_Clicked_AddNewDevice(object sender, EventArgs e)
        {
            // Rejects the add when no serial number is picked, a required entry is empty, the
            // device ID has a non-digit, or the ID is all zeros with one to four digits.
            // IsNullOrEmpty runs before isNum, so isNum never sees null or an empty string;
            // "00000" passes this check.
            if (SerialNumberPicker.SelectedIndex == -1 || string.IsNullOrEmpty(LocationEntry.Text) || string.IsNullOrEmpty(DeviceIDEntry.Text) || string.IsNullOrEmpty(CityEntry.Text) || string.IsNullOrEmpty(StateEntry.Text) || !isNum(DeviceIDEntry.Text) || DeviceIDEntry.Text == "0" || DeviceIDEntry.Text == "00" || DeviceIDEntry.Text == "000" || DeviceIDEntry.Text == "0000")
            {
                await DisplayAlert("Warning", "One of the fields is empty (except Add Note and GPS are optional) and/or invalid value (DeviceID and GPS is digit only)", "OK");
            }
            else
            {
                var client = new HttpClient();
                //get all functions to be saved from UI......
                if ((AddANoteEntry.Text == null ? string.Empty : AddANoteEntry.Text) == "")//addnote
                {
                    // Fills blank optional fields with defaults before sending: the note becomes
                    // "No Note" and each empty GPS entry becomes "0".
                    AddANoteEntry.Text = "No Note";
                }
                if ((GPSLatEntry.Text == null ? string.Empty : GPSLatEntry.Text) == "")//GPSLat
                {
                    GPSLatEntry.Text = "0";
                }
                if ((GPSLongEntry.Text == null ? string.Empty : GPSLongEntry.Text) == "")//GPSLng
                {
                    GPSLongEntry.Text = "0";
                }
                // Left-pads the device ID to four digits, so "7" becomes "0007" and "42" becomes
                // "0042"; IDs of four or more digits are kept. Padding happens before the
                // duplicate check so the ID is compared and saved in the same form.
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
                //check existing device id
                try
                {
                    // clientID here comes from the serial-number load started when the add panel
                    // opened, or from the edit load.
                    var siteListContent = await client.GetStringAsync("http://devices.example/GetSiteAPI.aspx?ClientID=" + clientID + "&Code=WithoutSiteName");
                    List<GetSiteModel> getsitelist = JsonConvert.DeserializeObject<List<GetSiteModel>>(siteListContent);
                    // Drops sites without an ID so the ToString comparison below never runs on
                    // null.
                    getsitelist.RemoveAll(x => x.SiteID == null);
                    // Looks for an existing site whose ID equals the padded text exactly; null
                    // means the ID is free.
                    string SiteIDDevice = getsitelist.Select(x => x.SiteID).ToList().FirstOrDefault(x => x.ToString() == DeviceIDEntry.Text);

                    if (SiteIDDevice != null)
                    {
                        await DisplayAlert("Warning", "Device ID that you chose already exists. Please try a different ID.", "OK");
                    }
                    else
                    {
                        // Sends every field as a query parameter. Text fields are URL-escaped,
                        // while the ID, serial number, GPS values and AC choice are appended as
                        // they are. Picker Items hold the displayed strings, so the serial sent is
                        // the selected entry's display text. An AC picker with no selection gives
                        // index -1, which throws and is reported by the catch as a failed add.
                        HttpResponseMessage response = await client.GetAsync("http://devices.example/MultipleAPIs.aspx?code=RCAddNewDevice&ClientID=" + clientID + "&DeviceID=" + DeviceIDEntry.Text + "&SerialNumber=" + SerialNumberPicker.Items[SerialNumberPicker.SelectedIndex] + "&Location=" + Uri.EscapeDataString(LocationEntry.Text) + "&City=" + Uri.EscapeDataString(CityEntry.Text) + "&State=" + Uri.EscapeDataString(StateEntry.Text) + "&AddANote=" + Uri.EscapeDataString(AddANoteEntry.Text) + "&GPSLat=" + GPSLatEntry.Text + "&GPSLong=" + GPSLongEntry.Text + "&ACDetection=" + acDetectionAddPicker.Items[acDetectionAddPicker.SelectedIndex]);
                        // Only a success status closes the page; otherwise the user stays, with
                        // the entries as padded and defaulted above.
                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Notification", "New device is successfully saved.", "OK");
                            await Navigation.PopAsync();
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

        /// <summary>
        /// Loads the device being edited and fills the edit panel. It fetches the device record by
        /// SiteID, then, when a user name is stored, the client ID, the serial list and the AC
        /// alert status; text fields and pickers come from the first record. Any exception,
        /// including an empty record list, ends in one generic alert and leaves later fields unset.
        /// </summary>
        async void EditButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                EditStackLayOut.IsVisible = true;

                var client = new HttpClient();

                var s = await client.GetStringAsync("http://devices.example/MultipleAPIs.aspx?code=RCGetDeviceInfoToEdit&SiteID=" + DeviceID);

                List<ContactorDeviceForEditModel> DeviceInfolist = JsonConvert.DeserializeObject<List<ContactorDeviceForEditModel>>(s);

                //GET list of Serial number for PICKER

                if (Application.Current.Properties.ContainsKey("userName"))
                {

                    var inputUserName = Application.Current.Properties["userName"].ToString();
                    var inputPasswordText = Application.Current.Properties["password"].ToString();
                    var httpClient1 = new HttpClient();
                    string clientIDContent = await httpClient1.GetStringAsync("http://devices.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(inputUserName));
                    List<ClientIDInfo> getClientIDQueryResult = JsonConvert.DeserializeObject<List<ClientIDInfo>>(clientIDContent);//result of ClientID
                    // Overwrites clientID, so whichever of the two loads runs last decides the
                    // value.
                    clientID = getClientIDQueryResult[0].ClientID.ToString();

                    string serialNumberContent = await client.GetStringAsync("http://devices.example/MultipleAPIs.aspx?code=RCGetSerialNumberList&ClientID=" + clientID);
                    List<SerialNumberListModel> serialnumberlist = JsonConvert.DeserializeObject<List<SerialNumberListModel>>(serialNumberContent);

                    // The device's current serial number is appended to the available ones so it
                    // can be shown and selected; SelectedItem is that same instance, so the picker
                    // matches it.
                    SerialNumberListModel SerialNumberCurrent = new SerialNumberListModel();
                    SerialNumberCurrent.SerialNumber = DeviceInfolist.Select(x => x.SerialNumber).First();
                    serialnumberlist.Add(SerialNumberCurrent);
                    SerialNumberPickerEdit.ItemsSource = serialnumberlist;
                    SerialNumberPickerEdit.SelectedItem = SerialNumberCurrent;
                    SerialNumberPickerEdit.Title = "Available serial numbers";

                    //For AC detection, get bool value and set the picker
                    string sAC = await client.GetStringAsync("http://devices.example/MultipleAPIs.aspx?code=RCGetAlertStatus&SiteID=" + DeviceID);
                    List<RCAlertStatusModel> ACDetection = JsonConvert.DeserializeObject<List<RCAlertStatusModel>>(sAC);
                    // AC detection is the entry with InputIdentifier "01", and when none exists
                    // FirstOrDefault yields false. Index 0 stands for enabled and 1 for disabled,
                    // the same mapping the save uses.
                    var StatusACDetection = ACDetection.Where(x => x.InputIdentifier == "01").Select(x => x.Enabled).FirstOrDefault();
                    if (StatusACDetection == false)
                    {
                        ACDetectionEditPicker.SelectedIndex = 1;
                    }
                    else
                    {
                        ACDetectionEditPicker.SelectedIndex = 0;
                    }
                }

                //Entry location
                LocationEntryEdit.Text = DeviceInfolist.Select(x => x.Name).First();
                //picker Active
                if (DeviceInfolist.Select(x => x.Active).First().ToString() == "True")
                {
                    // Active is a bool, and bool.ToString gives "True" or "False", which map to
                    // the picker items "Yes" and "No".
                    ActivePicker.SelectedItem = "Yes";
                }
                else if (DeviceInfolist.Select(x => x.Active).First().ToString() == "False")
                {
                    ActivePicker.SelectedItem = "No";
                }
                //Latitude, Longitude
                LatitudeEntryEdit.Text = DeviceInfolist.Select(x => x.sLatitude).First();
                // Latitude and longitude are copied as the server's strings, without parsing.
                LongitudeEntryEdit.Text = DeviceInfolist.Select(x => x.sLongitude).First();
                //City, State
                CityEntryEdit.Text = DeviceInfolist.Select(x => x.City).First();
                StateEntryEdit.Text = DeviceInfolist.Select(x => x.State).First();
                //Time zone
                if (DeviceInfolist.Select(x => x.TimeZone).First().ToString() == "0.000")
                {
                    // The switch below handles these same values and sets the final selection for
                    // them.
                    timezonePicker.SelectedItem = "Central Standard Time (CT)";
                }
                else if (DeviceInfolist.Select(x => x.TimeZone).First().ToString() == "-3.000")
                {
                    timezonePicker.SelectedItem = "";
                }
                // Maps the stored offset text to a picker label and keeps the same text in
                // timeoffset, so a save without touching the picker resends the loaded offset. The
                // match is exact: "0.000" matches but "0" does not, and an unlisted value leaves
                // both unchanged.
                switch (DeviceInfolist.Select(x => x.TimeZone).First().ToString())
                {
                    case "-3.000":
                        timezonePicker.SelectedItem = "Alaskan Standard Time (AKT)";
                        timeoffset = "-3.000";
                        break;
                    case "-2.000":
                        timezonePicker.SelectedItem = "Pacific Standard Time (PT)";
                        timeoffset = "-2.000";
                        break;
                    case "0.000":
                        timezonePicker.SelectedItem = "Central Standard Time (CT)";
                        timeoffset = "0.000";
                        break;
                    case "1.000":
                        timezonePicker.SelectedItem = "Eastern Standard Time (ET)";
                        timeoffset = "1.000";
                        break;
                    case "-1.000":
                        timezonePicker.SelectedItem = "Mountain Standard Time (MT)";
                        timeoffset = "-1.000";
                        break;
                    case "-5.000":
                        timezonePicker.SelectedItem = "Hawaiian Standard Time (HAT)";
                        timeoffset = "-5.000";
                        break;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        /// <summary>
        /// Works like the add panel's location lookup but writes into the edit panel's latitude and
        /// longitude entries.
        /// </summary>
        public async void GetLocationInfoForEdit()
        {
            try
            {
                Location location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
                if (location != null)
                {
                    LatitudeEntryEdit.Text = location.Latitude.ToString();
                    LongitudeEntryEdit.Text = location.Longitude.ToString();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                LatitudeEntryEdit.Text = "0";
                LongitudeEntryEdit.Text = "0";
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException fneEx)
            {
                LatitudeEntryEdit.Text = "0";
                LongitudeEntryEdit.Text = "0";
                // Handle not enabled on device exception
            }
            catch (PermissionException pEx)
            {
                LatitudeEntryEdit.Text = "0";
                LongitudeEntryEdit.Text = "0";
                // Handle permission exception
            }
            catch (Exception ex)
            {
                LatitudeEntryEdit.Text = "0";
                LongitudeEntryEdit.Text = "0";
                // Unable to get location
            }
        }
        private void GetLocationButtonForEdit_Clicked(object sender, EventArgs e)
        {
            GetLocationInfoForEdit();
        }

        /// <summary>
        /// Returns true only if every character is an ASCII digit from '0' to '9'; an empty string
        /// has nothing to fail and returns true, and a null string throws when enumerated.
        /// </summary>
        internal static bool isNum(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Saves the edited fields first and sends the AC detection choice only after that request
        /// returns a success status.
        /// </summary>
        async private void Button_Clicked_SubmitChanged(object sender, EventArgs e)
        {
            var client = new HttpClient();

            string ActiveValue = "";
            // Turns the picker's Yes/No back into the "True"/"False" text the server receives; any
            // other item leaves it empty.
            if (ActivePicker.Items[ActivePicker.SelectedIndex].ToString() == "Yes")
            {
                ActiveValue = "True";
            }
            else if (ActivePicker.Items[ActivePicker.SelectedIndex].ToString() == "No")
            {
                ActiveValue = "False";
            }

            try
            {
                // TimeZone sends timeoffset from the load or the picker, with trailing whitespace
                // trimmed; null text entries become empty strings before escaping.
                HttpResponseMessage response = await client.GetAsync("http://devices.example/MultipleAPIs.aspx?code=RCSaveEditDevice&SiteID=" + DeviceID + "&TimeZone=" + timeoffset.TrimEnd() + "&SerialNumber=" + SerialNumberPickerEdit.Items[SerialNumberPickerEdit.SelectedIndex] + "&Active=" + ActiveValue + "&Name=" + Uri.EscapeDataString(LocationEntryEdit.Text ?? string.Empty) + "&City=" + Uri.EscapeDataString(CityEntryEdit.Text ?? string.Empty) + "&State=" + Uri.EscapeDataString(StateEntryEdit.Text ?? string.Empty) + "&sLatitude=" + LatitudeEntryEdit.Text + "&sLongitude=" + LongitudeEntryEdit.Text);
                if (response.IsSuccessStatusCode)
                {
                    // Index 0 sends ACDetection=True and index 1 sends False, matching the load.
                    // The page closes after either branch, and also when neither index is set,
                    // though then without the success alert.
                    if (ACDetectionEditPicker.SelectedIndex == 0)
                    {
                        HttpResponseMessage responseAC = await client.GetAsync("http://devices.example/MultipleAPIs.aspx?code=RCSaveAlertStatusFromEdit&SiteID=" + DeviceID + "&ACDetection=True");
                        await DisplayAlert("Notification", "Change is successfully saved.", "OK");
                    }
                    else if (ACDetectionEditPicker.SelectedIndex == 1)
                    {
                        HttpResponseMessage responseAC = await client.GetAsync("http://devices.example/MultipleAPIs.aspx?code=RCSaveAlertStatusFromEdit&SiteID=" + DeviceID + "&ACDetection=False");
                        await DisplayAlert("Notification", "Change is successfully saved.", "OK");
                    }
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Warning", "Failed to edit device. Please try again or contact Contoso.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Failed to edit device. Please try again or contact Contoso.", "OK");
            }
        }

        async private void DeleteButton_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert with two buttons returns true only for the "Yes" choice, so choosing
            // Cancel skips the delete.
            bool answer = await DisplayAlert("Warning", "Are you sure to delete this device? (Serial number: " + serialnumber + ")", "Yes", "Cancel");
            if (answer == true)
            {
                try
                {
                    var client = new HttpClient();
                    // Deletes by SiteID alone; the serial number appears only in the confirmation
                    // text.
                    HttpResponseMessage response = await client.GetAsync("http://devices.example/MultipleAPIs.aspx?code=RCDeleteDevice&SiteID=" + DeviceID);
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "This device is successfully deleted", "Ok");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Notification", "Device deletion failed. Please try again or contact Contoso.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("OOPS", "Device deletion failed. Please try again or contact Contoso.", "OK");
                }
            }
        }

        private void ReadNotesButton_Clicked(object sender, EventArgs e)
        {
            // Opens the notes page without awaiting the push, passing the ID and serial number
            // given to the constructor.
            Navigation.PushAsync(new RCReadNotes(DeviceID, serialnumber));

        }

        private void AutoSendButton_Clicked(object sender, EventArgs e)
        {
            // Passes the location as currently typed in the edit panel and the serial currently
            // selected there, not the constructor's values; indexing Items needs a selected
            // serial.
            Navigation.PushAsync(new RCReadAutoSend(DeviceID, LocationEntryEdit.Text, SerialNumberPickerEdit.Items[SerialNumberPickerEdit.SelectedIndex]));
        }

        private void NotesButton_Clicked(object sender, EventArgs e)
        {

        }
        #region Time Zone
        /// <summary>
        /// Keeps timezone and timeoffset in step with the picker; for example, choosing "Pacific
        /// Standard Time (PT)" sets "Pacific Standard Time" and "-2.000". A label not listed leaves
        /// both fields as they were.
        /// </summary>
        private void timezonePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            string timeZoneValue = timezonePicker.Items[timezonePicker.SelectedIndex].ToString();
            switch (timeZoneValue)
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
        #endregion
    }
}

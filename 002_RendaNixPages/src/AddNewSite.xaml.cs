/*
 * Runs a page where a signed-in user claims a new four-digit site ID and registers a site under
 * their client. When the page is built, it fetches the user's client ID from the web API. The ID
 * check then downloads the client's existing site IDs, suggests or pads an ID, and reveals the
 * detail fields only when the ID is free. Saving reads the device location, rejects a serial
 * number already on record, and sends every field as query parameters of a single GET request.
 * Entry visibility is the shared state: the site-ID TextChanged handler hides all detail fields
 * whenever the ID text changes, so each check must show them again after padding.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
	public partial class AddNewSite : ContentPage
	{
        /// <summary>
        /// Read during construction, so the "userName" application property must already be set
        /// before this page is created; the value is sent as UserID when saving.
        /// </summary>
        string UserID = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
        /// <summary>
        /// Filled asynchronously by GetSite after construction; the check and save requests embed
        /// it in their URLs, and saving also prefixes it to the site ID.
        /// </summary>
        string clientID;
        /// <summary>
        /// -1 means nothing has been picked yet; saving is refused while either this or
        /// EquipmentTypeID still holds -1.
        /// </summary>
        string CommunicationModeID = "-1";
        string EquipmentTypeID = "-1";

        /// <summary>
        /// Replaced on every ID check with the client's site list, minus entries whose SiteID is
        /// null, and matched against the padded entry text.
        /// </summary>
        List<GetSiteModel> listofSiteToListToCompareWithNewSiteID = new List<GetSiteModel>();

        /// <summary>
        /// Last site ID in the order the server returned it, parsed as an integer, or 0 when the
        /// list is empty; used to suggest the next ID.
        /// </summary>
        int lastSiteIDItem;

        /// <summary>
        /// Set by GetLocationInfo before each save: "0" when the lookup throws, and left unchanged
        /// when no location comes back.
        /// </summary>
        string Latitude;
        string Longitude;

        public AddNewSite ()
		{
            InitializeComponent();
            // Not awaited, so the constructor returns while the client ID request is still
            // running.
            GetSite();
        }

        private void AndNewSiteButton_Clicked(object sender, EventArgs e)
        {
            EnterNewSiteIDEntry.IsVisible = true;
            CheckNewSiteIDButton.IsVisible = true;
        }

        private void SitePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The label "Add New Site" opens the ID step, and any other choice hides and empties
            // the new-site form. Clearing the site ID text also fires its TextChanged handler,
            // which hides the save button.
            if(SitePicker.Items[SitePicker.SelectedIndex] == "Add New Site")
            {
                EnterNewSiteIDEntry.IsVisible = true;
                CheckNewSiteIDButton.IsVisible = true;
            }
            else
            {
                EnterNewSiteIDEntry.IsVisible = false;
                EnterNewSiteIDEntry.Text = null;
                EnterSiteNameEntry.IsVisible = false;
                EnterSiteNameEntry.Text = null;
                EnterNewCityEntry.IsVisible = false;
                EnterNewCityEntry.Text = null;
                EnterNewStateEntry.IsVisible = false;
                EnterNewStateEntry.Text = null;
                EnterNewSerialNumberEntry.IsVisible = false;
                EnterNewSerialNumberEntry.Text = null;
                CommunicationModePicker.IsVisible = false;
                TransmittalIDStackLayOut.IsVisible = false;
                EnterStatusEntry.IsVisible = false;
                EquipmentTypePicker.IsVisible = false;
                AddNoteStackLayout.IsVisible = false;
                AddNoteEntry.Text = null;



            }
        }

        //get clientID of the user
        public async void GetSite()
        {

            try
            {
                var http = new HttpClient();

                string inputUsername = "";

                //to check if the preference is holding the key
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("userName"))

                {

                    // Without the "userName" key the request is skipped and clientID stays null.
                    inputUsername = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
                    string inputPassword = Xamarin.Forms.Application.Current.Properties["password"].ToString();

                    string clientIDContent = await new HttpClient().GetStringAsync($"http://api.sitemonitor.example/GetClientIDAPI.aspx?username={inputUsername}");
                    var getClientIDObject = JsonConvert.DeserializeObject<List<ClientIDInfo>>(clientIDContent);
                    var clientIDList = getClientIDObject.ToList();
                    // The response is a JSON array and only its first element's ClientID is used;
                    // an empty array throws here and ends in the warning alert.
                    clientID = clientIDList[0].ClientID.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure while fetching the client ID only shows an alert, and clientID keeps
                // its earlier value.
                await DisplayAlert("Warning", "Add new site failed. Please try again or contact Fabrikam.", "OK");
            }


        }

        //Begin the process of checking whether site ID entered by the user already exists
        public async void CheckNewSiteIDButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The site list is fetched fresh on every press, so the duplicate check sees sites
                // added since the page opened.
                var siteListContent = await new HttpClient().GetStringAsync($"http://api.sitemonitor.example/GetSiteAPI.aspx?ClientID={clientID}&Code=WithoutSiteName");
                listofSiteToListToCompareWithNewSiteID = JsonConvert.DeserializeObject<List<GetSiteModel>>(siteListContent).ToList();

                listofSiteToListToCompareWithNewSiteID.RemoveAll(x => x.SiteID == null);
                var sortGetSiteObject = listofSiteToListToCompareWithNewSiteID.Select(x => x.SiteID).ToList();
                // Takes the last element, not the largest: a list ending in "0042" gives 42, so an
                // empty entry is offered 0043. A non-numeric last ID makes int.Parse throw and
                // lands in the catch.
                lastSiteIDItem = sortGetSiteObject.Count == 0 ? 0 : int.Parse(sortGetSiteObject[sortGetSiteObject.Count - 1].ToString());

                // An empty entry means the user wants the next ID suggested rather than typing
                // one.
                if (string.IsNullOrEmpty(EnterNewSiteIDEntry.Text))
                {
                    int inputSiteIDInt = lastSiteIDItem + 1;
                    string inputSiteIDString = inputSiteIDInt.ToString();

                    // Left-pads the suggestion to four digits, so 43 becomes "0043". A five-digit
                    // suggestion, which comes from a last ID of 9999 or more, is rejected and the
                    // method returns without showing the form.
                    switch (inputSiteIDString.Length)
                    {
                        case 1:
                            inputSiteIDString = "000" + inputSiteIDString;
                            break;

                        case 2:
                            inputSiteIDString = "00" + inputSiteIDString;
                            break;

                        case 3:
                            inputSiteIDString = "0" + inputSiteIDString;
                            break;

                        case 4:
                            inputSiteIDString = inputSiteIDString;
                            break;

                        case 5:
                            await DisplayAlert("Warning", "Site ID is 4-digit number only. Please select a different number or contact Fabrikam.", "OK");
                            return;
                    

                    }

                    // Writing the suggestion fires the TextChanged handler, which hides the detail
                    // fields, so they are shown again right after.
                    EnterNewSiteIDEntry.Text = inputSiteIDString;
                    EnterSiteNameEntry.IsVisible = true;
                    EnterNewCityEntry.IsVisible = true;
                    EnterNewStateEntry.IsVisible = true;
                    EnterNewSerialNumberEntry.IsVisible = true;
                    CommunicationModePicker.IsVisible = true;
                    TransmittalIDStackLayOut.IsVisible = true;
                    EnterStatusEntry.IsVisible = true;
                    EquipmentTypePicker.IsVisible = true;
                    AddNoteStackLayout.IsVisible = true;
                    SaveNewSiteButton.IsVisible = true;


            
            }
                else if(EnterNewSiteIDEntry.Text.ToString() == "0" || EnterNewSiteIDEntry.Text.ToString() == "00" || EnterNewSiteIDEntry.Text.ToString() == "000" || EnterNewSiteIDEntry.Text.ToString() == "0000")
                {
                    // Entries of one to four zeros are turned away because site IDs run from 1 to
                    // 9999.
                    await DisplayAlert("Warning", "Invalid input. Site ID must be from 1 to 9999. Please try again.", "OK");
                }

                else
                {


                    // The length is taken before padding, so the later checks still know whether
                    // the typed text had one to four characters.
                    int newSiteIDLetterCount = EnterNewSiteIDEntry.Text.ToString().Length;

                    //testing how many characters the site ID is
                    switch (newSiteIDLetterCount)
                    {
                        case 0:
                            await DisplayAlert("Warning", "Site ID cannot be empty. Please try again!", "OK");
                            EnterSiteNameEntry.IsVisible = false;
                            EnterNewCityEntry.IsVisible = false;
                            EnterNewStateEntry.IsVisible = false;
                            EnterNewSerialNumberEntry.IsVisible = false;
                            CommunicationModePicker.IsVisible = false;
                            TransmittalIDStackLayOut.IsVisible = false;
                            EnterStatusEntry.IsVisible = false;
                            EquipmentTypePicker.IsVisible = false;
                            AddNoteStackLayout.IsVisible = false;
                            SaveNewSiteButton.IsVisible = false;

                       
                            break;

                        case 1:
                            // Padding changes the text and so fires the TextChanged handler that
                            // hides the detail fields; the block after the switch shows them again
                            // when the ID is free. Example: "7" becomes "0007".
                            EnterNewSiteIDEntry.Text = "000" + EnterNewSiteIDEntry.Text.ToString();
                            break;

                        case 2:
                            EnterNewSiteIDEntry.Text = "00" + EnterNewSiteIDEntry.Text.ToString();
                            break;

                        case 3:
                            EnterNewSiteIDEntry.Text = "0" + EnterNewSiteIDEntry.Text.ToString();
                            break;

                        case 4:
                            EnterNewSiteIDEntry.Text = EnterNewSiteIDEntry.Text.ToString();
                            break;

                        // Five or more characters exceed the four-digit limit, and the text is
                        // left as typed.
                        default:
                            await DisplayAlert("Warning", "Site ID is 4-digit number only. Please try again!", "OK");
                            EnterSiteNameEntry.IsVisible = false;
                            EnterNewCityEntry.IsVisible = false;
                            EnterNewStateEntry.IsVisible = false;
                            EnterNewSerialNumberEntry.IsVisible = false;
                            CommunicationModePicker.IsVisible = false;
                            TransmittalIDStackLayOut.IsVisible = false;
                            EnterStatusEntry.IsVisible = false;
                            EquipmentTypePicker.IsVisible = false;
                            AddNoteStackLayout.IsVisible = false;
                            SaveNewSiteButton.IsVisible = false;

                            break;
                    }

                    //comparison of the site ID input
                    var sortedSiteID = listofSiteToListToCompareWithNewSiteID.FirstOrDefault(x => x.SiteID == EnterNewSiteIDEntry.Text.ToString());

                    // The lookup runs on the padded text, so the server's site IDs are matched in
                    // the same four-digit form. The length bounds keep rejected entries from
                    // opening the form.
                    if (sortedSiteID == null && newSiteIDLetterCount < 5 && newSiteIDLetterCount > 0)
                    {
                        EnterSiteNameEntry.IsVisible = true;
                        EnterNewCityEntry.IsVisible = true;
                        EnterNewStateEntry.IsVisible = true;
                        EnterNewSerialNumberEntry.IsVisible = true;
                        CommunicationModePicker.IsVisible = true;
                        TransmittalIDStackLayOut.IsVisible = true;
                        EnterStatusEntry.IsVisible = true;
                        EquipmentTypePicker.IsVisible = true;
                        AddNoteStackLayout.IsVisible = true;
                        SaveNewSiteButton.IsVisible = true;

                    }
                    // A match means the ID is taken, so the form stays hidden and nothing can be
                    // saved under that ID.
                    if (sortedSiteID != null && newSiteIDLetterCount < 5 && newSiteIDLetterCount > 0)
                    {
                        await DisplayAlert("Warning", "This site ID number already exists. Please try a different number.", "OK");
                        EnterSiteNameEntry.IsVisible = false;
                        EnterNewCityEntry.IsVisible = false;
                        EnterNewStateEntry.IsVisible = false;
                        EnterNewSerialNumberEntry.IsVisible = false;
                        CommunicationModePicker.IsVisible = false;
                        TransmittalIDStackLayOut.IsVisible = false;
                        EnterStatusEntry.IsVisible = false;
                        EquipmentTypePicker.IsVisible = false;
                        AddNoteStackLayout.IsVisible = false;
                        SaveNewSiteButton.IsVisible = false;


                    }
                }
            }
            catch (Exception ex)
            {
                // Network and parse failures during the check end here.
                await DisplayAlert("Warning", "Add new site failed. Please try again or contact Fabrikam.", "OK");
            }
        }

        //saving part
        private async void SaveNewSiteButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Awaited first so that Latitude and Longitude hold values when the save URL is
                // built.
                await GetLocationInfo();

                //do not allow empty input!!!!
                if (!string.IsNullOrEmpty(EnterSiteNameEntry.Text) && !string.IsNullOrEmpty(EnterNewCityEntry.Text) && !string.IsNullOrEmpty(EnterNewStateEntry.Text) &&
                    !string.IsNullOrEmpty(EnterNewSerialNumberEntry.Text) && IsStringNumeric(EnterNewSiteIDEntry.Text) && CommunicationModeID != "-1" && EquipmentTypeID != "-1")
                {
                    // Serial numbers are stored in upper case. Upper-casing the serial also
                    // rewrites the transmittal ID through the serial's TextChanged handler, and
                    // the transmittal ID is then upper-cased in its own right.
                    EnterNewSerialNumberEntry.Text = EnterNewSerialNumberEntry.Text.ToUpperInvariant();
                    EnterTransmittalIDEntry.Text = EnterTransmittalIDEntry.Text.ToUpperInvariant();

                    if (string.IsNullOrEmpty(AddNoteEntry.Text))
                    {
                        // An empty note is sent as "None" so the Message parameter always carries
                        // text.
                        AddNoteEntry.Text = "None" ;
                    }


                    //API serialNumber get begin
                    var serialNumberContent = await new HttpClient().GetStringAsync($"http://api.sitemonitor.example/MultipleAPIs.aspx?Code=GetSiteSerialNumber");
                    var getSiteSerialNumberObject = JsonConvert.DeserializeObject<List<SiteSerialNumberModel>>(serialNumberContent);
                    var sortSiteSerialNumberObject = getSiteSerialNumberObject.ToList();
                    // Server serials are trimmed before comparing and the entry is already upper
                    // case, so the comparison is exact, including case.
                    var specificSiteSerialNumberObject = sortSiteSerialNumberObject.FirstOrDefault(x => x.SerialNumber.Trim() == EnterNewSerialNumberEntry.Text);
                

                    if (specificSiteSerialNumberObject != null)
                    {
                        // The saved SiteID is the client ID followed by the four-digit number (see
                        // the save request), so its last four characters give the site number:
                        // with client 15 and site 0043, 150043 shows as 0043.
                        await DisplayAlert("Warning", "The serial number entered is already used for ClientID: " + specificSiteSerialNumberObject.ClientID.ToString() + " and SiteID: " + 
                            specificSiteSerialNumberObject.SiteID.ToString().Substring(specificSiteSerialNumberObject.SiteID.ToString().Length-4)
                            + ". Please use a different serial number or contact Fabrikam.", "OK");
                    }

                    else
                    {

                        //saving begin with all the information
                        var postContent = await new HttpClient().GetAsync($"http://api.sitemonitor.example/MultipleAPIs.aspx?Code=AddNewSite&ClientID={clientID}&SiteID={clientID + EnterNewSiteIDEntry.Text}&Name={Uri.EscapeDataString(EnterSiteNameEntry.Text)}&TransmittalID={Uri.EscapeDataString(EnterTransmittalIDEntry.Text)}&SerialNumber={Uri.EscapeDataString(EnterNewSerialNumberEntry.Text)}&CommunicationMode={CommunicationModeID}&EquipmentType={EquipmentTypeID}&Latitude={Latitude}&Longitude={Longitude}&City={Uri.EscapeDataString(EnterNewCityEntry.Text)}&State={Uri.EscapeDataString(EnterNewStateEntry.Text)}&UserID={UserID}&Message={Uri.EscapeDataString(AddNoteEntry.Text)}");

                        // Only the HTTP status decides which message appears; the response body is
                        // not read.
                        if (postContent.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Notification", "New site is successfully saved. If you want to modify change, please click Edit Existing Site button.", "OK");
                        }
                        else
                        {
                            await DisplayAlert("Warning", "Add new site failed. Please try again or contact Fabrikam.", "OK");
                        }



                        //After saving, go back to the default page
                        EnterSiteNameEntry.IsVisible = false;
                        // The form is reset whether or not the save succeeded.
                        EnterNewCityEntry.IsVisible = false;
                        EnterNewStateEntry.IsVisible = false;
                        EnterNewSerialNumberEntry.IsVisible = false;
                        CommunicationModePicker.IsVisible = false;
                        TransmittalIDStackLayOut.IsVisible = false;
                        EnterStatusEntry.IsVisible = false;
                        EquipmentTypePicker.IsVisible = false;
                        AddNoteStackLayout.IsVisible = false;
                        SaveNewSiteButton.IsVisible = false;

                        // Clearing the ID fires TextChanged too, so another save needs a fresh
                        // press of the check button.
                        EnterNewSiteIDEntry.Text = null;
                    } 

                }

                else
                {
                    // Reached when any required text is empty, the site ID has a non-digit, or a
                    // picker still holds -1.
                    await DisplayAlert("Warning", "One of the fields is empty OR New Site ID contains letters or special characters! Please check before submit. Thank you.", "OK");
                }
            }
            catch (Exception ex)
            {
                // Network errors, and null text reaching ToUpperInvariant or IsStringNumeric, end
                // here.
                await DisplayAlert("Warning", "Add new site failed. Please try again or contact Fabrikam.", "OK");
            }


        }

        

        //clean up unnecessary entry display
        public void EnterNewSiteIDEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change to the ID invalidates an earlier check, so the detail form stays hidden
            // until the check runs again.
            EnterSiteNameEntry.IsVisible = false;
            EnterNewCityEntry.IsVisible = false;
            EnterNewStateEntry.IsVisible = false;
            EnterNewSerialNumberEntry.IsVisible = false;
            CommunicationModePicker.IsVisible = false;
            TransmittalIDStackLayOut.IsVisible = false;
            EnterStatusEntry.IsVisible = false;
            EquipmentTypePicker.IsVisible = false;
            AddNoteStackLayout.IsVisible = false;
            SaveNewSiteButton.IsVisible = false;


        }

        //key communication mode into database
        public void CommunicationModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each listed label maps to the code sent as CommunicationMode; a label not listed
            // here leaves the previous code in place.
            if (CommunicationModePicker.Items[CommunicationModePicker.SelectedIndex] == "Ethernet")
            {
                CommunicationModeID = "10";
            }
            else if (CommunicationModePicker.Items[CommunicationModePicker.SelectedIndex] == "GSM (AT&T, T-Mobile)")
            {
                CommunicationModeID = "8";
            }
            else if (CommunicationModePicker.Items[CommunicationModePicker.SelectedIndex] == "CDMA (Verizon, Sprint)")
            {
                CommunicationModeID = "12";
            }
            else if (CommunicationModePicker.Items[CommunicationModePicker.SelectedIndex] == "Satellite (Orbcomm)")
            {
                CommunicationModeID = "2";
            }
        }

        //key equipment type into database
        private void EquipmentTypePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each listed label maps to the code sent as EquipmentType; any other label keeps the
            // previous code, which blocks saving while it is still -1.
            if (EquipmentTypePicker.Items[EquipmentTypePicker.SelectedIndex] == "TCP/IP")
            {
                EquipmentTypeID = "24";
            }
            else if (EquipmentTypePicker.Items[EquipmentTypePicker.SelectedIndex] == "Other")
            {
                EquipmentTypeID = "21";
            }
        }

        //instantly change transmittal ID when user enter serial number
        private void EnterNewSerialNumberEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the transmittal ID equal to the serial number as the user types.
            EnterTransmittalIDEntry.Text = EnterNewSerialNumberEntry.Text;
        }

        public async Task GetLocationInfo()
        {
            try
            {
                // Medium accuracy is requested. Each exception below sets both coordinates to "0",
                // so saving can go on without a location.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.Medium
                });

                if (location != null)
                {
                    Latitude = location.Latitude.ToString();
                    Longitude = location.Longitude.ToString();
                }
             }
            catch (FeatureNotSupportedException FNS)
            {
                // Handle not supported on device exception
                Latitude = "0";
                Longitude = "0";


            }
            catch (FeatureNotEnabledException fne)
            {
                // Handle not enabled on device exception
                Latitude = "0";
                Longitude = "0";
            }
            catch (PermissionException re)
            {
                Latitude = "0";
                Longitude = "0";
            }
            catch (Exception ex)
            {

                Latitude = "0";
                Longitude = "0";
            }
        }

        //see if the string contains letter or special character
        internal static bool IsStringNumeric(string str)
        {
            //use string as array to loop each individual character through asci code range
            foreach (char letter in str)
            {
                int asciCode = (int)letter;
                // Codes 48 to 57 are the characters '0' to '9', so any other character fails. An
                // empty string returns true, and a null string throws in the foreach.
                if (asciCode < 48 || asciCode > 57)
                {
                    return false;
                }
            }

            return true;
        }

        //direct to edit existing site page
        private async void EditSiteButton_Clicked(object sender, EventArgs e)
        {
            // Pushes the edit page onto the navigation stack, so going back returns here.
            await Navigation.PushAsync(new EditExistingSite());
        }
    }
}

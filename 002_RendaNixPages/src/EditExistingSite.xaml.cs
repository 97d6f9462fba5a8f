/*
 * Lets a signed-in user pick one of their monitored sites, load its stored details into a form,
 * change them and send them back to the server. The constructor starts GetSite, which looks up the
 * user's client ID and fills the site picker. Choosing a site builds siteID from that client ID
 * and fills the form, remembering the loaded communication-mode and equipment-type IDs so the two
 * lookup pickers can restore them on "Cancel". The GPS button can overwrite the coordinates, and
 * saving sends every field as query parameters and then reloads the selected site from the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.IO;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace RendaNix.Pages
{
	public partial class EditExistingSite : ContentPage
	{
        /// <summary>
        /// Set by GetSite from the first client-ID record, and used as the prefix of siteID; it
        /// stays null when no "userName" property is stored.
        /// </summary>
        string clientID;
        /// <summary>
        /// Built when a site is picked and reused by the save request, so saving before a site is
        /// picked sends an empty SiteID.
        /// </summary>
        string siteID;
        /// <summary>
        /// IDs as loaded from the server, kept so that choosing "Cancel" in a lookup picker puts
        /// the loaded value back; they are refreshed on each site load, including the reload after
        /// a save.
        /// </summary>
        string goBackToOriginalCommunicationModeID;
        string goBackToOriginalEquipmentTypeID;

        public EditExistingSite()
		{
            InitializeComponent();
            // Not awaited, so the page appears before the picker is filled; any failure inside is
            // reported through an alert.
            GetSite();
		}
        private async void GetSite()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                string userName = "";
                string password = "";
                // Without a stored user name, the client lookup is skipped and the sites request
                // below goes out with empty credentials.
                if (Application.Current.Properties.ContainsKey("userName"))
                {
                    userName = Application.Current.Properties["userName"].ToString();
                    password = Application.Current.Properties["password"].ToString();
                    var GetClientIDString = await httpClient.GetStringAsync("http://monitor.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(userName));
                    var allClientIDs = JsonConvert.DeserializeObject<List<ClientIDInfo>>(GetClientIDString);
                    List<ClientIDInfo> thisCompanysClientIDs = allClientIDs.ToList();
                    // Only the first returned record is used; an empty list throws here and ends
                    // in the warning alert.
                    clientID = thisCompanysClientIDs[0].ClientID.ToString();
                }
                var sAPIUrlString = "http://monitor.example/SitesAPI.aspx?username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password);
                var sResponse = await httpClient.GetAsync(sAPIUrlString);
                var sContent = await sResponse.Content.ReadAsStringAsync();
                // The sites list comes back as XML, unlike the JSON used by the other calls, so it
                // is read with XmlSerializer into SiteListInfo.
                SiteListInfo siteAllInfosList = (SiteListInfo)new XmlSerializer(typeof(SiteListInfo)).Deserialize(new StringReader(sContent));
                // Entries with no Column1 value are dropped before binding, so the picker lists
                // only entries that have that value.
                siteAllInfosList.Column1.RemoveAll(x => x.Column1 == null);
                getSitePicker.ItemsSource = siteAllInfosList.Column1;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Edit site failed. Please try again or contact Contoso.", "OK");
            }

        }

        private async void GetSitePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                // The site ID is the client ID followed by the first four characters of the picked
                // entry, e.g. client "57" and entry "0012 North" give "570012". An entry shorter
                // than four characters, or no selection (index -1), throws and shows the warning.
                siteID = clientID + getSitePicker.Items[getSitePicker.SelectedIndex].Substring(0, 4);

                var siteString = await httpClient.GetStringAsync("http://monitor.example/MultipleAPIs.aspx?code=GetSiteInfoToEdit&SiteID=" + siteID);
                // Only the first record of the returned list fills the form; an empty list makes
                // First throw, and the warning is shown.
                var getSitesToEdit = JsonConvert.DeserializeObject<List<SiteModelForEdit>>(siteString);
                List<SiteModelForEdit> thisSiteInfosList = getSitesToEdit.ToList();

                SiteNameEntry.Text = thisSiteInfosList.Select(x => x.Name).First().ToString();
                ActiveStatusPicker.SelectedItem = thisSiteInfosList.Select(x => x.Active).First().ToString();
                CustomerSiteIDEntry.Text = thisSiteInfosList.Select(x => x.CustomerSiteID).First().ToString();
                CellPhoneNumberEntry.Text = thisSiteInfosList.Select(x => x.CellPhoneNumber).First().ToString();
                SerialNumberEntry.Text = thisSiteInfosList.Select(x => x.SerialNumber).First().ToString();
                CommunicationModeIDEntry.Text = thisSiteInfosList.Select(x => x.CommunicationModeID).First().ToString();
                // The same value goes both to the visible entry and to the restore field used by
                // the "Cancel" choice.
                goBackToOriginalCommunicationModeID = thisSiteInfosList.Select(x => x.CommunicationModeID).First().ToString();
                EquipmentTypeIDEntry.Text = thisSiteInfosList.Select(x => x.EquipmentTypeID).First().ToString();
                goBackToOriginalEquipmentTypeID = thisSiteInfosList.Select(x => x.EquipmentTypeID).First().ToString();
                // A missing latitude or longitude is shown as an empty entry rather than causing
                // an error in ToString.
                if (thisSiteInfosList.Select(x => x.sLatitude).First() == null)
                {
                    LatitudeEntry.Text = "";
                }
                else
                {
                    if (thisSiteInfosList.Select(x => x.sLatitude).First() != null)
                    {
                        LatitudeEntry.Text = thisSiteInfosList.Select(x => x.sLatitude).First().ToString();
                    }
                }
                if (thisSiteInfosList.Select(x => x.sLongitude).First() == null)
                {
                    LongitudeEntry.Text = "";
                }
                else
                {
                    if (thisSiteInfosList.Select(x => x.sLongitude).First() != null)
                    {
                        LongitudeEntry.Text = thisSiteInfosList.Select(x => x.sLongitude).First().ToString();
                    }
                }
                // The edit form stays hidden until a site has loaded without error.
                EditSiteStackLayout.IsVisible = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Edit site failed. Please try again or contact Contoso.", "OK");
            }
        }

        /// <summary>
        /// Asks for a medium-accuracy fix and gives up after two seconds. When the call returns
        /// null the coordinate entries are left unchanged; on any failure both are set to "0", so a
        /// following save sends 0 for both.
        /// </summary>
        public async void GetLocationInfo()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(2));

                var location = await Geolocation.GetLocationAsync(request);
                if (location != null)
                {
                    LatitudeEntry.Text = location.Latitude.ToString();
                    LongitudeEntry.Text = location.Longitude.ToString();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                LatitudeEntry.Text = "0";
                LongitudeEntry.Text = "0";
                await DisplayAlert("Warning", "Cannot get location because this device is not supported. Please contact your administration.", "OK");
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException fneEx)
            {
                LatitudeEntry.Text = "0";
                LongitudeEntry.Text = "0";
                await DisplayAlert("Warning", "Cannot get location because it is not enabled yet. Please go to setting and turn on location permission or contact your administration.", "OK");
                // Handle not enabled on device exception
            }
            catch (PermissionException pEx)
            {
                LatitudeEntry.Text = "0";
                LongitudeEntry.Text = "0";
                await DisplayAlert("Warning", "Permission error. Please contact Contoso.", "OK");
                // Handle permission exception
            }
            catch (Exception ex)
            {
                LatitudeEntry.Text = "0";
                LongitudeEntry.Text = "0";
                await DisplayAlert("Warning", "Unable to get location.", "OK");
            }
        }

        private void GetGPSLocationButton_Clicked(object sender, EventArgs e)
        {
            // GetLocationInfo is async void and not awaited, so the click returns at once and the
            // entries update when the fix arrives.
            GetLocationInfo();
        }

        /// <summary>
        /// Maps the chosen mode name to the ID string written into the entry that the save sends,
        /// e.g. "GSM (AT&amp;T, T-Mobile)" writes "8". "Cancel" restores the ID loaded with the
        /// site, and any other item leaves the entry as it is.
        /// </summary>
        private void SelectCommunicationModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (selectCommunicationModePicker.Items[selectCommunicationModePicker.SelectedIndex] == "Ethernets")
            {
                CommunicationModeIDEntry.Text = "10";
            }
            else
            {
                if (selectCommunicationModePicker.Items[selectCommunicationModePicker.SelectedIndex] == "GSM (AT&T, T-Mobile)")
                {
                    CommunicationModeIDEntry.Text = "8";
                }
                else
                {
                    if (selectCommunicationModePicker.Items[selectCommunicationModePicker.SelectedIndex] == "CDMA (Verizon, Sprint)")
                    {
                        CommunicationModeIDEntry.Text = "12";
                    }
                    else
                    {
                        if (selectCommunicationModePicker.Items[selectCommunicationModePicker.SelectedIndex] == "Satellite (Orbcomm)")
                        {
                            CommunicationModeIDEntry.Text = "2";
                        }
                        else
                        {
                            if (selectCommunicationModePicker.Items[selectCommunicationModePicker.SelectedIndex] == "Cancel")
                            {
                                CommunicationModeIDEntry.Text = goBackToOriginalCommunicationModeID;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for equipment type: "TCP/IP" writes "24", "Other" writes "21", "Cancel"
        /// restores the loaded ID, and other items change nothing.
        /// </summary>
        private void SelectEquipmentTypePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (selectEquipmentTypePicker.Items[selectEquipmentTypePicker.SelectedIndex] == "TCP/IP")
            {
                EquipmentTypeIDEntry.Text = "24";
            }
            else
            {
                if (selectEquipmentTypePicker.Items[selectEquipmentTypePicker.SelectedIndex] == "Other")
                {
                    EquipmentTypeIDEntry.Text = "21";
                }
                else
                {
                    if (selectEquipmentTypePicker.Items[selectEquipmentTypePicker.SelectedIndex] == "Cancel")
                    {
                        EquipmentTypeIDEntry.Text = goBackToOriginalEquipmentTypeID;
                    }
                }
            }
        }

        private async void SaveEditSiteChangeButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                HttpClient httpClient = new HttpClient();

                // Every form field travels as a query parameter of a GET request; null entry text
                // is sent as an empty value. Active is appended as the picker's selected item
                // without escaping.
                var SaveEditSiteChangeAPIUrlString = "http://monitor.example/MultipleAPIs.aspx?code=SaveEditSiteChange&SiteID=" + siteID + "&Name=" + Uri.EscapeDataString(SiteNameEntry.Text ?? string.Empty) +
                    "&Active=" + ActiveStatusPicker.SelectedItem + "&CustomerSiteID=" + Uri.EscapeDataString(CustomerSiteIDEntry.Text ?? string.Empty) + "&CellPhoneNumber=" + Uri.EscapeDataString(CellPhoneNumberEntry.Text ?? string.Empty) +
                    "&SerialNumber=" + Uri.EscapeDataString(SerialNumberEntry.Text ?? string.Empty) + "&CommunicationModeID=" + Uri.EscapeDataString(CommunicationModeIDEntry.Text ?? string.Empty) + "&EquipmentTypeID=" + Uri.EscapeDataString(EquipmentTypeIDEntry.Text ?? string.Empty) +
                    "&sLatitude=" + Uri.EscapeDataString(LatitudeEntry.Text ?? string.Empty) + "&sLongitude=" + Uri.EscapeDataString(LongitudeEntry.Text ?? string.Empty);

                var responses = await httpClient.GetAsync(SaveEditSiteChangeAPIUrlString);

                // Only the HTTP status is checked; the response body is not read.
                if (responses.IsSuccessStatusCode)
                {
                    await DisplayAlert("Notification", "Change is successfully saved.", "OK");
                }
                else
                {
                    await DisplayAlert("Warning", "Edit site failed. Please try again or contact Contoso.", "OK");
                }
                // Runs after both success and failure, re-reading the selected site so the form
                // and the restore IDs show what the server now holds.
                GetSitePicker_SelectedIndexChanged(sender, e);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Edit site failed. Please try again or contact Contoso.", "OK");
            }
        }

    }
}

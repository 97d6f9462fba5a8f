/*
 * Form for creating an alert on one tank. The constructor shows the tank ID and starts GetSite
 * without awaiting it. GetSite looks up the client ID for the stored user name. Picking an alert
 * type sets AlarmTypeID and shows or hides the set point, name and description fields. The
 * text-changed handlers decide when the save button is visible. Saving sends client, type, tank,
 * name, description and set point as one GET query and pops the page on success. The fields set by
 * GetSite and the picker are read only when the user saves.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace RendaNix.Pages
{
    public partial class AddNewAlert : ContentPage
    {
        /// <summary>
        /// Null until the picker chooses a known alert type; a type that matches no branch keeps
        /// the previous value.
        /// </summary>
        private string AlarmTypeID;
        /// <summary>
        /// Filled asynchronously by GetSite. If saving happens before the lookup finishes, or after
        /// it fails, QueryValue sends an empty ClientID.
        /// </summary>
        private string clientID;
        private string siteIDToView;
        private string tankIDToView;
        private string inputIdentifier;
        private string alertSelected;
        public AddNewAlert(string TankIDRef)
        {
            tankIDToView = TankIDRef;
            InitializeComponent();
            getTankEntry.Text = tankIDToView;
            // Async void and not awaited, so the page is shown while the lookup is still running.
            GetSite();
        }

        /// <summary>
        /// Takes the stored "userName", asks the API for matching client records and keeps the
        /// first record's ClientID. Without a stored user name no request is made and no message is
        /// shown.
        /// </summary>
        public async void GetSite()
        {
            var client = new HttpClient();


            string username = "";
            if (Application.Current.Properties.ContainsKey("userName"))
            {
                try
                {
                    username = Application.Current.Properties["userName"].ToString();
                    // A missing "password" key throws here and ends in the catch below, so
                    // clientID is not set.
                    string password = Application.Current.Properties["password"].ToString();
                    var json = await client.GetStringAsync("http://tankportal.example/GetClientIDAPI.aspx?username=" + QueryValue(username));
                    var clientIDInfos = JsonConvert.DeserializeObject<List<ClientIDInfo>>(json).ToList();
                    // An empty result list makes the index throw, which shows the error alert.
                    clientID = clientIDInfos[0].ClientID.ToString();
                }
                catch (Exception)
                {
                    await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                }
            }
        }
        public void AlertPickerSelected(object sender, EventArgs e)
        {

            // SelectedIndex is -1 when no item is selected, so there is nothing to look up.
            if (alertPicker.SelectedIndex == -1)
                return;

            alertSelected = alertPicker.Items[alertPicker.SelectedIndex];
            // Re-enabled on every pick because "New Posting" locks it. Switching away makes it
            // editable again, although the text "1" stays.
            setPointEntry.IsEnabled = true;
            if (alertSelected == "Tank Load Detection")
            {
                setPointEntry.IsVisible = false;
                setPointLabel.IsVisible = false;
                DescriptionLabel.IsVisible = false;
                alertNameLabel.IsVisible = true;
                alertNameEntry.IsVisible = true;
                AlarmTypeID = "40";
            }
            else if(alertSelected=="Tank Unload Detection")
            {
                setPointEntry.IsVisible = false;
                setPointLabel.IsVisible = false;
                DescriptionLabel.IsVisible = false;
                alertNameLabel.IsVisible = true;
                alertNameEntry.IsVisible = true;
                SaveButtonAlert.IsVisible = false;
                AlarmTypeID = "41";
            }
            else if (alertSelected == "Tank Low Level")
            {
                setPointEntry.IsVisible = true;
                setPointLabel.IsVisible = true;
                // Low and high level set points are percentages, for example 20 for an alert at a
                // fifth full.
                DescriptionLabel.Text = "Percentage (from 0 to 100)";
                DescriptionLabel.IsVisible = true;
                alertNameLabel.IsVisible = false;
                alertNameEntry.IsVisible = false;
                SaveButtonAlert.IsVisible = false;
                AlarmTypeID = "1";

            }
            else if (alertSelected == "Tank High Level")
            {
                setPointEntry.IsVisible = true;
                setPointLabel.IsVisible = true;
                DescriptionLabel.Text = "Percentage (from 0 to 100)";
                DescriptionLabel.IsVisible = true;
                alertNameLabel.IsVisible = false;
                alertNameEntry.IsVisible = false;
                SaveButtonAlert.IsVisible = false;
                AlarmTypeID = "2";

            }
            else if (alertSelected == "New Posting")
            {
                setPointEntry.IsVisible = true;
                // New Posting fixes the set point at "1", locks the entry and shows the save
                // button at once.
                setPointEntry.Text = "1";
                setPointEntry.IsEnabled = false;
                setPointLabel.IsVisible = true;
                alertNameLabel.IsVisible = true;
                alertNameEntry.IsVisible = true;
                SaveButtonAlert.IsVisible = true;
                AlarmTypeID = "3";

            }
            else if (alertSelected == "Tank Battery Low Detection")
            {
                setPointEntry.IsVisible = true;
                setPointLabel.IsVisible = true;
                // Battery set points are volts times 100, for example 12.5 V is entered as 1250.
                DescriptionLabel.Text = "Volts x 100 (from 0 to 3000)";
                DescriptionLabel.IsVisible = true;
                alertNameLabel.IsVisible = false;
                alertNameEntry.IsVisible = false;
                SaveButtonAlert.IsVisible = false;
                AlarmTypeID = "42";

            }
        }

        /// <summary>
        /// Any change here reveals the name fields and hides save. The name entry must then change
        /// again for save to reappear.
        /// </summary>
        public void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            alertNameEntry.IsVisible = true;
            alertNameLabel.IsVisible = true;
            SaveButtonAlert.IsVisible = false;


        }
        public void alertNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change, even clearing the text, makes save available.
            SaveButtonAlert.IsVisible = true;

        }
        private async void SaveNewAlertButtonClicked(object sender, EventArgs e)
        {
            actIndicator.IsVisible = true;
            var client = new HttpClient();
            try
            {
                // New Posting is saved with the description "Tank New Posting", the same string
                // ActionAlertPage maps to report type 766. Other types send the picker text as the
                // description.
                if(alertSelected == "New Posting")
                {
                    var DescriptionName = "Tank New Posting";
                    var response = await client.GetAsync("http://tankportal.example/SaveNewAlert.aspx?ClientID=" + QueryValue(clientID) + "&AlarmTypeID=" + QueryValue(AlarmTypeID) + "" +
                  "&InputIdentifier=" + QueryValue(tankIDToView) + "&AlarmName=" + QueryValue(alertNameEntry.Text) + "&Description=" + QueryValue(DescriptionName) + "&SetPoint=" + QueryValue(setPointEntry.Text) + "");


                    if (response.IsSuccessStatusCode)
                    {
                        // The indicator is not hidden on success because the page is removed.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        actIndicator.IsVisible = false;
                        await DisplayAlert("Warning", "Failed to save alert!", "OK");
                    }
                }
                else
                {
                    var response = await client.GetAsync("http://tankportal.example/SaveNewAlert.aspx?ClientID=" + QueryValue(clientID) + "&AlarmTypeID=" + QueryValue(AlarmTypeID) + "" +
                    "&InputIdentifier=" + QueryValue(tankIDToView) + "&AlarmName=" + QueryValue(alertNameEntry.Text) + "&Description=" + QueryValue(alertSelected) + "&SetPoint=" + QueryValue(setPointEntry.Text) + "");

                    if (response.IsSuccessStatusCode)
                    {
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        // GetAsync does not throw on an error status, so a rejected save is
                        // handled here rather than in the catch.
                        actIndicator.IsVisible = false;
                        await DisplayAlert("Warning", "Failed to save alert!", "OK");
                    }
                }
            }
            catch (Exception)
            {
                // Covers network failures and any exception from building the request.
                actIndicator.IsVisible = false;
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        private static string QueryValue(string value)
        {
            // Null fields, such as a name entry that was never typed in, are sent as empty values
            // instead of throwing.
            return Uri.EscapeDataString(value ?? "");
        }
    }
}

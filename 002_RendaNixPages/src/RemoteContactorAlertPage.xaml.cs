/*
 * Shows one remote contactor's alert, lets the user edit it, and opens pages for its recipients
 * and actions. The constructor stores the tank ID, location and serial number, then starts three
 * fire-and-forget loads: the alert list for the list view, the first alert's fields for the edit
 * form, and the client ID for the current user name. Each load and the submit call a web endpoint
 * and parse the JSON reply with Json.NET. On any exception they show a generic alert instead of
 * throwing. Two stack layouts swap visibility to move between view mode and edit mode, and a
 * successful submit reloads the list and returns to view mode.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteContactorAlertPage : ContentPage
    {
        // Globalized Variables
        private string GlobalselectedTankID;
        private string GlobalselectedLocation;
        private string serialnumber;

        /// <summary>
        /// Starts empty and is filled only when GetClientID's request succeeds; the navigation
        /// handlers pass whatever value it holds at the moment of the tap.
        /// </summary>
        private string ClientID = "";

        // Constructor
        public RemoteContactorAlertPage(string selectedTankIDRef, string selectedLocationRef, string serialnumberRef)
        {
            // Globalized variables
            GlobalselectedTankID = selectedTankIDRef;
            GlobalselectedLocation = selectedLocationRef;
            serialnumber = serialnumberRef;


            // Must run before anything touches the named XAML controls such as HelperBtn or
            // DeviceInfo, which are unset until the page is built.
            InitializeComponent();

            HelperBtn.Clicked += (sender, e) =>
            {
                DisplayAlert("Alert Page Guide", 
                    "This page allows you to view basic info of the device's alert." +
                    "\n*To edit alert info, click EDIT ALERT button." +
                    "\n*To add recipient to receive alert, click ADD RECIPIENT." +
                    "\n*To view list of existing recipients, click VIEW RECIPIENTS." +
                    "\n*Stating a question: It is suggested that all questions should be stated so that a NO answer is the bad condition and is the result that typically requires an action." +
                    "\n*Reverse Sense: Upon testing a newly installed device, if the answer to the stated question is backwards, change the reverse sense to 'Reverse' and test again.", 
                    "OK");
            };

            // The shared time-format flag picks the "24" or "AMPM" parameter for both loads; the
            // methods are async void, so the constructor continues without waiting and the
            // controls fill in when each response arrives.
            if (RCPreferenceManagerPage.is24)
            {
                GetAlerts(GlobalselectedTankID, "24");
                GetAlertForEdit(GlobalselectedTankID, "24");
            }
            else
            {
                GetAlerts(GlobalselectedTankID, "AMPM");
                GetAlertForEdit(GlobalselectedTankID, "AMPM");
            }

            // Substring(4, 4) takes the fifth to eighth characters of the tank ID, so the ID must
            // be at least 8 characters long or the constructor throws; for example "ABCD1234XY"
            // shows "ID: 1234".
            DeviceInfo.Text = "Device Name: " + GlobalselectedLocation + " / ID: " + GlobalselectedTankID.Substring(4, 4);
            serialnumberInfo.Text = "Serial Number: " + serialnumber;

            GetClientID();
        }

        // Get client id
        public async void GetClientID()
        {
            try
            {
                // Without a stored "userName" property no request is made and ClientID stays
                // empty.
                if (Application.Current.Properties.ContainsKey("userName"))
                {
                    string userName = Application.Current.Properties["userName"].ToString();
                    var HttpClient = new HttpClient();
                    var HttpRequestURI = "http://api.tankwatch.example/GetClientIDAPI.aspx?username=" + userName;
                    var HttpRequest = await HttpClient.GetStringAsync(HttpRequestURI);
                    var GetClientIDInfo = JsonConvert.DeserializeObject<List<ClientIDInfo>>(HttpRequest);

                    var clientIDList = GetClientIDInfo.ToList();
                    // Only the first entry of the returned list is used; an empty list makes the
                    // indexer throw, which lands in the catch below.
                    ClientID = clientIDList[0].ClientID.ToString();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        // Get alerts
        public async void GetAlerts(string localselectedTankID, string timeformatref)
        {
            try
            {
                var HttpClient = new HttpClient();
                var HttpRequestURI = "http://api.tankwatch.example/MultipleAPIs.aspx?code=RCGetAlarmList&InputIdentifier=" + localselectedTankID + "&timeformat=" + timeformatref;
                var HttpRequest = await HttpClient.GetStringAsync(HttpRequestURI);
                var GetRCAlarmListInformation = JsonConvert.DeserializeObject<List<AlertModel>>(HttpRequest);

                // Replaces the list view's items with the parsed alerts; this runs again on each
                // OnAppearing, so the list reflects saved edits.
                AlertListView.ItemsSource = GetRCAlarmListInformation;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        // Edit alert button
        private void Button_Clicked(object sender, EventArgs e)
        {
            // Reloads the alert from the server before showing the form, so the form starts from
            // stored values instead of text left over from an earlier cancelled edit.
            GetAlertForEdit(GlobalselectedTankID, RCPreferenceManagerPage.is24 ? "24" : "AMPM");
            AlertStackLayOut.IsVisible = false;
            EditAlertStackLayOut.IsVisible = true;
        }

        // Get alert for edit
        public async void GetAlertForEdit(string InputIdentifier, string timeformatref)
        {
            try
            {
                var HttpClient = new HttpClient();
                var HttpRequestURI = "http://api.tankwatch.example/MultipleAPIs.aspx?code=RCGetAlarmList&InputIdentifier=" + InputIdentifier + "&timeformat=" + timeformatref;
                var HttpRequest = await HttpClient.GetStringAsync(HttpRequestURI);
                var GetRCAlarmListInformation = JsonConvert.DeserializeObject<List<AlertModel>>(HttpRequest);

                // Every field reads the first alert in the list; on an empty list the first First
                // call throws, the catch shows the OOPS alert, and no field is changed.
                QuestionEditorEdit.Text = GetRCAlarmListInformation.Select(x => x.AlarmName).First();
                // Enabled and SetPoint are turned into strings so they can match the string items
                // of the pickers.
                EnabledPickerEdit.SelectedItem = GetRCAlarmListInformation.Select(x => x.Enabled).First().ToString();
                StatusEntryEdit.Text = GetRCAlarmListInformation.Select(x => x.Status).First().ToString();
                ReverseSensePickerEdit.SelectedItem = GetRCAlarmListInformation.Select(x => x.SetPoint).First().ToString();
                LastDateEntry.Text = GetRCAlarmListInformation.Select(x => x.LastSetDate).First();

                questionlabel.Text = "Current question: " + GetRCAlarmListInformation.Select(x => x.AlarmName).First();
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        // Cancel button
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            AlertStackLayOut.IsVisible = true;
            EditAlertStackLayOut.IsVisible = false;
        }

        // Submit button
        public async void SubmitChangeButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var HttpClient = new HttpClient();

                // A question and a reverse sense choice are both required; if either is missing a
                // warning is shown and nothing is sent.
                if (String.IsNullOrEmpty(QuestionEditorEdit.Text) || ReverseSensePickerEdit.SelectedIndex == -1)
                {
                    // Unable to submit change because these fields cannot be empty: Question, Reverse Sense.
                    await DisplayAlert("Warning", "Question field and/or reverse sense is empty.", "OK");
                }
                else
                {
                    // Only the question text goes through Uri.EscapeDataString, which keeps spaces
                    // or ampersands in free text from breaking the query string; the other values
                    // come from picker items and the stored tank ID.
                    var HttpRequestURI = "http://api.tankwatch.example/MultipleAPIs.aspx?code=RCEditAlert" +
                        "&AlarmName=" + Uri.EscapeDataString(QuestionEditorEdit.Text) +
                        "&SetPoint=" + ReverseSensePickerEdit.Items[ReverseSensePickerEdit.SelectedIndex].ToString() +
                        "&InputIdentifier=" + GlobalselectedTankID +
                        "&ReverseSense=" + ReverseSensePickerEdit.Items[ReverseSensePickerEdit.SelectedIndex] +
                        "&Enabled=" + EnabledPickerEdit.Items[EnabledPickerEdit.SelectedIndex];

                    // The edit is sent as a GET request, and success is judged only by the HTTP
                    // status code, not by the response body.
                    var HttpRequest = await HttpClient.GetAsync(HttpRequestURI);

                    if (HttpRequest.IsSuccessStatusCode == true)
                    {
                        // Change is successfully saved
                        await DisplayAlert("Notification", "Alert change is successfully saved.", "OK");
                        // Calling OnAppearing directly reloads the alert list with the saved
                        // change, then CancelButton_Clicked switches the layouts back to view
                        // mode.
                        OnAppearing();
                        CancelButton_Clicked(sender, e);
                    }
                    else
                    {
                        // Change failed to save
                        await DisplayAlert("Warning", "Alert change failed. Please try again or contact Northwind.", "OK");
                    }
                }   
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Alert change failed. Please try again or contact Northwind.", "OK");
            }
        }


        // On Appearing
        protected override void OnAppearing()
        {
            // Runs each time the page comes to the front, such as on return from a recipient or
            // action page, so the list is fetched again then; on first display this repeats the
            // load the constructor started.
            base.OnAppearing();
            if (RCPreferenceManagerPage.is24)
            {
                GetAlerts(GlobalselectedTankID, "24");
            }
            else
            {
                GetAlerts(GlobalselectedTankID, "AMPM");
            }
        }

        // View recipients button
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // The AlarmID is taken from the ClassId of the tapped button, so each such button must
            // carry its alarm's ID there.
            var getPageClassID = ((Button)sender).ClassId;
            string AlarmID = getPageClassID.ToString();
            await Navigation.PushAsync(new RCListOfRecipient(ClientID, AlarmID, GlobalselectedTankID, GlobalselectedLocation));
        }

        // Clear entry button
        private void ClearEntryButton_Clicked(object sender, EventArgs e)
        {
            QuestionEditorEdit.Text = "";
            // Moves the cursor back into the cleared editor so the user can type a new question
            // straight away.
            QuestionEditorEdit.Focus();
        }

        // Add recipient button
        private async void addrecipientBtn_Clicked(object sender, EventArgs e)
        {
            // Reads the alarm ID from the tapped button's ClassId in the same way as the view
            // recipients handler.
            var getPageClassID = ((Button)sender).ClassId;
            string AlarmID = getPageClassID.ToString();
            await Navigation.PushAsync(new RCAddNewRecipient(ClientID, AlarmID, GlobalselectedTankID));
        }

        // Actions button
        private async void actionsBtn_Clicked(object sender, EventArgs e)
        {
            // Passes the tapped button's ClassId straight through as the first argument, together
            // with the client ID, which may still be empty if its request has not finished.
            await Navigation.PushAsync(new RCActionPage(((Button)sender).ClassId, ClientID, GlobalselectedTankID, GlobalselectedLocation));
        }

    }
}

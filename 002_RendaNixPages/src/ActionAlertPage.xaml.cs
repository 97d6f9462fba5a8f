/*
 * Lists the actions attached to one alarm and lets the user edit, add or delete them through a web
 * API. The constructor stores the alarm ID, client ID and description, and shows the tank ID. From
 * the description it also picks a report type code. Each time the page appears, GetAction fetches
 * the action list as JSON and binds it to the list view. The edit and add handlers push other
 * pages. The delete handler calls OnAppearing again after a successful delete so the list reloads.
 * Every query value goes through QueryValue for escaping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace RendaNix.Pages
{
    public partial class ActionAlertPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor, used as the query key when loading actions and passed on to
        /// AddNewAction.
        /// </summary>
        string AlarmID;
        string clientid;
        string alarmDescription;
        string reportTypeID;
        string actionCode;
        public ActionAlertPage(string AlarmIDRef, string clientidRef, string alarmdescriptionRef, string siteIDRef, string tankIDRef)
        {

            InitializeComponent();

            AlarmID = AlarmIDRef;
            clientid = clientidRef;
            alarmDescription = alarmdescriptionRef;
            selectedTank1.Text = tankIDRef;

            // Descriptions are matched exactly and case-sensitively: "Tank New Posting" and "Do
            // Now" give 766, low and high level give 763, load detection gives 417, and any other
            // text leaves reportTypeID null.
            if (alarmDescription == "Tank New Posting")
            {

                reportTypeID = "766";
            }
            else if (alarmDescription == "Do Now")
            {

                reportTypeID = "766";
            }
            else if (alarmDescription == "Tank Low Level")
            {
                reportTypeID = "763";
            }
            else if (alarmDescription == "Tank High Level")
            {
                reportTypeID = "763";


            }
            else if (alarmDescription == "Tank Load Detection")
            {
                reportTypeID = "417";
            }
          
        }

        /// <summary>
        /// Reloading here means that coming back from EditAction or AddNewAction shows the current
        /// list from the server.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetAction(AlarmID);

        }
        /// <summary>
        /// Runs as async void, so callers do not wait for it; every failure is caught inside and
        /// the busy indicator is hidden on each path.
        /// </summary>
        protected async void GetAction(string alarmID)

        {
            actIndicator.IsVisible = true;
       
            var client = new HttpClient();
            try
            {
                var json = await client.GetStringAsync("http://tankportal.example/GetActionsAPI.aspx?AlarmID=" + QueryValue(alarmID) + "");
                var actions = JsonConvert.DeserializeObject<List<ActionModel>>(json).ToList();

                // An empty list still replaces ItemsSource after the reminder is dismissed, so
                // items from an earlier load are cleared.
                if (actions.Any() == false)
                {
                    await DisplayAlert("REMINDER", "This alert has no action yet. Please set up!", "OK");
                    ActionListView.ItemsSource = actions;
                    actIndicator.IsVisible = false;
                }
                else
                {
                    ActionListView.ItemsSource = actions;
                    actIndicator.IsVisible = false;

                }
            }
            catch (Exception)
            {
                // Reached on network errors, on a non-success status (GetStringAsync throws for
                // it) or on JSON that does not deserialize. ItemsSource is not touched here, so
                // earlier items stay visible.
                actIndicator.IsVisible = false;
                await DisplayAlert("OOPS", "Error occured! Please try again!", "OK");
            }
        }
        public async void ActionEditButton_HandleClicked(object sender, EventArgs e)
        {
            // Expects the sender to be a Button whose ClassId holds the action ID and whose
            // CommandParameter is not null; otherwise the cast or ToString throws.
            Button button = (Button)sender;
            string actionID = button.ClassId;
            string buttonText = button.CommandParameter.ToString();
            await Navigation.PushAsync(new EditAction(actionID, buttonText));

        }

        public async void AddNewActionButton(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AddNewAction(AlarmID, clientid, alarmDescription));

        }
        public async void ActionDeleteButtonHandleClicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            string deleteButtonID = button.ClassId;
            var answer = await DisplayAlert("Notification", "Delete this action with ActionID " + deleteButtonID+ " ?", "Yes", "Cancel");
            // Choosing Cancel returns false and nothing is sent.
            if (answer == true)
            {
                actIndicator.IsVisible = true;
                HttpClient client = new HttpClient();
                try
                {
                    // Deletion is a GET request, and success is judged only by the HTTP status
                    // code.
                    var response = await client.GetAsync("http://tankportal.example/GetOutputIdentifierIDAPI.aspx?Code=DeleteAction&ActionID=" + QueryValue(deleteButtonID));


                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Action is successfully deleted.", "OK");
                        // Re-runs base.OnAppearing and GetAction to refresh the list without
                        // awaiting the reload.
                        OnAppearing();
                    }
                    else
                    {
                        await DisplayAlert("Notification", "Error occured! Please try again!", "OK");
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert("Notification", "Error occured! Please try again!", "OK");
                }
                actIndicator.IsVisible = false;
            }
        }

        /// <summary>
        /// Escapes a value for use in a query string and turns null into an empty value, for
        /// example "A 1&amp;b" becomes "A%201%26b".
        /// </summary>
        private static string QueryValue(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }
    }
   
}

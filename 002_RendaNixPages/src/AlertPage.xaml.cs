/*
 * Shows the alarms set up for one tank and routes to pages that add, edit, delete and act on them.
 * Handle_Clicked fetches the tank's alarms as JSON, shows them and keeps them in getDataforEdit.
 * OnAppearing calls it, so the list reloads whenever the page returns to view. The edit and
 * view-action buttons find their alarm in that cached list by the AlarmID held in the button's
 * ClassId, so they depend on a completed load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using RendaNix.CustomRender;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPage : ContentPage
    {
        /// <summary>
        /// Never reassigned in this class; it is passed through unchanged to ActionAlertPage.
        /// </summary>
        private string siteIDToView = "";
        private string tankIDToView;
        private string clientID;
        /// <summary>
        /// Cache of the last loaded alarms, used to look up the values for edit and action.
        /// </summary>
        List<AlertModel> getDataforEdit = new List<AlertModel>();
        public AlertPage(string tankidref, string clientidref)
        {
            this.tankIDToView = tankidref;
            this.clientID = clientidref;
            InitializeComponent(); 
        }

        public async void Handle_Clicked(object sender, System.EventArgs e)
        {
            // activity indicator 
            actIndicator.IsVisible = true;
            try
            {
                var newIUri = "http://portal.example/GetAlarmsAPI.aspx?InputIdentifier="+tankIDToView;
                var response = await new HttpClient().GetStringAsync(newIUri);

                List<AlertModel> test = JsonConvert.DeserializeObject<List<AlertModel>>(response).ToList();
                if (!test.Any())
                {
                    await DisplayAlert("REMINDER", "This tank has no alert yet. Please set up!", "OK");
                    // With no alarms, the cache becomes null and the list view is emptied.
                    getDataforEdit = null;
                    alertListView.ItemsSource = getDataforEdit;
                    actIndicator.IsVisible = false;
                }
                else
                {
                    // Hides listview1 whenever alarms exist.
                    listview1.IsVisible = false;
                    alertListView.ItemsSource = test;
                    actIndicator.IsVisible = false;
                    getDataforEdit = test;
                }
            }
            catch (Exception)
            {
                actIndicator.IsVisible = false;
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }


        protected override void OnAppearing() {
            base.OnAppearing();
            // Sender and args are passed as null because Handle_Clicked does not read them.
            this.Handle_Clicked(null, null);
        }
        public void AddNewAlertButton(object sender, System.EventArgs e) {
            Navigation.PushAsync( new Pages.AddNewAlert(tankIDToView));
        }
        public async void DeleteAlertButton_HandleClicked(object sender, System.EventArgs e)
        {

            var button = (Button)sender;
            // The row's button carries the alarm's AlarmID in ClassId.
            var buttonID = button.ClassId;
            var Confirm = await DisplayAlert("Notification", "Do you want to delete this alert?", "Yes", "Cancel");

            if (Confirm)
            {
                // activity indicator 
                actIndicator.IsVisible = true;
                var delete = new HttpClient();
                try
                {
                    await delete.GetStringAsync("http://portal.example/DeleteAlertAPI.aspx?AlarmID=" + buttonID);

                    await DisplayAlert("Notification", "This alert is successfully deleted", "Ok");
                    // Reloading also hides the activity indicator, since Handle_Clicked clears it
                    // on every path.
                    this.Handle_Clicked(null, null);
                }
                catch (Exception)
                {
                    actIndicator.IsVisible = false;
                    await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                }
            }

        }

        public void EditAlertButton_HandleClicked(object sender, System.EventArgs e)
        {
            var button = (Button)sender;
            var edbuid = button.ClassId;
            // Convert.ToInt32 throws if ClassId is not numeric.
            int buttonIDD = Convert.ToInt32(edbuid);
            // grab specific data 

            var Data = getDataforEdit.Where(x => x.AlarmID == buttonIDD);

            string editalertpagealarmname, editalertpagesetpoint;
            
            // First throws InvalidOperationException if no cached alarm has this ID.
            if (string.IsNullOrEmpty(Data.Select(x => x.AlarmName).First()))
            {
                editalertpagealarmname = "";
            }
            else
            {
                editalertpagealarmname = Data.Select(x => x.AlarmName).First().ToString();
            }

            // SetPoint is turned into text before the empty check, so only its string form is
            // tested.
            if (string.IsNullOrEmpty(Data.Select(x => x.SetPoint).First().ToString()))
            {
                editalertpagesetpoint = "";
            }
            else
            {
                editalertpagesetpoint = Data.Select(x => x.SetPoint).First().ToString();
            }

            // The alarm name, set point and alarm ID are all passed as strings.
            Navigation.PushAsync(new EditAlert(editalertpagealarmname, editalertpagesetpoint, edbuid));
        }

        public async void ViewActionButton_HandleClicked(object sender, System.EventArgs e)
        {
            Button viewactionButton = (Button)sender;
            var viewactionButtonID = viewactionButton.ClassId;

            // The ClassId conversion runs inside the lambda, once per cached alarm checked.
            var alertData = getDataforEdit.Where(x => x.AlarmID == Convert.ToInt32(viewactionButtonID));
            // Only alarms with a Description open the action page; for others the tap does
            // nothing.
            if (!string.IsNullOrEmpty(alertData.Select(x => x.Description).First()))
            {
                string actionType = alertData.Select(x => x.Description).First();

                await Navigation.PushAsync(new ActionAlertPage(viewactionButtonID, clientID, actionType ,siteIDToView, tankIDToView));

            }
            
        }
    }
}

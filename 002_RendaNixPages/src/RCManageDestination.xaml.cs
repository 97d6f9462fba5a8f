/*
 * Lists a client's recipients and lets the user add, edit or delete one, or attach one to an alarm
 * as a text/email action. The list is fetched again on every OnAppearing, so returning from the
 * add or edit page refreshes it. A successful delete calls OnAppearing directly for the same
 * refresh. Each row button carries its recipient identifier in ClassId, which the handlers read
 * and put in their query strings. Selecting a recipient first reads the alarm's current actions
 * and posts a new action only if the recipient is not already among them, then pops back.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    public partial class RCManageDestination : ContentPage
    {
        HttpClient client = new HttpClient();
        string clientid = "";
        string alarmid = "";
        string secondalarmid = "";
        /// <summary>
        /// Expected to be "Send text" or "Send email". Any other value leaves the title unset and
        /// makes the add button do nothing.
        /// </summary>
        string actiontype = "";
      

        public RCManageDestination(string ClientIDRef, string alarmIDRef, string secondalarmIDRef, string actiontypeRef)
        {
            
            clientid = ClientIDRef;
            alarmid = alarmIDRef;
            secondalarmid = secondalarmIDRef;
            actiontype = actiontypeRef;
         
            InitializeComponent();

            if (actiontype == "Send text")
            {
                Title = "List of Available Recipients (Text)";
            }
            else if (actiontype == "Send email")
            {
                Title = "List of Available Recipients (Email)";
            }

           
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, because GetUserDestinationList is async void; the page appears at once
            // and the list fills in when the response arrives.
            GetUserDestinationList();
        }


        public async void GetUserDestinationList()
        {
            try
            {
                var content = await client.GetStringAsync("http://api.example/MultipleAPIs.aspx?code=RCGetUserList&ClientID=" + clientid);
                List<RCUserNameListModel> destinations = JsonConvert.DeserializeObject<List<RCUserNameListModel>>(content);
            
               // Assigning ItemsSource replaces the whole list, so each reload shows the server's
               // current rows.
               DestinationList.ItemsSource = destinations;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        void addnewDestinationBtn_Clicked(object sender, EventArgs e)
        {

            // Maps this page's action type to the lower-case kind passed to the add page: "Send
            // text" becomes "text" and "Send email" becomes "email".
            if (actiontype == "Send text")
            {
                Navigation.PushAsync(new RCAddNewDestination(clientid, "text"));
            }
            else if (actiontype == "Send email")
            {
                Navigation.PushAsync(new RCAddNewDestination(clientid, "email"));
            }

           
        }


        async void editBtn_Clicked(object sender, EventArgs e)
        {

            // The edit page always opens in text/email mode, whichever actiontype this page was
            // given.
            string destinationinfo = (sender as Button).ClassId.ToString();
     

            await Navigation.PushAsync(new RCEditDestination(destinationinfo, "textemail"));
        }


        async void deleteBtn_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button buttonInfo = (Button)sender;
                string ActionEmailID = buttonInfo.ClassId.ToString();

                // Nothing is sent unless the user taps Yes; Cancel returns false and the handler
                // ends without a message.
                bool answer = await DisplayAlert("Warning", "Are you sure to delete this recipient info?", "Yes", "Cancel");

                if (answer == true)
                {
              
                    var result = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCDeleteDestination&ActionEmailID=" + ActionEmailID);
                    if (result.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "This recipient info is deleted.", "OK");
                        // Re-runs the list load so the deleted row disappears while the user stays
                        // on the page.
                        OnAppearing();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to delete this recipient info. Please try again.", "OK");
                    }

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Failed to delete this recipient info. Please try again.", "OK");
            }
        }


        async void selectBtn_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button buttonInfo = (Button)sender;
                string getuseremailid = buttonInfo.ClassId.ToString();

                // Existing actions are read through a separate HttpClient instance and a different
                // endpoint, keyed only by alarmid.
                var HttpClient = new System.Net.Http.HttpClient();
                var contentAction = await HttpClient.GetStringAsync("http://api.example/GetActionsAPI.aspx?AlarmID=" + alarmid);
                List<ActionModel> actions = JsonConvert.DeserializeObject<List<ActionModel>>(contentAction);

                // An existing action whose ActionEmailID equals this button's ClassId blocks the
                // add. For example, if the alarm already has actions 7 and 9, selecting 9 only
                // shows the warning.
                if (actions.FindIndex(item => item.ActionEmailID == buttonInfo.ClassId.ToString()) >= 0)
                {
                    await DisplayAlert("Warning", "This recipient is already set up to receive alert.", "OK");
                }
                else
                {

                  // The new action links the client, both alarm IDs and this recipient, and always
                  // uses ActionType textemail.
                  var result = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" + clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" + getuseremailid + "&ActionType=textemail");
                    if (result.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "This recipient is added successfully to receive alert.", "OK");
                        // Returns to the page that opened this one once the recipient is attached.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to add this recipient. Please try again.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Failed to add this recipient. Please try again.", "OK");
            }
        }



    }
}

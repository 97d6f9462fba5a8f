/*
 * Lists a client's voice recipients and lets the user add, edit or delete one, or attach one to an
 * alarm as a voice action. The list is reloaded on every OnAppearing, which also runs after
 * returning from the add or edit pages. A successful delete calls OnAppearing directly to refresh
 * the list. Each row button's ClassId holds the recipient identifier that the handlers send.
 * Selecting a recipient posts a voice action for the stored alarm IDs right away and pops back on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    public partial class RCManageDestinationVoice : ContentPage
    {
        HttpClient client = new HttpClient();
        string clientid = "";
        string alarmid = "";
        string secondalarmid = "";
      

        public RCManageDestinationVoice(string ClientIDRef,string alarmidref,string secondalarmidref)
        {
            clientid = ClientIDRef;
            alarmid = alarmidref;
            secondalarmid = secondalarmidref;
         
            InitializeComponent();

         

            Title = "Manage Recipient Info (Voice)";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Fire-and-forget reload; the list fills in when the response arrives, and any failure
            // shows an alert instead.
            GetUserDestinationList();
        }


        public async void GetUserDestinationList()
        {
            try
            {
                var content = await client.GetStringAsync("http://api.example/MultipleAPIs.aspx?code=RCGetUserListVoice&ClientID=" + clientid);
                List<RCUserNameListModel> destinations = JsonConvert.DeserializeObject<List<RCUserNameListModel>>(content);

                DestinationList.ItemsSource = destinations;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        void addnewDestinationBtn_Clicked(object sender, EventArgs e)
        {
            // Opens the add page with the "voice" kind; this list refreshes through OnAppearing
            // when that page is popped.
            Navigation.PushAsync(new RCAddNewDestination(clientid,"voice"));

            
        }


        async void editBtn_Clicked(object sender, EventArgs e)
        {

            string destinationinfo = (sender as Button).ClassId.ToString();
            
            // Passing "voice" sends RCEditDestination down its non-textemail branch, so it shows
            // the voice entries and saves with actiontype voice.
            await Navigation.PushAsync(new RCEditDestination(destinationinfo,"voice")); 
        }


        async void deleteBtn_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button buttonInfo = (Button)sender;
                string destinationinfo = buttonInfo.ClassId.ToString();

                // The request is sent only if the user confirms with Yes.
                bool answer = await DisplayAlert("Warning", "Are you sure to delete this recipient info?", "Yes", "Cancel");

                if (answer == true)
                {
              
                    // Voice recipients are deleted by ActionVoiceID through a voice-specific code
                    // rather than by ActionEmailID.
                    var result = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCDeleteDestinationVoice&ActionVoiceID=" + destinationinfo);
                    if (result.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "This recipient info is deleted.", "OK");
                        // Reloads the list so the removed recipient disappears without leaving the
                        // page.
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
                string destinationinfo = (sender as Button).ClassId.ToString();
                // Existing actions are not looked up before this request, so the outcome depends
                // only on the returned status code.
                var result = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" + clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" + destinationinfo + "&ActionType=voice");
                if (result.IsSuccessStatusCode)
                {
                    await DisplayAlert("Notification", "This recipient is added successfully to receive alert.", "OK");
                    // Goes back to the calling page only after the success alert is dismissed; on
                    // failure the page stays open for another try.
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Warning", "Failed to add this recipient. Please try again.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Failed to add this recipient. Please try again.", "OK");
            }
        }



    }
}

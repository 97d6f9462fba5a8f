/*
 * Shows a client's alarm recipients in a list and lets the user open or delete one. The four
 * constructor values are kept in fields, and each time the page appears GetRecipientList fetches
 * the client's recipients and binds them to DestinationList. Each row's buttons carry the
 * recipient's display name in ClassId. Select pushes RCIndividualRecipientPage with that name and
 * the stored values. Delete asks for confirmation, sorts the recipient's contact IDs into text,
 * email and voice, asks the server to remove all their actions, and reloads the list on success.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace RendaNix.Pages
{
    public partial class RCListOfRecipient : ContentPage
    {
        /// <summary>
        /// One instance is shared by every request this page makes.
        /// </summary>
        HttpClient client = new HttpClient();
        string clientid = "";
        string alarmid = "";
        string tankid = "";
        string location = "";
        public RCListOfRecipient(string clientidref, string alarmidref, string tankidref, string locationref)
        {
            clientid = clientidref;
            alarmid = alarmidref;
            tankid = tankidref;
            location = locationref;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The list reloads on every appearance, so it is current after returning from the
            // individual page or after a delete.
            GetRecipientList();
        }

        /// <summary>
        /// Returns true only when every character is an ASCII digit from 0 to 9. An empty string
        /// also returns true, because the loop never runs.
        /// </summary>
        bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. Request and JSON errors are caught
        /// here and shown as an alert, and the previous ItemsSource stays in place.
        /// </summary>
        public async void GetRecipientList()
        {
            try
            {
                // A null client ID is sent as an empty parameter instead of being passed to
                // EscapeDataString.
                var MyData = JsonConvert.DeserializeObject<List<RCRecipientListModel>>(await client.GetStringAsync("http://api.tankalerts.example/MultipleAPIs.aspx?code=RCGetListOfRecipients&ClientID=" + Uri.EscapeDataString(clientid ?? "")));
                DestinationList.ItemsSource = MyData.ToList();
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        async void selectBtn_Clicked(object sender, EventArgs e)
        {
            var Tapped = sender as Button;
            // The button's ClassId is read as the recipient's display name. A sender that is not a
            // Button makes Tapped null, and this line then throws.
            var displayname = Tapped.ClassId.ToString();
            await Navigation.PushAsync(new RCIndividualRecipientPage(displayname, clientid, alarmid, tankid, location));
        }

        async void deleteBtn_Clicked(object sender, EventArgs e)
        {
            try
            {
                var Tapped = sender as Button;
                var displayname = Tapped.ClassId.ToString();
                bool answer = await DisplayAlert("", "Are you sure to delete " + displayname.TrimEnd() + "?", "Yes", "Cancel");
                if(answer)
                {
                    var MyData = JsonConvert.DeserializeObject<List<RCIndividualRecipientInfoModel>>(await client.GetStringAsync("http://api.tankalerts.example/MultipleAPIs.aspx?code=RCGetRecipientInfo&DisplayName=" + Uri.EscapeDataString(displayname) + "&ClientID=" + Uri.EscapeDataString(clientid ?? "")));
                    var textID = "";
                    var emailID = "";
                    var voiceID = "";
                    foreach (var item in MyData.ToList())
                    {
                        if (item.info.Contains("@"))
                        {
                            if (item.info.Length > 10)
                            {
                                if (IsDigitsOnly(item.info.Substring(0, 10)))
                                {
                                    textID = item.id;
                                }
                                else
                                {
                                    emailID = item.id;
                                }
                            }
                            else
                            {
                                emailID = item.id;
                            }
                        }
                        else
                        {
                            voiceID = item.id;
                        }
                    }

                    // Any kind with no matching entry is sent as an empty parameter.
                    var deleteResponse = await client.GetAsync("http://api.tankalerts.example/MultipleAPIs.aspx?code=RCDeleteAllActionsBasedOnRecipientName" +
                                                                                                             "&textid=" + Uri.EscapeDataString(textID ?? "") +
                                                                                                             "&emailid=" + Uri.EscapeDataString(emailID ?? "") + 
                                                                                                             "&voiceid=" + Uri.EscapeDataString(voiceID ?? ""));
                    // Only the HTTP status decides success; the response body is not read.
                    if(deleteResponse.IsSuccessStatusCode)
                    {
                        await DisplayAlert("", displayname.TrimEnd() + " is deleted successfully.", "OK");
                        // Calling OnAppearing directly reruns GetRecipientList, so the deleted
                        // name drops out of the list.
                        OnAppearing();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to delete action. Please try again.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Failed to delete action. Please try again.", "OK");
            }
        }
    }
}

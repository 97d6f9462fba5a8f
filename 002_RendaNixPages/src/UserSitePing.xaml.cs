/*
 * Shows and changes one user's site ping preference as True or False. On construction it starts an
 * unawaited fetch of the user's stored preferences. It sets the picker to True if the returned
 * list has entries and False if it is empty, then greys out the save button. Changing the picker
 * re-enables the button, and saving sends the chosen value with one HTTP GET and closes the page
 * on success.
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
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSitePing : ContentPage
    {
        HttpClient client = new HttpClient();

		public UserSitePing(string usernameref)
		{
			InitializeComponent ();
            this.Title = "User Site Ping";
            // Runs in the background, so the page can appear before the picker is set.
            Getusersitepingref(usernameref);
		}

        public async void Getusersitepingref(String username)
        {
            userNameRef.Text = username;
            String pr = await client.GetStringAsync("http://devices.example/MultipleAPIs.aspx?code=GetSitePingPref&username=" + Uri.EscapeDataString(username ?? ""));
            List<RCOutputIdentifierModel> itemsPref = JsonConvert.DeserializeObject<List<RCOutputIdentifierModel>>(pr).ToList();
            if (!itemsPref.Any())
            {
                prefValueRef.SelectedItem = "False";
                // The button is disabled after the selection is set, so it ends disabled even if
                // setting the selection runs the change handler below; only a later user change
                // turns it back on.
                savePrefBtn.IsEnabled = false;
                savePrefBtn.TextColor = Color.Gray;      
            }
            else
            {
                prefValueRef.SelectedItem = "True";
                savePrefBtn.IsEnabled = false;
                savePrefBtn.TextColor = Color.Gray;      
            }
        }

        private async void savePrefBtn_Clicked(object sender, EventArgs e)
        {
            // Only the picker texts "True" and "False" lead to a request; the two branches differ
            // only in the prefchoice value sent.
            string pingchoice = prefValueRef.SelectedItem.ToString();
            if (pingchoice == "True")
            {
                HttpResponseMessage response = await client.GetAsync("http://devices.example/MultipleAPIs.aspx?code=SaveSitePingRef&username="
                    + Uri.EscapeDataString(userNameRef.Text ?? "") + "&prefchoice=True");
                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Notification", "Site ping preference for this user is successfully saved.", "OK");
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Warning", "Failed to add preference. Please try again.", "OK");
                }
            }

            if (pingchoice == "False")
            {
                HttpResponseMessage response = await client.GetAsync("http://devices.example/MultipleAPIs.aspx?code=SaveSitePingRef&username="
                    + Uri.EscapeDataString(userNameRef.Text ?? "") + "&prefchoice=False");
                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Notification", "Site ping preference for this user is successfully saved.", "OK");
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Warning", "Failed to add preference. Please try again.", "OK");
                }
            }
        }

        private void prefValueRef_SelectedIndexChanged(object sender, EventArgs e)
        {
            savePrefBtn.IsEnabled = true;
            // Red signals that the button is active again.
            savePrefBtn.TextColor = Color.Red;
        }
    }
}

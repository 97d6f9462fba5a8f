/*
 * Loads a list of users in two HTTP steps and binds it to manageUserLV. First the signed-in user
 * name from application properties is turned into a client ID, then that ID and a sort key fetch
 * the user list. When the "700" application property reads "false", the list is hidden, adding is
 * disabled and no selection handler is attached, so OnAppearing skips loading. Three switches work
 * as one sort choice: turning one on clears the other two and reloads. Selecting a row opens
 * LDAddEditUsers for that user, and the add button looks up the client ID again before opening
 * LDAddNewUser.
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
    public partial class LDListOfUsers : ContentPage
    {
        /// <summary>
        /// One client instance serves every request this page makes.
        /// </summary>
        HttpClient client = new HttpClient();
        public LDListOfUsers()
        {
            InitializeComponent();
            Title = "Manage Users";
           
            // Properties throws KeyNotFoundException if "700" was never stored, and only the exact
            // text "false" hides the list.
            if (Xamarin.Forms.Application.Current.Properties["700"].ToString() == "false")
            {
                manageUserLV.IsVisible = false;
                AddUserRef.IsEnabled = false;
                return;
            }

            manageUserLV.ItemSelected += (sender, e) => {

                // Clearing SelectedItem below raises ItemSelected again with null, and this guard
                // ends that second call.
                if (manageUserLV.SelectedItem == null)
                {
                    return;
                }
               LDUserInfo listinfo = e.SelectedItem as LDUserInfo;
               // Resetting the selection lets the same row be tapped again after coming back.
               manageUserLV.SelectedItem = null;
               Navigation.PushAsync(new LDAddEditUsers(listinfo));
                
            };

            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads on every appearance so changes made on pushed pages show up. The sort key
            // comes from the first switch that is on, checking firstname before lastname, and
            // falls back to "username" when neither is on.
            if (manageUserLV.IsVisible) GetUserInfo(firstnameSwitch.IsToggled ? "firstname" : lastnameSwitch.IsToggled ? "lastname" : "username");
        }

        /// <summary>
        /// Being async void, callers cannot await it, so any failure in either request or in
        /// parsing ends in the alert below.
        /// </summary>
        public async void GetUserInfo(string sortorder)
        {
            try
            {
                var myusername = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
                var url = "http://users.api.example/GetClientIDAPI.aspx?Username=" + Uri.EscapeDataString(myusername);
                var responded = await client.GetStringAsync(url);
                var message = JsonConvert.DeserializeObject<List<ClientIDInfo>>(responded);
                // Only the first entry's ClientID is used. A JSON "null" response deserializes to
                // null, and ToList then throws into the catch.
                var myclientid = message.ToList().Select(x => x.ClientID).FirstOrDefault().ToString();

                // Callers pass only "username", "firstname" or "lastname" as the sort key.
                var url1 = "http://users.api.example/MultipleAPIs.aspx?code=GetListOfUsers&clientid=" + myclientid + "&sort=" + sortorder;
                var responded1 = await client.GetStringAsync(url1);
                var message1 = JsonConvert.DeserializeObject<List<LDUserInfo>>(responded1).ToList();

                manageUserLV.ItemsSource = message1;
            }
            catch (Exception)
            {
                await DisplayAlert("Warning", "Something went wrong. Please try again.", "OK");
            }
        }

        /// <summary>
        /// The client ID is not cached between calls, so it is looked up again here with the same
        /// request GetUserInfo uses.
        /// </summary>
        async void Handle_Clicked5(object sender, System.EventArgs e)
        {
            try
            {
                var myusername = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
                var url = "http://users.api.example/GetClientIDAPI.aspx?Username=" + Uri.EscapeDataString(myusername);
                var responded = await client.GetStringAsync(url);
                var message = JsonConvert.DeserializeObject<List<ClientIDInfo>>(responded);
                var myclientid = message.ToList().Select(x => x.ClientID).FirstOrDefault().ToString();
                await Navigation.PushAsync(new LDAddNewUser(myclientid));
            }
            catch (Exception)
            {
                await DisplayAlert("Warning", "Something went wrong. Please try again.", "OK");
            }
        }

        void SortRef_Clicked(object sender, System.EventArgs e)
        {
            // Only shows the sort panel, and nothing on this page hides it again.
            sortSL.IsVisible = true;
        }

        /// <summary>
        /// Toggled fires on both on and off, but only switching on acts. Turning the other two off
        /// raises their Toggled events, which do nothing because they are now off, so exactly one
        /// reload happens.
        /// </summary>
        void usernameSwitch_Toggled(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            if (usernameSwitch.IsToggled)
            {
                firstnameSwitch.IsToggled = false;
                lastnameSwitch.IsToggled = false;
                GetUserInfo("username");
            }
        }

        /// <summary>
        /// Same pattern as usernameSwitch_Toggled, with "firstname" as the sort key.
        /// </summary>
        void firstnameSwitch_Toggled(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            if (firstnameSwitch.IsToggled)
            {
                usernameSwitch.IsToggled = false;
                lastnameSwitch.IsToggled = false;
                GetUserInfo("firstname");
            }
        }

        /// <summary>
        /// Same pattern as usernameSwitch_Toggled, with "lastname" as the sort key.
        /// </summary>
        void lastnameSwitch_Toggled(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            if (lastnameSwitch.IsToggled)
            {
                firstnameSwitch.IsToggled = false;
                usernameSwitch.IsToggled = false;
                GetUserInfo("lastname");
            }
        }

      
    }
}

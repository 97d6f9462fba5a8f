/*
 * Loads the entries for the client ID stored under "GlobalClientID" in the app properties,
 * downloading them as JSON and binding them to manageUserListView. Tapping an entry opens an
 * RCUserInfo page for that entry's SiteID. The list is fetched once from the constructor and again
 * every time the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCManageUsers : ContentPage
    {
        HttpClient client = new HttpClient();
        public RCManageUsers()
        {
            InitializeComponent();

            string SelectedClientID = Application.Current.Properties["GlobalClientID"].ToString();
            GetManageUserData(SelectedClientID);

            /// Action when User Information List item is selected 
            manageUserListView.ItemSelected += (sender, e) =>
            {
                // The event also fires with a null item when the selection is cleared, and the
                // cast below would fail on it.
                if (e.SelectedItem == null)
                    return;
                var SelectedUser = (SiteModel)e.SelectedItem;
                Navigation.PushAsync(new RCUserInfo(SelectedUser.SiteID.ToString()));

            };

        }

        /// <summary>
        /// Get Manage User Data from the APIs ///
        /// </summary>

        public async void GetManageUserData(string ClientIDD)
        {
            var uri = new Uri("http://api.example/MultipleAPIs.aspx?code=RCGetManageUserList&ClientID="+ ClientIDD +"");
            var response = await client.GetStringAsync(uri);
            var manageUserData = JsonConvert.DeserializeObject<List<SiteModel>>(response);
            var manageDATA = manageUserData.ToList();
            // Assigning a new list replaces whatever a previous fetch displayed.
            manageUserListView.ItemsSource = manageDATA;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            string SelectedClientID = Application.Current.Properties["GlobalClientID"].ToString();
            // Refetches, so the list is current after returning from RCUserInfo.
            GetManageUserData(SelectedClientID);
        }

    }
}

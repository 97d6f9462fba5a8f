/*
 * Lets an operator grant a user access to one tank, to every tank at a site, or to everything. It
 * does this by building a wildcard of client ID, site ID and tank ID joined by hyphens, where "*"
 * means all, and sending it to the save endpoint. The constructor stores the target user and
 * starts loading the site picker. Picking a site loads that site's tanks, and picking a tank fixes
 * the tank part. The pickers share clientID, siteIDToSave and tankIDToSave with the save handler,
 * which sends whatever values they hold at that moment, including null.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RendaNix.CustomRender;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewTankAccess : ContentPage
    {
        /// <summary>
        /// Filled by GetSite from the client ID lookup for the logged-in account, not for the user
        /// being edited; it stays null if no login is stored.
        /// </summary>
        private string clientID;
        private string siteIDToSave;
        private string tankIDToSave;
        private string Username { get; set; }
        public AddNewTankAccess(UserList selectedUser)
        {

            // The user receiving the permission; only the save request uses it.
            Username = selectedUser.UserName;
            InitializeComponent();
            // GetSite is async void, so the constructor returns before the sites arrive.
            GetSite();
        }

        public void PickerSite_SelectedIndexChanged(object sender, EventArgs e) 
        {
            if (getSitePicker.SelectedIndex == -1)
            {
                DisplayAlert("Hey", "-1", "OKKK");
                return;
            }
            // "All" is the entry that GetSite inserts at index 0.
            if (getSitePicker.Items[getSitePicker.SelectedIndex] == "All")
            {
                getTankPicker.Title = "All";
                GetTank("All");
                // GetTank("All") has already set tankIDToSave to "*", so this choice saves as
                // clientID-*-*.
                siteIDToSave = "*";
                return;
            }
            // The first four characters of the item text are taken as the site code and prefixed
            // with the client ID to form the tank endpoint's SiteID, e.g. clientID "12" and item
            // "0007 North" give "120007"; an item shorter than four characters makes Substring
            // throw.
            var SiteID = this.clientID + getSitePicker.Items[getSitePicker.SelectedIndex].Substring(0, 4);
            siteIDToSave = getSitePicker.Items[getSitePicker.SelectedIndex].Substring(0, 4);
            // Cleared so a tank chosen for the previous site is not saved against this one.
            tankIDToSave = null;
            GetTank(SiteID);
        }
        private async void GetSite()
        {
            try
            {
                HttpClient getsitelistclient = new HttpClient();
                string userName = "";
                string password = "";
                // Without a stored login, the user name and password stay empty and clientID is
                // not fetched.
                if (Application.Current.Properties.ContainsKey("userName"))
                {
                    userName = Application.Current.Properties["userName"].ToString();
                    password = Application.Current.Properties["password"].ToString();
                    var clientIDUri = "http://portal.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(userName);
                    var clientIDResponse = await new HttpClient().GetStringAsync(clientIDUri);
                    List<ClientIDInfo> clientIDList = JsonConvert.DeserializeObject<List<ClientIDInfo>>(clientIDResponse).ToList();
                    // Only the first returned entry is used; an empty list throws and ends in the
                    // catch below.
                    this.clientID = clientIDList[0].ClientID.ToString();
                }
                // The site list is returned as XML, unlike the JSON used by the other endpoints
                // here.
                var newIUri = "http://portal.example/SitesAPI.aspx?username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password);
                var respon = await getsitelistclient.GetAsync(newIUri);
                var responseString = await respon.Content.ReadAsStringAsync();
                SiteListInfo getSiteListInfoResponce;
                using (var stringReader = new System.IO.StringReader(responseString))
                {
                    XmlSerializer LocationListSerializer = new XmlSerializer(typeof(SiteListInfo));
                    getSiteListInfoResponce = (SiteListInfo)LocationListSerializer.Deserialize(stringReader);
                }

                // custom all to lsit 
                Sites ss = new Sites();
                ss.Column1 = "All";
                // Inserted before the null filter below; it survives because its Column1 is set.
                getSiteListInfoResponce.Column1.Insert(0, ss);

                // Drops site entries whose XML had no Column1 value.
                getSiteListInfoResponce.Column1.RemoveAll(x => x.Column1 == null);

                getSitePicker.ItemsSource = getSiteListInfoResponce.Column1;
            }
            catch (Exception)
            {
                await DisplayAlert("Warning", "Something went wrong. Please try again.", "OK");
            }
        }

        private async void GetTank(String SiteID)
        {
            try
            {
                // The "All" case never contacts the server; the tank picker offers only "All".
                if (SiteID == "All") {
                    SiteModel All = new SiteModel();
                    All.TankID = "All";

                    var allTankList = new List<SiteModel>();

                    allTankList.Add(All);
                    getTankPicker.ItemsSource = allTankList;
                    tankIDToSave = "*";
                }
                else {

                    var iPickerData = new HttpClient();
                    var newIUri = "http://portal.example/gettankapi.aspx?SiteID=" + SiteID;
                    var response = await iPickerData.GetStringAsync(newIUri);
                    List<SiteModel> test = JsonConvert.DeserializeObject<List<SiteModel>>(response).ToList();
                    // For a site with no tanks, the title reports that and no "All" entry is
                    // offered.
                    if (!test.Any())
                    {
                        getTankPicker.Title = "No Tank For This Site";
                        getTankPicker.ItemsSource = test;
                    }
                    else
                    {
                        getTankPicker.Title = "Tank";

                        SiteModel All = new SiteModel();
                        All.TankID = "All";

                        // "All" goes first so that the tank handler maps index 0 to "*".
                        test.Insert(0, All);
                        getTankPicker.ItemsSource = test;
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Warning", "Something went wrong. Please try again.", "OK");
            }
        }
         /// <summary>
         /// A cleared selection (index -1) leaves tankIDToSave unchanged.
         /// </summary>
         public void PickerTank_SelectedIndexChanged(object sender, EventArgs e) {
            if (getTankPicker.SelectedIndex != -1) {
                if (getTankPicker.Items[getTankPicker.SelectedIndex] == "All")
                {
                    tankIDToSave = "*";
                    return;
                }
                // The first two characters of the item text are the tank ID, e.g. "03 Diesel"
                // gives "03".
                tankIDToSave = getTankPicker.Items[getTankPicker.SelectedIndex].Substring(0, 2);
            }
        }

        private async void Handle_Clicked(object sender, System.EventArgs e) 
        {
            try
            {
                // For example "12-0007-03", or "12-*-*" for everything; if no tank was picked
                // after a site change, the tank part is empty, as in "12-0007-".
                var TWCard = clientID + "-" + siteIDToSave + "-" + tankIDToSave;
                var response = await new HttpClient().GetAsync("http://portal.example/SaveTWCardAPI.aspx?username=" + Uri.EscapeDataString(Username) + "&tankwildcard=" + Uri.EscapeDataString(TWCard));
                // On success the page pops back to the permission list, which reloads when it
                // appears.
                if (response.IsSuccessStatusCode) await Navigation.PopAsync();
                else await DisplayAlert("Warning", "Failed to add new permission. Please try again.", "OK");
            }
            catch (Exception)
            {
                await DisplayAlert("Warning", "Failed to add new permission. Please try again.", "OK");
            }
        }
    }
}

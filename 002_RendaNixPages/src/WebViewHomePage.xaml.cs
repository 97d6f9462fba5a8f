/*
 * Loads the signed-in user's task permissions, caches each one as a "true"/"false" string in
 * Application.Current.Properties, and fills a Syncfusion data grid with home-page rows only when
 * task 100 is granted. Control runs from the constructor to GetPermissions and then to
 * GetHomePageInfo. GetHomePageInfo first resolves a client ID and stores it under "ID", which
 * AlertButton_Clicked later passes on. Row buttons push detail pages keyed by a site ID. The ping
 * button uses one property key per site as a latch, and GetHomePageInfo clears that key for rows
 * the service marks PingEnabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfDataGrid.XForms;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewHomePage : ContentPage
    {
        /// <summary>
        /// One HttpClient instance serves every request this page makes.
        /// </summary>
        private HttpClient client = new HttpClient();
        /// <summary>
        /// Black header text and a fixed tint on alternating rows; GetHomePageInfo assigns it to
        /// the grid right after setting the rows.
        /// </summary>
        public class CustomStyle : DataGridStyle
        {

            public CustomStyle()
            {
            }
            public override Color GetHeaderForegroundColor()
            {
                return Color.Black;
            }
            public override Color GetAlternatingRowBackgroundColor()
            {
                return Color.FromHex("#ffefea");
            }
        }
        public WebViewHomePage()
        {
            InitializeComponent();
            // GetPermissions is async void and is not awaited, so the page appears before any data
            // arrives; errors inside it are handled by its own catch.
            GetPermissions();
        }

        public async void GetPermissions()
        {
            // Without a "userName" entry nothing is requested, and the grid stays as the XAML
            // defines it.
            if (Application.Current.Properties.ContainsKey("userName"))
            {
                try
                {
                    string name = Application.Current.Properties["userName"].ToString();
                    // The escaped user name is wrapped in literal single quotes inside the query
                    // string.
                    string json = await client.GetStringAsync("http://pogo.rendanix.example/MultipleAPIs.aspx?code=LDGetUserPermissions&username='" + Uri.EscapeDataString(name) + "'");
                    var taskNumberList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TaskNumberInfo>>(json);
                    var data = taskNumberList.ToList();

                    // Each key is written in both cases, so a value left by an earlier session is
                    // overwritten. For example, if the list holds task numbers 100 and 700, keys
                    // "100" and "700" become "true" and the other seven become "false".
                    if (data.Find(x => x.TaskNumber == 100) != null)
                        Application.Current.Properties["100"] = "true";
                    else
                        Application.Current.Properties["100"] = "false";

                    if (data.Find(x => x.TaskNumber == 105) != null)
                        Application.Current.Properties["105"] = "true";
                    else
                        Application.Current.Properties["105"] = "false";

                    if (data.Find(x => x.TaskNumber == 555) != null)
                        Application.Current.Properties["555"] = "true";
                    else
                        Application.Current.Properties["555"] = "false";

                    if (data.Find(x => x.TaskNumber == 655) != null)
                        Application.Current.Properties["655"] = "true";
                    else
                        Application.Current.Properties["655"] = "false";

                    if (data.Find(x => x.TaskNumber == 660) != null)
                        Application.Current.Properties["660"] = "true";
                    else
                        Application.Current.Properties["660"] = "false";

                    if (data.Find(x => x.TaskNumber == 665) != null)
                        Application.Current.Properties["665"] = "true";
                    else
                        Application.Current.Properties["665"] = "false";

                    if (data.Find(x => x.TaskNumber == 700) != null)
                        Application.Current.Properties["700"] = "true";
                    else
                        Application.Current.Properties["700"] = "false";

                    if (data.Find(x => x.TaskNumber == 710) != null)
                        Application.Current.Properties["710"] = "true";
                    else
                        Application.Current.Properties["710"] = "false";

                    if (data.Find(x => x.TaskNumber == 720) != null)
                        Application.Current.Properties["720"] = "true";
                    else
                        Application.Current.Properties["720"] = "false";

                    // Only key "100" decides whether the grid is shown; the other eight keys are
                    // only written in this file.
                    if (Application.Current.Properties["100"].ToString() == "false")
                    {
                        this.dataGrid.IsVisible = false;
                    }
                    else
                    {
                        // The setting picks the timeformat value sent to the server, either "24"
                        // or "AMPM".
                        if (Settings.isTimeStame24)
                        {
                            GetHomePageInfo("24");
                        }
                        else
                        {
                            GetHomePageInfo("AMPM");
                        }
                        // The "\n" splits each header onto two lines. These run right after
                        // GetHomePageInfo starts, and that call is not awaited, so they usually
                        // take effect before the rows arrive.
                        this.history.HeaderText = "Tank\nHistory";
                        this.currentamount.HeaderText = "Current\nAmount";
                        this.availstorage.HeaderText = "Available\nStorage";
                        this.sitehealth.HeaderText = "Site\nHealth";
                        this.lastdate.HeaderText = "Last Date";             
                        this.lastinch.HeaderText = "Last\nInch";

                        dataGrid.AllowGroupExpandCollapse = true;
                    }


                }
                catch (Exception ex)
                {
                    // Network, HTTP and JSON failures all end in this same alert, and any
                    // permission keys written before the failure stay set.
                    await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                }
            }

        }
        /// <summary>
        /// Makes two requests in order: first the client ID, then the home-page rows built for that
        /// ID, time format and user.
        /// </summary>
        public async void GetHomePageInfo(string timeformat)
        {
            string url;
            if (Application.Current.Properties.ContainsKey("userName"))
            {
                try
                {
                    string name = Application.Current.Properties["userName"].ToString();
                    url = "http://pogo.rendanix.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(name);
                    string json = await client.GetStringAsync(url);
                    var clientIDInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ClientIDInfo>>(json);
                    // Only the first element is used; an empty list throws and ends in the alert
                    // below.
                    Application.Current.Properties["ID"] = clientIDInfo[0].ClientID.ToString();
                    url = "http://pogo.rendanix.example/MultipleAPIs.aspx?code=RendaNixHomePage&clientid=" + Application.Current.Properties["ID"].ToString() + "&timeformat=" + timeformat + "&username=" + Uri.EscapeDataString(name);

                    json = await client.GetStringAsync(url);
                    var homePageInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<LDHomePageModel>>(json);
                    var data = homePageInfo.ToList();
                    /* a site the service lets be pinged again has answered its last ping */
                    foreach (var row in data.Where(x => x.PingEnabled))
                        Application.Current.Properties.Remove(row.SiteID);
                    // The grid gets a plain List copy, not the ObservableCollection, so it is not
                    // told about later changes to the deserialized collection.
                    dataGrid.ItemsSource = data;
                    dataGrid.GridStyle = new CustomStyle();
                }
                catch (Exception ex)
                {
                    await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                }
            }
        }

        /// <summary>
        /// The History, SiteHealth and Alert handlers read the site ID from ClassId, while Plot
        /// reads it from CommandParameter; all four trim it. None of the four awaits the navigation
        /// push.
        /// </summary>
        void HistoryButton_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            string siteID = button.ClassId.ToString().Trim();
            Navigation.PushAsync(new TankDetailsPage(siteID));
        }
        void SiteHealthButton_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            string siteID = button.ClassId.ToString().Trim();
            Navigation.PushAsync(new SiteHealthPage(siteID));
        }
        void PlotButton_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            string siteID = button.CommandParameter.ToString().Trim();
            Navigation.PushAsync(new PlotChart(siteID));
        }
        void AlertButton_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            string siteID = button.ClassId.ToString().Trim();
            // Also passes the client ID that GetHomePageInfo stored under "ID".
            Navigation.PushAsync(new AlertPage(siteID, Application.Current.Properties["ID"].ToString()));
        }
        async void PingSiteButton_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // This value is not trimmed, so the latch key is the exact CommandParameter text. The
            // latch is only cleared by GetHomePageInfo when a row's SiteID matches that text
            // exactly.
            string siteid = button.CommandParameter.ToString();
            // A key named after the site means a ping was already accepted in this session, so no
            // second request is sent.
            if (Application.Current.Properties.ContainsKey(siteid))
            {
                await DisplayAlert("Warning", " This site " + siteid + " is already pinged.", "OK");
            }
            else if (Application.Current.Properties.ContainsKey("userName"))
            {
                try
                {
                    string name = Application.Current.Properties["userName"].ToString();              
                    HttpResponseMessage response = await client.GetAsync("http://pogo.rendanix.example/MultipleAPIs.aspx?code=SaveSitePingFile&siteid=" + Uri.EscapeDataString(siteid) + "&username=" + Uri.EscapeDataString(name));
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Ping request for site " + siteid + " received! Please refresh to see updated data for this site. If it is not updated yet please wait up to 5 minutes.", "OK");
                        // The latch is written only after the success alert is dismissed, and only
                        // for a success status. A failed or thrown request leaves the key absent,
                        // so the user can retry.
                        Application.Current.Properties[siteid] = "alreadyclicked";
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to ping. Please try again.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, for example network errors, get the same message as a
                    // non-success status and also leave the latch unset.
                    await DisplayAlert("Warning", "Failed to ping. Please try again.", "OK");
                }
            }
        }
    }
}

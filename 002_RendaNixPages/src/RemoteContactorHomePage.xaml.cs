/*
 * Shows a grid of contactor alert rows fetched from a remote web service, and lets the user switch
 * between only enabled rows and all rows. A client ID is looked up by the stored user name, kept
 * in a field and in the application properties, and then used to request the grid data in a
 * 24-hour or AM/PM time format. Rows are filtered by alert status, ordered by the shared sorting
 * preference and bound to the grid. The constructor and every appearance of the page trigger a
 * reload, and two toolbar items take turns setting the status and reloading.
 */
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms.DataGrid;
using RendaNix.Pages;
using Newtonsoft.Json;
using System.ComponentModel;

namespace RendaNix.Pages
{
    public partial class RemoteContactorHomePage : ContentPage, INotifyPropertyChanged
    {
        string userName = "";
        string password = "";
        /// <summary>
        /// Holds either "Active" or "Inactive"; only "Active" filters rows, so "Inactive" shows
        /// every row, enabled or not.
        /// </summary>
        string alertStatus = "Active";
         /// <summary>
         /// Starts from the stored properties, or empty when absent, and keeps that value when no
         /// user name is stored, because the lookup then does nothing.
         /// </summary>
         string ClientID = Application.Current.Properties.ContainsKey("ClientID") ? Application.Current.Properties["ClientID"].ToString() : ""; 

        public RemoteContactorHomePage()
        {
            GetClientID();
            InitializeComponent();

            Xamarin.Forms.DataGrid.DataGridComponent.Init();

            // Only one of the two toggle items is shown at a time, and the page starts in the
            // active-only state.
            ToolbarItems.Remove(HideInactiveAlerts);

            ShowAllAlerts.Clicked += (sender, e) =>
            {
                // This reload always uses the AM/PM format, whatever the 24-hour preference says.
                alertStatus = "Inactive";
                GetHomePageInfo("AMPM", alertStatus);
                ToolbarItems.Remove(ShowAllAlerts);
                ToolbarItems.Add(HideInactiveAlerts);
            };
            HideInactiveAlerts.Clicked += (sender, e) =>
            {
                alertStatus = "Active";
                GetHomePageInfo("AMPM", alertStatus);
                ToolbarItems.Remove(HideInactiveAlerts);
                ToolbarItems.Add(ShowAllAlerts);
            };

            // The password is read only when the user name key exists, which assumes both keys are
            // stored together.
            if (Application.Current.Properties.ContainsKey("userName"))
            {
                userName = Application.Current.Properties["userName"].ToString();
                password = Application.Current.Properties["password"].ToString();
            }

            // Passes "24" or "AMPM" as the TimeFormat query value.
            if (RCPreferenceManagerPage.is24 == true)
            {
                GetHomePageInfo("24", alertStatus);
            }
            else
            {
                GetHomePageInfo("AMPM", alertStatus);
            }
            DateTimeColumn.Title = "Date\nTime";
            BatteryColumn.Title = "Battery\n(Volts)";
            BatteryMinimumColumn.Title = "Battery\nMinimum";
            // Stores the first task number returned for the user as the permission level.
            GetUserTaskNumber();
        }

        /// <summary>
        /// Reloads on each appearance, so the shared time-format and sorting preferences are read
        /// again when the user returns to the page.
        /// </summary>
        protected override void OnAppearing()
        {
            GetClientID();
            base.OnAppearing();
            if (RCPreferenceManagerPage.is24 == true)
            {
                GetHomePageInfo("24", alertStatus);
            }
            else
            {
                 GetHomePageInfo("AMPM", alertStatus);
            }
        }

        /// <summary>
        /// Queries the service only when a user name is stored. The first list entry wins and is
        /// written to both the field and the properties. An empty list or a failed request throws
        /// out of the returned task.
        /// </summary>
        public async System.Threading.Tasks.Task GetClientID()
        {
            string UserName = "";
            string Password = "";
            if (Application.Current.Properties.ContainsKey("userName"))
            {
                UserName = Application.Current.Properties["userName"].ToString();
                Password = Application.Current.Properties["password"].ToString();
                    var uri = "http://service.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(UserName);
                    var httpClient = new HttpClient();
                    var response = await httpClient.GetStringAsync(uri);
                    var clientIDData = JsonConvert.DeserializeObject<List<ClientIDInfo>>(response).ToList();
                    ClientID = clientIDData[0].ClientID.ToString();
                    Application.Current.Properties["ClientID"] = clientIDData[0].ClientID.ToString();
            }
        }

        public async void GetUserTaskNumber()
        {
            try
            {
                var uri = "http://service.example/MultipleAPIs.aspx?code=RCGetTaskNumber&UserName=" + Uri.EscapeDataString(userName);
                var httpClient = new HttpClient();
                var response = await httpClient.GetStringAsync(uri);

                var contactorData = JsonConvert.DeserializeObject<List<TaskNumberInfo>>(response).ToList();
                var TaskNumbers = contactorData.Select(x => x.TaskNumber).ToList();
                // An empty list makes First throw, which lands in the catch and shows the generic
                // alert.
                string TaskNumber = TaskNumbers.First().ToString();
                Application.Current.Properties["PermissionLevel"] = TaskNumber;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        /// <summary>
        /// Awaits the client ID lookup before building the URL, so the request uses the fresh ID.
        /// Any exception from the lookup, the request or deserialization shows the same alert and
        /// leaves the grid as it was.
        /// </summary>
        public async void GetHomePageInfo(string timeformat, string alertStatusRef)
        {
            try
            {
                await GetClientID();
                 // The client ID is wrapped in single quotes inside the query string.
                 var uri = "http://service.example/MultipleAPIs.aspx?code=RemoteContactorHomePage&ClientID='" + ClientID + "'&TimeFormat=" + timeformat;

                var httpClient = new HttpClient();
                var response = await httpClient.GetStringAsync(uri);

                var contactorData = JsonConvert.DeserializeObject<ObservableCollection<ContactorHomePageModel>>(response).ToList();
                if (alertStatusRef == "Active")
                {
                    // Enabled is compared as the exact string "true", so "True", other text or
                    // null is dropped.
                    contactorData = contactorData.Where(x => x.Enabled == "true").ToList();
                }
                // Each sorting name maps to its own key. "Default" keeps the service order, and an
                // unrecognized value assigns nothing, so the grid keeps its previous rows.
                if (RCPreferenceManagerPage.sorting == "Location")
                {
                    contactorData = contactorData.OrderBy(x => x.Name).ToList();
                    DataTest.ItemsSource = contactorData;
                }
                else if (RCPreferenceManagerPage.sorting == "Device")
                {
                    contactorData = contactorData.OrderBy(x => x.SiteIDLast4).ToList();
                    DataTest.ItemsSource = contactorData;
                }
                else if (RCPreferenceManagerPage.sorting == "Alert")
                {
                    contactorData = contactorData.OrderBy(x => x.TankIDLast2).ToList();
                    DataTest.ItemsSource = contactorData;
                }
                else if (RCPreferenceManagerPage.sorting == "Status")
                {
                    contactorData = contactorData.OrderBy(x => x.ZoneStatus).ToList();
                    DataTest.ItemsSource = contactorData;
                }
                else if (RCPreferenceManagerPage.sorting == "Default")
                {
                    DataTest.ItemsSource = contactorData;
                }
               else if (RCPreferenceManagerPage.sorting == "DateTime (Oldest First)")
                {
                    contactorData = contactorData.OrderBy(x => x.LastDate).ToList();
                    DataTest.ItemsSource = contactorData;
                }
                else if (RCPreferenceManagerPage.sorting == "DateTime (Newest First)")
                {
                    // Newest first is the same key as the oldest-first branch, only descending.
                    contactorData = contactorData.OrderByDescending(x => x.LastDate).ToList();
                    DataTest.ItemsSource = contactorData;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        void Button_Clicked_1(object sender, EventArgs e)
        {
            // The row's data rides on the button: CommandParameter is the site ID, ClassId is the
            // tank name and AutomationId is the tank ID. They are passed in that order to the
            // history page, and a null in any of them makes ToString throw.
            var button = (Button)sender;
            var siteID = button.CommandParameter.ToString();
            var TankName = button.ClassId.ToString();
            var TankID = button.AutomationId.ToString(); 
            Navigation.PushAsync(new RemoteContactorHistoryPage(siteID, TankName, TankID));
        }

        void Button_Clicked_2(object sender, EventArgs e)
        {
            var SiteID = ((Button)sender).CommandParameter.ToString();
        }

        void Button_Clicked_3(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var SiteID = button.CommandParameter.ToString();
            var Name = button.ClassId.ToString();
        }
    }
}

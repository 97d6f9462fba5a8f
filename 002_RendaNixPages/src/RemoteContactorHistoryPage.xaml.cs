/*
 * Shows one device's history in a data grid: the constructor stores the device ID, location and
 * question, starts an asynchronous fetch, then sets the column titles and header labels. The fetch
 * downloads JSON from a web endpoint, deserializes it into ContactorHistoryPageModel items and
 * binds them to the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Syncfusion.SfChart.XForms;
using Xamarin.Essentials;
using OxyPlot;
using Xamarin.Forms.Xaml;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms.DataGrid;
using Newtonsoft.Json;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteContactorHistoryPage : ContentPage
    {
        string GlobalLocation, GlobalQuestion;
        string deviceID;
        public RemoteContactorHistoryPage(string deviceIDRef, string LocationRef, string QuestionRef)
        {
            deviceID = deviceIDRef;
            GlobalLocation = LocationRef;
            GlobalQuestion = QuestionRef;
            InitializeComponent();
            // The preference flag picks the time format sent to the server: "24" when set,
            // otherwise "AMPM".
            if (RCPreferenceManagerPage.is24)
            {
                GetHistoryInfo("24");
            } 
            else
            {
                GetHistoryInfo("AMPM");
            }
            Title = "History";
            DateTimeColumn.Title = "Date\nTime";
            BatteryColumn.Title = "Battery";
            BatteryStatusColumn.Title = $"Battery\nStatus";

            // Only the last four characters of the ID are shown, so "ABC123456" gives "3456";
            // Math.Max keeps the start at zero, so shorter IDs appear whole.
            DeviceInfo.Text = "Device Name: " + GlobalLocation + " / ID: " + deviceID.Substring(Math.Max(0, deviceID.Length - 4));
            QuestionInfo.Text = "Question: " + GlobalQuestion;

            // Label Bold
            DeviceInfo.FontAttributes = FontAttributes.Bold;
            QuestionInfo.FontAttributes = FontAttributes.Bold;
        }

        public async void GetHistoryInfo(string timeformat)
        {
            try
            {
                HttpClient client;
                client = new HttpClient();
                var responseString = await client.GetStringAsync("http://devices.example/MultipleAPIs.aspx?code=RemoteContactorHistoryPage&SiteID=" + deviceID + $"&timeformat={timeformat}");
                var history = JsonConvert.DeserializeObject<List<ContactorHistoryPageModel>>(responseString);
                List<ContactorHistoryPageModel> items;
                items = history.ToList();
                HistoryDataGrid.ItemsSource = items;
            }
            catch (Exception ex)
            {
                // Any failure in the download or the deserialization ends here, and the grid keeps
                // its items unchanged.
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
    }
}

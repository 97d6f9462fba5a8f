/*
 * Lists the auto-send schedules stored for one device and leads to pages for adding or editing
 * them. Each time the page appears it fetches the device's schedules as JSON and binds them to the
 * list. It records whether any exist and hides the add button once two or more are listed. That
 * record is passed to the add page, which uses it to choose the schedule's slot, while edit passes
 * the tapped schedule's ID.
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
    public partial class RCReadAutoSend : ContentPage
    {
        string timeoffset = "";
        string timezone = "";
        string DeviceID = "";
        string Location = "";
        string SerialNumber = "";
        /// <summary>
        /// 0 when the fetched list is empty and 1 when it has any entries; it does not hold the
        /// actual count.
        /// </summary>
        int numberofAutoSends;
        HttpClient client = new HttpClient();

        public RCReadAutoSend(string DeviceIDRef, string LocationRef, string SerialNumberRef)
        {
            DeviceID = DeviceIDRef;
            Location = LocationRef;
            SerialNumber = SerialNumberRef;

            InitializeComponent();
            HelperBtn.Clicked +=
                 (sender, e) => DisplayAlert("Auto Send Guide", "You can add up to two Report AutoSend Schedules per device. " +
                "Click ADD NEW AUTO SEND button to set up new schedule." +
                "\n*If there is any autosend schedule set up, it will be listed on this page." +
                "\n*If you want to edit existing autosend schedule, click EDIT button.", "OK");

            //Device Name/Serial Number bar
            deviceInfoLabel.Text = "Device Name: " + Location + " / ID: " +
                DeviceID.Substring(Math.Max(0, DeviceID.Length - 4));
            deviceInfoLabel.FontAttributes = FontAttributes.Bold;
            deviceInfoLabel.FontAttributes = FontAttributes.Italic;

            serialnumberInfoLabel.Text = "Serial Number: " + SerialNumber;
            serialnumberInfoLabel.FontAttributes = FontAttributes.Italic;
            serialnumberInfoLabel.FontAttributes = FontAttributes.Bold;
        }

        /// <summary>
        /// Refreshing here rather than in the constructor reloads the list whenever the user
        /// returns from the add or edit page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckIfAutoSendExists();
        }

        /// <summary>
        /// Runs without being awaited by OnAppearing. A failed request or unparsable JSON ends in
        /// the catch and leaves the list and the counter as they were.
        /// </summary>
        protected async void CheckIfAutoSendExists()
        {
            try
            {
                String autosends = await client.GetStringAsync("http://devices.example/MultipleAPIs.aspx?code=RCGetAutoSend&SiteID=" + Uri.EscapeDataString(DeviceID ?? ""));
                List<RCAutoSendModel> itemsAutoSend = JsonConvert.DeserializeObject<List<RCAutoSendModel>>(autosends).ToList();
                if (!itemsAutoSend.Any())
                {
                    await
                    DisplayAlert("", "There is no Auto Send set up for this device. Add New Auto Send as you wish. Caution: Using Auto Send will shorten battery life.", "OK");
                    numberofAutoSends = 0;
                }
                else
                {
                    AutoSendListView.ItemsSource = itemsAutoSend;
                    numberofAutoSends = 1;
                    //Limit the device to enable maximum 2 autosends
                    if (itemsAutoSend.Count >= 2)
                    {
                        addnewAutoSendBtn.IsEnabled = false;
                        addnewAutoSendBtn.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }


        void editBtn_Clicked(object sender, EventArgs e)
        {
            // Each list row's edit button carries its auto-send ID in ClassId, which picks the
            // schedule to open.
            string autoSendIDref = ((Button)sender).ClassId.ToString();
            Navigation.PushAsync(new RCAutoSendPage(autoSendIDref, DeviceID, Location, SerialNumber));
        }

        private void addnewAutoSendBtn_Clicked(object sender, EventArgs e)
        {
            // If this runs before the first fetch finishes, numberofAutoSends still holds its
            // default of 0.
            Navigation.PushAsync(new RCAddAutoSend(Location, DeviceID, SerialNumber, numberofAutoSends));
        }
    }
}

/*
 * Shows and edits the auto-send schedule of one device. The constructor stores the device's
 * identifiers, builds the page and starts CheckIfAutoSendExists, which fetches any saved schedule
 * and fills the time, zone, enabled and weekday controls from the first record returned. The zone
 * picker handler turns the chosen zone into the timezone and timeoffset fields that both submit
 * handlers read. One submit handler sends a new schedule and the other sends a change tagged with
 * the loaded AutoSendIndex. Both encode the seven weekday checkboxes as a seven-letter string, pop
 * the page on success and report failures with alerts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCAutoSendPage : ContentPage
    {
        /// <summary>
        /// Both stay empty until timeZonePicker_SelectedIndexChanged matches a zone, and an empty
        /// timeoffset makes either submit handler stop with the "complete all the fields" warning.
        /// </summary>
        string timeoffset = "";
        string timezone = "";
        /// <summary>
        /// Starts as the constructor argument and is replaced by the SiteID of a loaded schedule;
        /// it is sent as SiteID by both submit handlers.
        /// </summary>
        string DeviceID = "";
        string Location = "";
        string SerialNumber = "";
        string SiteCommID = "";
        /// <summary>
        /// Set from IntervalGroup of the loaded schedule and sent as autosendindex by the edit
        /// handler; it stays 0 when no schedule was loaded.
        /// </summary>
        int AutoSendIndex;
        /// <summary>
        /// A single client is reused for the load request and both submit requests of this page.
        /// </summary>
        HttpClient client = new HttpClient();
        /// <summary>
        /// Picks the add or edit mode and pre-fills the controls from the server's current schedule
        /// for SiteCommID; any failure, including a parse or index error below, ends in the generic
        /// alert.
        /// </summary>
        protected async void CheckIfAutoSendExists()
        {
            try
            {
                string content = await client.GetStringAsync("http://monitor.example/MultipleAPIs.aspx?code=RCGetAutoSendForEditPage&SiteCommID=" + SiteCommID);

                List<RCAutoSendModel> listAutoSend = JsonConvert.DeserializeObject<List<RCAutoSendModel>>(content);



                // An empty list means no schedule exists yet, so only the add button is shown and
                // the controls keep their defaults.
                if (!listAutoSend.Any())
                {
                    autoSendAddButton.IsVisible = true;
                    autoSendEditButton.IsVisible = false;
                }
                else
                {
                    autoSendAddButton.IsVisible = false;
                    autoSendEditButton.IsVisible = true;
                    // Every value below is taken from the first record only; any further records
                    // are ignored.
                    string hour = listAutoSend.Select(x => x.Hour).FirstOrDefault().ToString();
                    string minutes = listAutoSend.Select(x => x.Minutes).FirstOrDefault().ToString();
                    string timeZoneString = listAutoSend.Select(x => x.EmgCall).FirstOrDefault().ToString();
                    // Compares the text form of Enabled with "True" and "False"; any other text
                    // leaves the picker's selection unchanged.
                    if (listAutoSend.Select(x => x.Enabled).FirstOrDefault().ToString() == "True")
                    {
                        autosendEnabledPicker.SelectedItem = "Yes";
                    } else if (listAutoSend.Select(x => x.Enabled).FirstOrDefault().ToString() == "False")
                    {
                        autosendEnabledPicker.SelectedItem = "No";
                    }
                    // Holds one letter per day from Sunday to Saturday, uppercase when that day is
                    // on, in the format the submit handlers build.
                    string DaysOfTheWeek = listAutoSend.Select(x => x.OperationInfo).FirstOrDefault().ToString();
                    DateTime DateofSending = DateTime.Parse(hour + ":" + minutes);
                    // Round-trips through a 12-hour string with an AM/PM marker; for hour "18" and
                    // minutes "30", "18:30" becomes "06:30 PM", which parses back to Hour 18.
                    DateofSending = DateTime.Parse(DateofSending.ToString("hh:mm tt"));
                    int HourRef = DateofSending.Hour;
                    AutoSendIndex = listAutoSend.Select(x => x.IntervalGroup).FirstOrDefault();
                    // minutes must be numeric text, otherwise int.Parse throws into the catch
                    // below.
                    timePicker.Time = new TimeSpan(HourRef, int.Parse(minutes), 0);
                    // Overwrites the DeviceID passed to the constructor with the schedule's own
                    // SiteID.
                    DeviceID = listAutoSend.Select(x => x.SiteID).FirstOrDefault().ToString();
                    // Each code matches the timeoffset that timeZonePicker_SelectedIndexChanged
                    // assigns to the same zone, so a loaded code maps back to the same offset; a
                    // code not listed leaves the zone picker unchanged.
                    switch (timeZoneString)
                    {
                        case "11":
                            {
                                timeZonePicker.SelectedItem = "Samoa Standard Time (ST)";
                                break;
                            }
                        case "10":
                            {
                                timeZonePicker.SelectedItem = "Hawaiian Standard Time (HAT)";
                                break;
                            }
                        case "9":
                            {
                                timeZonePicker.SelectedItem = "Alaskan Standard Time (AKT)";
                                break;
                            }
                        case "8":
                            {
                                timeZonePicker.SelectedItem = "Pacific Standard Time (PT)";
                                break;
                            }
                        case "7":
                            {
                                timeZonePicker.SelectedItem = "Mountain Standard Time (MT)";
                                break;
                            }
                        case "6":
                            {
                                timeZonePicker.SelectedItem = "Central Standard Time (CT)";
                                break;
                            }
                        case "5":
                            {
                                timeZonePicker.SelectedItem = "Eastern Standard Time (ET)";
                                break;
                            }
                        case "4":
                            {
                                timeZonePicker.SelectedItem = "Atlantic Standard Time (AST)";
                                break;
                            }
                    }


                    // Only the letter case at each position matters, so Tue and Thu, and Sun and
                    // Sat, are told apart by position alone; a string shorter than seven
                    // characters throws here and falls to the catch. Boxes are only ever set,
                    // never cleared.
                    if (Char.IsUpper(DaysOfTheWeek[0]) == true)
                    {
                        Sun.IsChecked = true;
                    }

                    if (Char.IsUpper(DaysOfTheWeek[1]) == true)
                    {
                        Mon.IsChecked = true;
                    }

                    if (Char.IsUpper(DaysOfTheWeek[2]) == true)
                    {
                        Tue.IsChecked = true;
                    }

                    if (Char.IsUpper(DaysOfTheWeek[3]) == true)
                    {
                        Wed.IsChecked = true;
                    }

                    if (Char.IsUpper(DaysOfTheWeek[4]) == true)
                    {
                        Thu.IsChecked = true;
                    }

                    if (Char.IsUpper(DaysOfTheWeek[5]) == true)
                    {
                        Fri.IsChecked = true;
                    }

                    if (Char.IsUpper(DaysOfTheWeek[6]) == true)
                    {
                        Sat.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Shown for any failure in the request, the deserialization or the control
                // filling, with no detail of the cause.
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        /// <summary>
        /// Keeps the four identifiers for the labels and the requests, then starts the schedule
        /// lookup.
        /// </summary>
        public RCAutoSendPage(string sitecommIDRef, string DeviceIDRef, string LocationRef, string SerialNumberRef)
        {
            SiteCommID = sitecommIDRef;
            DeviceID = DeviceIDRef;
            Location = LocationRef;
            SerialNumber = SerialNumberRef;
            // Must run before the lookup and the label updates, because both touch controls that
            // InitializeComponent creates.
            InitializeComponent();
            // Not awaited: the method runs up to its first await on the HTTP request, the
            // constructor then finishes, and the controls are filled later when the response
            // arrives.
            CheckIfAutoSendExists();
            // Shows only the last four characters of the ID, for example "ABC123456" gives "3456";
            // an ID shorter than four characters is shown whole.
            deviceInfoLabel.Text = "Device Name: " + Location + " / ID: " + DeviceID.Substring(Math.Max(0, DeviceID.Length - 4));
            deviceInfoLabel.FontAttributes = FontAttributes.Bold;
            deviceInfoLabel.FontAttributes = FontAttributes.Italic;
            serialnumberInfoLabel.Text = "Serial Number: " + SerialNumber;
            serialnumberInfoLabel.FontAttributes = FontAttributes.Italic;
            serialnumberInfoLabel.FontAttributes = FontAttributes.Bold;
            autosendMessageLabel.Text = "Auto Send will not be updated until this device with serial number: " + SerialNumber + " reports a change in its contact wires.";
            
        }

        /// <summary>
        /// Sends a new schedule built from the current controls; it needs a zone chosen so that
        /// timeoffset is set.
        /// </summary>
        protected async void autoSendButton_Clicked(object sender, EventArgs e)
        {
            string DaysOfTheWeek = "";
            // Builds the seven-letter day string, uppercase for a checked day and lowercase
            // otherwise; with Mon, Wed and Fri checked the result is "sMtWtFs".
            if (Sun.IsChecked == true) { DaysOfTheWeek += "S"; } else if (Sun.IsChecked == false) { DaysOfTheWeek += "s"; }
            if (Mon.IsChecked == true) { DaysOfTheWeek += "M"; } else if (Mon.IsChecked == false) { DaysOfTheWeek += "m"; }
            if (Tue.IsChecked == true) { DaysOfTheWeek += "T"; } else if (Tue.IsChecked == false) { DaysOfTheWeek += "t"; }
            if (Wed.IsChecked == true) { DaysOfTheWeek += "W"; } else if (Wed.IsChecked == false) { DaysOfTheWeek += "w"; }
            if (Thu.IsChecked == true) { DaysOfTheWeek += "T"; } else if (Thu.IsChecked == false) { DaysOfTheWeek += "t"; }
            if (Fri.IsChecked == true) { DaysOfTheWeek += "F"; } else if (Fri.IsChecked == false) { DaysOfTheWeek += "f"; }
            if (Sat.IsChecked == true) { DaysOfTheWeek += "S"; } else if (Sat.IsChecked == false) { DaysOfTheWeek += "s"; }
            string timeOfDay = timePicker.Time.ToString();
            // TimeSpan text such as "18:00:00" parses as that time on today's date, and only its
            // hour and minutes are kept below.
            DateTime myDate = DateTime.Parse(timeOfDay);
            string formatDate = myDate.ToString("HH:mm"); //18:00

            // formatDate is never empty here, so in practice this checks that DeviceID is set and
            // that a zone has been chosen.
            if (String.IsNullOrEmpty(DeviceID) || String.IsNullOrEmpty(formatDate) || String.IsNullOrEmpty(timeoffset))
            {
                await DisplayAlert("Warning", "Please complete all the fields before submit.", "OK");
            }
            else
            {
                try
                {
                    // Status carries the picker's own text "Yes" or "No"; with nothing selected
                    // the indexer throws inside this try and the catch shows its alert.
                    HttpResponseMessage response = await client.GetAsync("http://monitor.example/MultipleAPIs.aspx?code=RCWriteAutoSendFileToNUC17&SiteID=" + DeviceID + "&timeString=" + formatDate + "&DateofWeek=" + DaysOfTheWeek + "&Status=" + autosendEnabledPicker.Items[autosendEnabledPicker.SelectedIndex] + "&TimeZone=" + timezone + "&timeoffset=" + timeoffset + "");
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "The auto send is successfully set up.", "OK");
                        // Returns to the previous page only after a success status code.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "The auto send set up failed. Please try again or contact Example Support.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("OOPS", "The auto send set up failed. Please try again or contact Example Support.", "OK");
                }
            }
        }


        /// <summary>
        /// Maps the displayed zone name to the name and numeric offset text the submit requests
        /// send; a name not listed leaves both fields as they were.
        /// </summary>
        private void timeZonePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (timeZonePicker.Items[timeZonePicker.SelectedIndex].ToString())
            {
                case "Alaskan Standard Time (AKT)":
                    {
                        timezone = "Alaskan Standard Time";
                        timeoffset = "9";
                        break;
                    }
                case "Pacific Standard Time (PT)":
                    {
                        timezone = "Pacific Standard Time";
                        timeoffset = "8";
                        break;
                    }
                case "Central Standard Time (CT)":
                    {
                        timezone = "Central Standard Time";
                        timeoffset = "6";
                        break;
                    }
                case "Eastern Standard Time (ET)":
                    {
                        timezone = "Eastern Standard Time";
                        timeoffset = "5";
                        break;
                    }
                case "Mountain Standard Time (MT)":
                    {
                        timezone = "Mountain Standard Time";
                        timeoffset = "7";
                        break;
                    }
                case "Samoa Standard Time (ST)":
                    {
                        timezone = "Samoa Standard Time";
                        timeoffset = "11";
                        break;
                    }
                case "Hawaiian Standard Time (HAT)":
                    {
                        timezone = "Hawaiian Standard Time";
                        timeoffset = "10";
                        break;
                    }
                case "Atlantic Standard Time (AST)":
                    {
                        timezone = "Atlantic Standard Time";
                        timeoffset = "4";
                        break;
                    }
            }
        }

        /// <summary>
        /// Sends changes to the loaded schedule, identified by AutoSendIndex, using the same day
        /// string and time format as the add handler.
        /// </summary>
        private async void autoSendEditButton_Clicked(object sender, EventArgs e)
        {
            string DaysOfTheWeek = "";
            if (Sun.IsChecked == true) { DaysOfTheWeek += "S"; }
            else if (Sun.IsChecked == false) { DaysOfTheWeek += "s"; }
            if (Mon.IsChecked == true) { DaysOfTheWeek += "M"; }
            else if (Mon.IsChecked == false) { DaysOfTheWeek += "m"; }
            if (Tue.IsChecked == true) { DaysOfTheWeek += "T"; }
            else if (Tue.IsChecked == false) { DaysOfTheWeek += "t"; }
            if (Wed.IsChecked == true) { DaysOfTheWeek += "W"; }
            else if (Wed.IsChecked == false) { DaysOfTheWeek += "w"; }
            if (Thu.IsChecked == true) { DaysOfTheWeek += "T"; } 
            else if (Thu.IsChecked == false) { DaysOfTheWeek += "t"; }
            if (Fri.IsChecked == true) { DaysOfTheWeek += "F"; }
            else if (Fri.IsChecked == false) { DaysOfTheWeek += "f"; }
            if (Sat.IsChecked == true) { DaysOfTheWeek += "S"; } 
            else if (Sat.IsChecked == false) { DaysOfTheWeek += "s"; }
            string timeOfDay = timePicker.Time.ToString();
            DateTime myDate = DateTime.Parse(timeOfDay);
            string formatDate = myDate.ToString("HH:mm"); //18:00
            string autosendEnabled = "";

            // Converts the picker's "Yes" or "No" into "True" or "False", the same text form the
            // load compares Enabled against; this indexing needs a selected item.
            if (autosendEnabledPicker.Items[autosendEnabledPicker.SelectedIndex] == "Yes")
            {
                autosendEnabled = "True";
            } else if(autosendEnabledPicker.Items[autosendEnabledPicker.SelectedIndex] == "No")
            {
                autosendEnabled = "False";
            }

            if (String.IsNullOrEmpty(DeviceID) || String.IsNullOrEmpty(formatDate) || String.IsNullOrEmpty(timeoffset))
            {
                await DisplayAlert("Warning", "Please complete all the fields before submit.", "OK");
            }
            else
            {
                try
                {
                    // Same query as the add request but with a different code and the extra
                    // autosendindex taken from the loaded schedule.
                    HttpResponseMessage response = await client.GetAsync("http://monitor.example/MultipleAPIs.aspx?code=RCEditAutoSend&SiteID=" + DeviceID + "&timeString=" + formatDate + "&DateofWeek=" + DaysOfTheWeek + "&Status=" + autosendEnabled + "&TimeZone=" + timezone + "&timeoffset=" + timeoffset + "&autosendindex=" + AutoSendIndex.ToString());
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Change is successfully saved.", "OK");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to modify change. Please try again or contact your administration.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("OOPS", "Failed to modify change. Please try again or contact your administration.", "OK");
                }
            }
        }

        /// <summary>
        /// Leaves the page without sending anything.
        /// </summary>
        private async void cancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}

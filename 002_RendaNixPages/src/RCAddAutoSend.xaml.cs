/*
 * Builds a new scheduled auto-send for one device from a time, a set of weekdays and a time zone,
 * and submits it with one HTTP GET. The constructor fixes the slot index from whether any
 * auto-sends already exist, labels the device, and preselects the time zone from the phone's local
 * standard-time name. Picking a zone fills the timezone and timeoffset fields. The save handler
 * later reads these together with the day checkboxes and the time picker. It sends the request
 * only when a day and an offset are set, and closes the page on a success status.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCAddAutoSend : ContentPage
    {

        string DeviceID = "";
        string timeoffset = "";
        string timezone = "";
        string SerialNumber = "";
        string Location = "";
        /// <summary>
        /// Caller-supplied indicator of existing auto-sends; only whether it is zero matters here.
        /// </summary>
        int numberofAutoSends;
        /// <summary>
        /// Slot sent to the server: 0 when the device has no auto-send yet, 1 once any exists, so a
        /// device with one schedule gets its second in slot 1.
        /// </summary>
        int autosendindex;
        /// <summary>
        /// One client is kept for the page's lifetime and used only by the save request.
        /// </summary>
        HttpClient client = new HttpClient();

        public RCAddAutoSend(String LocationRef, string DeviceIDRef, string SerialNumberRef, int numberofAutoSendRef)
        {           

            DeviceID = DeviceIDRef;
            SerialNumber = SerialNumberRef;
            numberofAutoSends = numberofAutoSendRef;
            Location = LocationRef;

            if (numberofAutoSends == 0)
            {
                autosendindex = 0;
            }
            else
            {
                autosendindex = 1;
            }

            InitializeComponent();
            this.Title = "Add Auto Send";

            // Shows only the last four characters of the device ID, e.g. "ABC123456" becomes
            // "3456"; IDs of four characters or fewer are shown whole.
            deviceInfoLabel.Text = "Device Name: " + Location + " / ID: " +
                DeviceID.Substring(Math.Max(0, DeviceID.Length - 4));
            deviceInfoLabel.FontAttributes = FontAttributes.Bold;
            deviceInfoLabel.FontAttributes = FontAttributes.Italic;

            serialnumberInfoLabel.Text = "Serial Number: " + SerialNumber;
            serialnumberInfoLabel.FontAttributes = FontAttributes.Italic;
            serialnumberInfoLabel.FontAttributes = FontAttributes.Bold;

            autosendMessageLabel.Text = "Auto Send will not be updated until this device with serial number: "
                + SerialNumber + " reports a change in its contact wires.";

            // Matches the local standard-time name against US abbreviations. When none matches,
            // the picker stays unselected and timeoffset stays empty, so Save refuses until the
            // user picks a zone.
            var localTimeZoneName = TimeZoneInfo.Local.StandardName;
            if (localTimeZoneName == "CST")
            {
                timeZonePicker.SelectedItem = "Central Standard Time (CT)";
            }
            else if (localTimeZoneName == "AST")
            {
                timeZonePicker.SelectedItem = "Atlantic Standard Time (AST)";
            }
            else if (localTimeZoneName == "EST")
            {
                timeZonePicker.SelectedItem = "Eastern Standard Time (ET)";
            }
            else if (localTimeZoneName == "MST")
            {
                timeZonePicker.SelectedItem = "Mountain Standard Time (MT)";
            }
            else if (localTimeZoneName == "PST")
            {
                timeZonePicker.SelectedItem = "Pacific Standard Time (PT)";
            }
            else if (localTimeZoneName == "AKST")
            {
                timeZonePicker.SelectedItem = "Alaskan Standard Time (AKT)";
            }
            else if (localTimeZoneName == "HST")
            {
                timeZonePicker.SelectedItem = "Hawaiian Standard Time (HAT)";
            }
            else if (localTimeZoneName == "SST")
            {
                timeZonePicker.SelectedItem = "Samoa Standard Time (ST)";
            }
           
        }

        private void timeZonePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Maps the picker's display text to the zone name and to the hours its standard time
            // lies behind UTC, kept as a positive string, e.g. Eastern gives "5" and Hawaiian
            // "10". Text outside these cases leaves both fields unchanged.
            var selectTimeZone = timeZonePicker.Items[timeZonePicker.SelectedIndex].ToString();
            switch (selectTimeZone)
            {
                case "Alaskan Standard Time (AKT)":
                    timezone = "Alaskan Standard Time";
                    timeoffset = "9";
                    break;
                case "Pacific Standard Time (PT)":
                    timezone = "Pacific Standard Time";
                    timeoffset = "8";
                    break;
                case "Central Standard Time (CT)":
                    timezone = "Central Standard Time";
                    timeoffset = "6";
                    break;
                case "Eastern Standard Time (ET)":
                    timezone = "Eastern Standard Time";
                    timeoffset = "5";
                    break;
                case "Mountain Standard Time (MT)":
                    timezone = "Mountain Standard Time";
                    timeoffset = "7";
                    break;
                case "Samoa Standard Time (ST)":
                    timezone = "Samoa Standard Time";
                    timeoffset = "11";
                    break;
                case "Hawaiian Standard Time (HAT)":
                    timezone = "Hawaiian Standard Time";
                    timeoffset = "10";
                    break;
                case "Atlantic Standard Time (AST)":
                    timezone = "Atlantic Standard Time";
                    timeoffset = "4";
                    break;
            }
        }

        protected async void autoSendButton_Clicked(object sender, EventArgs e)
        {
            // Encodes the week as seven positional letters, Sunday first: upper case for a checked
            // day, lower case otherwise. Sun and Sat share S, and Tue and Thu share T. Checking
            // only Monday and Friday gives "sMtwtFs".
            string DateOfWeek = "";

            if (Sun.IsChecked)
            {
                DateOfWeek = DateOfWeek + "S";
            }
            else if (!Sun.IsChecked)
            {
                DateOfWeek = DateOfWeek + "s";
            }
            if (Mon.IsChecked)
            {
                DateOfWeek = DateOfWeek + "M";
            }
            else if (!Mon.IsChecked)
            {
                DateOfWeek = DateOfWeek + "m";
            }
            if (Tue.IsChecked)
            {
                DateOfWeek = DateOfWeek + "T";
            }
            else if (!Tue.IsChecked)
            {
                DateOfWeek = DateOfWeek + "t";
            }
            if (Wed.IsChecked)
            {
                DateOfWeek = DateOfWeek + "W";
            }
            else if (!Wed.IsChecked)
            {
                DateOfWeek = DateOfWeek + "w";
            }
            if (Thu.IsChecked)
            {
                DateOfWeek = DateOfWeek + "T";
            }
            else if (!Thu.IsChecked)
            {
                DateOfWeek = DateOfWeek + "t";
            }
            if (Fri.IsChecked)
            {
                DateOfWeek = DateOfWeek + "F";
            }
            else if (!Fri.IsChecked)
            {
                DateOfWeek = DateOfWeek + "f";
            }
            if (Sat.IsChecked)
            {
                DateOfWeek = DateOfWeek + "S";
            }
            else if (!Sat.IsChecked)
            {
                DateOfWeek = DateOfWeek + "s";
            }

            // The picker's TimeSpan prints as hh:mm:ss, which parses as that time on today's date
            // and is reformatted to 24-hour "HH:mm", e.g. 14:30:00 becomes "14:30".
            TimeSpan timeSpan = timePicker.Time;
            DateTime Time = DateTime.Parse(timeSpan.ToString());  
            String timeString = Time.ToString("HH:mm");

            // "smtwtfs" is the all-unchecked pattern, so this rejects a schedule with no days; an
            // empty timeoffset means no zone has been chosen.
            if (String.IsNullOrEmpty(DeviceID) || 
                String.IsNullOrEmpty(timeString) ||
                DateOfWeek == "smtwtfs" ||
                String.IsNullOrEmpty(timeoffset))
            {
                await
                    DisplayAlert("Warning", "Please complete all the fields before submit.", "OK");
            }
            else
            {
                try
                {
                    // String fields are escaped for the query; Status is always True here, and
                    // autosendindex is appended as an integer.
                    HttpResponseMessage SaveResponse = await client.GetAsync("http://devices.example/MultipleAPIs.aspx?code=RCWriteAutoSendFileToNUC17&SiteID=" +
                        Uri.EscapeDataString(DeviceID) + "&timeString=" + Uri.EscapeDataString(timeString) + "&DateofWeek=" + Uri.EscapeDataString(DateOfWeek) + "&Status=True&TimeZone="
                        + Uri.EscapeDataString(timezone) + "&timeoffset=" + Uri.EscapeDataString(timeoffset) + "&autosendindex=" + autosendindex);
                    if (SaveResponse.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "The auto send is successfully set up.", "OK");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        // A non-success status and a thrown exception both keep the page open so
                        // the user can retry with the same inputs.
                        await DisplayAlert("Warning", "The auto send set up failed. Please try again or contact Contoso.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("OOPS", "The auto send set up failed. Please try again or contact Contoso.", "OK");
                }

            }

        }

        private async void cancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}

/*
 * Lets the user attach a new action to an alarm and, if needed, add a new email destination first.
 * The constructor stores the alarm, client and alert description and derives reportTypeID from the
 * description. Choosing an action type sets the shared code field and loads that client's
 * destinations for the code into one of three list views. Tapping a destination's button sends a
 * save request carrying code, reportTypeID and the button's ClassId, so a picker choice must come
 * first. An overlay takes a contact name and address, saves them, then reloads the email list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RendaNix.Pages
{
    public partial class AddNewAction : ContentPage
    {
        /// <summary>
        /// Only five exact descriptions set reportTypeID; for example "Tank Low Level" and "Tank
        /// High Level" both give "763". Any other text leaves it null, which SwitchHandled treats
        /// as an unsupported alert type.
        /// </summary>
        public AddNewAction(string alarmid, string clientid, string description)
        {
            InitializeComponent();
            AlarmIDDLocal = alarmid;
            clientidLocal = clientid;
            alertType = description;
            if (alertType == "Tank New Posting")
            {
                reportTypeID = "766";
            }
            else if (alertType == "Do Now")
            {
                reportTypeID = "766";
            }
            else if (alertType == "Tank Low Level")
            {
                reportTypeID = "763";
            }
            else if (alertType == "Tank High Level")
            {
                reportTypeID = "763";
            }
            else if (alertType == "Tank Load Detection")
            {
                reportTypeID = "417";
            }
        }

        private string AlarmIDDLocal;
        private string clientidLocal;
        private string alertType;
        /// <summary>
        /// Stays null when the description matched none of the five strings, and saving is refused
        /// in that case.
        /// </summary>
        private string reportTypeID;
        /// <summary>
        /// Action type code set from the picker text ("3", "9" or "2"). Both the destination lookup
        /// and the save request send it; it is null until a known item is chosen.
        /// </summary>
        private string code;

        /// <summary>
        /// Only "Send an email" shows the add-destination button. For any other item text, code
        /// keeps its previous value and GetOutput still runs with it.
        /// </summary>
        public void ActionTypePickerSelected(object sender, EventArgs e)
        {
            if (actionTypePicker.Items[actionTypePicker.SelectedIndex] == "Send an email")
            {
                code = "3";
                NewDestinationEmailButton.IsVisible = true;
            }
            else if (actionTypePicker.Items[actionTypePicker.SelectedIndex] == "Send a report")
            {
                code = "9";
                NewDestinationEmailButton.IsVisible = false;
            }
            else if (actionTypePicker.Items[actionTypePicker.SelectedIndex] == "Send a telephone voice message")
            {
                code = "2";
                NewDestinationEmailButton.IsVisible = false;
            }
            // Destinations are reloaded on every selection change, so the shown list always
            // follows the latest code.
            GetOutput();
        }

        /// <summary>
        /// Sends a GET with the current code and ClientID, deserializes the JSON body into the
        /// model type matching the code, and shows only that list view. For a code outside "3", "9"
        /// and "2" the request is still made, but no list is changed.
        /// </summary>
        public async void GetOutput()
        {
            destinationLabel.IsVisible = true;
            actIndicator.IsVisible = true;
            try
            {
                var uri = "http://pogo.rendanix.example/GetOutputIdentifierIDAPI.aspx?code=" + code + "&ClientID=" + clientidLocal;
                HttpClient client = new HttpClient();
                var content = await client.GetStringAsync(uri);

                if (code == "3")
                {
                    // Parsing runs on a worker thread through Task.Run; after the await, execution
                    // resumes on the UI context, so the list views can be set directly.
                    List<OutputIdentifierModelEmail> datalistO = await Task.Run(() => JsonConvert.DeserializeObject<List<OutputIdentifierModelEmail>>(content));
                    datalistO.ToList();
                    // Re-enabled here because the add-destination overlay disables this list.
                    destinationEmailListView.IsEnabled = true;
                    destinationEmailListView.IsVisible = true;
                    destinationEmailListView.ItemsSource = datalistO;
                    destinationReportListView.IsVisible = false;
                    destinationVoiceListView.IsVisible = false;
                }
                else if (code == "9")
                {
                    List<OutputIdentifierModelReport> datalistO = await Task.Run(() => JsonConvert.DeserializeObject<List<OutputIdentifierModelReport>>(content));
                    datalistO.ToList();
                    destinationReportListView.ItemsSource = datalistO;
                    destinationReportListView.IsVisible = true;
                    destinationEmailListView.IsVisible = false;
                    destinationVoiceListView.IsVisible = false;
                }
                else if (code == "2")
                {
                    List<OutputIdentifierModelVoice> datalistO = await Task.Run(() => JsonConvert.DeserializeObject<List<OutputIdentifierModelVoice>>(content));
                    datalistO.ToList();
                    destinationVoiceListView.IsEnabled = true;
                    destinationVoiceListView.IsVisible = true;
                    destinationVoiceListView.ItemsSource = datalistO;
                    destinationEmailListView.IsVisible = false;
                    destinationReportListView.IsVisible = false;
                }
            }
            catch (Exception)
            {
                actIndicator.IsVisible = false;
                await DisplayAlert("OOPS", "Error occurred! Please try again!", "OK");
            }
            actIndicator.IsVisible = false;
        }

        /// <summary>
        /// Handler for a destination row's button, whose ClassId is sent as OutputIdentifierID. The
        /// flow is: confirm with the user, check reportTypeID, send the save request, then return
        /// to the previous page on success.
        /// </summary>
        public async void SwitchHandled(object sender, EventArgs e)
        {
            var b = (Button)sender;
            var saveButtonID = b.ClassId;

            var response = await DisplayAlert("Confirmation", "Save new action to this destination with ActionID " + saveButtonID + " ?", "Yes", "Cancel");
            if (response)
            {
                // For example, a page opened with "Do Now" carries "766" and proceeds. An
                // unmatched description shows the warning below without sending any request.
                if (!string.IsNullOrEmpty(reportTypeID))
                {
                    actIndicator.IsVisible = true;
                    HttpClient client = new HttpClient();
                    var uri = "http://pogo.rendanix.example/SaveNewActionAPI.aspx?ClientID=" + clientidLocal
                        + "&AlarmID=" + AlarmIDDLocal + "&ActionTypeID=" + code + "&ReportID=" + reportTypeID + "&OutputIdentifierID="
                        + saveButtonID;
                    try
                    {
                        // Only the HTTP status code decides success; the response body is not
                        // read.
                        var response2 = await client.GetAsync(uri);
                        if (response2.IsSuccessStatusCode)
                        {
                            actIndicator.IsVisible = false;
                            await DisplayAlert("Notification", "Your action is successfully saved.", "OK");
                            // The page is popped only after a successful save, so on failure the
                            // user stays here and can retry.
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            actIndicator.IsVisible = false;
                            await DisplayAlert("Warning", "Error occurred! Please try again!", "OK");
                        }
                    }
                    catch (Exception)
                    {
                        actIndicator.IsVisible = false;
                        await DisplayAlert("Warning", "Error occurred! Please try again!", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Warning", "Add new action feature can only be set up with alert type 'New Posting', 'Low Level', 'High Level', and 'Load Detection'. Please contact RendaNix for more info.", "OK");
                }

            }
        }




        /// <summary>
        /// Shows the overlay and disables the picker and all three lists so the page behind can't
        /// be used while a destination is entered.
        /// </summary>
        public void AddNewDestinationButtonHandleClicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            actionTypePicker.IsEnabled = false;
            destinationEmailListView.IsEnabled = false;
            destinationVoiceListView.IsEnabled = false;
            destinationReportListView.IsEnabled = false;
            destinationEmailListView.IsVisible = false;
            destinationLabel.IsVisible = false;
        }
        /// <summary>
        /// Undoes the overlay. The email list is made visible whichever action type had been
        /// chosen.
        /// </summary>
        public void CancelAddNewDestinationButton(object sender, EventArgs e)
        {
            overlay.IsVisible = false;
            actionTypePicker.IsEnabled = true;
            destinationEmailListView.IsEnabled = true;
            destinationVoiceListView.IsEnabled = true;
            destinationReportListView.IsEnabled = true;
            destinationEmailListView.IsVisible = true;
            destinationLabel.IsVisible = true;
        }
        /// <summary>
        /// Both entries must be non-empty. They are escaped with Uri.EscapeDataString so characters
        /// such as spaces or '&amp;' stay inside their parameter, e.g. "A &amp; B" becomes
        /// "A%20%26%20B".
        /// </summary>
        public async void SaveNewDestinationButton(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(entryFirstVal.Text) || string.IsNullOrEmpty(entrySecondVal.Text))
            {
                await DisplayAlert("Warning", "Contact Name and Address cannot be empty.", "OK");
            }
            else
            {
                actIndicator.IsVisible = true;
                HttpClient client = new HttpClient();
                var uri = "http://pogo.rendanix.example/SaveNewDestinationAPI.aspx?ClientID=" + clientidLocal
                        + "&DisplayName=" + Uri.EscapeDataString(entryFirstVal.Text) + "&Address=" + Uri.EscapeDataString(entrySecondVal.Text);
                try
                {
                    var response = await client.GetAsync(uri);
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Your change is successfully saved.", "OK");
                        // The overlay closes only on a successful save; after a failure it stays
                        // open with the typed values.
                        overlay.IsVisible = false;
                        destinationEmailListView.IsEnabled = true;
                        destinationVoiceListView.IsEnabled = true;
                        destinationReportListView.IsEnabled = true;
                        // The picker is set to email to match the list reloaded below.
                        actionTypePicker.SelectedItem = "Send an email";
                        // Uses code 3, the same code ActionTypePickerSelected assigns to "Send an
                        // email", so the email list is refreshed after the save.
                        uri = "http://pogo.rendanix.example/GetOutputIdentifierIDAPI.aspx?code=3&ClientID=" + clientidLocal;
                        var content = await client.GetStringAsync(uri);
                        List<OutputIdentifierModelEmail> datalist = await Task.Run(() => JsonConvert.DeserializeObject<List<OutputIdentifierModelEmail>>(content));
                        datalist.ToList();
                        destinationEmailListView.IsEnabled = true;
                        destinationEmailListView.IsVisible = true;
                        destinationEmailListView.ItemsSource = datalist;
                        destinationReportListView.IsVisible = false;
                        destinationVoiceListView.IsVisible = false;

                    }
                    else
                    {
                        await DisplayAlert("Notification", "Error occured! Please try again!", "OK");
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert("Notification", "Error occured! Please try again!", "OK");
                }
                // Runs after success, a failed status and an exception alike. It is not reached
                // when the entries are empty, and the indicator is never shown in that case.
                actIndicator.IsVisible = false;
            }
        }

    }
}

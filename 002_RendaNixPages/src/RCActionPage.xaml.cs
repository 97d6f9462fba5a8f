/*
 * Lets a user view, add, edit and delete the notification actions tied to one alarm of a remote
 * contactor device. It does this through GET calls to a web API and parses the JSON replies with
 * Newtonsoft.Json. The constructor stores the alarm, client and device identifiers, derives a
 * paired alarm ID, and starts loading the actions and phone carriers. OnAppearing reloads the
 * action list and both recipient lists whenever the page shows. The button handlers toggle three
 * stacked layouts (list, add, edit), and each successful action save or delete calls OnAppearing
 * again to refresh. The recipient lists held in userlist and userlistvoice are shared between the
 * add and edit forms.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class RCActionPage : ContentPage
    {
        public string ClientID = "";
        string AlarmID;
        string ActionID;
        string selectedtankid = "";
        /// <summary>
        /// Paired alarm ID sent along when adding an action; it stays empty unless the device ID
        /// ends in 01 or 02.
        /// </summary>
        string SecondAlarmID = "";
        string location = "";
        /// <summary>
        /// Recipient lists for text/email and for voice. The pickers bind to these same lists, and
        /// the add handler indexes them by picker position, so list order must match what the
        /// picker holds.
        /// </summary>
        List<RCUserNameListModel> userlist = new List<RCUserNameListModel>();
        List<RCUserNameListModel> userlistvoice = new List<RCUserNameListModel>();
        /// <summary>
        /// Filled by the edit handler from the action-info reply; only its first entry is read.
        /// </summary>
        List<RCActionEditModel> ActionListForEdit = new List<RCActionEditModel>();
        /// <summary>
        /// Shared by most reads and by the destination save; GetActions and the other writes create
        /// their own HttpClient.
        /// </summary>
        HttpClient client = new HttpClient();

        public RCActionPage(string AlarmIDRef,string clientIDRef,string selectedtankidref,string locationref)
        {
            ClientID = clientIDRef;
            AlarmID = AlarmIDRef;
            selectedtankid = selectedtankidref;
            location = locationref;

            // Compares the last two characters. Math.Max keeps the start at 0 when the ID is
            // shorter than two characters, so a one-character ID is compared whole and matches
            // neither branch.
            if (selectedtankid.Substring(Math.Max(0, selectedtankid.Length - 2)) == "01")
            {
                // Example: an ID ending in 01 with AlarmID "120" gives SecondAlarmID "121", and an
                // ID ending in 02 with "121" gives "120". AlarmID must parse as an int or
                // Convert.ToInt32 throws here, outside any try.
                SecondAlarmID = Convert.ToString(Convert.ToInt32(AlarmID) + 1);
            }
            else if (selectedtankid.Substring(Math.Max(0, selectedtankid.Length - 2)) == "02")
            {
                SecondAlarmID = Convert.ToString(Convert.ToInt32(AlarmID) - 1);
            }

            // Must run before the lines below that touch controls, since the named XAML elements
            // are null until it does.
            InitializeComponent();
            GetActions(AlarmID);
            GetPhoneCarrierList();
            // Shows characters 4 through 7 of the device ID, e.g. "ABCD1234XY01" gives "1234"; an
            // ID shorter than eight characters makes Substring throw.
            DeviceIDLabel.Text = "Device Name: " + location + " / Device ID: " + (selectedtankid.Substring(4, 4));

            ActionTypeAddPicker.IsEnabled = true;

        }
        /// <summary>
        /// Callers don't await it, so it runs in the background and fills the list view when the
        /// reply arrives. OnAppearing also calls it, so the first display loads the actions twice.
        /// </summary>
        public async void GetActions(string alarmID)
        {
            try
            {
                var HttpClientRef = new HttpClient();
                var RCactionQuery = "http://monitor-api.example/GetActionsAPI.aspx?AlarmID=" + alarmID + "&AppType=RemoteContactor";
                var actionsJson = await HttpClientRef.GetStringAsync(RCactionQuery);
                List<ActionModel> ActionList = JsonConvert.DeserializeObject<List<ActionModel>>(actionsJson).ToList();
                ActionListView.ItemsSource = ActionList;

                // At ten or more actions the top add button is disabled and greyed, which caps how
                // many actions this page can add to one alarm.
                if (ActionList.Count() >= 10)
                {
                    addnewactionbuttonTopofPage.IsEnabled = false;
                    addnewactionbuttonTopofPage.TextColor = Color.Gray;
                }
                else
                {
                    addnewactionbuttonTopofPage.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Any network, parse or null failure lands here and only shows a generic alert;
                // the list keeps its previous contents.
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        /// <summary>
        /// Switches to the edit layout, then loads the chosen action and the recipient list
        /// matching its type so the picker can preselect the current recipient.
        /// </summary>
        public async void Button_Clicked_EditAction(object sender, EventArgs e)
        {
            try
            {
                ActionListView.IsVisible = false;
                EditStackLayOut.IsVisible = true;
                addnewactionbuttonTopofPage.IsVisible = false;
                var button = (Button)sender;
                // The row's button carries the action ID in ClassId and the action type text in
                // CommandParameter; ActionID is kept in the field for the later submit.
                ActionID = button.ClassId.ToString();
                var actiontype = button.CommandParameter.ToString();

                var GetActionInfo = await client.GetStringAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCGetActionInfo&ActionID=" + ActionID + "&actiontype=" + actiontype);
                ActionListForEdit = JsonConvert.DeserializeObject<List<RCActionEditModel>>(GetActionInfo).ToList();

                // First() throws on an empty reply, and the catch turns that into the generic
                // alert while the edit layout stays shown.
                EnabledPickerEdit.SelectedItem = ActionListForEdit.Select(x => x.EnabledYesNo).First();
                var userOnRecord = ActionListForEdit.Select(x => x.DisplayName).First();

                // Only the exact text "Send an email" loads the text/email list; any other type
                // string loads the voice list.
                if (actiontype=="Send an email")
                {
                    var getuserlist = await client.GetStringAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCGetUserList&ClientID=" + ClientID);
                    userlist = JsonConvert.DeserializeObject<List<RCUserNameListModel>>(getuserlist).ToList();

                    // FindIndex returns -1 when no recipient name matches, which leaves the picker
                    // with no selection. The assignment above also replaces the list the add form
                    // indexes into.
                    int UserListSelectedIndex = userlist.FindIndex(x => x.DisplayNamee == userOnRecord);
                    UserListPickerForEdit.ItemsSource = userlist;
                    UserListPickerForEdit.SelectedIndex = UserListSelectedIndex;
                }
                else
                {
                    var getuserlist = await client.GetStringAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCGetUserListVoice&ClientID=" + ClientID);
                    userlistvoice = JsonConvert.DeserializeObject<List<RCUserNameListModel>>(getuserlist).ToList();

                    int UserListSelectedIndex = userlistvoice.FindIndex(x => x.DisplayNamee == userOnRecord);
                    UserListPickerForEdit.ItemsSource = userlistvoice;
                    UserListPickerForEdit.SelectedIndex = UserListSelectedIndex;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        private void CancelActionEditButton_Clicked(object sender, EventArgs e)
        {
            // Restores the list view; a successful submit also calls this to close the edit form.
            ActionListView.IsVisible = true;
            EditStackLayOut.IsVisible = false;
            addnewactionbuttonTopofPage.IsVisible = true;
        }

        /// <summary>
        /// Runs on every display, including a return from the destination pages and the direct
        /// calls after a save or delete.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ActionListView.IsVisible = true;
            AddStackLayOut.IsVisible = false;
            addnewactionbuttonTopofPage.IsVisible = true;
            // Resetting to -1 raises SelectedIndexChanged, and that handler's -1 check ignores it,
            // so returning to the page does not navigate again.
            ActionTypeAddPicker.SelectedIndex = -1;
            GetActions(AlarmID);
            GetUserDestinationList();
            GetUserDestinationListVoice();
        }
        private async void SubmitActionChangeButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                string Destination;
                string Enabled="";

                // A null selection throws here, and so does a SelectedIndex of -1 on the next
                // line; both fall to the catch.
                Destination = ((RCUserNameListModel)UserListPickerForEdit.SelectedItem).ActionEmailID.ToString();
                // Maps the picker's Yes/No to True/False; any other text leaves Enabled empty in
                // the request.
                if (EnabledPickerEdit.Items[EnabledPickerEdit.SelectedIndex].ToString() == "Yes")
                {
                    Enabled = "True";
                }
                else if (EnabledPickerEdit.Items[EnabledPickerEdit.SelectedIndex].ToString() == "No")
                {
                    Enabled = "False";
                }

                var saveactionresult = await new HttpClient().GetAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCSaveActionEdit&ActionID=" + ActionID + "&Enabled=" + Enabled + "&OutputIdentifier=" + Destination);
                if (saveactionresult.IsSuccessStatusCode)
                {
                    await DisplayAlert("Notification", "Action change is sucessfully saved.", "OK");
                    // OnAppearing refreshes the lists and shows the list view but does not hide
                    // the edit layout, so the cancel handler is called next to close it.
                    OnAppearing();
                    CancelActionEditButton_Clicked(sender, e);
                }
                else
                {
                    await DisplayAlert("Warning", "Action change failed. Please try again.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Action change failed. Please try again.", "OK");
            }
        }
        private async void Button_Clicked_DeleteAction(object sender, EventArgs e)
        {
            try
            {
                var button = (Button)sender;
                // This local ActionID shadows the field, so a delete does not disturb a pending
                // edit's ID. Here CommandParameter holds the destination text shown in the prompt.
                var ActionID = button.ClassId.ToString();
                var Destination = button.CommandParameter.ToString();
                var answer = await DisplayAlert("Warning", "Are you sure to delete " + Destination + " from receiving alert?", "Yes", "Cancel");
                // Only a Yes answer sends the delete; Cancel does nothing.
                if (answer == true)
                {
                    var deleteResult = await new HttpClient().GetAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" + ActionID);
                    if (deleteResult.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Action deletion is successful.", "OK");
                        OnAppearing();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to delete action. Please try again.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Failed to delete action. Please try again.", "OK");
            }
        }

        /// <summary>
        /// Reloads the text/email recipients into userlist and binds them to the add picker.
        /// </summary>
        public async void GetUserDestinationList()
        {
            try
            {
                var getuserlist = await client.GetStringAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCGetUserList&ClientID=" + ClientID);
                userlist = JsonConvert.DeserializeObject<List<RCUserNameListModel>>(getuserlist).ToList();
                // When the list is empty the warning shows, and because OnAppearing calls this
                // method it repeats on each display. The picker then keeps its previous
                // ItemsSource.
                if (!(userlist.Any()))
                {
                    await DisplayAlert("Warning", "No existing recipient for text/email alert. Please click 'Manage Text/Email Recipient Info' button to add new recipient info.", "OK");

                }
                else
                {
                    UserListPicker.ItemsSource = userlist;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        /// <summary>
        /// Voice counterpart of GetUserDestinationList, filling userlistvoice and the voice picker.
        /// </summary>
        public async void GetUserDestinationListVoice()
        {
            try
            {
                var getuserlistvoice = await client.GetStringAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCGetUserListVoice&ClientID=" + ClientID);
                userlistvoice = JsonConvert.DeserializeObject<List<RCUserNameListModel>>(getuserlistvoice).ToList();
                if (!(userlistvoice.Any()))
                {
                    await DisplayAlert("Warning", "No existing recipient for voice alert. Please click 'Manage Voice Recipient Info' button to add new recipient info.", "OK");

                }
                else
                {
                    UserListPickerVoice.ItemsSource = userlistvoice;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }


        /// <summary>
        /// Only swaps which layout is visible; choosing an action type is what opens the
        /// destination pages.
        /// </summary>
        private void Button_Clicked_AddNewAction(object sender, EventArgs e)
        {
            AddStackLayOut.IsVisible = true;
            ActionListView.IsVisible = false;
            addnewactionbuttonTopofPage.IsVisible = false;
        }
        private void CancelAddActionButton_Clicked(object sender, EventArgs e)
        {
            AddStackLayOut.IsVisible = false;
            ActionListView.IsVisible = true;
            addnewactionbuttonTopofPage.IsVisible = true;
            // Also hides the inline destination form, which the other cancel handlers leave alone.
            AddNewDestinationStackLayout.IsVisible = false;

        }
        /// <summary>
        /// Adds an action for the current alarm and its paired alarm, choosing the text/email or
        /// voice recipient list by the selected action type.
        /// </summary>
        private async void AddNewActionButton_Clicked(object sender, EventArgs e)
        {

            // Any type other than these two strings is treated as voice.
            if ((ActionTypeAddPicker.SelectedItem).ToString() == "Send text" || (ActionTypeAddPicker.SelectedItem).ToString() == "Send email")
            {
                // Rejects an empty selection and a picker item whose text is "Add new
                // destination".
                if (UserListPicker.SelectedIndex == -1 || (UserListPicker.Items[UserListPicker.SelectedIndex] == "Add new destination"))
                {
                    await DisplayAlert("Warning", "Please select a destination.", "OK");
                }
                else
                {
                    // Reads userlist by the picker's index, which lines up because the picker's
                    // ItemsSource is this same list.
                    var Destination = userlist[UserListPicker.SelectedIndex].ActionEmailID.ToString();
                    // SecondAlarmID is sent even when it is empty.
                    var Saveresult = await new HttpClient().GetAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" + ClientID + "&AlarmID=" + AlarmID + "&SecondAlarmID=" + SecondAlarmID + "&OutputIdentifier=" + Destination + "&ActionType=textemail");

                    if (Saveresult.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Add new action is successful.", "OK");
                        // OnAppearing reloads the data and resets the type picker, and the cancel
                        // handler then hides the add form and the inline destination form.
                        OnAppearing();
                        CancelAddActionButton_Clicked(sender, e);
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Fail to add new action. Please try again.", "OK");
                    }
                }


            }

            else
            {
                // Same checks and request as the branch above, against the voice list and with
                // ActionType=voice.
                if (UserListPickerVoice.SelectedIndex == -1 || (UserListPickerVoice.Items[UserListPickerVoice.SelectedIndex] == "Add new destination"))
                {
                    await DisplayAlert("Warning", "Please select a destination.", "OK");
                }
                else
                {
                    var Destination = userlistvoice[UserListPickerVoice.SelectedIndex].ActionEmailID.ToString();
                    var Saveresult = await new HttpClient().GetAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" + ClientID + "&AlarmID=" + AlarmID + "&SecondAlarmID=" + SecondAlarmID + "&OutputIdentifier=" + Destination + "&ActionType=voice");
                    if (Saveresult.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Add new action is successful.", "OK");
                        OnAppearing();
                        CancelAddActionButton_Clicked(sender, e);
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Fail to add new action. Please try again.", "OK");
                    }
                }
               

            }
            
            
        }

        private async void AddNewDestinationButton_Clicked(object sender, EventArgs e)
        {
            // Passes the selected action type so the destination page knows which kind to manage;
            // this requires a type to be selected.
            await Navigation.PushAsync(new RCManageDestination(ClientID, AlarmID,SecondAlarmID,ActionTypeAddPicker.SelectedItem.ToString()));
        }
        private void CancelDestinationButton_Clicked(object sender, EventArgs e)
        {
            AddNewDestinationStackLayout.IsVisible = false;
        }

        /// <summary>
        /// Called only from the constructor, so the carrier list is loaded once per page instance.
        /// </summary>
        public async void GetPhoneCarrierList()
        {
            try
            {
                var carriersResult = await client.GetStringAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCGetPhoneCarriers");
                List<GetSiteModel> carrierList = JsonConvert.DeserializeObject<List<GetSiteModel>>(carriersResult).ToList();

                // Four fixed entries are placed at positions 0 to 3, ahead of the server's
                // carriers; only SiteID is set on them.
                GetSiteModel att = new GetSiteModel();
                GetSiteModel sprint = new GetSiteModel();
                GetSiteModel tmobile = new GetSiteModel();
                GetSiteModel verizon = new GetSiteModel();

                att.SiteID = "AT&T";
                sprint.SiteID = "Sprint";
                tmobile.SiteID = "T-Mobile";
                verizon.SiteID = "Verizon";

                carrierList.Insert(0, att);
                carrierList.Insert(1, sprint);
                carrierList.Insert(2, tmobile);
                carrierList.Insert(3, verizon);

                PhoneCarrierPicker.ItemsSource = carrierList;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        private async void AddnewdestinationButton_Clicked(object sender, EventArgs e)
        {
            // Needs a non-empty 10-character number, a display name and a selected carrier. The &&
            // guards Length against a null Text, while the single & operators evaluate every
            // remaining check.
            if (!string.IsNullOrEmpty(PhoneNumberEntry.Text) && (PhoneNumberEntry.Text.Length == 10) & !string.IsNullOrEmpty(DisplayNameEntry.Text) & !(PhoneCarrierPicker.SelectedIndex == -1))
            {

                // The length check alone allows letters or dashes, so checkdigit confirms that all
                // ten characters are digits.
                if (checkdigit(PhoneNumberEntry.Text) == true)
                {

                    // The display name is URL-escaped; by this point the number is all digits, and
                    // the email domain was filled in by the carrier lookup.
                    var SaveActionDestination = await client.GetAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + ClientID + "&DisplayName=" + Uri.EscapeDataString(DisplayNameEntry.Text) + "&PhoneNumber=" + PhoneNumberEntry.Text + "&EmailDomain=" + emaildomainEntry.Text);
                    if (SaveActionDestination.IsSuccessStatusCode)
                    {
                        await DisplayAlert("", "New destination is added.", "OK");
                        // Refreshes only the text/email list, since this form adds a phone-based
                        // destination.
                        GetUserDestinationList();
                        AddNewDestinationStackLayout.IsVisible = false;

                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to add new destination.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Warning", "Number entered is invalid (contains letters, dashes, or special characters)", "OK");
                }



            }
            else
            {
                await DisplayAlert("Warning", "One of the fields is empty and/or invalid input (phone number needs 10 digits).", "OK");
            }


        }
        /// <summary>
        /// True when every character is an ASCII digit 0–9, e.g. "5551234567" passes and
        /// "555-123-45" fails at the dash. An empty string returns true, which the caller's length
        /// check already rules out.
        /// </summary>
        static bool checkdigit(string str)
        {
            foreach (Char c in str)
            {
                if (c < '0' || c > '9')
                return false;

            }
            return true;
        }
        /// <summary>
        /// Looks up the chosen carrier's gateway address using the picker item's text, then puts
        /// the first returned SiteID into the email domain entry. First() needs at least one item
        /// in the reply.
        /// </summary>
        private async void PhoneCarrierPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var GetSiteResult = await client.GetStringAsync("http://monitor-api.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + Uri.EscapeDataString(PhoneCarrierPicker.Items[PhoneCarrierPicker.SelectedIndex]));
            List<GetSiteModel> sitelist = JsonConvert.DeserializeObject<List<GetSiteModel>>(GetSiteResult).ToList();
            emaildomainEntry.Text = sitelist.Select(x => x.SiteID).First();
        }

        private void ActionTypeAddPicker_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Skips the -1 raised when OnAppearing clears the selection.
            if (ActionTypeAddPicker.SelectedIndex != -1)
            {
                // Text and email share one destination page that receives the type; any other type
                // opens the voice destination page.
                if ((ActionTypeAddPicker.SelectedItem).ToString() == "Send text" || (ActionTypeAddPicker.SelectedItem).ToString() == "Send email")
                {
                    Navigation.PushAsync(new RCManageDestination(ClientID, AlarmID, SecondAlarmID, ActionTypeAddPicker.SelectedItem.ToString()));
                }
                else
                {
                    Navigation.PushAsync(new RCManageDestinationVoice(ClientID, AlarmID, SecondAlarmID));
                }
            }

        }

        private async void VoiceManageBtn_Clicked(object sender, EventArgs e)
        {
        }

    }
}

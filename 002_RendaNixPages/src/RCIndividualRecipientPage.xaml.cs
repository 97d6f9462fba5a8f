/*
 * Backs a page for editing one alarm recipient's text, email and voice destinations and whether
 * each one is attached to an alarm. The constructor derives a paired alarm id from the tank id. It
 * then starts two loads without awaiting them: one fills the carrier picker, the other fills the
 * entry fields, record ids, checkboxes and existing action ids. Edits set per-field change flags.
 * On save, changed addresses are written first, and destinations that do not exist yet are
 * created; record ids are then refreshed, and alarm actions are added or deleted for each checkbox
 * whose state differs from what was loaded. The save handlers read the fields filled by the loads,
 * so a save relies on those loads having finished.
 */
using RendaNix.Pages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    public partial class RCIndividualRecipientPage : ContentPage
    {
        /// <summary>
        /// Shared client for both loads, the picker handler and savebtnRC_Clicked; savebtn_Clicked
        /// creates its own client.
        /// </summary>
        HttpClient client = new HttpClient();
        /// <summary>
        /// Context passed to the constructor. displayname and clientid select the recipient's
        /// records, and alarmid with secondalarmid selects which alarm actions are checked, added
        /// or deleted.
        /// </summary>
        string displayname = "";
        string clientid = "";
        string alarmid = "";
        string tankid = "";
        string location = "";
        /// <summary>
        /// Stays empty unless the tank id ends in 01 or 02; see the constructor.
        /// </summary>
        string secondalarmid = "";
        /// <summary>
        /// Record ids of the recipient's text, email and voice destinations. GetRecipientInfo fills
        /// them and GetRecipientInfoForRC refreshes them; they serve as the id for address updates
        /// and as the OutputIdentifier for new actions.
        /// </summary>
        string textID = "";
        string emailID = "";
        string voiceID = "";
        /// <summary>
        /// Checkbox states as loaded. A save acts on a channel only when its checkbox now differs
        /// from the loaded value. They become true only when actions were found; otherwise they
        /// keep their default of false.
        /// </summary>
        bool currenttextCB;
        bool currentemailCB;
        bool currentvoiceCB;
        /// <summary>
        /// Outcome of the last add or delete for each channel. They start true and are not reset
        /// per click, so a channel whose checkbox did not change keeps its earlier value.
        /// </summary>
        bool apisuccesstext = true;
        bool apisuccessemail = true;
        bool apisuccessvoice = true;
        /// <summary>
        /// First and last ActionID returned by the setup check for each channel. Both are deleted
        /// when a box is unchecked, and when only one action was found they hold the same ID.
        /// </summary>
        string actionidtext1;
        string actionidtext2;
        string actionidemail1;
        string actionidemail2;
        string actionidvoice1;
        string actionidvoice2;
        /// <summary>
        /// Email address as loaded. savebtnRC_Clicked updates the existing record when this is
        /// non-empty and creates a new destination otherwise.
        /// </summary>
        string emailOriginal = "";
        string textOriginal;
        /// <summary>
        /// Gateway domain fetched for the carrier chosen in the picker; used to build the text
        /// address when providerEntry is empty.
        /// </summary>
        string extensionglobal = "";
        /// <summary>
        /// Each is set to 1 by the matching TextChanged handler and never reset in this class, so
        /// any edit since the page opened marks that field for saving.
        /// </summary>
        int textChangedFlag;
        int emailChangedFlag;
        int voiceChangedFlag;

        readonly Regex EmailRegex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
        public bool ValidateEmail(string email)
        {
            // Checked first because Regex.IsMatch throws ArgumentNullException on null; blank
            // input is simply invalid.
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            return EmailRegex.IsMatch(email);
        }

        /// <summary>
        /// Stores the recipient context, derives secondalarmid, and starts both loads. The
        /// constructor returns before any data arrives, and load errors appear as alerts inside
        /// those methods.
        /// </summary>
        public RCIndividualRecipientPage(string displaynameref, string clientidref, string alarmidref, string tankidref, string locationref)
        {
            displayname = displaynameref;
            clientid = clientidref;
            alarmid = alarmidref;
            tankid = tankidref;
            location = locationref;
            // Must run before any named control such as recipientNameLabel is touched, since it
            // creates and assigns them.
            InitializeComponent();
            Title = "Recipient Information";
            recipientNameLabel.Text = displayname.TrimEnd();
            // Compares the last two characters of the tank id; an id shorter than two characters
            // never matches. For example, tank "T01" with alarm "100" gives "101", and tank "T02"
            // with alarm "100" gives "99". Convert.ToInt32 throws FormatException on a non-integer
            // alarm id, and nothing here catches it.
            if (tankid.Substring(Math.Max(0, tankid.Length - 2)) == "01")
            {
                secondalarmid = (Convert.ToInt32(alarmid) + 1).ToString();
            }
            else if (tankid.Substring(Math.Max(0, tankid.Length - 2)) == "02")
            {
                secondalarmid = (Convert.ToInt32(alarmid) - 1).ToString();
            }
            // Both are async void and not awaited, so they run concurrently after the constructor
            // returns and complete in whichever order the responses arrive.
            GetPhoneCarrierList();
            GetRecipientInfo();

            // Hides the voice section and its checkbox, and shows savebtnRC in place of savebtn.
            voiceSL.IsVisible = false;
            VoiceCBSL.IsVisible = false;
            savebtnRC.IsVisible = true;
            savebtn.IsVisible = false;
        }

        /// <summary>
        /// Accepts only the ASCII digits 0–9, and an empty string returns true. IsNumeric applies
        /// the same rule, so both record loaders classify entries the same way.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// Fetches the carrier list and places four fixed entries at indices 0–3, in that order,
        /// ahead of the server's items. Any failure is reported by an alert and the picker is left
        /// without a source.
        /// </summary>
        public async void GetPhoneCarrierList()
        {
            try
            {
                var contentString = await client.GetStringAsync("http://alarms.example/MultipleAPIs.aspx?code=RCGetPhoneCarriers");
                // Each GetSiteModel carries a carrier name in SiteID. A null deserialization
                // result makes ToList throw, which lands in the catch below.
                List<GetSiteModel> allitems = JsonConvert.DeserializeObject<List<GetSiteModel>>(contentString).ToList();
                GetSiteModel att = new GetSiteModel { SiteID = "AT&T" };
                GetSiteModel sprint = new GetSiteModel { SiteID = "Sprint" };
                GetSiteModel tmobile = new GetSiteModel { SiteID = "T-Mobile" };
                GetSiteModel verizon = new GetSiteModel { SiteID = "Verizon" };
                allitems.Insert(0, att);
                allitems.Insert(1,sprint);
                allitems.Insert(2,tmobile);
                allitems.Insert(3,verizon);
                providerPicker.ItemsSource = allitems;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        /// <summary>
        /// Repeats GetRecipientInfo's classification without touching controls, refreshing only the
        /// three record ids so that destinations created during a save get their ids. When several
        /// records share a kind, the last one wins. Exceptions are not caught here; they reach the
        /// caller's handler.
        /// </summary>
        public async Task GetRecipientInfoForRC()
        {
            var contentString = await client.GetStringAsync("http://alarms.example/MultipleAPIs.aspx?code=RCGetRecipientInfo&DisplayName=" +
                Uri.EscapeDataString(displayname)+"&ClientID="+ clientid);
            List<RCIndividualRecipientInfoModel> items = JsonConvert.DeserializeObject<List<RCIndividualRecipientInfoModel>>(contentString).ToList();
            foreach (RCIndividualRecipientInfoModel item in items)
            {

                if (item.info.Contains("@"))
                {
                    // Neither if has braces, so the first else belongs to the digit test and the
                    // second to the length test. An entry of 10 characters or fewer containing "@"
                    // is treated as email.
                    if(item.info.Length>10)
                    if(IsDigitsOnly(item.info.Substring(0, 10)))
                    {
                        textID = item.id;
                    }
                    else
                    {
                        emailID = item.id;
                    }
                    else
                    {
                        emailID = item.id;
                    }
                }
                else
                {
                    voiceID = item.id;
                }
            }

        }
        /// <summary>
        /// Loads the recipient's records and fills the form. For each record it then asks the
        /// server whether actions exist for this alarm pair, and sets the matching checkbox and
        /// stored action ids. Requests are sequential: one setup check per record, awaited inside
        /// the loop.
        /// </summary>
        public async void GetRecipientInfo()
        {
            try
            {
                // Every branch below assigns it, so when the switch runs it always names the
                // current record's channel.
                string actionType = "";
                var contentString = await client.GetStringAsync("http://alarms.example/MultipleAPIs.aspx?code=RCGetRecipientInfo&DisplayName=" +
                    Uri.EscapeDataString(displayname)+"&ClientID="+ clientid);
                List<RCIndividualRecipientInfoModel> items = JsonConvert.DeserializeObject<List<RCIndividualRecipientInfoModel>>(contentString).ToList();
                foreach (RCIndividualRecipientInfoModel item in items)
                {

                    if (item.info.Contains("@"))
                    {
                        if (item.info.Length > 10) {
                            if (IsNumeric(item.info.Substring(0, 10)))
                            {
                                actionType = "text";
                                textID = item.id;
                                textlabel.Text = item.info.Substring(0, 10).TrimStart().TrimEnd();
                                providerEntry.Text = item.info.Substring(10).TrimStart().TrimEnd();
                                textOriginal = item.info.TrimEnd();
                            }
                            else
                            {
                                actionType = "email";
                                emailID = item.id;
                                emaillabel.Text = item.info.TrimEnd().TrimStart();
                                emailOriginal = item.info.TrimEnd().TrimStart();
                            }
                        }
                        else
                        {
                            actionType = "email";
                            emailID = item.id;
                            emaillabel.Text = item.info.TrimEnd().TrimStart();
                            emailOriginal = item.info.TrimEnd().TrimStart();
                        }
                    }
                    else
                    {
                        actionType = "voice";
                        voiceID = item.id;
                        voicelabel.Text = item.info.TrimEnd().TrimStart();
                    }
                    // Re-evaluated each pass. textlabel is filled only by the text branch, so the
                    // final state shows the stored domain for an existing text destination and the
                    // carrier picker otherwise.
                    if (string.IsNullOrEmpty(textlabel.Text))
                    {
                        providerEntry.IsVisible = false;
                        providerPicker.IsVisible = true;
                    }
                    else
                    {
                        providerEntry.IsVisible = true;
                        providerPicker.IsVisible = false;
                    }
                    // Sends the record id together with both alarm ids. A non-empty result means
                    // this destination already has actions for the alarm pair.
                    var check = await client.GetStringAsync("http://alarms.example/MultipleAPIs.aspx?code=RCCheckIfActionSetUp&id=" +
                    item.id+"&clientid="+clientid+"&alarmid="+alarmid+"&secondalarmid="+secondalarmid);
                    List<RCCheckIfActionSetupModel> setUpActions = JsonConvert.DeserializeObject<List<RCCheckIfActionSetupModel>>(check).ToList();
                    if (setUpActions.Any())
                    {
                        switch (actionType)
                        {
                            case "text":
                                textCB.IsChecked = true;
                                currenttextCB = true;
                                // First and last of the same list; when a single action is
                                // returned, both ids are equal.
                                actionidtext1 = setUpActions.Select(x => x.ActionID).FirstOrDefault().ToString();
                                actionidtext2 = setUpActions.Select(x => x.ActionID).LastOrDefault().ToString();

                                break;
                            case "email":
                                emailCB.IsChecked = true;
                                currentemailCB = true;
                                actionidemail1 = setUpActions.Select(x => x.ActionID).FirstOrDefault().ToString();
                                actionidemail2 = setUpActions.Select(x => x.ActionID).LastOrDefault().ToString();

                                break;
                            case "voice":
                                voiceCB.IsChecked = true;
                                currentvoiceCB = true;
                                actionidvoice1 = setUpActions.Select(x => x.ActionID).FirstOrDefault().ToString();
                                actionidvoice2 = setUpActions.Select(x => x.ActionID).LastOrDefault().ToString();
                                break;
                        }
                    }
                    else
                    {
                        // Only unchecks the box; the current*CB field keeps its default of false.
                        switch (actionType)
                        {
                            case "text":
                                textCB.IsChecked = false;
                                break;
                            case "email":
                                emailCB.IsChecked = false;
                                break;
                            case "voice":
                                voiceCB.IsChecked = false;
                                break;
                        }
                    }
                }

                // Replaces the trimmed value with the label text. If no email record was loaded,
                // emailOriginal takes whatever the label holds, so an empty label makes
                // savebtnRC_Clicked create a new email destination.
                emailOriginal = emaillabel.Text;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        public async void ApplyRecipientToAllDevicesAlert()
        {
        }

        /// <summary>
        /// Writes changed addresses, then adds or deletes actions for each checkbox that differs
        /// from its loaded state. Only the checkbox steps set the success flags read at the end.
        /// </summary>
        private async void savebtn_Clicked(object sender, EventArgs e)
        {
            HttpClient client = new HttpClient();
            HttpResponseMessage response;
            HttpResponseMessage delete1;
            HttpResponseMessage delete2;
            bool successapi1;
            bool successapi2;

            //test if textchange
            if (textChangedFlag == 1)
        {
                // Domain priority: text typed in providerEntry, then the carrier domain from the
                // picker, then a fixed default domain.
                string emailextension = "";
                if (string.IsNullOrEmpty(providerEntry.Text))
                {
                    if (!string.IsNullOrEmpty(extensionglobal))
                    {
                        emailextension = extensionglobal;
                    }
                    else
                    {
                        emailextension = "@vtext.com";
                    }
                }
                else {
                    emailextension = providerEntry.Text.TrimEnd();
                }

                    response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCUpdateRecipientInfo&id=" +
                    textID + "&ActionType=text&address=" + Uri.EscapeDataString(textlabel.Text.TrimEnd() + emailextension));
      
            }

            ////test if email change
            if (emailChangedFlag == 1)
            {


                    response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCUpdateRecipientInfo&id=" +
                        emailID + "&ActionType=email&address=" + Uri.EscapeDataString(emaillabel.Text.TrimEnd()));

            }

            //test if voice change
            if (voiceChangedFlag == 1)
            {
                response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCUpdateRecipientInfo&id=" +
                    voiceID + "&ActionType=voice&address=" + Uri.EscapeDataString(voicelabel.Text.TrimEnd()));

            }

            //test check box change
            if (currenttextCB != textCB.IsChecked)
            {
                // Text and email actions are both added with the textemail action type, while
                // voice uses voice.
                if (textCB.IsChecked == true)
                {
                    response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" +
                    clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" +
                    textID + "&ActionType=textemail");
                    if (response.IsSuccessStatusCode)
                    {
                        apisuccesstext = true;
                    }
                    else
                    {
                        apisuccesstext = false;
                    }
                }else
                {
                    // Both deletes always run, even if the first fails, and the channel counts as
                    // saved only when both succeed.
                    delete1 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                    actionidtext1); if (delete1.IsSuccessStatusCode)
                    {
                        successapi1 = true;
                    }
                    else
                    {
                        successapi1 = false;
                    }

                    delete2 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                    actionidtext2);
                    if (delete2.IsSuccessStatusCode)
                    {
                       successapi2 = true;
                    }
                    else
                    {
                        successapi2 = false;
                    }

                    if (successapi1 && successapi2)
                    {
                        apisuccesstext = true;
                    }
                    else
                    {
                        apisuccesstext = false;
                    }
                }
            }

            //test email check box change
            if (currentemailCB != emailCB.IsChecked)
            {
                if (emailCB.IsChecked == true)
                {
                    response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" +
                    clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" +
                    emailID + "&ActionType=textemail");

                    if (response.IsSuccessStatusCode)
                    {
                        apisuccessemail = true;
                    }
                    else
                    {
                        apisuccessemail = false;
                    }

                }
                else
                {
                    delete1 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                actionidemail1);
                    if (delete1.IsSuccessStatusCode)
                    {
                        successapi1 = true;
                    }
                    else
                    {
                        successapi1 = false;
                    }

                    delete2 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                        actionidemail2);
                    if (delete2.IsSuccessStatusCode)
                    {
                        successapi2 = true;
                    }
                    else
                    {
                        successapi2 = false;
                    }

                    if (successapi1 && successapi2)
                    {
                        apisuccessemail = true;
                    }
                    else
                    {
                        apisuccessemail = false;
                    }
                }
            }

            if (currentvoiceCB != voiceCB.IsChecked)
            {
                if (voiceCB.IsChecked == true)
                {
                    response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" +
                    clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" + voiceID
                    + "&ActionType=voice");
                    if (response.IsSuccessStatusCode)
                    {
                        apisuccessvoice = true;
                    }
                    else
                    {
                        apisuccessvoice = false;
                    }

                }
                else
                {
                    delete1 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                    actionidvoice1);
                    if (delete1.IsSuccessStatusCode)
                    {
                        successapi1 = true;
                    }
                    else
                    {
                        successapi1 = false;
                    }

                    delete2 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                        actionidvoice2);
                    if (delete2.IsSuccessStatusCode)
                    {
                        successapi2 = true;
                    }
                    else
                    {
                        successapi2 = false;
                    }

                    if (successapi1 && successapi2)
                    {
                        apisuccessvoice = true;
                    }
                    else
                    {
                        apisuccessvoice = false;
                    }
                }
            }
           
            // All three flags must be true for the page to close. Otherwise it stays open, and
            // current*CB is not updated, so a retry resends the same changes.
            if (apisuccesstext && apisuccessemail && apisuccessvoice)
            {
                await DisplayAlert("", "Change is saved successfully.", "OK");
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("Warning", "Failed to save change. Please try again or contact your administration.", "OK");
            }

        }

        /// <summary>
        /// Closes the page without saving anything.
        /// </summary>
        private async void cancelbtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The save path used with savebtnRC. It validates input, saves text and then email
        /// addresses (creating destinations when none exist), and aborts on the first failed
        /// address save. It then updates text and email actions. Voice is not handled, and any
        /// exception is reported by one alert.
        /// </summary>
        private async void savebtnRC_Clicked(object sender, EventArgs e)
        {
            try
            {
                HttpResponseMessage response;
                HttpResponseMessage delete1;
                HttpResponseMessage delete2;
                bool successapi1;
                bool successapi2;
                // Rejects the save when the email is empty, or when there is neither a phone
                // number nor a carrier selection. A number with no carrier selected passes this
                // check.
                if(string.IsNullOrEmpty(emaillabel.Text) || (string.IsNullOrEmpty(textlabel.Text) && providerPicker.SelectedIndex == -1))
                {
                    await DisplayAlert("Warning", "Cell number and/or email address are empty. Please update before SAVE CHANGE.", "OK");
                }
                else
                {

                    //test if textchange
                    if (textChangedFlag == 1)
                    {
                        string emailextension = "";
                        // providerEntry is filled from a loaded text record. When it is empty, a
                        // new destination is created with the picker's domain; otherwise the
                        // existing record is updated.
                        if (string.IsNullOrEmpty(providerEntry.Text))
                        {
                            if (!string.IsNullOrEmpty(extensionglobal))
                            {
                                emailextension = extensionglobal;
                                response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" +
                                              clientid +
                                              "&DisplayName=" + Uri.EscapeDataString(displayname.TrimEnd().TrimStart()) +
                                              "&PhoneNumber=" + Uri.EscapeDataString(textlabel.Text.TrimEnd()) +
                                              "&EmailDomain=" + Uri.EscapeDataString(emailextension.TrimEnd()) +
                                              "&actionType=textemail");

                            }
                            else
                            {
                                // No carrier has been chosen, so the save stops before any address
                                // or action request is sent.
                                await DisplayAlert("Warning", "One or more fields are empty. Please complete before SAVE.", "OK");
                                return;
                            }
                        }
                        else
                        {
                            emailextension = providerEntry.Text.TrimEnd();
                            response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCUpdateRecipientInfo&id=" +
                                              textID + "&ActionType=text&address=" + Uri.EscapeDataString(textlabel.Text.TrimEnd() + emailextension));
                        }
                        // Returning here skips the checkbox steps, so no actions are added for a
                        // destination that failed to save.
                        if (!response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Warning", "Failed to save change. Please try again or contact your administration.", "OK");
                            return;
                        }
                    }

                    ////test if email change
                    if (emailChangedFlag == 1)
                    {
                        // An email that was already loaded is updated in place. Otherwise a new
                        // destination is created, with the address passed in both PhoneNumber and
                        // EmailDomain.
                        if (!string.IsNullOrEmpty(emailOriginal))
                        {
                            response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCUpdateRecipientInfo&id=" +
                            emailID + "&ActionType=email&address=" + Uri.EscapeDataString(emaillabel.Text.TrimEnd().TrimStart()));

                        }
                        else
                        {
                            response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" +
                                            clientid +
                                            "&DisplayName=" + Uri.EscapeDataString(displayname.TrimEnd().TrimStart()) +
                                            "&PhoneNumber=" + Uri.EscapeDataString(emaillabel.Text.TrimEnd().TrimStart()) +
                                            "&EmailDomain=" + Uri.EscapeDataString(emaillabel.Text.TrimEnd().TrimStart()) +
                                            "&actionType=email");
                        }
                        if (!response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Warning", "Failed to save change. Please try again or contact your administration.", "OK");
                            return;
                        }
                    }

                    //test check box change
                    if (currenttextCB != textCB.IsChecked)
                    {
                        // Refreshes the record ids so that a destination created above has its id
                        // before being sent as OutputIdentifier. If the refresh finds no text
                        // record, textID keeps its earlier value.
                        await GetRecipientInfoForRC();
                        if (textCB.IsChecked == true)
                        {
                            response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" +
                            clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" +
                            textID + "&ActionType=textemail");


                            if (response.IsSuccessStatusCode)
                            {
                                apisuccesstext = true;
                            }
                            else
                            {
                                apisuccesstext = false;
                            }
                        }
                        else
                        {
                            // Deletes both stored action ids and requires both requests to
                            // succeed, as in savebtn_Clicked.
                            delete1 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                            actionidtext1); if (delete1.IsSuccessStatusCode)
                            {
                                successapi1 = true;
                            }
                            else
                            {
                                successapi1 = false;
                            }

                            delete2 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                            actionidtext2);
                            if (delete2.IsSuccessStatusCode)
                            {
                                successapi2 = true;
                            }
                            else
                            {
                                successapi2 = false;
                            }

                            if (successapi1 && successapi2)
                            {
                                apisuccesstext = true;
                            }
                            else
                            {
                                apisuccesstext = false;
                            }
                        }

                    }

                    //test email check box change
                    if (currentemailCB != emailCB.IsChecked)
                    {
                        // Refreshed again because the email destination may also have been created
                        // in this click.
                        await GetRecipientInfoForRC();
                        if (emailCB.IsChecked == true)
                        {
                            response = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" +
                            clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" +
                            emailID + "&ActionType=textemail");

                            if (response.IsSuccessStatusCode)
                            {
                                apisuccessemail = true;
                            }
                            else
                            {
                                apisuccessemail = false;
                            }

                        }
                        else
                        {
                            delete1 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                            actionidemail1);
                            if (delete1.IsSuccessStatusCode)
                            {
                                successapi1 = true;
                            }
                            else
                            {
                                successapi1 = false;
                            }

                            delete2 = await client.GetAsync("http://alarms.example/MultipleAPIs.aspx?code=RCDeleteAction&ActionID=" +
                                actionidemail2);
                            if (delete2.IsSuccessStatusCode)
                            {
                                successapi2 = true;
                            }
                            else
                            {
                                successapi2 = false;
                            }

                            if (successapi1 && successapi2)
                            {
                                apisuccessemail = true;
                            }
                            else
                            {
                                apisuccessemail = false;
                            }
                        }
                    }

                    // This handler never writes apisuccessvoice, so that flag keeps whatever value
                    // it already has.
                    if (apisuccesstext && apisuccessemail && apisuccessvoice)
                    {
                        await DisplayAlert("", "Change is saved successfully.", "OK");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to save change. Please try again or contact your administration.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch also covers exceptions thrown by GetRecipientInfoForRC.
                await DisplayAlert("OOPS", "Failed to save change. Please try again or contact your administration.", "OK");
            }
        }

        /// <summary>
        /// Looks up the email gateway domain for the chosen carrier and stores it in
        /// extensionglobal for the text save. If SelectedIndex is -1, the indexer throws and the
        /// catch shows an alert.
        /// </summary>
        private async void PhoneCarrierPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (providerPicker.Items[providerPicker.SelectedIndex] == "AT&T")
                {
                    // The ampersand is sent pre-encoded as %26; left raw, it would split the query
                    // string.
                    var contentString = await client.GetStringAsync("http://alarms.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=AT%26T");
                    List<GetSiteModel> allitems = JsonConvert.DeserializeObject<List<GetSiteModel>>(contentString).ToList();
                    // Uses the first returned SiteID as the domain. An empty list makes First
                    // throw, which leaves extensionglobal unchanged and shows the alert.
                    extensionglobal = allitems.Select(x => x.SiteID).First();
                }
                else if (providerPicker.Items[providerPicker.SelectedIndex] == "Rogers AT&T Wireless")
                {
                    string rogersProvider = "Rogers AT%26T Wireless";
                    var contentString = await client.GetStringAsync("http://alarms.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + rogersProvider);
                    List<GetSiteModel> allitems = JsonConvert.DeserializeObject<List<GetSiteModel>>(contentString).ToList();
                    extensionglobal = allitems.Select(x => x.SiteID).First();
                }
                else
                {
                    // Other carrier names are appended to the query without encoding.
                    var contentString = await client.GetStringAsync("http://alarms.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + providerPicker.Items[providerPicker.SelectedIndex]);
                    List<GetSiteModel> allitems = JsonConvert.DeserializeObject<List<GetSiteModel>>(contentString).ToList();
                    extensionglobal = allitems.Select(x => x.SiteID).First();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        /// <summary>
        /// Any text change marks the number as edited; the flag stays 1 for the life of the page.
        /// </summary>
        private void textlabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            textChangedFlag = 1;
        }

        /// <summary>
        /// Marks the email as edited, which selects the email branch in both save handlers.
        /// </summary>
        private void emaillabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            emailChangedFlag = 1;
        }

        /// <summary>
        /// Marks the voice address as edited; only savebtn_Clicked reads this flag.
        /// </summary>
        private void voicelabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            voiceChangedFlag = 1;
        }

        /// <summary>
        /// Same ASCII-digit rule as IsDigitsOnly, with an empty string also counting as numeric.
        /// </summary>
        internal static bool IsNumeric(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }
    }
}

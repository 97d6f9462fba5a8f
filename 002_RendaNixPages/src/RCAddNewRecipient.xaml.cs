/*
 * Collects a recipient's name, text-message number, carrier, email address and optionally a voice
 * number, then registers them with a web API and attaches the chosen channels as actions on an
 * alarm. The constructor stores the caller's ids, works out a paired alarm id and starts loading
 * the carrier picker. Choosing a carrier fetches that carrier's gateway domain into `extension`. A
 * save click first posts one destination per channel. It then calls GetRecipientInfo to look up
 * the new destination ids by display name, and finally posts an action for each checked channel.
 * The success flags and the looked-up ids are page fields that every save reuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Xamarin.Forms;

using RendaNix.Pages;

namespace RendaNix.Pages
{
    public partial class RCAddNewRecipient : ContentPage
    {
        /// <summary>
        /// A single client is shared by every request on the page: the carrier list, the gateway
        /// lookup, the destination saves and the action saves.
        /// </summary>
        HttpClient client = new HttpClient();

        /// <summary>
        /// This is the gateway domain for the selected carrier. It stays empty until a carrier
        /// lookup succeeds, and whatever it holds at save time is sent as EmailDomain for the text
        /// destination.
        /// </summary>
        string extension = "";

        /// <summary>
        /// Flags 1 to 3 hold the destination-save results and flags 4 to 6 hold the action-save
        /// results. Because they are fields, their values outlive a click, but each save handler
        /// assigns every flag it reads before reading it.
        /// </summary>
        bool success1;
        bool success2;
        bool success3;
        bool success4;
        bool success5;
        bool success6;

        /// <summary>
        /// These ids come from the caller and are put straight into query strings. alarmid must
        /// parse as an Int32 whenever tankid ends in "01" or "02".
        /// </summary>
        string clientid = "";
        string alarmid = "";
        string tankid = "";

        /// <summary>
        /// This stays empty unless tankid ends in "01" or "02", and is sent as SecondAlarmID with
        /// every action request.
        /// </summary>
        string secondalarmid = "";

        /// <summary>
        /// GetRecipientInfo fills these ids. If a lookup returns no entry of a given kind, that id
        /// keeps the value it had before.
        /// </summary>
        string textID = "";
        string emailID = "";
        string voiceID = "";

        Regex EmailRegex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");

        /// <summary>
        /// The fields are set before InitializeComponent and the control setup. The voice controls
        /// and saveBtn are hidden here and saveBtnRC is shown, so the voice-free save path is the
        /// visible one. GetPhoneCarrierList is async void, so it runs on without being awaited and
        /// the page can show before the picker has items.
        /// </summary>
        public RCAddNewRecipient(string clientidref, string alarmidref, string tankidref)
        {
            clientid = clientidref;
            alarmid = alarmidref;
            tankid = tankidref;

            InitializeComponent();

            Title = "Add New Recipient";

            voiceCBStackLayout.IsVisible = false;
            voiceCB1StackLayLout.IsVisible = false;
            saveBtn.IsVisible = false;
            saveBtnRC.IsVisible = true;
            voiceEntry.IsVisible = false;
            voicenumberLabel.IsVisible = false;

            // Substring(Math.Max(0, Length - 2)) takes the last two characters, or the whole
            // string when it is shorter than two. For example, tankid "T01" with alarmid "40"
            // gives "41", and "T02" with "41" gives "40". A non-numeric alarmid makes
            // Convert.ToInt32 throw a FormatException here.
            if (tankid.Substring(Math.Max(0, tankid.Length - 2)) == "01")
            {
                secondalarmid = (Convert.ToInt32(alarmid) + 1).ToString();
            }
            else if (tankid.Substring(Math.Max(0, tankid.Length - 2)) == "02")
            {
                secondalarmid = (Convert.ToInt32(alarmid) - 1).ToString();
            }

            GetPhoneCarrierList();
        }

        public bool ValidateEmail(string email)
        {
            // Null or blank input is rejected before the regex, because Regex.IsMatch throws
            // ArgumentNullException on null.
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            return EmailRegex.IsMatch(email);
        }

        /// <summary>
        /// Fetches every destination stored under the trimmed display name for this client, then
        /// sorts each entry into the text, email or voice id by looking at its info string. Callers
        /// check that nameEntry.Text is not empty before calling, since TrimEnd would fail on null.
        /// </summary>
        public async Task GetRecipientInfo()
        {
            string url1 = "http://monitoring.example/MultipleAPIs.aspx?code=RCGetRecipientInfo&DisplayName=" + Uri.EscapeDataString(nameEntry.Text.TrimEnd()) + "&ClientID=" + clientid;
            var result1 = await client.GetStringAsync(url1);

            var recipientInfoList = JsonConvert.DeserializeObject<List<RCIndividualRecipientInfoModel>>(result1);

            // Entries are processed in order, so a later entry of the same kind overwrites an
            // earlier one. ToList makes a copy to loop over, though the loop does not change the
            // list.
            foreach (var s in recipientInfoList.ToList())
            {
                if (s.info.Contains("@"))
                {
                    // The length check has to come first, because Substring(0, 10) throws on a
                    // string shorter than ten characters.
                    if (s.info.Length > 10)
                    {
                        if (IsDigitsOnly(s.info.Substring(0, 10)))
                        {
                            textID = s.id;
                        }
                        else
                        {
                            emailID = s.id;
                        }
                    }
                    else
                    {
                        emailID = s.id;
                    }
                }
                else
                {
                    voiceID = s.id;
                }
            }
        }

        /// <summary>
        /// This is the three-channel save and needs the voice number as well. The email destination
        /// sends the email address as both PhoneNumber and EmailDomain, while the voice destination
        /// sends the literal NoDomain.
        /// </summary>
        async void saveBtn_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(nameEntry.Text) && !string.IsNullOrEmpty(textEntry.Text) && providerPicker.SelectedIndex != -1 && !string.IsNullOrEmpty(emailEntry.Text) && !string.IsNullOrEmpty(voiceEntry.Text))
            {
                if (ValidateEmail(emailEntry.Text))
                {
                    string url1 = "http://monitoring.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + clientid + "&DisplayName=" + Uri.EscapeDataString(nameEntry.Text.TrimEnd()) + "&PhoneNumber=" + Uri.EscapeDataString(textEntry.Text.TrimEnd()) + "&EmailDomain=" + Uri.EscapeDataString(extension.TrimEnd()) + "&actionType=textemail";
                    var response1 = await client.GetAsync(url1);
                    if (response1.IsSuccessStatusCode)
                    {
                        success1 = true;
                    }
                    else
                    {
                        success1 = false;
                    }

                    string url2 = "http://monitoring.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + clientid + "&DisplayName=" + Uri.EscapeDataString(nameEntry.Text.TrimEnd()) + "&PhoneNumber=" + Uri.EscapeDataString(emailEntry.Text.TrimEnd()) + "&EmailDomain=" + Uri.EscapeDataString(emailEntry.Text.TrimEnd()) + "&actionType=email";
                    var response2 = await client.GetAsync(url2);
                    if (response2.IsSuccessStatusCode)
                    {
                        success2 = true;
                    }
                    else
                    {
                        success2 = false;
                    }

                    string url3 = "http://monitoring.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + clientid + "&DisplayName=" + Uri.EscapeDataString(nameEntry.Text.TrimEnd()) + "&PhoneNumber=" + Uri.EscapeDataString(voiceEntry.Text.TrimEnd()) + "&EmailDomain=NoDomain" + "&actionType=voice";
                    var response3 = await client.GetAsync(url3);
                    if (response3.IsSuccessStatusCode)
                    {
                        success3 = true;
                    }
                    else
                    {
                        success3 = false;
                    }

                    // The ids are looked up only after all three destinations have saved, because
                    // the action requests need the ids the server assigned to them.
                    if (success1 == true && success2 == true && success3 == true)
                    {
                        await GetRecipientInfo();

                        // An unchecked channel is set to success, so only the actions that were
                        // actually requested decide the final result.
                        if (textCB1.IsChecked == true)
                        {
                            string url4 = "http://monitoring.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" + clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" + textID + "&ActionType=textemail";
                            var response4 = await client.GetAsync(url4);
                            if (response4.IsSuccessStatusCode)
                            {
                                success4 = true;
                            }
                            else
                            {
                                success4 = false;
                            }
                        }
                        else
                        {
                            success4 = true;
                        }

                        if (emailCB1.IsChecked == true)
                        {
                            string url5 = "http://monitoring.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" + clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" + emailID + "&ActionType=email";
                            var response5 = await client.GetAsync(url5);
                            if (response5.IsSuccessStatusCode)
                            {
                                success5 = true;
                            }
                            else
                            {
                                success5 = false;
                            }
                        }
                        else
                        {
                            success5 = true;
                        }

                        if (voiceCB1.IsChecked == true)
                        {
                            string url6 = "http://monitoring.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" + clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" + voiceID + "&ActionType=voice";
                            var response6 = await client.GetAsync(url6);
                            if (response6.IsSuccessStatusCode)
                            {
                                success6 = true;
                            }
                            else
                            {
                                success6 = false;
                            }
                        }
                        else
                        {
                            success6 = true;
                        }

                        // On success the page pops back to the previous page. On failure it stays
                        // open, and pressing save again re-sends all the destination requests.
                        if (success4 == true && success5 == true && success6 == true)
                        {
                            await DisplayAlert("", "Setup is successfully saved.", "OK");
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await DisplayAlert("Warning", "Failed to setup. Please try again or contact your administration.", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to add recipient's information. Please try again or contact your administration.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Warning", "Email address is invalid. Please try again.", "OK");
                }
            }
            else
            {
                await DisplayAlert("Warning", "One or more fields are empty. Please complete before SAVE.", "OK");
            }
        }

        /// <summary>
        /// Leaves the page without sending anything.
        /// </summary>
        async void cancelBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The text number is copied at the moment the box is checked. Later edits to textEntry are
        /// not carried over, and unchecking clears the voice number.
        /// </summary>
        void voiceCB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (voiceCB.IsChecked == true)
            {
                voiceEntry.Text = textEntry.Text;
            }
            else
            {
                voiceEntry.Text = "";
            }
        }

        /// <summary>
        /// Loads the carrier names from the server and puts four fixed carrier names at indexes 0
        /// to 3, so they come ahead of the server's list in the picker. Any exception, whether from
        /// the request, from the JSON, or from Insert when the body deserializes to null, shows an
        /// alert and leaves the picker without items.
        /// </summary>
        public async void GetPhoneCarrierList()
        {
            try
            {
                string url = "http://monitoring.example/MultipleAPIs.aspx?code=RCGetPhoneCarriers";
                var getPhoneCarrierListResult = await client.GetStringAsync(url);
                var getPhoneCarrierListList = JsonConvert.DeserializeObject<List<GetSiteModel>>(getPhoneCarrierListResult);

                GetSiteModel a = new GetSiteModel();
                a.SiteID = "AT&T";
                GetSiteModel b = new GetSiteModel();
                b.SiteID = "Sprint";
                GetSiteModel c = new GetSiteModel();
                c.SiteID = "T-Mobile";
                GetSiteModel d = new GetSiteModel();
                d.SiteID = "Verizon";

                getPhoneCarrierListList.Insert(0, a);
                getPhoneCarrierListList.Insert(1, b);
                getPhoneCarrierListList.Insert(2, c);
                getPhoneCarrierListList.Insert(3, d);

                //Binding data in picker to show carriers
                providerPicker.ItemsSource = getPhoneCarrierListList;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        /// <summary>
        /// Looks up the gateway domain for the selected carrier and keeps the first SiteID
        /// returned. The two names that contain an ampersand are sent with it already written as
        /// %26, so it is not read as a query separator. Every other name goes through
        /// Uri.EscapeDataString.
        /// </summary>
        private async void PhoneCarrierPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (providerPicker.Items[providerPicker.SelectedIndex] == "AT&T")
                {
                    //Send web request to retrieve email extension of carrier selected in above picker
                    string url1 = "http://monitoring.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=AT%26T";
                    var result1 = await client.GetStringAsync(url1);

                    //Store fetched result in a list.
                    var getPhoneCarrierExtensionList = JsonConvert.DeserializeObject<List<GetSiteModel>>(result1);

                    // First() throws on an empty result. That exception is caught below, so
                    // extension keeps its previous value.
                    extension = getPhoneCarrierExtensionList.Select(x => x.SiteID).First();
                }
                else if (providerPicker.Items[providerPicker.SelectedIndex] == "Rogers AT&T Wireless")
                {
                    string escape4 = "Rogers AT%26T Wireless";
                    //Send web request to retrieve email extension of carrier selected in above picker
                    string url1 = "http://monitoring.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + escape4;
                    var result1 = await client.GetStringAsync(url1);

                    //Store fetched result in a list.
                    var getPhoneCarrierExtensionList = JsonConvert.DeserializeObject<List<GetSiteModel>>(result1);

                    extension = getPhoneCarrierExtensionList.Select(x => x.SiteID).First();
                }
                else
                {
                    // The selected display string is sent as the provider name, so the picker's
                    // display text has to match what the server expects.
                    var phoneCarrierName = providerPicker.Items[providerPicker.SelectedIndex];

                    //Send web request to retrieve email extension of carrier selected in above picker
                    string url1 = "http://monitoring.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + Uri.EscapeDataString(phoneCarrierName);
                    var result1 = await client.GetStringAsync(url1);

                    //Store fetched result in a list.
                    var getPhoneCarrierExtensionList = JsonConvert.DeserializeObject<List<GetSiteModel>>(result1);

                    extension = getPhoneCarrierExtensionList.Select(x => x.SiteID).First();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        /// <summary>
        /// This is the same flow as saveBtn_Clicked but without the voice channel: two
        /// destinations, then up to two actions. The whole handler runs inside a try, so a failed
        /// request or bad JSON ends in the alert at the bottom instead of escaping the async void
        /// handler.
        /// </summary>
        async void saveBtnRC_Clicked(object sender, EventArgs e)
        {
            try
            {
                // voiceEntry is not required here, since this path never saves a voice
                // destination.
                if (!string.IsNullOrEmpty(nameEntry.Text) && !string.IsNullOrEmpty(textEntry.Text) && providerPicker.SelectedIndex != -1 && !string.IsNullOrEmpty(emailEntry.Text))
                {
                    if (ValidateEmail(emailEntry.Text))
                    {
                        string url1 = "http://monitoring.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + clientid + "&DisplayName=" + Uri.EscapeDataString(nameEntry.Text.TrimEnd()) + "&PhoneNumber=" + Uri.EscapeDataString(textEntry.Text.TrimEnd()) + "&EmailDomain=" + Uri.EscapeDataString(extension.TrimEnd()) + "&actionType=textemail";
                        var response1 = await client.GetAsync(url1);
                        if (response1.IsSuccessStatusCode)
                        {
                            success1 = true;
                        }
                        else
                        {
                            success1 = false;
                        }

                        // As in the three-channel path, the email address is sent as both
                        // PhoneNumber and EmailDomain.
                        string url2 = "http://monitoring.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + clientid + "&DisplayName=" + Uri.EscapeDataString(nameEntry.Text.TrimEnd()) + "&PhoneNumber=" + Uri.EscapeDataString(emailEntry.Text.TrimEnd()) + "&EmailDomain=" + Uri.EscapeDataString(emailEntry.Text.TrimEnd()) + "&actionType=email";
                        var response2 = await client.GetAsync(url2);
                        if (response2.IsSuccessStatusCode)
                        {
                            success2 = true;
                        }
                        else
                        {
                            success2 = false;
                        }

                        // Both destination saves must succeed before the ids are looked up.
                        // Otherwise no action is attempted and the recipient-information warning
                        // is shown.
                        if (success1 == true && success2 == true)
                        {
                            await GetRecipientInfo();

                            // textID and emailID come from the GetRecipientInfo call just above,
                            // so this order must be kept.
                            if (textCB1.IsChecked == true)
                            {
                                string url4 = "http://monitoring.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" + clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" + textID + "&ActionType=textemail";
                                var response4 = await client.GetAsync(url4);
                                if (response4.IsSuccessStatusCode)
                                {
                                    success4 = true;
                                }
                                else
                                {
                                    success4 = false;
                                }
                            }
                            else
                            {
                                success4 = true;
                            }

                            if (emailCB1.IsChecked == true)
                            {
                                string url5 = "http://monitoring.example/MultipleAPIs.aspx?code=RCAddNewAction&ClientID=" + clientid + "&AlarmID=" + alarmid + "&SecondAlarmID=" + secondalarmid + "&OutputIdentifier=" + emailID + "&ActionType=email";
                                var response5 = await client.GetAsync(url5);
                                if (response5.IsSuccessStatusCode)
                                {
                                    success5 = true;
                                }
                                else
                                {
                                    success5 = false;
                                }
                            }
                            else
                            {
                                success5 = true;
                            }

                            // Only success4 and success5 are checked here; the voice flags are
                            // never touched on this path.
                            if (success4 == true && success5 == true)
                            {
                                await DisplayAlert("", "Setup is successfully saved.", "OK");
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                await DisplayAlert("Warning", "Failed to setup. Please try again or contact your administration.", "OK");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Warning", "Failed to add recipient's information. Please try again or contact your administration.", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Email address is invalid. Please try again.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Warning", "One or more fields are empty. Please complete before SAVE.", "OK");
                }
            }
            catch (Exception ex)
            {
                // This covers exceptions from any await above, including GetRecipientInfo and the
                // dialog or navigation calls.
                await DisplayAlert("OOPS", "Failed to setup. Please try again or contact your administration.", "OK");
            }
        }

        /// <summary>
        /// Accepts only the ASCII characters '0' to '9', which is stricter than char.IsDigit
        /// because that also accepts other Unicode digits. An empty string returns true, because
        /// the loop never runs.
        /// </summary>
        internal static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
    }
}

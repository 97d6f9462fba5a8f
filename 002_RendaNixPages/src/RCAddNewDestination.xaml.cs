/*
 * Collects one new contact destination for a client (a text message via a carrier's email gateway,
 * an email address, or a voice number) and saves it through GET requests to a remote service. The
 * constructor stores the client ID and action type, starts loading the carrier list, and shows one
 * of three input panels. Choosing a carrier fetches that carrier's gateway domain into
 * emaildomainEntry, which the text branch of the add handler then sends with the phone number. The
 * add handler validates the inputs for the current type, makes the request, and closes the page
 * only when the status is a success. Every request goes through the single shared HttpClient.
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
    public partial class RCAddNewDestination : ContentPage
    {
        HttpClient client = new HttpClient();
        /// <summary>
        /// Set once in the constructor; each request sends it with null turned into an empty
        /// parameter.
        /// </summary>
        string clientID = "";
        /// <summary>
        /// Selects the panel and the save branch; only "text" and "email" are matched, and any
        /// other value is handled as voice.
        /// </summary>
        string actionType = "";
        System.Text.RegularExpressions.Regex EmailRegex = new System.Text.RegularExpressions.Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$");

        public RCAddNewDestination(string clientIDRef, string actionTypeRef)
        {
            clientID = clientIDRef;
            actionType = actionTypeRef;
            InitializeComponent();
            // The method is async void, so the constructor does not wait for it; the picker is
            // filled whenever the carrier request completes.
            GetPhoneCarrierList();

            if (actionType == "text") {
                NewDestinationTextEmail.IsVisible = true;
                NewDestinationVoice.IsVisible = false;
                NewDestinationEmail.IsVisible = false;
                Title = "Add New Recipient Info (text)";
            }
            else if (actionType == "email")
            {
                NewDestinationTextEmail.IsVisible = false;
                NewDestinationVoice.IsVisible = false;
                NewDestinationEmail.IsVisible = true;
                Title = "Add New Recipient Info (email)";
            }
            else
            {
                NewDestinationTextEmail.IsVisible = false;
                NewDestinationVoice.IsVisible = true;
                NewDestinationEmail.IsVisible = false;
                Title = "Add New Recipient Info (voice)";
            }
        }



        /// <summary>
        /// Leaves the page without sending anything.
        /// </summary>
        private async void cancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public bool ValidateEmail(string email)
        {
            // Null, empty and whitespace-only input is rejected here, before the regex runs.
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            return EmailRegex.IsMatch(email);
        }


        private async void addnewdestinationButton_Clicked(object sender, EventArgs e)
        
    {
        // Exceptions from the requests land in the catch below, which shows a generic alert and
        // leaves the page open so the user can try again.
        try
        {
                if (actionType == "text")
                {
                     // The length check and IsTextNumberDigits together require exactly ten ASCII
                     // digits; "555-123-45" has ten characters but fails the digit check and gets
                     // the second warning.
                     if (!string.IsNullOrEmpty(PhoneNumberEntry.Text) && PhoneNumberEntry.Text.Length == 10 && !string.IsNullOrEmpty(DisplayNameEntry.Text) && PhoneCarrierPicker.SelectedIndex != -1)
                    {
                        if (IsTextNumberDigits(PhoneNumberEntry.Text))
                        {

                            // EmailDomain comes from emaildomainEntry, which the carrier picker
                            // fills, so an empty value is sent if no lookup has filled it; the
                            // service receives actionType "textemail" rather than "text".
                            var httpResponse = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + Uri.EscapeDataString(clientID ?? "") + "&DisplayName=" + Uri.EscapeDataString(DisplayNameEntry.Text) + "&PhoneNumber=" + Uri.EscapeDataString(PhoneNumberEntry.Text) + "&EmailDomain=" + Uri.EscapeDataString(emaildomainEntry.Text ?? "") + "&actionType=textemail");
                            // On a non-success status the page stays open with its inputs intact,
                            // and PopAsync is reached only on success.
                            if (httpResponse.IsSuccessStatusCode)
                            {
                                await DisplayAlert("", "New destination is added.", "OK");
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                await DisplayAlert("Warning", "Failed to add new destination.", "OK");
                            }

                        }
                        else
                        {
                            await DisplayAlert("Warning", "Invalid number (contains letters, dashes, or special characters)", "OK");
                        }

                    }
                    else
                    {
                        await DisplayAlert("Warning", "One of the fields is empty and/or invalid input (phone number needs 10 digits).", "OK");
                    }
                }
                else if (actionType == "email")
                {
                    if (!string.IsNullOrEmpty(DisplayNameEntryEmail.Text) && !string.IsNullOrEmpty(EmailEntry.Text))
                    {
                        if (ValidateEmail(EmailEntry.Text))
                        {                 

                            // The email address is sent both as PhoneNumber and as EmailDomain.
                            var httpResponse = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + Uri.EscapeDataString(clientID ?? "") + "&DisplayName=" + Uri.EscapeDataString(DisplayNameEntryEmail.Text) + "&PhoneNumber=" + Uri.EscapeDataString(EmailEntry.Text) + "&EmailDomain="+Uri.EscapeDataString(EmailEntry.Text)+"&actionType=email");
                            if (httpResponse.IsSuccessStatusCode) 
                            {
                                await DisplayAlert("", "New destination is added.", "OK");
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                await DisplayAlert("Warning", "Failed to add new destination.", "OK");
                            }


                        }
                        else
                        {
                            await DisplayAlert("Warning", "Invalid email address. Please try again.", "OK");
                        }
                    

                    }
                    else
                    {
                        await DisplayAlert("Warning", "One of the fields is empty.", "OK");
                    }
                }

                else
                {
                    // Same ten-digit rule as the text branch, but without a carrier requirement.
                    if (!string.IsNullOrEmpty(PhoneNumberEntryVoice.Text) && PhoneNumberEntryVoice.Text.Length == 10 && !string.IsNullOrEmpty(DisplayNameEntryVoice.Text))
                    {

                        if (IsVoiceNumberDigits(PhoneNumberEntryVoice.Text))
                        {                   


                            // Voice destinations have no gateway, so the literal "NoDomain" is
                            // sent as EmailDomain.
                            var httpResponse = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + Uri.EscapeDataString(clientID ?? "") + "&DisplayName=" + Uri.EscapeDataString(DisplayNameEntryVoice.Text) + "&PhoneNumber=" + Uri.EscapeDataString(PhoneNumberEntryVoice.Text) + "&EmailDomain=NoDomain&actionType=voice");
                            if (httpResponse.IsSuccessStatusCode)
                            {
                                await DisplayAlert("", "New destination is added.", "OK");
                                await Navigation.PopAsync();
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
        }
        catch (Exception ex)
        {
            await DisplayAlert("OOPS", "Failed to add new destination.", "OK");
        }
        }

        private async void PhoneCarrierPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The chosen carrier's display text decides how the Provider value is encoded; an
                // exception here, such as an index of -1, ends in the catch alert.
                if (PhoneCarrierPicker.Items[PhoneCarrierPicker.SelectedIndex] == "AT&T")
                {
                    // The ampersand is written pre-encoded as %26, since a raw & would begin a new
                    // query parameter.
                    var resultHolder = await client.GetStringAsync("http://api.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=AT%26T");
                    var cds = JsonConvert.DeserializeObject<List<GetSiteModel>>(resultHolder);
                    var list = cds.ToList();

                    // Only the SiteID of the first returned item is used, here holding a gateway
                    // domain; an empty list makes First throw, and the catch then reports the
                    // error.
                    emaildomainEntry.Text = list.Select(x => x.SiteID).First();
                }
                else if (PhoneCarrierPicker.Items[PhoneCarrierPicker.SelectedIndex] == "Rogers AT&T Wireless")
                {
                    // Only the ampersand is pre-encoded; the spaces are left as they are in the
                    // string passed to GetStringAsync.
                    var final = "Rogers AT%26T Wireless";
                    var resultHolder = await client.GetStringAsync("http://api.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + final);
                    var cds = JsonConvert.DeserializeObject<List<GetSiteModel>>(resultHolder);
                    var list = cds.ToList();

                    emaildomainEntry.Text = list.Select(x => x.SiteID).First();
                }

                else
                {
                    // All other carrier names are fully escaped with Uri.EscapeDataString.
                    var resultHolder = await client.GetStringAsync("http://api.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + Uri.EscapeDataString(PhoneCarrierPicker.Items[PhoneCarrierPicker.SelectedIndex] ?? ""));
                    var cds = JsonConvert.DeserializeObject<List<GetSiteModel>>(resultHolder);
                    var list = cds.ToList();

                    emaildomainEntry.Text = list.Select(x => x.SiteID).First();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        /// <summary>
        /// Fills the picker from the server list, with four fixed carriers added in front of it.
        /// </summary>
        public async void GetPhoneCarrierList()
        {
            try
            {
                var resultHolder = await client.GetStringAsync("http://api.example/MultipleAPIs.aspx?code=RCGetPhoneCarriers");
                var cds = JsonConvert.DeserializeObject<List<GetSiteModel>>(resultHolder);
                var list = cds.ToList();

                // In this list SiteID holds a carrier name, while the lookup at 185 reads it as a
                // gateway domain.
                GetSiteModel att = new GetSiteModel();
                GetSiteModel sprint = new GetSiteModel();
                GetSiteModel tmobile = new GetSiteModel();
                GetSiteModel verizon = new GetSiteModel();
                att.SiteID = "AT&T";
                sprint.SiteID = "Sprint";
                tmobile.SiteID = "T-Mobile";
                verizon.SiteID = "Verizon";
                // The inserts at indexes 0–3 put the fixed carriers first in this order; server
                // entries follow, and matching names are not removed.
                list.Insert(0, att);
                list.Insert(1, sprint);
                list.Insert(2, tmobile);
                list.Insert(3, verizon);


                // The picker is assigned only after the request and the inserts finish, so a
                // failed request leaves it empty and shows the alert.
                PhoneCarrierPicker.ItemsSource = list;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        /// <summary>
        /// The body is empty, so the event wired to this handler has no effect.
        /// </summary>
        private void addnewdestinationButtonEmail_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Only '0' to '9' pass, so Unicode digits and signs are rejected; an empty string returns
        /// true, but callers check for ten characters first.
        /// </summary>
        internal static bool IsTextNumberDigits(string str)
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

        /// <summary>
        /// Applies the same check as IsTextNumberDigits, here for the voice number.
        /// </summary>
        internal static bool IsVoiceNumberDigits(string str)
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

/*
 * Runs a settings and administration screen. A menu's buttons swap which stack layout is visible,
 * and the forms create clients and users, move serial numbers between clients and show a client's
 * serial numbers and counts. The constructor reads the saved login and permission level from
 * Application.Current.Properties, starts two unawaited loads (the caller's client ID and the phone
 * carrier list) and greys out menu buttons by permission. Every server exchange is an HTTP GET
 * with query parameters, and Newtonsoft.Json turns each JSON reply into a model list; most
 * requests go through the shared client field. ResellerID, filled by GetCurrentClientID, is the
 * client ID that later requests send, so handlers that run before that load completes send it
 * empty.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCPreferenceManagerPage : ContentPage
    {
        public RCPreferenceManagerPage()
        {
            InitializeComponent();
            // GetCurrentClientID and GetPhoneCarrierList are async void, so each runs until its
            // first await and the constructor carries on without waiting. ResellerID and the
            // carrier pickers are filled later, when the replies arrive, and their failures show
            // only as alerts.
            GetCurrentClientID();
            GetPhoneCarrierList();

            // Credentials exist only after a login has stored them; without the userName key both
            // fields stay empty strings. The password key is read without its own check, so it
            // must be stored whenever userName is.
            if (Application.Current.Properties.ContainsKey("userName"))
            {
                userName = Application.Current.Properties["userName"].ToString();
                password = Application.Current.Properties["password"].ToString();
            }

            // Permission levels are compared as strings first. 5000 and 5001 grey out all five
            // admin buttons, 5002 leaves only user management and adding users enabled, 5003
            // enables all five without touching their colour, and any other number below 5000
            // greys out all five. A number above 5003, such as 5004, matches no branch, so the
            // buttons keep their XAML state.
            if (Application.Current.Properties.ContainsKey("PermissionLevel"))
            {
                var UserPermissionLevel = Convert.ToString(Application.Current.Properties["PermissionLevel"]);

                if (UserPermissionLevel == "5000")
                {
                    addnewclientbutton.IsEnabled = false;
                    addnewclientbutton.TextColor = Color.Gray;
                    manageusersbutton.IsEnabled = false;
                    manageusersbutton.TextColor = Color.Gray;
                    serialtransferbutton.IsEnabled = false;
                    serialtransferbutton.TextColor = Color.Gray;
                    addnewuserbutton.IsEnabled = false;
                    addnewuserbutton.TextColor = Color.Gray;
                    viewclientsbutton.IsEnabled = false;
                    viewclientsbutton.TextColor = Color.Gray;
                    serialtransferbutton.IsEnabled = false;
                    serialtransferbutton.TextColor = Color.Gray;
                }
                else if (UserPermissionLevel == "5001")
                {
                    addnewclientbutton.IsEnabled = false;
                    addnewclientbutton.TextColor = Color.Gray;
                    manageusersbutton.IsEnabled = false;
                    manageusersbutton.TextColor = Color.Gray;
                    addnewuserbutton.IsEnabled = false;
                    addnewuserbutton.TextColor = Color.Gray;
                    viewclientsbutton.IsEnabled = false;
                    viewclientsbutton.TextColor = Color.Gray;
                    serialtransferbutton.IsEnabled = false;
                    serialtransferbutton.TextColor = Color.Gray;
                }
                else if (UserPermissionLevel == "5002")
                {
                    addnewclientbutton.IsEnabled = false;
                    addnewclientbutton.TextColor = Color.Gray;
                    viewclientsbutton.IsEnabled = false;
                    viewclientsbutton.TextColor = Color.Gray;
                    serialtransferbutton.IsEnabled = false;
                    serialtransferbutton.TextColor = Color.Gray;
                }
                else if (UserPermissionLevel == "5003")
                {
                    manageusersbutton.IsEnabled = true;
                    addnewuserbutton.IsEnabled = true;
                    serialtransferbutton.IsEnabled = true;
                    viewclientsbutton.IsEnabled = true;
                    addnewclientbutton.IsEnabled = true;
                }
                else if (Convert.ToInt32(UserPermissionLevel) < 5000)
                {
                    manageusersbutton.IsEnabled = false;
                    manageusersbutton.TextColor = Color.Gray;
                    addnewuserbutton.IsEnabled = false;
                    addnewuserbutton.TextColor = Color.Gray;
                    serialtransferbutton.IsEnabled = false;
                    serialtransferbutton.TextColor = Color.Gray;
                    viewclientsbutton.IsEnabled = false;
                    viewclientsbutton.TextColor = Color.Gray;
                    addnewclientbutton.IsEnabled = false;
                    addnewclientbutton.TextColor = Color.Gray;
                }
            }

            // is24 is static, so the switch starts from whatever the last instance of this page
            // left, and the choice lasts as long as the process runs.
            if (is24 == true)
            {
                timeformatSwitch.IsToggled = true;
            }
            else
            {
                timeformatSwitch.IsToggled = false;
            }

            // The handler is attached after the initial value is set. It writes each later toggle
            // straight back into the shared static, so any code reading is24 sees the new value at
            // once.
            timeformatSwitch.Toggled += (sender, e) =>
            {
                is24 = e.Value;
            };
        }

        /// <summary>
        /// Client ID of the logged-in user, set by GetCurrentClientID. It stays null until that
        /// request succeeds, and the serial number, add user and view clients requests reuse it as
        /// their ResellerID or ClientID.
        /// </summary>
        string ResellerID;
        /// <summary>
        /// Mirrors timeformatSwitch. Because it is static, every instance shares one value, and
        /// other classes can read it without a page reference.
        /// </summary>
        public static bool is24 = false;
        public static string sorting = "Default";

        /// <summary>
        /// One HttpClient reused by most requests on this page; GetCurrentClientID, the
        /// next-client-ID lookup and the assigned serial number lookup create their own instead.
        /// </summary>
        HttpClient client = new HttpClient();
        string userName = "";
        string password = "";

        #region For buttons

        #region "PREFERENCES" button
        void Preferencesbutton_Clicked(object sender, EventArgs e)
        {
            // The preferences panel replaces the menu; CancelButton_Clicked is the way back.
            menuStackLayout.IsVisible = false;
            preferencesStackLayout.IsVisible = true;
        }
        #endregion

        #region "MY USER INFO" button
        async void Userinfobutton_Clicked(object sender, EventArgs e)
        {
            // Passes the name read at construction; if no login was stored, the page receives an
            // empty string.
            await Navigation.PushAsync(new RCUserInfo(userName));
        }
        #endregion

        #region "CANCEL" button
        void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Hides all seven sub-panels, whichever one is open, and shows the menu, so the save
            // handlers call it to return to the menu when they finish.
            menuStackLayout.IsVisible = true;
            preferencesStackLayout.IsVisible = false;
            userInfoStackLayout.IsVisible = false;
            addnewclientStackLayout.IsVisible = false;
            serialnumberStackLayout.IsVisible = false;
            addnewuserStackLayout.IsVisible = false;
            viewclientsStackLayout.IsVisible = false;
            selectedclientsnStackLayout.IsVisible = false;
        }
        #endregion

        #region "MANAGE USER" button
        void Manageusersbutton_Clicked(object sender, EventArgs e)
        {
            // Navigates straight to a separate page instead of swapping a panel on this one.
            Navigation.PushAsync(new RCManageUsers());
        }
        #endregion

        #region "ADD NEW CLIENT" button
        async void Addnewclientbutton_Clicked(object sender, EventArgs e)
        {
            // The add-client form shows at once, then the service is asked for a client ID and the
            // form proposes that value plus one. If the reply's first ClientID is 1041,
            // clientidentry shows 1042.
            menuStackLayout.IsVisible = false;
            addnewclientStackLayout.IsVisible = true;

            try
            {
                HttpClient getnextclientid = new HttpClient();
                List<ClientIDInfo> getnextclientidlist = JsonConvert.DeserializeObject<List<ClientIDInfo>>(await getnextclientid.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGetTheNextClientIDForNewClientAdd"));
                // First throws on an empty list; the catch handles it and clientidentry keeps its
                // previous text.
                int getnextclientidresult = getnextclientidlist.Select(x => x.ClientID).ToList().First();
                clientidentry.Text = (getnextclientidresult + 1).ToString();
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        public async void GetCurrentClientID()
        {
            try
            {
                // This method runs before the constructor reaches its own credential read, so it
                // loads userName and password itself.
                if (Application.Current.Properties.ContainsKey("userName"))
                {
                    userName = Application.Current.Properties["userName"].ToString();
                    password = Application.Current.Properties["password"].ToString();

                    HttpClient getclientid = new HttpClient();
                    // The username is escaped so spaces or symbols in it can't break the query
                    // string; the reply is a list and only its first entry is used.
                    List<ClientIDInfo> GetClientIDListResult = JsonConvert.DeserializeObject<List<ClientIDInfo>>(await getclientid.GetStringAsync("http://api.monitoring.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(userName)));
                    List<ClientIDInfo> GetClientIDList = GetClientIDListResult.ToList();
                    // Index 0 on an empty reply throws and is caught below, leaving ResellerID
                    // null. The value is also stored under GlobalClientID in
                    // Application.Current.Properties, where other pages can read it.
                    ResellerID = GetClientIDList[0].ClientID.ToString();
                    Application.Current.Properties["GlobalClientID"] = ResellerID;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        async void Createnewclientbutton_Clicked(object sender, EventArgs e)
        {
            // Validates the form and checks the username against every existing username. It then
            // makes three requests in order: create the client, create its first user with the
            // Admin role, and register that user as an action destination. Each step runs only if
            // the previous one returned a success status.
            try
            {
                // The null-or-empty checks come before Length in the same || chain, so a null
                // phone entry never reaches .Length. Phone numbers need at least ten characters
                // with no upper bound: 555123456 (nine) is rejected, while a twelve-character
                // entry passes.
                if (string.IsNullOrEmpty(clientnameentry.Text) || string.IsNullOrEmpty(contactnameEntryFirstUser.Text) || string.IsNullOrEmpty(usernameEntryFirstUser.Text) || string.IsNullOrEmpty(passwordEntryFirstUser.Text) || string.IsNullOrEmpty(confirmpasswordEntryFirstUser.Text) || string.IsNullOrEmpty(emailEntryforAddFirstUser.Text) || string.IsNullOrEmpty(phonenumberEntryFirstUser.Text) || phonenumberEntryFirstUser.Text.Length < 10 || phoneCarrierPickerFirstUser.SelectedIndex == -1)
                {
                    await DisplayAlert("Warning", "One of the fields is empty and/or phone number entered is not valid.", "OK");
                }
                else if (passwordEntryFirstUser.Text != confirmpasswordEntryFirstUser.Text)
                {
                    await DisplayAlert("Warning", "Passwords don't match. Please try again.", "OK");
                }
                else if (usernameEntryFirstUser.Text.Contains(" "))
                {
                    await DisplayAlert("Warning", "Username cannot have space.", "OK");
                }
                else if (JsonConvert.DeserializeObject<List<RCUserNameListForAvaiCheckModel>>(await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCUserNameListForAvailabilityCheck")).ToList().FirstOrDefault(x => string.Equals(x.UserName, usernameEntryFirstUser.Text, StringComparison.OrdinalIgnoreCase)) == null )
                {
                    // ResellerID makes the new client belong to the logged-in user's client; if
                    // the ID load hasn't finished, it goes out as an empty value. The client ID
                    // comes from clientidentry, which the user may have edited after it was
                    // proposed.
                    var newclientidresult = await client.GetAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCSaveNewClient&ClientID=" + Uri.EscapeDataString(clientidentry.Text) + "&ClientName=" + Uri.EscapeDataString(clientnameentry.Text) + "&ResellerID=" + Uri.EscapeDataString(ResellerID ?? string.Empty));
                    if (newclientidresult.IsSuccessStatusCode)
                    {
                        // The first user is tied to the new client's ID from the form, not to
                        // ResellerID, and its role is fixed to Admin. Every value here passed the
                        // empty checks above, so none is null when escaped.
                        var addnewuserresult = await client.GetAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCAddNewUser&ContactName=" + Uri.EscapeDataString(contactnameEntryFirstUser.Text) + "&UserName=" + Uri.EscapeDataString(usernameEntryFirstUser.Text) + "&Password=" + Uri.EscapeDataString(passwordEntryFirstUser.Text) + "&Email=" + Uri.EscapeDataString(emailEntryforAddFirstUser.Text) + "&PhoneNumber=" + Uri.EscapeDataString(phonenumberEntryFirstUser.Text) + "&UserRoll=Admin" + "&ClientID=" + Uri.EscapeDataString(clientidentry.Text));
                        if (addnewuserresult.IsSuccessStatusCode)
                        {
                            // The email domain entry is not among the validated fields. It is
                            // coalesced to empty before escaping, since Uri.EscapeDataString
                            // rejects null.
                            var addnewactiondestinationresult = await client.GetAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + Uri.EscapeDataString(clientidentry.Text) + "&DisplayName=" + Uri.EscapeDataString(contactnameEntryFirstUser.Text) + "&PhoneNumber=" + Uri.EscapeDataString(phonenumberEntryFirstUser.Text) + "&EmailDomain=" + Uri.EscapeDataString(emaildomainEntryFirstUser.Text ?? string.Empty));
                            if (addnewactiondestinationresult.IsSuccessStatusCode)
                            {
                                // Full success and both partial outcomes return to the menu and
                                // clear six entries; the confirm-password, email and client-ID
                                // entries keep their text.
                                await DisplayAlert("Notification", "Successful!", "OK");
                                CancelButton_Clicked(sender, e);
                                clientnameentry.Text = string.Empty;
                                contactnameEntryFirstUser.Text = string.Empty;
                                usernameEntryFirstUser.Text = string.Empty;
                                passwordEntryFirstUser.Text = string.Empty;
                                emaildomainEntryFirstUser.Text = string.Empty;
                                phonenumberEntryFirstUser.Text = string.Empty;
                            }
                            else
                            {
                                await DisplayAlert("", "New client is added but failed to add first user to destination list. Contact Fabrikam for more info.", "OK");
                                CancelButton_Clicked(sender, e);
                                clientnameentry.Text = string.Empty;
                                contactnameEntryFirstUser.Text = string.Empty;
                                usernameEntryFirstUser.Text = string.Empty;
                                passwordEntryFirstUser.Text = string.Empty;
                                emaildomainEntryFirstUser.Text = string.Empty;
                                phonenumberEntryFirstUser.Text = string.Empty;
                            }

                        }
                        else
                        {
                            // The client request already succeeded, so the form is still cleared
                            // and the menu shown; only the user and destination steps are missing.
                            await DisplayAlert("Warning", "New client is added but failed to add first user. Contact Fabrikam for more info.", "OK");
                            CancelButton_Clicked(sender, e);
                            clientnameentry.Text = string.Empty;
                            contactnameEntryFirstUser.Text = string.Empty;
                            usernameEntryFirstUser.Text = string.Empty;
                            passwordEntryFirstUser.Text = string.Empty;
                            emaildomainEntryFirstUser.Text = string.Empty;
                            phonenumberEntryFirstUser.Text = string.Empty;
                        }
                    }
                    else
                    {
                        // Nothing was created, so the form keeps its contents for another attempt.
                        await DisplayAlert("Warning", "Failed to create new client.", "OK");                
                    }
                }
                else
                {
                    await DisplayAlert("Warning", "This username has already been taken. Please use a differen one.", "OK");
                }            
            }
            catch (Exception ex)
            {
                // Network errors, unreadable JSON and a failed username download all end here with
                // the same message, whichever step was reached; completed steps are not undone.
                await DisplayAlert("OOPS", "Failed to create new client.", "OK");
            }
        }
        #endregion

        #region "SERIAL NUMBER MANAGER" button
        async void Serialtransferbutton_Clicked(object sender, EventArgs e)
        {
            // Opening the serial number panel reloads both pickers every time. One lists the
            // clients under ResellerID; the other lists the serial numbers held by ResellerID
            // itself, which are the ones offered for transfer.
            menuStackLayout.IsVisible = false;
            serialnumberStackLayout.IsVisible = true;

            try
            {
                // ResellerID is concatenated without escaping; when it is still null, the
                // parameter goes out empty.
                var Content1 = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGetClientListToView&ResellerID=" + ResellerID);
                List<SitesByName> GetClientID = JsonConvert.DeserializeObject<List<SitesByName>>(Content1).ToList();
                listofclientidforresellerPicker.ItemsSource = GetClientID;

                var Content2 = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGetSerialNumberList&ClientID=" + ResellerID);
                List<SerialNumberListModel> GetSNList = JsonConvert.DeserializeObject<List<SerialNumberListModel>>(Content2).ToList();
                listofserialnumbertotransferPicker.ItemsSource = GetSNList;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        async void Transferserialnumberbutton_Clicked(object sender, EventArgs e)
        {
            // billingcycleplanPicker must have a selection too, though only the other two pickers'
            // values go into the request.
            if (listofserialnumbertotransferPicker.SelectedIndex == -1 || listofclientidforresellerPicker.SelectedIndex == -1 || billingcycleplanPicker.SelectedIndex == -1)
            {
                await DisplayAlert("Warning", "Please complete all the fields before submit.", "OK");
            }
            else
            {
                try
                {
                    // The target client ID is the first four characters of the picker's displayed
                    // text, so an entry reading 1023 followed by a name sends 1023. Text shorter
                    // than four characters throws, and the catch handles it. Both values are
                    // appended without escaping.
                    var transfersnresult = await client.GetAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCSaveTransferSerialNumberToDatabase&ClientID=" + listofclientidforresellerPicker.Items[listofclientidforresellerPicker.SelectedIndex].Substring(0, 4) + "&SerialNumber=" + listofserialnumbertotransferPicker.Items[listofserialnumbertotransferPicker.SelectedIndex]);
                    // Only the status code is checked; the reply body is not read.
                    if (transfersnresult.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Serial number transfer is successful.", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to transfer serial number. Please try again or contact Fabrikam.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("OOPS", "Failed to transfer serial number. Please try again or contact Fabrikam.", "OK");
                }
            }

        }
        #endregion

        #region "ADD NEW USER" button
        void Addnewuserbutton_Clicked(object sender, EventArgs e)
        {
            menuStackLayout.IsVisible = false;
            addnewuserStackLayout.IsVisible = true;
        }

        async void Button_Clicked_savenewuserbutton(object sender, EventArgs e)
        {
            // Same validation and username check as the new-client form, followed by two requests.
            // The first adds the user under ResellerID with the role chosen in userrollPicker; the
            // second adds the user as an action destination.
            try
            {
                // Unlike the new-client form, a role must be picked here.
                if (string.IsNullOrEmpty(contactnameEntry.Text) || string.IsNullOrEmpty(usernameEntry.Text) || string.IsNullOrEmpty(passwordEntry.Text) || string.IsNullOrEmpty(confirmpasswordEntry.Text) || string.IsNullOrEmpty(emailEntryforAdd.Text) || string.IsNullOrEmpty(phonenumberEntry.Text) || userrollPicker.SelectedIndex == -1 || phonenumberEntry.Text.Length < 10)
                {
                    await DisplayAlert("Warning", "One of the fields is empty and/or phone number entered is invalid.", "OK");
                }
                else if (passwordEntry.Text != confirmpasswordEntry.Text)
                {
                    await DisplayAlert("Warning", "Passwords don't match. Please try again.", "OK");
                }
                else if (usernameEntry.Text.Contains(" "))
                {
                    await DisplayAlert("Warning", "Username cannot have space.", "OK");
                }
                else if (JsonConvert.DeserializeObject<List<RCUserNameListForAvaiCheckModel>>(await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCUserNameListForAvailabilityCheck")).ToList().FirstOrDefault(x => string.Equals(x.UserName, usernameEntry.Text, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // Convert.ToString turns the picker's selected object into the role text. The
                    // user joins the logged-in user's own client, not a chosen one.
                    var newsaveuserresult = await client.GetAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCAddNewUser&ContactName=" + Uri.EscapeDataString(contactnameEntry.Text) + "&UserName=" + Uri.EscapeDataString(usernameEntry.Text) + "&Password=" + Uri.EscapeDataString(passwordEntry.Text) + "&Email=" + Uri.EscapeDataString(emailEntryforAdd.Text) + "&PhoneNumber=" + Uri.EscapeDataString(phonenumberEntry.Text) + "&UserRoll=" + Uri.EscapeDataString(Convert.ToString(userrollPicker.SelectedItem)) + "&ClientID=" + Uri.EscapeDataString(ResellerID ?? string.Empty));
                    if (newsaveuserresult.IsSuccessStatusCode)
                    {
                        // The destination uses the email domain that the carrier picker filled in;
                        // it is empty when no carrier lookup has succeeded.
                        var newactiondestinationresult = await client.GetAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCSaveNewActionDestination&ClientID=" + Uri.EscapeDataString(ResellerID ?? string.Empty) + "&DisplayName=" + Uri.EscapeDataString(contactnameEntry.Text) + "&PhoneNumber=" + Uri.EscapeDataString(phonenumberEntry.Text) + "&EmailDomain=" + Uri.EscapeDataString(emaildomainEntry.Text ?? string.Empty));
                        if (newactiondestinationresult.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Notification", "New user is added.", "OK");
                            // This path returns to the menu without clearing the entries, so they
                            // are still filled when the panel is opened again.
                            CancelButton_Clicked(sender, e);
                        }
                        else
                        {
                            // The user exists even when this second request fails, so the panel
                            // still closes.
                            await DisplayAlert("", "New user is added BUT not yet appear in the list of users that get alert action. Please go to Action and create new destination with this new username or contact Fabrikam for more info.", "OK");
                            CancelButton_Clicked(sender, e);
                        }
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to add new user.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Warning", "This username has already been taken. Please use a differen one.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Failed to add new user.", "OK");
            }
        }

        async void PhoneCarrierPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Looks up the gateway email domain for the chosen carrier and writes the reply's
            // first SiteID into emaildomainEntry, which the add-user request later sends. If
            // SelectedIndex is -1, Items[-1] throws and the catch shows the alert.
            try
            {
                // The two carrier names containing an ampersand are sent with it written as %26,
                // because a raw & would end the Provider value and start a new query parameter.
                if (phoneCarrierPicker.Items[phoneCarrierPicker.SelectedIndex] == "AT&T")
                {
                    var gettheatandtaddressresult = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=AT%26T");
                    List<GetSiteModel> gettheatandtaddresslist = JsonConvert.DeserializeObject<List<GetSiteModel>>(gettheatandtaddressresult).ToList();
                    emaildomainEntry.Text = gettheatandtaddresslist.Select(x => x.SiteID).First();
                }
                else if (phoneCarrierPicker.Items[phoneCarrierPicker.SelectedIndex] == "Rogers AT&T Wireless")
                {
                    var ratw = "Rogers AT%26T Wireless";
                    var getratwaddressresult = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + ratw);
                    List<GetSiteModel> GetratwaddressList = JsonConvert.DeserializeObject<List<GetSiteModel>>(getratwaddressresult).ToList();
                    emaildomainEntry.Text = GetratwaddressList.Select(x => x.SiteID).First();
                }
                else
                {
                    // Every other carrier name is appended as displayed, without escaping.
                    var getphonecarrieraddressresult = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + phoneCarrierPicker.Items[phoneCarrierPicker.SelectedIndex]);
                    List<GetSiteModel> getphonecarrieraddresslist = JsonConvert.DeserializeObject<List<GetSiteModel>>(getphonecarrieraddressresult).ToList();
                    emaildomainEntry.Text = getphonecarrieraddresslist.Select(x => x.SiteID).First();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        async void PhoneCarrierPickerFirstUser_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same lookup as PhoneCarrierPicker_SelectedIndexChanged, but it writes into the
            // first-user form of the new-client panel.
            try
            {
                if (phoneCarrierPickerFirstUser.Items[phoneCarrierPickerFirstUser.SelectedIndex] == "AT&T")
                {
                    var gettheatandtaddressresult = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=AT%26T");
                    List<GetSiteModel> gettheatandtaddresslist = JsonConvert.DeserializeObject<List<GetSiteModel>>(gettheatandtaddressresult).ToList();
                    emaildomainEntryFirstUser.Text = gettheatandtaddresslist.Select(x => x.SiteID).First();
                }
                else if (phoneCarrierPickerFirstUser.Items[phoneCarrierPickerFirstUser.SelectedIndex] == "Rogers AT&T Wireless")
                {
                    var ratw = "Rogers AT%26T Wireless";
                    var getratwaddressresult = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + ratw);
                    List<GetSiteModel> GetratwaddressList = JsonConvert.DeserializeObject<List<GetSiteModel>>(getratwaddressresult).ToList();
                    emaildomainEntryFirstUser.Text = GetratwaddressList.Select(x => x.SiteID).First();
                }
                else
                {
                    var getphonecarrieraddressresult = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + phoneCarrierPickerFirstUser.Items[phoneCarrierPickerFirstUser.SelectedIndex]);
                    List<GetSiteModel> getphonecarrieraddresslist = JsonConvert.DeserializeObject<List<GetSiteModel>>(getphonecarrieraddressresult).ToList();
                    emaildomainEntryFirstUser.Text = getphonecarrieraddresslist.Select(x => x.SiteID).First();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        #endregion

        #region "VIEW CLIENTS" button
        async void Viewclientsbutton_Clicked(object sender, EventArgs e)
        {
            menuStackLayout.IsVisible = false;
            viewclientsStackLayout.IsVisible = true;

            try
            {
                // The client list is fetched on every open. It and the serial number counts are
                // applied only the first time, while the picker has no ItemsSource; later opens
                // keep the earlier values.
                var Content1 = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGetClientListToView&ResellerID=" + ResellerID);
                List<SitesByName> GetClientID = JsonConvert.DeserializeObject<List<SitesByName>>(Content1).ToList();

                if (ListofAssignedClientsPicker.ItemsSource == null)
                {
                    ListofAssignedClientsPicker.ItemsSource = GetClientID;

                    // The counts come from ResellerID's own records. First on an empty reply
                    // throws, and the labels keep their previous text.
                    var ServiceCountContent = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGetSNCounts&ClientID=" + ResellerID);
                    List<RCSerialNumberCountModel> ServiceCountlist = JsonConvert.DeserializeObject<List<RCSerialNumberCountModel>>(ServiceCountContent).ToList();
                    totalsnlabel.Text = ServiceCountlist.Select(x => x.totalsn).First().ToString();
                    totalusedsnlabel.Text = ServiceCountlist.Select(x => x.totalusedsn).First().ToString();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        
        public async void GetPhoneCarrierList()
        {
            // Builds the carrier list from the service's carriers, with four fixed carriers
            // inserted ahead of them. The same list instance feeds both carrier pickers, so the
            // add-user and first-user forms show identical choices.
            try
            {
                var getphonecarrierlistresult = await client.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGetPhoneCarriers");
                List<GetSiteModel> getphonecarrierlistList = JsonConvert.DeserializeObject<List<GetSiteModel>>(getphonecarrierlistresult).ToList();
                // GetSiteModel is reused with SiteID holding a carrier's display name, the text
                // both pickers show and the lookup handlers send.
                GetSiteModel AtandtItem = new GetSiteModel();
                GetSiteModel SprintItem = new GetSiteModel();
                GetSiteModel TmobileItem = new GetSiteModel();            
                GetSiteModel VerizonItem = new GetSiteModel();
                AtandtItem.SiteID = "AT&T";
                SprintItem.SiteID = "Sprint";           
                TmobileItem.SiteID = "T-Mobile";
                VerizonItem.SiteID = "Verizon";
                // Inserting at 0 through 3 in turn keeps the fixed entries first, in this order,
                // and pushes the service's entries down; a reply of two carriers gives six items.
                getphonecarrierlistList.Insert(0, AtandtItem);
                getphonecarrierlistList.Insert(1, SprintItem);
                getphonecarrierlistList.Insert(2, TmobileItem);
                getphonecarrierlistList.Insert(3, VerizonItem);


                phoneCarrierPicker.ItemsSource = getphonecarrierlistList;
                phoneCarrierPickerFirstUser.ItemsSource = getphonecarrierlistList;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }


        async void ListofAssignedClientsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Loads the serial numbers assigned to the selected client, identified by the first
            // four characters of its displayed text, through its own HttpClient rather than the
            // shared one.
            try
            {
                HttpClient ListofAssignedSN = new HttpClient();
                var ListofAssignedSNItem = await ListofAssignedSN.GetStringAsync("http://api.monitoring.example/MultipleAPIs.aspx?code=RCGetListofAssignedSN&ClientID=" + ListofAssignedClientsPicker.Items[ListofAssignedClientsPicker.SelectedIndex].ToString().Substring(0, 4));
                List<SerialNumberListModel> ListofAssignedSNItemList = JsonConvert.DeserializeObject<List<SerialNumberListModel>>(ListofAssignedSNItem).ToList();

                // An empty reply hides the serial number section and shows the message label; a
                // non-empty reply swaps the two back.
                if (ListofAssignedSNItemList.Count < 1)
                {
                    selectedclientsnStackLayout.IsVisible = false;
                    nosnMessageLabel.IsVisible = true;
                }
                else
                {
                    assignedsnPicker.ItemsSource = ListofAssignedSNItemList;
                    selectedclientsnStackLayout.IsVisible = true;
                    nosnMessageLabel.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        void Gotonewpage_Clicked(object sender, EventArgs e)
        {
            // Pushes the new page without awaiting the navigation.
            Navigation.PushAsync(new RCNewHomePage());
        }
        #endregion

        #endregion
    }
}

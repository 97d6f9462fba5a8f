/*
 * Runs the sign-in screen. The constructor picks a greeting by the hour, restores remembered
 * credentials from Application.Current.Properties and wires the fingerprint, remember-me,
 * forgot-password, contact and sign-in controls. The sign-in button (after ValidateFields) and a
 * successful fingerprint check both call loginFunctionAction. That method sends the username and
 * password fields to a web service, parses the XML reply into App.responcedata and then fetches a
 * permission level. Credentials, permission level and the remember-me flag are written to the
 * shared properties store and saved before the main menu page replaces the app's root page, and
 * the constructor's autofill reads those same keys on the next start.
 */
using System.Net.Http;
using System.Xml.Serialization;
using Xamarin.Forms;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using RendaNix.CustomRender;

namespace RendaNix.Pages
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Mirrors the remember-me switch: it is set here from stored properties, flipped by the
        /// Toggled handler, and read after a successful login to write "true" or "false" under
        /// "rememberme".
        /// </summary>
        private bool rememberMe;

        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

            #region Background Greeting Image based on current Date and Time
            // Greeting follows the local hour: 0–11 is morning, 12–16 afternoon and 17–23 evening.
            // For example, at 14:30 Hour is 14, which fails the first test and passes the second,
            // giving "Good Afternoon" with the EveningLogo image.
            if (DateTime.Now.Hour < 12)
            {                
                this.Title = "Good Morning";
                GreetingImage.Source = "MorningLogo";
                GreetingImage.Aspect = Aspect.Fill;
            }
            else if (DateTime.Now.Hour < 17)
            {                
                this.Title = "Good Afternoon";
                GreetingImage.Source = "EveningLogo";
                GreetingImage.Aspect = Aspect.Fill;
            }
            else
            {
                this.Title = "Good Evening";
                GreetingImage.Source = "NightLogo";
                GreetingImage.Aspect = Aspect.Fill;
            }
            #endregion

            ESILogoImage.IsVisible = false;
            ESILogoImage.IsEnabled = false;
            /* this code is to Autofill username and password of 'Remember me' on device restart */
            if (Application.Current.Properties.ContainsKey("rememberme"))
            {
                if (Application.Current.Properties.ContainsKey("userName"))
                {
                    // Autofill runs only when both keys exist and the stored flag is the exact
                    // string "true", which is what loginFunctionAction writes. The "password" key
                    // is read without its own check because both login branches write it together
                    // with "userName".
                    if (Application.Current.Properties["rememberme"].ToString() == "true")
                    {
                        userNameRef.Text = Application.Current.Properties["userName"].ToString();
                        passwordRef.Text = Application.Current.Properties["password"].ToString();
                        rememberButtonRef.IsToggled = true;
                        rememberMe = true;
                    }
                }
            }

            /* Fingerprint Button */
            touchIdRef.Clicked += async (sender, e) =>
            {
                // A stored userName means an earlier login got far enough to save credentials;
                // without it the user is told to sign in by hand first.
                if (Application.Current.Properties.ContainsKey("userName"))
                {
                    // The fingerprint check is resolved through DependencyService, so each
                    // platform project has to register an implementation of TouchIdInterface.
                    bool isAuthenticated = await DependencyService.Get<TouchIdInterface>().touchIdValidation();

                    if (isAuthenticated)
                    {
                        // Runs the same login as the sign-in button, sending whatever the username
                        // and password fields currently hold, not the stored values.
                        loginFunctionAction();
                    }
                    else
                    {
                        if (Application.Current.Properties.ContainsKey("userName"))
                        {
                            // When the check returns false, focus moves to the username field for
                            // manual entry.
                            userNameRef.Focus();
                        }
                        else
                        {
                            userNameRef.Focus();
                        }
                    }
                }
                else
                {
                    await this.DisplayAlert("", "You need to login atleast once in manually", "Ok");
                    userNameRef.Focus();
                }
            };

            /* Remember Label Actions  */
            rememberButtonRef.Toggled += (sender, e) =>
            {
                // Flips the flag on each Toggled event and sets the switch to the new value, so
                // the field and the switch stay in step.
                if (rememberMe == false)
                {
                    rememberMe = true;
                    rememberButtonRef.IsToggled = true;
                }
                else
                {
                    rememberMe = false;
                    rememberButtonRef.IsToggled = false;
                }
            };

            /* Forgot Password Actions */
            var recognizerFP = new TapGestureRecognizer();
            recognizerFP.Tapped += (s, e) => {
                // Opens the forgot-password page on the current navigation stack; the push is not
                // awaited.
                Navigation.PushAsync(new ForgotPasswordPage());
            };
            ForgotPassword.GestureRecognizers.Add(recognizerFP);
            recognizerFP.NumberOfTapsRequired = 1;

            /* Contact Us Actions */
            var recognizercontactus = new TapGestureRecognizer();
            recognizercontactus.Tapped += async (s, e) =>
            {
                // DisplayActionSheet returns the text of the chosen button, so each comparison
                // below must use exactly the same strings as the button list. Cancel, a dismissal
                // or any unmatched result does nothing.
                string action = await this.DisplayActionSheet("SELECT FORM OF CONTACT", "Cancel", null, "General +1 (555) 010-2000", "Sales +1 (555) 010-3000", "Email sales@company.example", "Email service@company.example", "Give Feedback");
                if (action == "General +1 (555) 010-2000")
                {
                    // Dials through the platform's tel: URI handler.
                    Device.OpenUri(new Uri("tel:5550102000"));
                }
                else if (action == "Sales +1 (555) 010-3000")
                {
                    Device.OpenUri(new Uri("tel:15550103000"));
                }
                else if (action == "Email sales@company.example")
                {
                    string to = "sales@company.example";
                    string subject = "Email To Sales Department";
                    string body = "";
                    // Opens the device mail client through a mailto: URI with a fixed subject and
                    // an empty body.
                    Device.OpenUri(new Uri(String.Format("mailto:{0}?subject={1}&body={2}", to, subject, body)));
                }
                else if (action == "Email service@company.example"  || action == "Give Feedback")
                {
                    // The feedback option reuses the service address and subject.
                    string to = "service@company.example";
                    string subject = "Email To Service Department";
                    string body = "";
                    Device.OpenUri(new Uri(String.Format("mailto:{0}?subject={1}&body={2}", to, subject, body)));
                }
            };
            RCContactUsButton.GestureRecognizers.Add(recognizercontactus);
            recognizercontactus.NumberOfTapsRequired = 1;

            /* Sign In Action */
            signInRef.Clicked += (sender, e) =>
            {
                // Login starts only when both fields are non-blank; otherwise ValidateFields shows
                // an alert.
                if (ValidateFields())
                {
                    loginFunctionAction();
                }
            };
        }

        /* About, TQ , GQ and Contact*/
        void Handle_About(object sender, System.EventArgs e) { }
        void Handle_TQ(object sender, System.EventArgs e) { }
        void Handle_GQ(object sender, System.EventArgs e) { }
        void Handle_Contact(object sender, System.EventArgs e) { }

        /* LOGIN ACTIONS */
        public async void loginFunctionAction()
        {
            // Shows the busy overlay; every exit path below hides it again before any alert or
            // page change.
            activityIndicatorLayout.IsVisible = true;

            // Both values are query parameters escaped with EscapeDataString, so characters such
            // as & or = cannot split the query; a null field becomes an empty value.
            var serviceURI = "http://api.company.example/TanksApi.aspx?Username=" + Uri.EscapeDataString(userNameRef.Text ?? string.Empty) + "&Password=" + Uri.EscapeDataString(passwordRef.Text ?? string.Empty);
            var client = new HttpClient();
            // Lets the client buffer a response of up to int.MaxValue bytes instead of the default
            // limit.
            client.MaxResponseContentBufferSize = int.MaxValue;
            var uri = new Uri(serviceURI);
            try
            {
                var response = await client.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    activityIndicatorLayout.IsVisible = false;
                    // A success status with a blank body is treated as a rejected login and falls
                    // through to the credentials alert below.
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        /* deserialize Xml string */
                        XmlSerializer ser = new XmlSerializer(typeof(NewDataSet));

                        /* de serialize API output */
                        var readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit };
                        // DTD processing is prohibited, so a reply carrying a DTD throws and is
                        // reported by the catch block; the parsed data set is kept in the static
                        // App.responcedata.
                        App.responcedata = (NewDataSet)ser.Deserialize(System.Xml.XmlReader.Create(new System.IO.StringReader(content), readerSettings));

                        // Two branches are needed because Properties.Add throws when the key
                        // already exists: an existing userName is overwritten through the indexer,
                        // while a first login adds the keys.
                        if (Application.Current.Properties.ContainsKey("userName"))
                        {
                            /* save userName and Password to properties */
                            Application.Current.Properties["userName"] = userNameRef.Text;
                            Application.Current.Properties["password"] = passwordRef.Text;

                            /* UserName and Permission level */
                            var permissionLevelJson = await client.GetStringAsync("http://api.company.example/MultipleAPIs.aspx?code=RCGetTaskNumber&UserName=" + Uri.EscapeDataString(userNameRef.Text ?? string.Empty));
                            var RCTask = JsonConvert.DeserializeObject<List<TaskNumberInfo>>(permissionLevelJson);

                            var newRCTask = RCTask.ToList();
                            // Permission level is the first TaskNumber in the returned JSON list,
                            // as a string. For example, a list with task numbers 3 then 5 stores
                            // "3". An empty list makes First throw, which ends in the catch alert.
                            string permissionLevel = newRCTask.Select(x => x.TaskNumber).First().ToString();

                            // PermissionLevel can exist independently of userName, so its presence
                            // is checked on its own before choosing the indexer or Add.
                            if (Application.Current.Properties.ContainsKey("PermissionLevel"))
                            {
                                Application.Current.Properties["PermissionLevel"] = permissionLevel;
                            }
                            else
                            {

                                Application.Current.Properties.Add("PermissionLevel", permissionLevel);
                            }
                        }
                        else
                        {
                            /* save userName and Password to properties */
                            Application.Current.Properties.Add("userName", userNameRef.Text);
                            Application.Current.Properties.Add("password", passwordRef.Text);

                            var permissionLevelJson = await client.GetStringAsync("http://api.company.example/MultipleAPIs.aspx?code=RCGetTaskNumber&UserName=" + Uri.EscapeDataString(userNameRef.Text ?? string.Empty));
                            var RCTask = JsonConvert.DeserializeObject<List<TaskNumberInfo>>(permissionLevelJson);

                            var newRCTask = RCTask.ToList();
                            string permissionLevel = newRCTask.Select(x => x.TaskNumber).First().ToString();

                            if (Application.Current.Properties.ContainsKey("PermissionLevel"))
                            {
                                Application.Current.Properties["PermissionLevel"] = permissionLevel;
                            }
                            else
                            {
                                Application.Current.Properties.Add("PermissionLevel", permissionLevel);
                            }
                        }
                        if (rememberMe)
                        {
                            // Stored as a string to match the constructor's comparison with
                            // "true".
                            Application.Current.Properties["rememberme"] = "true";
                        }
                        else
                        {
                            Application.Current.Properties["rememberme"] = "false";
                        }
                        App.loginUserIdName = userNameRef.Text;
                        // Properties are persisted before the root page changes, so the saved
                        // credentials and flags survive a restart.
                        await Application.Current.SavePropertiesAsync();
                        // Replacing MainPage discards the login page and its navigation stack
                        // rather than pushing onto them.
                        Application.Current.MainPage = new MainPageCS(); /* Navigate to HomePage */
                    }
                    else
                    {
                        activityIndicatorLayout.IsVisible = false;
                        await this.DisplayAlert("OOPS", "Please check credentials OR this user account is disabled.", "OK");
                    }
                }
                else
                {
                    activityIndicatorLayout.IsVisible = false;
                    await this.DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                }
            }
            catch (Exception resex)
            {
                activityIndicatorLayout.IsVisible = false;
                // Any failure in the request, the XML parse or the permission lookup lands here
                // and shows the exception's full text.
                await this.DisplayAlert("OOPS", resex.ToString(), "OK");
            }
        }

        /* LOGIN VALIDATION */
        public bool ValidateFields()
        {
            // Checks the username before the password and stops at the first blank one, so only
            // one alert appears.
            bool validate = true;
            if (string.IsNullOrWhiteSpace(userNameRef.Text))
            {
                validate = false;
                // The alert is not awaited, so the method returns false at once while the alert is
                // still showing.
                this.DisplayAlert("RendaNix", "Please Enter Username", "OK");
            }
            else if (string.IsNullOrWhiteSpace(passwordRef.Text))
            {
                validate = false;
                this.DisplayAlert("RendaNix", "Please Enter Password", "OK");
            }
            return validate;
        }
    }
}

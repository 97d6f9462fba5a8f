/*
 * Drives a four-step password reset on one page by switching which of four stacked layouts is
 * visible. The steps are: look up a username, choose whether the reset code goes to the email or
 * the phone (with a carrier for phone), enter the code, then set a new password. Every step sends
 * a GET to the same login endpoint with a different RequestCode plus the username typed in the
 * first step, so that entry is shared state read by all later steps. Each request creates its own
 * HttpClient and shows activityIndicatorLayout while waiting. Replies with a body are read as XML,
 * and their contact fields or ResponseCode decide whether the next layout appears.
 */
using RendaNix.CustomRender;
using RendaNix.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using System.IO;
using Newtonsoft.Json;
using System.Xml.Serialization;



namespace RendaNix.Pages
{
    public partial class ForgotPasswordPage : ContentPage
    {
        /// <summary>
        /// All handlers are wired here, and nothing else runs until the user acts. The navigation
        /// bar back button is hidden; within this page, CloseRef and a successful password change
        /// are the paths that pop it.
        /// </summary>
        public ForgotPasswordPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            Title = "Password Reset";


            // Runs when the user picks a contact entry. An entry containing "@" is taken as the
            // email address and hides the carrier picker. Any other entry is taken as the phone
            // number, so the carrier picker is shown and filled by getCarriersList.
            EmailPhPicker.SelectedIndexChanged += (sender, e) =>
            {
                EmailPhPicker.Unfocus();

                var emailPhPickerSelectedStr = EmailPhPicker.Items[EmailPhPicker.SelectedIndex];



                // The visibility change and the carrier request are queued on the main thread
                // because they touch UI elements. getCarriersList is async void and is not
                // awaited, so this callback returns before the list arrives.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (emailPhPickerSelectedStr.Contains("@"))
                    {
                        CarrierName.IsVisible = false;
                    }
                    else
                    {
                        CarrierName.IsVisible = true;
                        getCarriersList();
                        
                    }
                });
            };

            //Email Selection
            SubmitRef.Clicked += async (sender, e) =>
            {
                // Only null is rejected here; an empty string still goes to the server.
                if (userNameRef1.Text != null)
                {
                    //Show Activity Indicator
                    activityIndicatorLayout.IsVisible = true;

                    HttpClient client = new HttpClient();
                    client.MaxResponseContentBufferSize = int.MaxValue;
                    // RequestCode=20 looks up the user. The username is escaped, so a space or "&"
                    // stays inside the parameter value instead of breaking the query.
                    var uri = new Uri("http://pogo.rendanix.example/LoginAPI.aspx?RequestCode=20" + "&username=" + Uri.EscapeDataString(userNameRef1.Text));
                    try
                    {
                        // The indicator stays visible until one of the branches below hides it.
                        HttpResponseMessage response = await client.GetAsync(uri);
                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            //Hide Activity Indicator
                            activityIndicatorLayout.IsVisible = false;
                            // A blank body ends the step silently, with the indicator already
                            // hidden and no alert shown.
                            if (!string.IsNullOrWhiteSpace(content))
                            {
                                // The body must be XML that matches ManageUsersResponceModel; any
                                // other shape throws and lands in the catch below.
                                ManageUsersResponceModel userResult = (ManageUsersResponceModel)new XmlSerializer(typeof(ManageUsersResponceModel)).Deserialize(new StringReader(content));

                                // Both contact fields must be non-empty to continue, since the
                                // next step offers each one as a choice.
                                if (userResult!=null && !string.IsNullOrEmpty(userResult.Contact.ContactCellPhoneNumber) && !string.IsNullOrEmpty(userResult.Contact.ContactEMail))
                                {
                                    secondstack.IsVisible = true;
                                    firststack.IsVisible = false;
                                    // Order matters: SubmitRef1 treats picker index 0 as the email
                                    // and index 1 as the phone number. That matches the "@" test
                                    // in the picker handler only while these two items stay in
                                    // this order.
                                    EmailPhPicker.Items.Add(userResult.Contact.ContactEMail);
                                    EmailPhPicker.Items.Add(userResult.Contact.ContactCellPhoneNumber);
                                }
                                else
                                {
                                    await DisplayAlert("OOPS", "Please Contact RendaNix Support", "OK");
                                }
                                
                            }
                        }
                        else
                        {
                            activityIndicatorLayout.IsVisible = false;
                            await DisplayAlert("OOPS", "Unsuccessful, Please Try again", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        activityIndicatorLayout.IsVisible = false;
                        // ex.ToString() puts the full exception text, including type and stack
                        // trace, into the alert.
                        await DisplayAlert("OOPS", ex.ToString(), "OK");
                    }
                }
                else
                {
                    await DisplayAlert("OOPS", "Please Check Username", "OK");
                }
            };

            SubmitRef1.Clicked += async (sender, e) =>
            {

                // Index 0, the email added first, sends RequestCode=21 with only the username. The
                // address itself is not sent; the request carries just the username.
                if (EmailPhPicker.SelectedIndex == 0)
                {
                    var uri = new Uri("http://pogo.rendanix.example/LoginAPI.aspx?RequestCode=21" + "&username=" + Uri.EscapeDataString(userNameRef1.Text));
                    try
                    {

                        //Show Activity Indicator

                        activityIndicatorLayout.IsVisible = true;
                        HttpClient client = new HttpClient();
                        client.MaxResponseContentBufferSize = int.MaxValue;
                        HttpResponseMessage response = await client.GetAsync(uri);

                        // A success status alone advances to code entry; the response body is not
                        // read.
                        if (response.IsSuccessStatusCode)
                        {
                            //Hide ActivityIndicator
                            activityIndicatorLayout.IsVisible = false;
                            secondstack.IsVisible = false;
                            thirdstack.IsVisible = true;
                        }
                        else
                        {
                            activityIndicatorLayout.IsVisible = false;
                            await DisplayAlert("OOPS", "Unsuccessful, Please Try again", "OK");
                        }


                    }
                    catch (Exception ex)
                    {
                        activityIndicatorLayout.IsVisible = false;
                        await DisplayAlert("OOPS", ex.ToString(), "OK");
                    }


                }
                else if (EmailPhPicker.SelectedIndex == 1 && CarrierList.SelectedItem != null)
                {
                   

                    // The phone path needs both index 1 and a chosen carrier; otherwise control
                    // falls to the alert at the end. The carrier name is not passed through
                    // Uri.EscapeDataString. Only "&" is replaced by hand, so "A&B" becomes "A%26B"
                    // rather than splitting into a new query parameter.
                    var value = CarrierList.SelectedItem.ToString();
                    value = value.Replace("&", "%26");
                    var uri = new Uri("http://pogo.rendanix.example/LoginAPI.aspx?RequestCode=22" + "&username=" + Uri.EscapeDataString(userNameRef1.Text) + "&Provider=" + value);
                  
                    try
                    {
                        //show Activity Indicator
                        activityIndicatorLayout.IsVisible = true;
                        HttpClient client = new HttpClient();
                        client.MaxResponseContentBufferSize = int.MaxValue;
                        HttpResponseMessage response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            //Hide Activity Indicator
                            activityIndicatorLayout.IsVisible = false;
                            // Same transition as the email branch: the choice layout hides and the
                            // code entry layout shows.
                            secondstack.IsVisible = false;
                            thirdstack.IsVisible = true;


                        }
                        else
                        {
                            activityIndicatorLayout.IsVisible = false;
                            await DisplayAlert("OOPS", "Unsuccessful, Please Try again", "OK");
                        }


                    }
                    catch (Exception ex)
                    {
                        activityIndicatorLayout.IsVisible = false;
                        await DisplayAlert("OOPS", ex.ToString(), "OK");
                    }

                }
                else
                {

                    // Reached when nothing is selected, or when the phone entry is selected but no
                    // carrier is chosen.
                    await DisplayAlert("OOPS", "Please Select One of the Following", "OK");
                }


            };

            SubmitRef2.Clicked += async (sender, e) =>
            {

                var pincode = PinRef1.Text;
                if (PinRef1.Text != null)
                {
                    // The entered code travels in the Password parameter with RequestCode=28.
                    // Unlike the username check earlier, an empty string is accepted and sent.
                    var uri = new Uri("http://pogo.rendanix.example/LoginAPI.aspx?RequestCode=28" + "&username=" + Uri.EscapeDataString(userNameRef1.Text) + "&Password=" + Uri.EscapeDataString(pincode));
                  
                    try
                    {
                        activityIndicatorLayout.IsVisible = true;
                        HttpClient client = new HttpClient();
                        client.MaxResponseContentBufferSize = int.MaxValue;
                        HttpResponseMessage response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            activityIndicatorLayout.IsVisible = false;
                            if (!string.IsNullOrWhiteSpace(content))
                            {
                                ManageUsersResponceModel userResult = (ManageUsersResponceModel)new XmlSerializer(typeof(ManageUsersResponceModel)).Deserialize(new StringReader(content));

                                // Only Contact.ResponseCode "29" advances to the new-password
                                // layout. Any other code, or a blank body, leaves the user on the
                                // code step with the indicator hidden and no alert.
                                if (userResult != null)
                                {
                                    if (userResult.Contact.ResponseCode == "29")
                                    {
                                        thirdstack.IsVisible = false;
                                        fourthstack.IsVisible = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            activityIndicatorLayout.IsVisible = false;
                            await DisplayAlert("OOPS", "Unsuccessful, Please Try again", "OK");
                        }


                    }
                    catch (Exception ex)
                    {
                        activityIndicatorLayout.IsVisible = false;
                        await DisplayAlert("OOPS", ex.ToString(), "OK");
                    }
                }
                else
                {
                    await DisplayAlert("oops","please enter correct code","OK");
                }


            };

            // Goes back from code entry to the email or phone choice so another code can be
            // requested. The picker keeps its items and selection.
            BackRef2.Clicked += (sender, e) =>
            {
                secondstack.IsVisible = true;
                thirdstack.IsVisible = false;

            };

            CloseRef.Clicked += (sender, e) =>
            {
                // PopAsync is not awaited, so the handler returns at once.
                Navigation.PopAsync();

            };

            SubmitRef3.Clicked += async (sender, e) =>
            {

                // Rejects a missing entry or a mismatch before any request is made; for example,
                // "abc123" against "abc124" stops here. When this test fails, both fields are
                // non-null, so the else-if below always holds.
                if (NewPasswordRef.Text == null || NewConfirmPasswordRef.Text == null || NewPasswordRef.Text != NewConfirmPasswordRef.Text)
                {
                    await DisplayAlert("OOPS", "Please Check Passwords", "OK");
                }
                else if (NewPasswordRef.Text != null && NewConfirmPasswordRef.Text != null)
                {
                    // RequestCode=30 sends the new password with the username. The reply's
                    // ResponseCode then picks the outcome: 31 means success, 20 is a generic
                    // failure, and 30 means the password rule was broken.
                    var uri = new Uri("http://pogo.rendanix.example/LoginAPI.aspx?RequestCode=30" + "&username=" + Uri.EscapeDataString(userNameRef1.Text) + "&Password=" + Uri.EscapeDataString(NewPasswordRef.Text));
                  
                    try
                    {
                        activityIndicatorLayout.IsVisible = true;
                        HttpClient client = new HttpClient();
                        client.MaxResponseContentBufferSize = int.MaxValue;
                        HttpResponseMessage response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            activityIndicatorLayout.IsVisible = false;
                            if (!string.IsNullOrWhiteSpace(content))
                            {
                                ManageUsersResponceModel userResult = (ManageUsersResponceModel)new XmlSerializer(typeof(ManageUsersResponceModel)).Deserialize(new StringReader(content));

                                if (userResult != null && userResult.Contact.ResponseCode == "31")
                                {
                                    // The pop waits until the alert is dismissed, so the user sees
                                    // the message before leaving the page.
                                    await DisplayAlert("Success", "Password Changed !!! Please Login again", "OK");
                                    await Navigation.PopAsync();
                                }
                                else if (userResult.Contact.ResponseCode == "20")
                                {

                                    await DisplayAlert("OOPS", "Unsuccessful, Please Try again", "OK");
                                }
                                else if (userResult.Contact.ResponseCode == "30")
                                {


                                    // The password rule is enforced by the server; no length or
                                    // letter-and-digit check is done locally. A reply code other
                                    // than 31, 20 or 30 shows nothing.
                                    await DisplayAlert("OOPS", "Password has to be at least 6 characters and contain both letters and digits.", "OK");
                                }
                            }
                            
                        }
                        else
                        {
                            activityIndicatorLayout.IsVisible = false;
                            await DisplayAlert("OOPS", "Unsuccessful, Please Try again", "OK");
                        }


                    }
                    catch (Exception ex)
                    {
                        activityIndicatorLayout.IsVisible = false;
                        await DisplayAlert("OOPS", ex.ToString(), "OK");
                    }

                }



            };







        }
        //List  all carriers
        public async void getCarriersList()
        {
            // Fetches carrier names with RequestCode=32 and binds them to CarrierList. Because the
            // method is async void, its exceptions can't reach the caller, so it catches them
            // itself and shows them in an alert.
            var uri = new Uri("http://pogo.rendanix.example/LoginAPI.aspx?RequestCode=32" + "&username=" + Uri.EscapeDataString(userNameRef1.Text));
           
            try
            {
                activityIndicatorLayout.IsVisible = true;
                HttpClient client = new HttpClient();
                client.MaxResponseContentBufferSize = int.MaxValue;
                HttpResponseMessage response = await client.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    activityIndicatorLayout.IsVisible = false;
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        // The body must match the CarrierListResponse XML shape; a mismatch throws
                        // into the catch below.
                        CarrierListResponse pickerItemsList = (CarrierListResponse)new XmlSerializer(typeof(CarrierListResponse)).Deserialize(new StringReader(content));
                        if (pickerItemsList != null)
                        {
                            List<string> providerNames = new List<string>();
                            // Copies only each entry's Provider string. These strings become
                            // CarrierList.SelectedItem, which SubmitRef1 sends as the Provider
                            // parameter. An empty ProviderList gives an empty picker.
                            for (int i = 0; i < pickerItemsList.ProviderList.Count; i++)
                            {
                                providerNames.Add(pickerItemsList.ProviderList[i].Provider);
                            }
                            // Setting ItemsSource replaces any earlier list, so choosing the phone
                            // entry again fetches and binds a fresh copy.
                            CarrierList.ItemsSource = providerNames;
                        }
                    }
                }
                else
                {
                    activityIndicatorLayout.IsVisible = false;
                    await DisplayAlert("OOPS", "Unsuccessful, Please Try again", "OK");
                }
            }
            catch (Exception ex)
            {
                activityIndicatorLayout.IsVisible = false;
                await DisplayAlert("OOPS", ex.ToString(), "OK");
            }
        }







    }

}

/*
 * Edits one contact action's display name and its single communication value. The constructor
 * fills the fields and reveals one input section, checking address first, then fax, then phone.
 * The update button builds a GET request with request code 12 and a CommType chosen in its own
 * order: phone, address, fax. It escapes the credentials and every entered value, then treats any
 * XML reply that parses as success and returns to the navigation root.
 */
using System;
using System.Net.Http;
using System.Xml.Serialization;
using Xamarin.Forms;
using RendaNix.CustomRender;

namespace RendaNix.Pages
{
    public partial class UserActionEditPage : ContentPage
	{
        public UserActionEditPage (UserActions userActionInfo)
		{
			InitializeComponent ();
			this.Title = "Edit Action";

            //display name
            displayNameRef.Text = userActionInfo.DisplayName;
            //email
            addressRef.Text = userActionInfo.Address;
            //phone
            phoneNumRef.Text = userActionInfo.PhoneNumber;

            // Only the first available field's section is revealed. For example, a record with
            // both an address and a phone number shows only the email section.
            if (userActionInfo.Address != "Not Available")
            {
                EmailLabel.IsVisible = true;
                EmailFrame.IsVisible = true;
                addressRef.Text = userActionInfo.Address;
            }
            else if (userActionInfo.FaxNumber != "Not Available")
            {
                FaxLabel.IsVisible = true;
                FaxFrame.IsVisible = true;
                FaxNumRef.Text = userActionInfo.FaxNumber;
            }
            else if (userActionInfo.PhoneNumber != "Not Available")
            {
                PhoneLabel.IsVisible = true;
                PhoneFrame.IsVisible = true;
                phoneNumRef.Text = userActionInfo.PhoneNumber;
            }

            // Each tap builds a new client and request from the current text of the entry fields.
            updateButtonRef.Clicked += async (sender, e) =>
            {
                activityIndicatorLayout.IsVisible = true;
                HttpClient httpclient = new HttpClient();
                httpclient.MaxResponseContentBufferSize = int.MaxValue;

                // Both credentials must already be stored; the indexer throws if either key is
                // missing.
                string userName = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
                string password = Xamarin.Forms.Application.Current.Properties["password"].ToString();

                string url = "";

                // The branch order here differs from the visibility order above. A record with
                // both an address and a phone number is sent as Voice, using phoneNumRef's text,
                // which was filled from the record at the start.
                if(userActionInfo.PhoneNumber != "Not Available")
                {
                    url = @"http://tanks.example/ActionAPI.aspx?"
                        + "UserName=" + Uri.EscapeDataString(userName)
                        + "&Password=" + Uri.EscapeDataString(password)
                        + "&Requestcode=" + 12
                        + "&CommType=Voice"
                        + "&RecordNumber=" + userActionInfo.RecordNumber
                        + "&DisplayName=" + Uri.EscapeDataString(displayNameRef.Text ?? string.Empty)
                        + "&PhoneNumber=" + Uri.EscapeDataString(phoneNumRef.Text ?? string.Empty);
                }
                else if(userActionInfo.Address != "Not Available")
                {
                    url = @"http://tanks.example/ActionAPI.aspx?"
                        + "UserName=" + Uri.EscapeDataString(userName)
                        + "&Password=" + Uri.EscapeDataString(password)
                        + "&Requestcode=" + 12
                        + "&CommType=Email"
                        + "&RecordNumber=" + userActionInfo.RecordNumber
                        + "&DisplayName=" + Uri.EscapeDataString(displayNameRef.Text ?? string.Empty)
                        + "&Address=" + Uri.EscapeDataString(addressRef.Text ?? string.Empty);
                }
                else if(userActionInfo.FaxNumber != "Not Available")
                {
                    url = @"http://tanks.example/ActionAPI.aspx?"
                        + "UserName=" + Uri.EscapeDataString(userName)
                        + "&Password=" + Uri.EscapeDataString(password)
                        + "&Requestcode=" + 12
                        + "&CommType=Fax"
                        + "&RecordNumber=" + userActionInfo.RecordNumber
                        + "&DisplayName=" + Uri.EscapeDataString(displayNameRef.Text ?? string.Empty)
                        + "&Fax=" + Uri.EscapeDataString(FaxNumRef.Text ?? string.Empty);
                }

                Uri uri = new Uri(url);

                try
                {
                    HttpResponseMessage response = await httpclient.GetAsync(uri);
                    if (response.IsSuccessStatusCode)
                    {
                        string strData  = await response.Content.ReadAsStringAsync();

                        activityIndicatorLayout.IsVisible = false;

                        if (!string.IsNullOrWhiteSpace(strData))
                        {
                            var seializer = new XmlSerializer(typeof(ActionUsersResponceModel));
                            ActionUsersResponceModel result = (ActionUsersResponceModel)seializer
                                .Deserialize(new System.IO.StringReader(strData));
                            // Any reply that parses counts as success; an empty body hides the
                            // indicator and shows no alert.
                            if (result != null)
                            {
                                await DisplayAlert("Success", "Record Updated", "OK");
                                await Navigation.PopToRootAsync();
                            }
                        }
                    }
                    else
                    {
                        activityIndicatorLayout.IsVisible = false;
                        await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                    }
                }
                catch (Exception err)
                {
                    activityIndicatorLayout.IsVisible = false;
                    // Request and XML parsing failures are shown with the full exception text.
                    await DisplayAlert("OOPS", err.ToString(), "OK");
                }

            };
		}
	}
}

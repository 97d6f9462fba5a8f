/*
 * Fetches the signed-in user's recipient list from the action API each time the page appears and
 * lets the user show one contact type from it. The stored user name and password go out in a GET
 * query, and the XML reply is deserialized into ActionUsersResponceModel. The type picker is then
 * shown and wired so that index 0, 1 or 2 shows the email, voice or fax list and hides the picker.
 * Failures hide the loading indicator and raise an alert.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace RendaNix.Pages
{
	public partial class EditUserActionPage : ContentPage
	{
        public EditUserActionPage()
        {
            InitializeComponent();
            Title = "Edit Actions";
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetActionsUserDataAsync();
        }
        public async void GetActionsUserDataAsync()
        {
            activityIndicatorLayout.IsVisible = true;
            var client = new HttpClient();
            // Raises the response buffer limit to the maximum so a long recipient list is read
            // whole instead of failing the read.
            client.MaxResponseContentBufferSize = int.MaxValue;
            // Both keys must already be in Application.Current.Properties; the indexer throws if
            // either is missing, and this runs before the try block.
            string userName = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
            string password = Xamarin.Forms.Application.Current.Properties["password"].ToString();

            // EscapeDataString keeps characters such as & or = in the credentials from splitting
            // the query string.
            var uri = new Uri("http://api.example/ActionAPI.aspx?UserName=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password) + "&Requestcode=10");
            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    activityIndicatorLayout.IsVisible = false;
                    if (!String.IsNullOrWhiteSpace(content))
                    {
                        var serializer = new XmlSerializer(typeof(ActionUsersResponceModel));
                        var responceData = (ActionUsersResponceModel)serializer.Deserialize(new StringReader(content));
                        if (responceData != null)
                        {
                            UserActionPicker.IsVisible = true;
                            // On iOS the picker raises SelectedIndexChanged only once the user
                            // finishes choosing, not on each wheel movement.
                            UserActionRef.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
                            UserActionRef.SelectedIndexChanged += (sender, e) => {
                                if (UserActionRef.SelectedIndex == 0)
                                {
                                    UserActionPicker.IsVisible = false;
                                    ActionUserListView.ItemsSource = responceData.ActionEMail;
                                }
                                else if (UserActionRef.SelectedIndex == 1)
                                {
                                    UserActionPicker.IsVisible = false;
                                    ActionUserListView.ItemsSource = responceData.ActionVoice;
                                }
                                else if (UserActionRef.SelectedIndex == 2)
                                {
                                    UserActionPicker.IsVisible = false;
                                    ActionUserListView.ItemsSource = responceData.ActionFax;
                                }
                            };
                        }
                    }
                }
                else {
                    activityIndicatorLayout.IsVisible = false;
                    await DisplayAlert("OOPS", "No User Actions Available", "OK");
                }
            }
            catch (Exception e)
            {
                activityIndicatorLayout.IsVisible = false;
                await DisplayAlert("OOPS", e.ToString(), "OK");
            }
        }
	}
}

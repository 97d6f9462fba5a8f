/*
 * Collects a new user's name, password and role. The Save handler checks that a role is picked and
 * that the two password entries match before calling AddNewManageUser. AddNewManageUser sends the
 * current credentials from Application.Current.Properties plus the new user's values as an escaped
 * GET query. Any non-blank reply pops the page; a blank body or a failure status shows a
 * credentials alert, and an exception shows its text.
 */
using System;
using System.Net.Http;
using RendaNix.CustomRender;
using RendaNix.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    public partial class AddNewUserPage : ContentPage
    {
        public AddNewUserPage()
        {
            InitializeComponent();
            this.Title = "Add New Users";

            CancelRef.Clicked += (sender, e) =>
            {
                Navigation.PopAsync();
            };

            SaveRef.Clicked += (sender, e) =>
            {
                // The role is checked before the passwords, so only one alert shows per press.
                if(UserRoleRef.SelectedItem == null)
                {
                    DisplayAlert("OOPS", "Please Select a User Roll", "OK");
                }
                else if (passwordRef.Text != ConfirmpasswordRef.Text)
                {
                    DisplayAlert("OOPS", "Passwords Do Not Match", "OK");
                }
                else
                {
                    // AddNewManageUser is async void and isn't awaited, so the handler returns at
                    // once while the request runs.
                    AddNewManageUser();
                }
            };
        }

        public async void AddNewManageUser()
        {
            activityIndicatorLayout.IsVisible = true;
            string requestcode = "48";
            HttpClient client = new HttpClient();
            client.MaxResponseContentBufferSize = int.MaxValue;

            // Both keys must already be stored, because the indexer throws KeyNotFoundException
            // for a missing key.
            string username = Application.Current.Properties["userName"].ToString();
            string password = Application.Current.Properties["password"].ToString();
            var uri = new Uri("http://portal.example/LoginAPI.aspx?Requestcode=" + EscapeQueryValue(requestcode) + "&username=" + EscapeQueryValue(username) + "&Password=" + EscapeQueryValue(password) +"&NewUserName=" + EscapeQueryValue(userNameRef.Text) + "&Newpassword=" +EscapeQueryValue(passwordRef.Text) + "&NewUserRoll=" +EscapeQueryValue(UserRoleRef.SelectedItem?.ToString()));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    activityIndicatorLayout.IsVisible = false;

                    // The reply isn't parsed; any non-blank body counts as success.
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        activityIndicatorLayout.IsVisible = false;
                        await DisplayAlert("OOPS", "Please Check Credentials", "OK");
                    }
                }
                else
                {
                    activityIndicatorLayout.IsVisible = false;
                    await DisplayAlert("OOPS", "Please Check Credentials", "OK");
                }
            }
            catch (Exception ex)
            {
                activityIndicatorLayout.IsVisible = false;
                await DisplayAlert("OOPS", ex.ToString(), "OK");
            }
        }

        /// <summary>
        /// Null becomes an empty string before escaping, so a missing value is sent as an empty
        /// parameter.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}

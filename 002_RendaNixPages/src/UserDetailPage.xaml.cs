/*
 * Shows one user read-only and offers edit, tank access, site ping and delete. The constructor
 * binds the given UserList to userDetailView, disables its fields and wires each button to push
 * the matching page. Delete refuses the Admin role, asks for confirmation, then sends request code
 * 46 with the stored login. On a non-empty reply it starts a reload through request code 40 and
 * pops the page. OnAppearing rebinds the same object so the fields show changes made on the edit
 * page.
 */
using System;
using System.Net.Http;
using System.Xml.Serialization;
using RendaNix.CustomRender;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDetailPage : ContentPage
    {
        public UserDetailPage(UserList selectedUser)
        {
            InitializeComponent();
            userDetailView.BindingContext = selectedUser;
            // Fields are disabled so this page only displays data; changes happen on
            // EditManageUserPage.
            contactNameRef.IsEnabled = false;
            userNameRef.IsEnabled = false;
            cellRef.IsEnabled = false;
            contactEmailRef.IsEnabled = false;
            userRollRef.IsEnabled = false;

            editRef.Clicked += (sender, e) =>
            {
                Navigation.PushAsync(new Pages.EditManageUserPage(selectedUser));
            };

            accessRef.Clicked += (sender, e) =>
            {
                Navigation.PushAsync(new Pages.UserTankAccess(selectedUser));
            };

            userPingSiteRef.Clicked += (sender, e) =>
            {
                Navigation.PushAsync(new Pages.UserSitePing(selectedUser.UserName));
            };

            deleteRef.Clicked += async (sender, e) => 
            {
                // The Admin role is rejected here before any request is sent.
                if (selectedUser.UserRoll == "Admin")
                {
                    await DisplayAlert("WARNING", "Admin cannot be deleted. Please contact RendaNix customer support at (555) 010-0100.", "OK");
                    return;
                }
                else
                {
                    // The user's contact name is shown as the dialog's message.
                    var Confirm = await DisplayAlert("Do you want to delete this user?", selectedUser.ContactName, "OK", "Cancel");
                    if (Confirm)
                    {
                        DeleteManageUserData(selectedUser);
                    }
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Setting the context to null and back makes every binding read the object again, e.g.
            // after EditManageUserPage changed its properties.
            var shown = userDetailView.BindingContext;
            userDetailView.BindingContext = null;
            userDetailView.BindingContext = shown;
        }

        public async void DeleteManageUserData(UserList deleteUserData) {
            // activity indicator 
            activityIndicatorLayout.IsVisible = true;

            HttpClient userHttpClient = new HttpClient();
            userHttpClient.MaxResponseContentBufferSize = int.MaxValue;

            // The credentials are read before the try block; the indexer throws if either key was
            // never stored.
            var userName = Application.Current.Properties["userName"].ToString();
            var password = Application.Current.Properties["password"].ToString();
            // The ?? string.Empty keeps null user fields out of EscapeDataString, which throws on
            // null.
            var userInfoDataURL = new Uri("http://portal.example/LoginAPI.aspx?Requestcode=46&username="+Uri.EscapeDataString(userName)+"&Password="+Uri.EscapeDataString(password)+"&LoginName="+Uri.EscapeDataString(deleteUserData.UserName ?? string.Empty)+"&UserRoll="+Uri.EscapeDataString(deleteUserData.UserRoll ?? string.Empty));
            try
            {
                HttpResponseMessage response = await userHttpClient.GetAsync(userInfoDataURL);
                // A failed status and an empty body both produce the same credentials message.
                if (response.IsSuccessStatusCode)
                {
                    var responseText = await response.Content.ReadAsStringAsync();
                    activityIndicatorLayout.IsVisible = false;
                    if (!string.IsNullOrWhiteSpace(responseText))
                    {
                        XmlSerializer userSerializer = new XmlSerializer(typeof(ManageUsersResponceModel));
                        // The parsed reply is not used beyond this point, but malformed XML throws
                        // into the catch.
                        var userResponceObject = (ManageUsersResponceModel)userSerializer.Deserialize(new System.IO.StringReader(responseText));
                        // GetManageUserData is async void and is not awaited, so the page pops
                        // while that reload is still running.
                        GetManageUserData();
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
            catch(Exception ex)
            {
                activityIndicatorLayout.IsVisible = false;
                // The full exception text is shown to the user.
                await DisplayAlert("OOPS", ex.ToString(), "OK");
            }
        }

        public async void GetManageUserData()
        {
            // activity indicator 
            activityIndicatorLayout.IsVisible = true;

            HttpClient userHttpClient = new HttpClient();
            userHttpClient.MaxResponseContentBufferSize = int.MaxValue;

            var userName = Application.Current.Properties["userName"].ToString();
            var password = Application.Current.Properties["password"].ToString();
            var userInfoDataURL = new Uri("http://portal.example/LoginAPI.aspx?Requestcode=40&username="+Uri.EscapeDataString(userName)+"&Password="+Uri.EscapeDataString(password));
            try
            {

                HttpResponseMessage response = await userHttpClient.GetAsync(userInfoDataURL);
                if (response.IsSuccessStatusCode)
                {
                    var reponse = await response.Content.ReadAsStringAsync();
                    // hidden indicator
                    activityIndicatorLayout.IsVisible = false;
                    if (!string.IsNullOrWhiteSpace(reponse))
                    {
                        XmlSerializer userSerializer = new XmlSerializer(typeof(ManageUsersResponceModel));
                        var userResponceObject = (ManageUsersResponceModel)userSerializer.Deserialize(new System.IO.StringReader(reponse));
                        if (userResponceObject != null)
                        {
                            // Replaces the bound user with the response's UserList.
                            userDetailView.BindingContext = userResponceObject.UserList;
                        }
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
            catch(Exception ex)
            {
                activityIndicatorLayout.IsVisible = false;
                await DisplayAlert("OOPS", ex.ToString(), "OK");
            }
        }
    }
}

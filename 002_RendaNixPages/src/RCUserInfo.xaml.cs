/*
 * Shows one user's account record, fetched from a web API by user name, in entry fields and two
 * pickers, and lets the viewer save edits or delete the account. The constructor stores the name,
 * builds the UI and starts the load without awaiting it. It disables delete when the page shows
 * the signed-in user, and it locks the role picker for permission levels 5000 and 5001. The
 * contact ID that the load keeps in the user name entry's ClassId is what save and delete send
 * back. Both actions pop the page once the server reports success.
 */
using RendaNix.Pages;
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
    public partial class RCUserInfo : ContentPage
    {
        /// <summary>
        /// One client instance is shared by the load, save and delete requests.
        /// </summary>
        HttpClient client = new HttpClient();
        string userName = "";
        public RCUserInfo(string usernameRef)
        {
            userName = usernameRef;
            InitializeComponent();
            // GetUserInfo is async void, so the constructor goes on before the response arrives
            // and the fields stay empty until it does.
            GetUserInfo(userName);
            if (Application.Current.Properties["userName"].ToString() == userName)
            {
                deleteuserButton.IsEnabled = false;
                deleteuserButton.TextColor = Color.White;
                deleteuserButton.BackgroundColor = Color.DarkGray;
            }

            // - - START Permission - -
            if (Application.Current.Properties.ContainsKey("PermissionLevel"))
            {
                string PermissionValue = System.Convert.ToString(Application.Current.Properties["PermissionLevel"]);
                // These are the codes that the load maps to "Basic User" and "Installer"; viewers
                // at those levels get a disabled role picker.
                if (PermissionValue == "5000" || PermissionValue == "5001")
                {
                    rollPicker.IsEnabled = false;
                    rollPicker.TextColor = Color.White;
                }
            }
            // - - END Permission - -
        }
        private void NameEntry_TextChanged1(object sender, TextChangedEventArgs e)
        {
            userinfoeditButton.IsEnabled = true;
            userinfoeditButton.TextColor = Color.White;
            userinfoeditButton.BackgroundColor = Color.FromHex("#007AFF");
        }

        /// <summary>
        /// Null becomes an empty string, and reserved characters are percent-encoded, e.g. "a
        /// b&amp;c" becomes "a%20b%26c".
        /// </summary>
        private static string EscapeQuery(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        // - - Pull out saved User Info from Database - -
        public async void GetUserInfo(string selectedUserName)
        {
            try
            {
                // The response must be a JSON array of user records, and only its first element is
                // used below.
                var users = JsonConvert.DeserializeObject<List<RCUserInfoModel>>(await client.GetStringAsync("http://api.example/MultipleAPIs.aspx?code=RCGetUserInfo&UserName=" + EscapeQuery(selectedUserName)));
                var userList = users.ToList();

                // First() throws on an empty list, so an unknown user ends in the catch block's
                // alert.
                nameEntry.Text = userList.Select(x => (x.ContactName)).First();
                usernameEntry.Text = userList.Select(x => (x.UserName)).First();
                // The contact ID is kept in ClassId so that save and delete can send it later.
                usernameEntry.ClassId = userList.Select(x => (x.ContactID)).First().ToString();
                passwordEntry.Text = userList.Select(x => (x.UserPassword)).First();
                contactemailEntry.Text = userList.Select(x => (x.ContactEmail)).First();
                phonenumberEntry.Text = userList.Select(x => (x.ContactCellPhoneNumber)).First();
                // TaskNumber holds the numeric role code, which the chain below turns into picker
                // text; a code outside 5000–5003 leaves the selection unchanged.
                rollPicker.ClassId = userList.Select(x => (x.TaskNumber)).First().ToString();
                // The Active value is selected as text, so it only shows if it matches one of
                // activePicker's items.
                activePicker.SelectedItem = userList.Select(x => (x.Active)).First().ToString();

                if (rollPicker.ClassId == "5000")
                    rollPicker.SelectedItem = "Basic User";
                else if (rollPicker.ClassId == "5001")
                    rollPicker.SelectedItem = "Installer";
                else if (rollPicker.ClassId == "5002")
                    rollPicker.SelectedItem = "Admin";
                else if (rollPicker.ClassId == "5003")
                    rollPicker.SelectedItem = "Reseller";

                // - Enable "Save Change" Button -
                nameEntry.TextChanged += NameEntry_TextChanged1;
                // The handlers are attached after the fields are filled, so the assignments above
                // don't enable the save button.
                usernameEntry.TextChanged += NameEntry_TextChanged1;
                passwordEntry.TextChanged += NameEntry_TextChanged1;
                contactemailEntry.TextChanged += NameEntry_TextChanged1;
                phonenumberEntry.TextChanged += NameEntry_TextChanged1;
                rollPicker.SelectedIndexChanged += RollPicker_SelectedIndexChanged;
                activePicker.SelectedIndexChanged += RollPicker_SelectedIndexChanged;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
        /// <summary>
        /// Does the same as the text-change handler, for the two pickers.
        /// </summary>
        private void RollPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            userinfoeditButton.IsEnabled = true;
            userinfoeditButton.TextColor = Color.White;
            userinfoeditButton.BackgroundColor = Color.FromHex("#007AFF");
        }

        // - - Save information into Server DB - -
        private async void UserinfoeditButton_Clicked(object sender, EventArgs e)
        {
            string userRollValue = "";
            // Reverses the load's mapping, e.g. "Installer" gives "5001"; any other text leaves
            // the code empty.
            switch (rollPicker.SelectedItem.ToString())
            {
                case "Basic User":
                    userRollValue = "5000";
                    break;
                case "Installer":
                    userRollValue = "5001";
                    break;
                case "Admin":
                    userRollValue = "5002";
                    break;
                case "Reseller":
                    userRollValue = "5003";
                    break;
            }

            try
            {
                // Every field travels as a query parameter of one GET. The contact ID, the role
                // code and the selected Active item are appended without escaping.
                var webAPIUserSaveinfo = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCSaveUserInfoEdit&ContactName=" + EscapeQuery(nameEntry.Text) + "&Password=" + EscapeQuery(passwordEntry.Text) + "&UserName=" + EscapeQuery(usernameEntry.Text) + "&ContactEmail=" + EscapeQuery(contactemailEntry.Text) + "&PhoneNumber=" + EscapeQuery(phonenumberEntry.Text) + "&UserRoll=" + userRollValue + "&ContactID=" + usernameEntry.ClassId + "&Active=" + activePicker.Items[activePicker.SelectedIndex]);

                // A non-success status gets the warning, while network or parsing exceptions go to
                // the catch block instead.
                if (webAPIUserSaveinfo.IsSuccessStatusCode)
                {
                    await DisplayAlert("Notification", "User info change is saved.", "OK");
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Warning", "Failed to save change.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Failed to save change.", "OK");
            }
        }

        private async void DeleteuserButton_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true only when "Yes" is tapped.
            var deleteuser = await DisplayAlert("", "Are you sure you want to delete this user?", "Yes", "Cancel");
            if (deleteuser)
            {
                try
                {
                    // The delete is keyed only by the contact ID stored during the load.
                    var webAPIUserdelete = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCDeleteUser&ContactID=" + usernameEntry.ClassId + "");
                    if (webAPIUserdelete.IsSuccessStatusCode)
                    {
                        await DisplayAlert("", "This user is deleted.", "OK");
                        // Returns to the previous page, since this record no longer exists.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to delete.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("OOPS", "Failed to delete.", "OK");
                }
            }
        }

    }
}

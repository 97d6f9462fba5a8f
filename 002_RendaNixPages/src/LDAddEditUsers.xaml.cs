/*
 * Shows one user's name, active flag and first and last name for editing, and hides the save,
 * cancel, tank-access and permission buttons when the application properties keyed "700", "710" or
 * "720" hold the string "false". The save button starts hidden and appears once the picker or a
 * name entry changes. Saving sends the fields as query parameters of a GET request and, on
 * success, clears the form and reloads the client's user list. The client ID for that reload and
 * for the add-user page comes from a lookup by the signed-in user name stored in the "userName"
 * property. The tank-access and permission buttons push pages keyed by the edited user's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace RendaNix.Pages {
    public partial class LDAddEditUsers : ContentPage {
        /// <summary>
        /// The edited user, replaced by the constructor argument and read again by OnAppearing and
        /// the tank-access and permission handlers.
        /// </summary>
        LDUserInfo user = new LDUserInfo();
        HttpClient client = new HttpClient();
        /// <summary>
        /// Set by GetUserInfo and Handle_Clicked5 to the first ClientID returned by the lookup,
        /// converted to text.
        /// </summary>
        string clientid = "";
        List<LDUserInfo> userList = new List<LDUserInfo>();
        /// <summary>
        /// Each of the three property checks can only turn save and cancel off, so one "false"
        /// among them hides both, while tank-access and permission follow only their own key. The
        /// keys must exist in Application.Current.Properties, because the indexer throws on a
        /// missing key.
        /// </summary>
        public LDAddEditUsers (LDUserInfo userref) {
            user = userref;
            InitializeComponent ();
            if (Application.Current.Properties["700"].ToString() == "false") {
                saveBtn.IsEnabled = false;
                saveBtn.IsVisible = false;
                cancelBtn.IsEnabled = false;
                cancelBtn.IsVisible = false;
            }
            if (Application.Current.Properties["710"].ToString() == "false") {
                tankaccessBtn.IsEnabled = false;
                tankaccessBtn.IsVisible = false;
                saveBtn.IsEnabled = false;
                saveBtn.IsVisible = false;
                cancelBtn.IsEnabled = false;
                cancelBtn.IsVisible = false;
            }
            else {
                tankaccessBtn.IsEnabled = true;
                tankaccessBtn.IsVisible = true;
            }
            if (Application.Current.Properties["720"].ToString() == "false") {
                permissionBtn.IsEnabled = false;
                permissionBtn.IsVisible = false;
                saveBtn.IsEnabled = false;
                saveBtn.IsVisible = false;
                cancelBtn.IsEnabled = false;
                cancelBtn.IsVisible = false;
            }
            else {
                permissionBtn.IsEnabled = true;
                permissionBtn.IsVisible = true;
            }
            Title = "Edit Users";
            usernameEntry.Text = user.UserName;
            activePicker.SelectedItem = user.Active.ToString();
            activePicker.SelectedItem = user.Active;
            firstnameEntry.Text = user.FirstName;
            lastnameEntry.Text = user.LastName;
            // Save is hidden here, so even a user with every permission sees no save button until
            // an edit handler reveals it.
            saveBtn.IsVisible = false;
            saveBtn.IsEnabled = false;
		}
        /// <summary>
        /// Repeats the field fill and permission gating each time the page appears, such as on
        /// return from a pushed tank-access or permission page, and hides save again until the next
        /// edit.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            usernameEntry.Text = user.UserName;
            activePicker.SelectedItem = user.Active.ToString();
            firstnameEntry.Text = user.FirstName;
            lastnameEntry.Text = user.LastName;
            saveBtn.IsEnabled = false;
            saveBtn.IsVisible = false;
            if (Application.Current.Properties["700"].ToString() == "false") {
                saveBtn.IsEnabled = false;
                saveBtn.IsVisible = false;
                cancelBtn.IsEnabled = false;
                cancelBtn.IsVisible = false;
            }
            if (Application.Current.Properties["710"].ToString() == "false") {
                tankaccessBtn.IsEnabled = false;
                tankaccessBtn.IsVisible = false;
                saveBtn.IsEnabled = false;
                saveBtn.IsVisible = false;
                cancelBtn.IsEnabled = false;
                cancelBtn.IsVisible = false;
            }
            else {
                tankaccessBtn.IsEnabled = true;
                tankaccessBtn.IsVisible = true;
            }
            if (Application.Current.Properties["720"].ToString() == "false") {
                permissionBtn.IsEnabled = false;
                permissionBtn.IsVisible = false;
                saveBtn.IsEnabled = false;
                saveBtn.IsVisible = false;
                cancelBtn.IsEnabled = false;
                cancelBtn.IsVisible = false;
            }
            else {
                permissionBtn.IsEnabled = true;
                permissionBtn.IsVisible = true;
            }
        }
        /// <summary>
        /// Runs two requests in order, because the user list call needs the client ID that the
        /// first lookup returns for the stored "userName".
        /// </summary>
        public async void GetUserInfo() {
            string currentusername = Application.Current.Properties["userName"].ToString();
            string clientresult = await client.GetStringAsync ("http://api.tankportal.example/GetClientIDAPI.aspx?Username=" + Uri.EscapeDataString (currentusername));
            List<ClientIDInfo> results = JsonConvert.DeserializeObject<List<ClientIDInfo>> (clientresult).ToList ();
            clientid = results.Select (x => x.ClientID).FirstOrDefault ().ToString ();
            string usersContent = await client.GetStringAsync ("http://api.tankportal.example/MultipleAPIs.aspx?code=GetListOfUsers&clientid=" + clientid);
            userList = JsonConvert.DeserializeObject<List<LDUserInfo>> (usersContent).ToList ();
        }
        private async void cancelBtn_Clicked (object sender, EventArgs e) {
            await Navigation.PopAsync ();
        }
        private async void saveBtn_Clicked (object sender, EventArgs e) {
            // A SelectedIndex of -1 means no active value is chosen; the username is not checked,
            // and a null one is sent as an empty string.
            if (string.IsNullOrEmpty(firstnameEntry.Text) || string.IsNullOrEmpty(lastnameEntry.Text) || activePicker.SelectedIndex == -1) {
                await DisplayAlert ("Warning", "Please complete all fields before SAVE CHANGE", "OK");
			}else {
				// Every value is URL-escaped, and the names lose only trailing whitespace, so "Ann
				// " is sent as "Ann" while leading spaces remain.
				HttpResponseMessage response = await client.GetAsync ("http://api.tankportal.example/MultipleAPIs.aspx?code=EditUserInfo&username=" + Uri.EscapeDataString (usernameEntry.Text ?? "") + "&firstname=" + Uri.EscapeDataString (firstnameEntry.Text.TrimEnd ()) + "&lastname=" + Uri.EscapeDataString (lastnameEntry.Text.TrimEnd ()) +
				"&active=" + Uri.EscapeDataString (activePicker.Items[activePicker.SelectedIndex].ToString ()));
	            if (response.IsSuccessStatusCode) {
	                await DisplayAlert("", "Successfully!", "OK");
	                // Hides the userinfoSL panel and empties the form, so pressing save again
	                // without new input stops at the completeness check above.
	                userinfoSL.IsVisible = false;
	                firstnameEntry.Text = "";
	                lastnameEntry.Text = "";
	                activePicker.SelectedIndex = 0;
	                activePicker.SelectedIndex = -1;
	                // Runs without being awaited, so this handler returns before the user list has
	                // been reloaded.
	                GetUserInfo();
	            }else {
	                await DisplayAlert("Warning", "Failed to save. Please try again.", "OK");
	            }
			}	
        }
        /// <summary>
        /// This handler and the two text handlers below only reveal save and validate nothing,
        /// which leaves all field checks to saveBtn_Clicked.
        /// </summary>
        void activePicker_SelectedIndexChanged (object sender, EventArgs e) {
            saveBtn.IsEnabled = true;
            saveBtn.IsVisible = true;
        }
        void firstnameEntry_TextChanged (object sender, TextChangedEventArgs e) {
            saveBtn.IsEnabled = true;
            saveBtn.IsVisible = true;
        }

        void lastnameEntry_TextChanged (object sender, TextChangedEventArgs e) {
            saveBtn.IsVisible = true;
            saveBtn.IsEnabled = true;
        }

        /// <summary>
        /// Repeats the client ID lookup from GetUserInfo, then opens the add-user page for that
        /// client.
        /// </summary>
        async void Handle_Clicked5 (object sender, EventArgs e) {
            string currentusername = Application.Current.Properties["userName"].ToString ();
            string clientresult = await client.GetStringAsync ("http://api.tankportal.example/GetClientIDAPI.aspx?Username=" + Uri.EscapeDataString (currentusername));
            List<ClientIDInfo> results = JsonConvert.DeserializeObject<List<ClientIDInfo>> (clientresult).ToList ();
            clientid = results.Select (x => x.ClientID).FirstOrDefault ().ToString ();
            await Navigation.PushAsync (new LDAddNewUser(clientid));
        }

        /// <summary>
        /// This handler and permissionBtn_Clicked pass the edited user's name, not the signed-in
        /// user's.
        /// </summary>
        async void tankaccessBtn_Clicked (object sender, EventArgs e) {
            await Navigation.PushAsync (new LDManageTankAccess (user.UserName));
        }

        async void permissionBtn_Clicked (object sender, EventArgs e) {
            await Navigation.PushAsync (new LDManageUserPermission (user.UserName));
        }
    }
}

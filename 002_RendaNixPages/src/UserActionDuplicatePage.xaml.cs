/*
 * Copies one contact action's communication setting to another contact's record. The constructor
 * fills a picker with the other actions and works out the source's communication type from which
 * of its address, phone and fax are "Not Available". Picking a target works out the target's type
 * by the same rule. Submit sends both types and record numbers in a GET request that carries the
 * stored credentials. The code then parses the XML reply and returns to the navigation root.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Collections.Generic;
using Xamarin.Forms;
using RendaNix.CustomRender;

namespace RendaNix.Pages
{
    public partial class UserActionDuplicatePage : ContentPage
	{
        /// <summary>
        /// The action being copied from; set once in the constructor.
        /// </summary>
        public UserActions SelectedUser;
        /// <summary>
        /// Set by the picker handler; stays null until a target is chosen, and submit checks for
        /// that.
        /// </summary>
        public UserActions SelectedToUser;

        public UserActionDuplicatePage (UserActions selectedUser,List<UserActions> userActionsList)
		{
			InitializeComponent ();
            this.Title = "Duplicate";
			SelectedUser = selectedUser;

            List<UserActions> tempUserList = new List<UserActions>();

            // Every entry with the source's RecordNumber is left out, so the source cannot be
            // chosen as its own target.
            for(int i = 0; i < userActionsList.Count; i++)
            {
                if(selectedUser.RecordNumber != userActionsList[i].RecordNumber)
                {
                    tempUserList.Add(userActionsList[i]);
                }
            }

            displayNameRef.Text = selectedUser.DisplayName;

            // Only a record with exactly one available field gets a type: address only gives
            // Email, phone only gives Voice, fax only gives Fax. Otherwise CommTypeRef keeps
            // whatever text it already had.
            if(selectedUser.PhoneNumber == "Not Available" && selectedUser.FaxNumber == "Not Available")
            {
                CommTypeRef.Text = "Email";
            }
            else if(selectedUser.Address == "Not Available" && selectedUser.FaxNumber == "Not Available")
            {
                CommTypeRef.Text = "Voice";
            }
            else if(selectedUser.Address == "Not Available" && selectedUser.PhoneNumber == "Not Available")
            {
                CommTypeRef.Text = "Fax";
            }

            CopyTOref.ItemsSource = tempUserList;

            CopyTOref.SelectedIndexChanged += (sender, e) => 
            {
                Picker picker = (Picker)sender;
                int selectedIndex = CopyTOref.SelectedIndex;

                // SelectedIndex is -1 when the picker has no selection, so there is no item to
                // read.
                if(CopyTOref.SelectedIndex != -1)
                {
                    UserActions selectedObj = (UserActions)picker.ItemsSource[selectedIndex];

                    SelectedToUser = selectedObj;

                    // Same mapping as for the source, with the checks in a different order. A
                    // target with more than one available field leaves CommToRef unchanged.
                    if(SelectedToUser.FaxNumber == "Not Available" && SelectedToUser.PhoneNumber == "Not Available" )
                    {
                        CommToRef.Text = "Email";
                    }
                    else if(SelectedToUser.Address == "Not Available" && SelectedToUser.PhoneNumber == "Not Available")
                    {
                        CommToRef.Text = "Fax";
                    }
                    else if(SelectedToUser.FaxNumber == "Not Available" && SelectedToUser.Address == "Not Available")
                    {
                        CommToRef.Text = "Voice";
                    }
                }
			};

            SubmitRef.Clicked += async (sender, e) => 
            {
                await UserDuplicateActionAsync();
            };
		}


        async Task UserDuplicateActionAsync()
        {
            if (SelectedToUser == null)
            {
                // Submit stops here until a target has been picked.
                await DisplayAlert("Warning", "Please select a contact to copy to.", "OK");
                return;
            }

            activityIndicatorLayout.IsVisible = true;

            HttpClient httpclient = new HttpClient();
            httpclient.MaxResponseContentBufferSize = int.MaxValue;

            // Both credentials must already be in Application properties; the indexer throws if
            // either key is missing.
            string userName = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
            string password = Xamarin.Forms.Application.Current.Properties["password"].ToString();

            // Only the credentials are escaped. The communication types come straight from the
            // label texts, and the record numbers are added as they are.
            var url = @"http://tanks.example/ActionAPI.aspx?"
                                      + "UserName=" + Uri.EscapeDataString(userName)
                                      + "&Password=" + Uri.EscapeDataString(password)
                                      + "&Requestcode=" + 14
                                      + "&CommTypeFrom=" + CommTypeRef.Text
                                      + "&CopyFrom=" + SelectedUser.RecordNumber
                                      + "&CommTypeTo=" + CommToRef.Text
                                      + "&CopyTo=" + SelectedToUser.RecordNumber;


            Uri uri = new Uri(url);

            try
            {
                HttpResponseMessage response = await httpclient.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    string strData = await response.Content.ReadAsStringAsync();

                    activityIndicatorLayout.IsVisible = false;

                    if (!string.IsNullOrWhiteSpace(strData))
                    {
                        var seializer = new XmlSerializer(typeof(ActionUsersResponceModel));
                        ActionUsersResponceModel result = (ActionUsersResponceModel)seializer
                            .Deserialize(new StringReader(strData));
                        // Any reply that parses counts as success; its contents are not inspected.
                        // An empty body hides the indicator and shows no alert.
                        if (result != null)
                        {
                            await DisplayAlert("Success", "Record Updated", "OK");
                            // Returns to the navigation root, not just the previous page.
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
                await DisplayAlert("OOPS", err.ToString(), "OK");
            }
        }
    }
}

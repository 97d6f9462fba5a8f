/*
 * Lists every recipient of the signed-in user as one flat list and lets a row be edited,
 * duplicated or deleted through menu items. GetActionsUserDataAsync fetches the XML recipient list
 * and turns each email, fax and voice entry into a UserActions whose two other contact fields hold
 * the text "Not Available". It stores the result in userListItems and binds it to the list view.
 * DeleteUserActionAsync relies on that marker to tell which contact type a row is, sends the
 * delete request and then reloads the list. Edit and duplicate push other pages with the chosen
 * row, and duplicate also receives userListItems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace RendaNix.Pages
{
    public partial class UserActionList : ContentPage
    {
        /// <summary>
        /// Filled by GetActionsUserDataAsync and replaced on each reload; it stays null until the
        /// first successful fetch, and DuplicateUserAction passes it on as it stands.
        /// </summary>
        public List<UserActions> userListItems;
        /// <summary>
        /// Holds the row last selected in the list view.
        /// </summary>
        public UserActions userAction;

        public UserActionList()
        {

            InitializeComponent();
            Title = "Manage Contacts";
            ActionUserListView.ItemSelected += (sender, e) =>
            {
                // ItemSelected also fires with a null item when the selection is cleared;
                // returning here keeps the last selected row.
                if (((ListView)sender).SelectedItem == null)
                {
                    return;
                }
                userAction = e.SelectedItem as UserActions;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads on every appearance, so changes made on the pushed edit or duplicate pages
            // show up after navigating back.
            GetActionsUserDataAsync();
        }

        public void EditUserAction(object sender, EventArgs e)
        {
            // The sender is the row's context MenuItem, and its CommandParameter carries that
            // row's UserActions; the as cast yields null if it holds anything else.
            var menuItem = ((MenuItem)sender);
            var EditData = menuItem.CommandParameter as UserActions;
            Navigation.PushAsync(new UserActionEditPage(EditData));
        }
        public void DeleteUserAction(object sender, EventArgs e)
        {
            var menuItem = ((MenuItem)sender);
            var DeleteDAta = menuItem.CommandParameter as UserActions;
            // Started without awaiting; the async method updates the indicator and the list on its
            // own.
            DeleteUserActionAsync(DeleteDAta);
        }
        public void DuplicateUserAction(object sender, EventArgs e)
        {
            var menuItem = ((MenuItem)sender);
            var DuplicateData = menuItem.CommandParameter as UserActions;
            // The duplicate page gets the whole current list along with the chosen row.
            Navigation.PushAsync(new UserActionDuplicatePage(DuplicateData, this.userListItems));
        }
        public async void DeleteUserActionAsync(UserActions deleteUser)
        {
            activityIndicatorLayout.IsVisible = true; 
            var client = new HttpClient();
            client.MaxResponseContentBufferSize = int.MaxValue;
            string userName = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
            string password = Xamarin.Forms.Application.Current.Properties["password"].ToString();
            // The request type depends on which one of the three contact fields differs from "Not
            // Available". For example, a row with PhoneNumber 5550100 and both Address and
            // FaxNumber set to "Not Available" takes the first branch and sends CommType=Voice
            // with its RecordNumber.
            string deleteConatct = " ";
            if (deleteUser.PhoneNumber != "Not Available" && deleteUser.Address =="Not Available" && deleteUser.FaxNumber == "Not Available")
            {
                deleteConatct = "http://api.example/ActionAPI.aspx?UserName=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password) + "&Requestcode=16&CommType=Voice&RecordNumber=" + deleteUser.RecordNumber + "";
            }
            else if (deleteUser.PhoneNumber == "Not Available" && deleteUser.FaxNumber == "Not Available" && deleteUser.Address != "Not Available")
            {
                deleteConatct = "http://api.example/ActionAPI.aspx?UserName=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password) + "&Requestcode=16&CommType=Email&RecordNumber=" + deleteUser.RecordNumber + "";
            }
            else if ((deleteUser.Address == "Not Available" && deleteUser.PhoneNumber == "Not Available" && deleteUser.FaxNumber != "Not Available"))
            {
                deleteConatct = "http://api.example/ActionAPI.aspx?UserName=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password) + "&Requestcode=16&CommType=Fax&RecordNumber=" + deleteUser.RecordNumber + "";
            }
            var uri = new Uri(deleteConatct);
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
                        var deleteResponceData = (ActionUsersResponceModel)serializer.Deserialize(new StringReader(content));
                        if (deleteResponceData != null)
                        {
                            // Once the server answers with a reply that parses, the user is told
                            // and the list is fetched again, so the removed row disappears.
                            await DisplayAlert("Title", "Record deleted", "OK");
                            GetActionsUserDataAsync();
                        }
                    }
                }
                else
                {
                    activityIndicatorLayout.IsVisible = false;
                    await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                }
            }
            catch (Exception e)
            {
                activityIndicatorLayout.IsVisible = false;
               await DisplayAlert("OOPS", e.ToString(), "OK");
            }
        }

        public async void GetActionsUserDataAsync()
        {
            activityIndicatorLayout.IsVisible = true;
            var client = new HttpClient();
            client.MaxResponseContentBufferSize = int.MaxValue;
            string userName = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
            string password = Xamarin.Forms.Application.Current.Properties["password"].ToString();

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
                            // A new list is built on every fetch rather than cleared, so any page
                            // already holding the previous list keeps seeing the old entries.
                            userListItems = new List<UserActions>();
                            //Email Section
                            for (int i = 0; i < responceData.ActionEMail.Count; i++)
                            {
                                // Each entry type fills only its own contact field and writes "Not
                                // Available" into the other two; DeleteUserActionAsync reads this
                                // pattern back to pick the CommType.
                                UserActions userActions = new UserActions();
                                userActions.Address = responceData.ActionEMail[i].Address;
                                userActions.ClientId = responceData.ActionEMail[i].ClientID;
                                // Trim strips surrounding whitespace from the name. If the
                                // DisplayName element is missing this is null, and the Trim call
                                // throws into the catch below, which shows the exception text.
                                userActions.DisplayName = responceData.ActionEMail[i].DisplayName.Trim();
                                userActions.RecordNumber = responceData.ActionEMail[i].RecordNumber;
                                userActions.PhoneNumber = "Not Available";
                                userActions.FaxNumber = "Not Available";
                                userListItems.Add(userActions);
                            }
                            //Fax Section
                            for (int i = 0; i < responceData.ActionFax.Count; i++)
                            {
                                UserActions userActions = new UserActions();
                                userActions.Address = "Not Available";
                                userActions.PhoneNumber = "Not Available";
                                userActions.ClientId = responceData.ActionFax[i].ClientID;
                                userActions.DisplayName = responceData.ActionFax[i].DisplayName.Trim();
                                userActions.RecordNumber = responceData.ActionFax[i].RecordNumber;
                                userActions.FaxNumber = responceData.ActionFax[i].FaxNumber;
                                userListItems.Add(userActions);
                            }

                            //Voice Section
                            for (int i = 0; i < responceData.ActionVoice.Count; i++)
                            {
                                UserActions userActions = new UserActions();
                                userActions.Address = "Not Available";
                                userActions.FaxNumber = "Not Available";
                                userActions.ClientId = responceData.ActionVoice[i].ClientID;
                                userActions.DisplayName = responceData.ActionVoice[i].DisplayName.Trim();
                                userActions.RecordNumber = responceData.ActionVoice[i].RecordNumber;
                                userActions.PhoneNumber = responceData.ActionVoice[i].PhoneNumber;
                                userListItems.Add(userActions);
                            }
                            // Rows appear grouped in the order built above: all email entries,
                            // then fax, then voice, with each group in reply order.
                            ActionUserListView.ItemsSource = userListItems;
                        }
                    }
                }
                else {
                    // A non-success status is reported as no actions available rather than as an
                    // error.
                    activityIndicatorLayout.IsVisible = false;
                  await  DisplayAlert("OOPS", "No User Actions Available", "OK");
                }
            }
            catch (Exception e)
            {
                // Network, parse and null errors all land here and show the full exception text in
                // an alert.
                activityIndicatorLayout.IsVisible = false;
               await DisplayAlert("OOPS", e.ToString(), "OK");
            }
        }
    }
}

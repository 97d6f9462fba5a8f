/*
 * Shows a list of user accounts fetched from a remote XML service and lets the user view, edit or
 * delete them. The constructor wires tap handlers onto an action popup and its edit and delete
 * controls, and a list-selection handler that records the chosen user and opens its detail page.
 * Each time the page appears, GetManageUserData reloads the list. Deleting sends a second request
 * and, once the reply parses, calls the same loader again. Both requests read the stored userName
 * and password from Application.Current.Properties, which must already hold them.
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
	/// <summary>
	/// One account row as returned by the service; a UserRoll equal to "Admin" blocks deletion on
	/// both delete paths.
	/// </summary>
	public class UserList
	{
		public string UserName { get; set; }
		public string ContactName { get; set; }
		public string ContactEMail { get; set; }
		public string ContactCellPhoneNumber { get; set; }
		public string UserRoll { get; set; }


	}

	public partial class ManageUsers : ContentPage
	{
		List<UserList> UserList;
        /// <summary>
        /// Set only by the ItemSelected handler; the popup's edit and delete taps act on whatever
        /// user it last held.
        /// </summary>
        public UserList selectedUser;

		public ManageUsers()
		{
			InitializeComponent();

			Title = "Manage Users";

			Xamarin.Forms.TapGestureRecognizer tapActionPopUp = new Xamarin.Forms.TapGestureRecognizer();

			// Tapping the popup backdrop dismisses it and clears the list selection.
			tapActionPopUp.Tapped += delegate (object s, EventArgs e)
			{
				// Clearing SelectedItem raises ItemSelected again with null, which the handler
				// below ignores, so no page is pushed.
				manageUserListView.SelectedItem = null;
				ActionPopUpScreen.IsVisible = false;
			};
			ActionPopUpScreen.GestureRecognizers.Add(tapActionPopUp);
			tapActionPopUp.NumberOfTapsRequired = 1;

			Xamarin.Forms.TapGestureRecognizer tapEditUser = new Xamarin.Forms.TapGestureRecognizer();
			tapEditUser.Tapped += delegate (object s, EventArgs e)
			{
				manageUserListView.SelectedItem = null;
				ActionPopUpScreen.IsVisible = false;
				Navigation.PushAsync(new EditManageUserPage(selectedUser));
			};

			EditActionRef.GestureRecognizers.Add(tapEditUser);
			tapEditUser.NumberOfTapsRequired = 1;

			Xamarin.Forms.TapGestureRecognizer tapDeleteUser = new Xamarin.Forms.TapGestureRecognizer();
			// Admins are refused with an alert; otherwise the popup hides and the contact name is
			// shown in a confirmation before deleting.
			tapDeleteUser.Tapped += async delegate (object s, EventArgs e)
			{
                if (selectedUser.UserRoll == "Admin")
                {
					await DisplayAlert("Nope", "Admin Cannot be deleted. Please Contact Fabrikam Customer Support", "OK");
                }
                else
                {
					ActionPopUpScreen.IsVisible = false;
					if (await DisplayAlert("DO You want to Delete Selected User", selectedUser.ContactName, "OK", "Cancel"))
					{
						DeleteManageUserData(selectedUser);
					}                    
                }
			};

			DeleteActionRef.GestureRecognizers.Add(tapDeleteUser);
			tapDeleteUser.NumberOfTapsRequired = 1;

			// The null check skips the event raised when the selection is cleared elsewhere.
			manageUserListView.ItemSelected += (sender, e) =>
			{
				if (manageUserListView.SelectedItem == null)
					return;
                selectedUser = e.SelectedItem as UserList;
                Navigation.PushAsync(new UserDetailPage(selectedUser));
			};
		}

		/// <summary>
		/// Reloading on every appearance means returning from the add, edit or detail pages shows
		/// the service's current list.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			GetManageUserData();
		}

		void Handle_Clicked5(object sender, EventArgs e)
		{
			Navigation.PushAsync(new AddNewUserPage());
		}


		/// <summary>
		/// Context-menu handler: the user comes from the menu item's CommandParameter, not from
		/// selectedUser.
		/// </summary>
		public void OnEdit(object sender, EventArgs e)
		{
			MenuItem item = ((MenuItem)sender);
			UserList userdetails = item.CommandParameter as UserList;
			Navigation.PushAsync(new EditManageUserPage(userdetails)); 
		}

		/// <summary>
		/// Same admin guard as the popup delete, but with a generic confirmation text.
		/// </summary>
		public async void OnDelete(object sender, EventArgs e)
		{
			MenuItem item = ((MenuItem)sender);
			UserList userdetails = item.CommandParameter as UserList;
            if (userdetails.UserRoll == "Admin")
            {
				await DisplayAlert("WARNING", "Admin cannot be deleted. Please Conatct Fabrikam Customer Support", "OK");
            }
            else
            {
				var userAction = await DisplayAlert("", "Are you sure you want to delete", "Ok", "Cancel");
				if (userAction)
				{
					DeleteManageUserData(userdetails);
				}
            }


		}

		
	/// <summary>
	/// Sends request code 40 with the escaped credentials, deserializes a non-empty XML body and
	/// binds its UserList to the list view. A failed status or blank body shows the credentials
	/// alert, and any thrown exception is shown as text; each path hides the activity indicator.
	/// </summary>
	public async void GetManageUserData()
		{
			activityIndicatorLayout.IsVisible = true;
			HttpClient httpclient;
			httpclient = new HttpClient();
			httpclient.MaxResponseContentBufferSize = int.MaxValue;
			// These reads sit outside the try, so a failure here is not caught by the alert
			// handling below.
			var userName = Application.Current.Properties["userName"].ToString();
			var password = Application.Current.Properties["password"].ToString();
			// Escaping keeps characters such as & or = in the credentials from splitting the query
			// string.
			var URI = new Uri("http://pogo.example/LoginAPI.aspx?Requestcode=40&username=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password));


			try
			{
				var response = await httpclient.GetAsync(URI);
				if (response.IsSuccessStatusCode)
				{
					var body = await response.Content.ReadAsStringAsync();
					activityIndicatorLayout.IsVisible = false;
                    if (!string.IsNullOrWhiteSpace(body))
					{
						var serializer = new XmlSerializer(typeof(ManageUsersResponceModel));
						var result = (ManageUsersResponceModel)serializer.Deserialize(new StringReader(body));


						if (result != null)
						{
							manageUserListView.ItemsSource = result.UserList;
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
			catch (Exception ex)
			{
				activityIndicatorLayout.IsVisible = false;
				await DisplayAlert("OOPS", ex.ToString(), "OK");
			}

		}

		/// <summary>
		/// Sends request code 46 naming the target's login and role, with null fields sent as empty
		/// strings, then reloads the list on a non-empty reply.
		/// </summary>
		public async void DeleteManageUserData(UserList deleteUserData)
		{
			activityIndicatorLayout.IsVisible = true;
			HttpClient httpclient;
			httpclient = new HttpClient();
			httpclient.MaxResponseContentBufferSize = int.MaxValue;
			var userName = Application.Current.Properties["userName"].ToString();
			var password = Application.Current.Properties["password"].ToString();
			var URI = new Uri("http://pogo.example/LoginAPI.aspx?Requestcode=46&username=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password) + "&LoginName=" + Uri.EscapeDataString(deleteUserData.UserName ?? string.Empty) + "&UserRoll=" + Uri.EscapeDataString(deleteUserData.UserRoll ?? string.Empty));

			try
			{
				var response = await httpclient.GetAsync(URI);
				if (response.IsSuccessStatusCode)
				{
					var body = await response.Content.ReadAsStringAsync();
					activityIndicatorLayout.IsVisible = false;
                    // This inner catch handles a body that fails to parse, so the reload below is
                    // skipped in that case.
                    try
					{
                    if (!string.IsNullOrWhiteSpace(body))
					{
						var serializer = new XmlSerializer(typeof(ManageUsersResponceModel));
						// The parsed result is not read further; parsing only confirms the reply
						// is valid XML for the model.
						var result = (ManageUsersResponceModel)serializer.Deserialize(new StringReader(body));
						// Not awaited; the reload shows the indicator again and runs on its own.
						GetManageUserData();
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
}
}

/*
 * Form for adding a user under a given client. The constructor stores the client id and starts
 * filling the carrier picker. Picking a carrier fetches that carrier's gateway address into
 * extension. Saving checks every field, checks the username against the server's list of names,
 * then sends all values as query parameters to the add-user endpoint. On success the viewer can go
 * on to the tank-access page for the new username or go back. Failures in each step are caught and
 * shown as a generic warning alert.
 */
using System;
using System.Xml.Serialization;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using RendaNix.Pages;


namespace RendaNix.Pages
{
	public partial class LDAddNewUser : ContentPage
	{
		HttpClient client = new HttpClient();

		/// <summary>
		/// Appended to the add-user query as given, without escaping.
		/// </summary>
		private string clientid = "";
		/// <summary>
		/// Gateway address of the chosen carrier, sent as CellCarrier; it stays empty if no carrier
		/// lookup has succeeded.
		/// </summary>
		private string extension = "";

		public LDAddNewUser (string clientidref)
		{
			clientid = clientidref;
			
			InitializeComponent ();

			this.Title = "Add New User";

			// GetPhoneCarrierList is async void, so the constructor returns before the picker is
			// filled.
			GetPhoneCarrierList ();
		}

		public async void GetPhoneCarrierList()
		{
			try
			{
				var jsonVar = await client.GetStringAsync("http://portal.example/MultipleAPIs.aspx?code=RCGetPhoneCarriers");
				var carrierList = JsonConvert.DeserializeObject<List<GetSiteModel>>(jsonVar).ToList ();

				var att = new GetSiteModel();
				var sprint = new GetSiteModel();
				var tmobile = new GetSiteModel();
				var verizon = new GetSiteModel();

				att.SiteID = "AT&T";
				sprint.SiteID = "Sprint";
				tmobile.SiteID = "T-Mobile";
				verizon.SiteID = "Verizon";

				// The four fixed carriers go to the front in this order, ahead of the entries
				// returned by the server.
				carrierList.Insert (0, att);
				carrierList.Insert (1, sprint);
				carrierList.Insert (2, tmobile);
				carrierList.Insert (3, verizon);

				providerPicker.ItemsSource = carrierList;
			}
			catch (Exception)
			{
				await DisplayAlert ("Warning", "Something went wrong. Please try again.", "OK");
			}
		}

		private async void providerPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// An ampersand in a provider name would split the query string, so the two names
				// containing it are sent with %26; every other name is appended unescaped.
				if (providerPicker.Items [providerPicker.SelectedIndex] == "AT&T") 
				{
					var jsonVar = await client.GetStringAsync("http://portal.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=AT%26T");
					var carrierAddressList = JsonConvert.DeserializeObject<List<GetSiteModel>>(jsonVar).ToList ();

					// First() throws on an empty result; the catch shows the warning and extension
					// keeps its previous value.
					extension = carrierAddressList.Select( x => x.SiteID ).First();

				} 
				else if (providerPicker.Items [providerPicker.SelectedIndex] == "Rogers AT&T Wireless") 
				{
					var replacestr = "Rogers AT%26T Wireless";
					var jsonVar = await client.GetStringAsync("http://portal.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + replacestr);
					var carrierAddressList = JsonConvert.DeserializeObject<List<GetSiteModel>>(jsonVar).ToList ();

					extension = carrierAddressList.Select( x => x.SiteID ).First();

				} 
				else 
				{
					var jsonVar = await client.GetStringAsync("http://portal.example/MultipleAPIs.aspx?code=RCGateawayAddress&Provider=" + providerPicker.Items[providerPicker.SelectedIndex]);
					var carrierAddressList = JsonConvert.DeserializeObject<List<GetSiteModel>>(jsonVar).ToList ();

					extension = carrierAddressList.Select( x => x.SiteID ).First();
				}
			}
			catch (Exception)
			{
				await DisplayAlert ("Warning", "Something went wrong. Please try again.", "OK");
			}
		}

		private async void saveBtn_Clicked(object sender, EventArgs e)
		{
			try
			{
				// This only checks that each field is non-empty; a field holding only spaces
				// passes.
				if (string.IsNullOrEmpty (usernameEntry.Text) || string.IsNullOrEmpty (passwordEntry.Text) || string.IsNullOrEmpty (confirmpassEntry.Text) || string.IsNullOrEmpty (firstEntry.Text) || string.IsNullOrEmpty (lastEntry.Text) || string.IsNullOrEmpty (emailEntry.Text) || string.IsNullOrEmpty (cellEntry.Text) || providerPicker.SelectedIndex == -1 || rolePicker.SelectedIndex == -1) 
				{
					await DisplayAlert ("Warning", "Please complete all fields before SAVE.", "OK");
				} 
				else 
				{
					// Both passwords are compared after TrimEnd, so "abc " matches "abc".
					if (passwordEntry.Text.TrimEnd() != confirmpassEntry.Text.TrimEnd ()) 
					{
						await DisplayAlert ("Warning", "Passwords don't match.", "OK");
					} 
					else 
					{
						// This check uses the untrimmed text, so a trailing space is rejected here
						// even though the value is trimmed when sent.
						if (usernameEntry.Text.Contains (" "))
							await DisplayAlert ("Warning", "Username cannot contain space.", "OK");
						else 
						{
							var jsonVar = await client.GetStringAsync("http://portal.example/MultipleAPIs.aspx?code=RCUserNameListForAvailabilityCheck");
							var usernameList = JsonConvert.DeserializeObject<List<RCUserNameListForAvaiCheckModel>>(jsonVar).ToList ();

							// The match ignores case, so "Bob" counts as taken when "bob" already
							// exists.
							var isExist = usernameList.FirstOrDefault(x => String.Equals(x.UserName, usernameEntry.Text, StringComparison.OrdinalIgnoreCase) );

							if (isExist == null) 
							{
								// Text fields are trimmed at the end and escaped; clientid and
								// extension are appended as they are.
								var addUserResponse = await client.GetAsync("http://portal.example/MultipleAPIs.aspx?code=LDAddNewUser&UserName=" + Uri.EscapeDataString(usernameEntry.Text.TrimEnd()) + "&Password=" + Uri.EscapeDataString(passwordEntry.Text.TrimEnd()) + "&Email=" + Uri.EscapeDataString(emailEntry.Text.TrimEnd()) + "&PhoneNumber=" + Uri.EscapeDataString(cellEntry.Text.TrimEnd()) + "&UserRoll=" + Uri.EscapeDataString(rolePicker.Items[rolePicker.SelectedIndex]) + "&ClientID=" + clientid + "&Firstname=" + Uri.EscapeDataString(firstEntry.Text.TrimEnd()) + "&Lastname=" + Uri.EscapeDataString(lastEntry.Text.TrimEnd()) + "&CellCarrier=" + extension);

								if (addUserResponse.IsSuccessStatusCode) 
								{
									var answer = await DisplayAlert ("", "Successfully! Do you want to assign what tanks this user can see?", "Yes", "Maybe later!");

									if (answer == true) 
									{
										// The untrimmed username is passed on; LDManageTankAccess
										// trims both ends itself.
										await Navigation.PushAsync (new LDManageTankAccess(usernameEntry.Text));
									}
									else await Navigation.PopAsync();
								}
								else await DisplayAlert ("Warning", "Something went wrong. Please try again.", "OK");

							} 
							else 
							{
								await DisplayAlert ("Warning", "This username is already taken. Please pick another one.", "OK");
							}

						}
					}
				}
			}
			catch (Exception)
			{
				await DisplayAlert ("Warning", "Something went wrong. Please try again.", "OK");
			}
		}

		private async void cancelBtn_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync ();
		}

		private async void HelpBtn_Clicked(object sender, EventArgs e)
		{
			var description = "Guest: View data/View and edit personal info/View alerts/View list of alert recipients." +
				"\nManager: Same as guest/Modify alert recipients/Can assign or delete tank access to other users/Can assign or delete permissions to other users." +
				"\nAdmin: Same as Guest and Manager/Can add or delete alert recipients/Can add or delete users.";

			await DisplayAlert ("ROLE", description, "OK");
		}
	}
}

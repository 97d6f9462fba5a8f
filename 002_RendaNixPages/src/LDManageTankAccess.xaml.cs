/*
 * Shows a user's tank-access wildcards and lets the viewer delete or add them. Tapping a row asks
 * for confirmation, calls the delete endpoint and reloads the list. Add shows a panel and loads
 * sites. The site and tank pickers then set siteIDToSave and tankIDToSave, and Save joins
 * clientID, site and tank as "client-site-tank", where "*" means all. These three fields are
 * shared state. The picker handlers and GetSite write them, and Handle_Clicked reads them, so the
 * picks must come before saving.
 */
using System;
using System.IO;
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
	public partial class LDManageTankAccess : ContentPage
	{
		HttpClient client = new HttpClient();

		/// <summary>
		/// Set only in GetSite, and only when a signed-in userName is stored; otherwise it stays
		/// empty.
		/// </summary>
		private string clientID = "";
		/// <summary>
		/// Either "*" for All or the first four characters of the chosen site item.
		/// </summary>
		private string siteIDToSave = "";
		/// <summary>
		/// Either "*" for All, or the tank item text before its first space.
		/// </summary>
		private string tankIDToSave = "";

		public LDManageTankAccess (string usernameref)
		{
			InitializeComponent ();

			// Both ends are trimmed because the label text is reused as the username in every
			// request.
			usernameLabel.Text = usernameref.TrimEnd().TrimStart();

			this.Title = "Manage Tank Access";

			GetTankWildCard (usernameLabel.Text);


			TWCardRef.ItemSelected += (sender, e) =>
			{
				// ItemSelected also fires with a null item when the selection is cleared.
				if (((ListView)sender).SelectedItem == null) return; // don't do anything if we just de-selected the row

				string selectedtankwildcard = (e.SelectedItem as TankWildCardModel).TankWildCard;

				DeleteNotiButton (selectedtankwildcard);
			};
		}

		public async void GetTankWildCard(string UN)
		{
			try
			{
				var jsonVar = await client.GetStringAsync ("http://portal.example/GetTWCardAPI.aspx?username=" + Uri.EscapeDataString(UN));

				var TWCardInfo = JsonConvert.DeserializeObject<List<TankWildCardModel>>(jsonVar).ToList ();

				TWCardRef.ItemsSource = TWCardInfo;
				// The list is still bound when it is empty; the alert only tells the viewer to use
				// Add.
				if (!TWCardInfo.Any ()) await DisplayAlert ("", "This user has no tank access permission. Click Add to assign.", "OK");
			}
			catch (Exception)
			{
				await DisplayAlert ("Warning", "Something went wrong. Please try again.", "OK");
			}
		}

		public async void DeleteNotiButton(string tankWildCard)
		{
			try
			{
				var answer1 = await DisplayAlert ("Notification", "Do you want to delete this access permission " + tankWildCard + "?", "Yes", "Cancel");

				if (answer1 == true)
				{
					var deleteResponse = await client.GetAsync("http://portal.example/DeleteTWCardAPI.aspx?username=" + Uri.EscapeDataString(usernameLabel.Text) + "&tankwildcard=" + Uri.EscapeDataString(tankWildCard));

					// The list is reloaded only on a success status, so the deleted row disappears
					// only once the server accepts the request.
					if (deleteResponse.IsSuccessStatusCode) GetTankWildCard (usernameLabel.Text);
					else await DisplayAlert ("Warning", "Failed to delete this permission. Please try again.", "OK");
				}
			}
			catch (Exception)
			{
				await DisplayAlert ("Warning", "Failed to delete this permission. Please try again.", "OK");
			}
		}

		void AddNewAccess_Clicked_1 (object sender, EventArgs e)
		{
			addnewaccessSL.IsVisible = true;

			GetSite ();
		}

		private async void GetSite()
		{
			try
			{
				var userName = "";
				var password = "";

				// Without a stored userName, userName and password stay empty and clientID is not
				// changed, but the sites request is still sent.
				if (Application.Current.Properties.ContainsKey ("userName")) 
				{
					userName = Application.Current.Properties ["userName"].ToString();
					password = Application.Current.Properties ["password"].ToString();

					var jsonVar = await new System.Net.Http.HttpClient().GetStringAsync("http://portal.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(userName));
					var clientIDInfo = JsonConvert.DeserializeObject<List<ClientIDInfo>>(jsonVar).ToList ();

					// Indexing [0] throws on an empty list, which the catch turns into the
					// warning.
					clientID = clientIDInfo [0].ClientID.ToString ();
				}

				string RestURL = "http://portal.example/SitesAPI.aspx?username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password);
				var response = await client.GetAsync(RestURL);
				var contents = await response.Content.ReadAsStringAsync();
				// Unlike the other endpoints here, the site list arrives as XML.
				XmlSerializer serializer = new XmlSerializer(typeof(SiteListInfo));
				StringReader rdr = new StringReader(contents);

				SiteListInfo resultingSiteList = (SiteListInfo)serializer.Deserialize(rdr);

				var allSitesItem = new Sites();
				allSitesItem.Column1 = "All";
				// "All" is inserted first, and the null filter below keeps it because its Column1
				// is set.
				resultingSiteList.Column1.Insert (0, allSitesItem);

				resultingSiteList.Column1.RemoveAll (x => x.Column1 == null);

				sitePicker.ItemsSource = resultingSiteList.Column1;
			}
			catch (Exception)
			{
				await DisplayAlert ("Warning", "Something went wrong. Please try again.", "OK");
			}
		}

		public void PickerSite_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (sitePicker.SelectedIndex != -1) 
			{
				if (sitePicker.Items [sitePicker.SelectedIndex] == "All") 
				{
					tankPicker.Title = "All";
					GetTank ("All");
					// No tank request is made for "All"; GetTank fills the tank picker with a
					// single "All" entry and sets tankIDToSave to "*".
					siteIDToSave = "*";
					tankPicker.IsEnabled = false;
					tankPicker.BackgroundColor = Color.LightGray;
				}
				else
				{
					// Example: clientID "1000" and item "0005 North" give _siteID "10000005" and
					// siteIDToSave "0005". The item text needs at least four characters.
					var _siteID = clientID + sitePicker.Items [sitePicker.SelectedIndex].Substring(0,4);
					siteIDToSave = sitePicker.Items [sitePicker.SelectedIndex].Substring(0,4);
					// Cleared so that a tank chosen for an earlier site is not saved with the new
					// one.
					tankIDToSave = "";
					GetTank (_siteID);
					tankPicker.IsEnabled = true;
					tankPicker.BackgroundColor = Color.Transparent;
				}
			} 
			else 
			{
				tankPicker.IsEnabled = false;
				tankPicker.BackgroundColor = Color.LightGray;
				// When the site selection is cleared, the tank selection is cleared as well.
				tankPicker.SelectedIndex = -1;
			}
		}

		private async void GetTank(string SiteID)
		{
			try
			{
				if (SiteID == "All") 
				{
					SiteModel site = new SiteModel();
					site.TankID = "All";
					List<SiteModel> siteCollection = new List<SiteModel>();
					siteCollection.Add (site);

					tankPicker.ItemsSource = siteCollection;

					tankIDToSave = "*";
				} 
				else 
				{
					var fullname = "http://portal.example/gettankapi.aspx?SiteID=" + SiteID;

					var jsonVar = await client.GetStringAsync(fullname);

					var tankList = JsonConvert.DeserializeObject<List<SiteModel>>(jsonVar).ToList ();

					// With no tanks the picker is disabled, and tankIDToSave keeps the empty value
					// the site handler gave it.
					if (!tankList.Any ()) 
					{
						tankPicker.Title = "No tank for this site";
						tankPicker.IsEnabled = false;
						tankPicker.BackgroundColor = Color.LightGray;
					} 
					else 
					{
						tankPicker.IsEnabled = true;
						tankPicker.BackgroundColor = Color.Transparent;
						tankPicker.Title = "Click to select tanks";
						var site = new SiteModel();
						site.TankID = "All";
						// An "All" entry is put first so the viewer can grant every tank at the
						// site.
						tankList.Insert (0, site);
						tankPicker.ItemsSource = tankList;
					}
				}
			}
			catch (Exception)
			{
				await DisplayAlert ("Warning", "Something went wrong. Please try again.", "OK");
			}
		}

		public void PickerTank_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (tankPicker.SelectedIndex != -1) 
			{
				if (tankPicker.Items [tankPicker.SelectedIndex] == "All") 
				{
					tankIDToSave = "*";
				} 
				else 
				{
					// Example: "0012 Diesel" gives "0012". The text must contain a space, because
					// IndexOf returns -1 otherwise and Substring then throws.
					int IndexFirstSpace = tankPicker.Items [tankPicker.SelectedIndex].ToString().IndexOf(' ');

					tankIDToSave = tankPicker.Items [tankPicker.SelectedIndex].Substring (0, IndexFirstSpace);
				}
			}
		}

		async void Handle_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Example: "1000-0005-*". If nothing has been picked, only the dashes and any
				// earlier values remain.
				var valueToSave = clientID + "-" + siteIDToSave + "-" + tankIDToSave;

				var saveResponse = await client.GetAsync("http://portal.example/SaveTWCardAPI.aspx?username=" + Uri.EscapeDataString(usernameLabel.Text) + "&tankwildcard=" + Uri.EscapeDataString(valueToSave));

				if (saveResponse.IsSuccessStatusCode)
				{
					addnewaccessSL.IsVisible = false;

					GetTankWildCard (usernameLabel.Text);

					// Setting -1 raises the picker handlers; the site handler then disables the
					// tank picker and clears its selection.
					sitePicker.SelectedIndex = -1;
					tankPicker.SelectedIndex = -1;

					TWCardRef.IsVisible = true;
					TWCardFrame.IsVisible = true;
				}
				else await DisplayAlert ("Warning", "Failed to add new permission. Please try again.", "OK");
			}
			catch (Exception)
			{
				await DisplayAlert ("Warning", "Failed to add new permission. Please try again.", "OK");
			}
		}

		void cancelAccessBtn_Clicked(object sender, EventArgs e)
		{
			TWCardRef.IsVisible = true;
			TWCardFrame.IsVisible = true;
			addnewaccessSL.IsVisible = false;
		}

		async void HelpAccess_Clicked(object sender, EventArgs e)
		{
			// Explains the wildcard format that Handle_Clicked builds.
			await DisplayAlert ("HELP",
				"Each tank access represents in the the form xxxx-xxxx-xx (client ID-site ID-tank ID).\nStar (*) means All." +
				"\nExample 1: if this user has 1000-*-* (or 1000-*), that means he can see all sites and all tanks that belong to client 1000." +
				"\nExample 2: 1000-0005-*, that means this user can see all tanks at site 5.\n", "Got it!");
			
		}
	}
}

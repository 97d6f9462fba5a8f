/*
 * A Xamarin.Forms page that lets the user build a tank filter from a product picker, four zone
 * switches, an optional days-ago entry and a sort choice, then queries a web API that returns XML
 * and pushes a FilterTankDetails page with the matching tanks. Handle_Clicked checks the input and
 * shows a summary panel. Its Save and Cancel buttons both call NavigateToSearchResults(bool),
 * which builds the query, runs it, stores the filter under "SearchList" in
 * Application.Current.Properties only when saving, sorts, and navigates. Tapping a saved filter
 * replays its stored URL through NavigateToSearchResults(string, string). Delete_Clicked removes
 * saved filters by title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Serialization;
using System.IO;

using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace RendaNix.Pages
{
	public partial class Search : ContentPage
	{
		/// <summary>
		/// Static, so it is shared by every Search instance. The constructor copies it into the
		/// switch and the switch's Toggled handler writes it back, so the setting survives when the
		/// page is rebuilt.
		/// </summary>
		public static bool ListViewEnabled = false;

		public static string selectedSortValue = " ";
		public List<Tanks> SortedResponceData;

		/// <summary>
		/// Set by SortPickerRef_SelectedIndexChanged and compared with fixed labels in
		/// NavigateToSearchResults(bool); null or any other text keeps the order the server
		/// returned.
		/// </summary>
		public string selectedSort;

		QuickSearchViewModel quickSearchViewModel;

		/// <summary>
		/// One saved filter, stored as an element of the JSON list under "SearchList". finalUrl
		/// holds the complete request so a replay needs no rebuilding, and searchTitle is the key
		/// that Delete_Clicked matches on.
		/// </summary>
		public class SearchData
		{

			public string ProductName { get; set; }
			public bool CriticalLevel { get; set; }
			public bool LowLevel { get; set; }
			public bool OkLevel { get; set; }
			public bool HighLevel { get; set; }

			public string finalUrl { get; set; }
			public string searchTitle { get; set; }
		}


		/// <summary>
		/// Only changes the label text when the "SearchList" key exists; with no key the label
		/// keeps its XAML state.
		/// </summary>
		public void ListDataAvailableOrNot()
		{

			if (Application.Current.Properties.ContainsKey("SearchList"))
			{

				// The stored value is the string made by SerializeObject. The first parse yields a
				// JSON token whose ToString is parsed again as the typed list.
				var ja = JsonConvert.DeserializeObject(Application.Current.Properties["SearchList"].ToString());

				var SearchList = JsonConvert.DeserializeObject<List<SearchData>>(ja.ToString());
				if (SearchList.Count > 0)
				{

					NoDataLabelRef.Text = "-- Saved Filter --";
				}
				else
				{
					NoDataLabelRef.IsVisible = true;
					NoDataLabelRef.Text = "-- No Previous Saved Filter --";

				}
			}

		}
		public Search()
		{
			InitializeComponent();

			// Setting SelectedItem to null raises ItemSelected again with a null item, which the
			// early return absorbs. Clearing it lets the same row be tapped twice in a row.
			QuickListView.ItemSelected += (sender, e) =>
			{
				if (((ListView)sender).SelectedItem == null)
					return;
				var selectedItem = e.SelectedItem as SearchData;
				((ListView)sender).SelectedItem = null;
				NavigateToSearchResults(selectedItem.finalUrl, selectedItem.searchTitle);
			};

			Title = "Filter & Sort";
			NavigationPage.SetBackButtonTitle(this, "Back");

			searchSaveBtn.Clicked += (sender, e) =>
			{
				if (!string.IsNullOrEmpty(searchTitleRef.Text))
				{
					searchLayout.IsVisible = false;
					// The panel is hidden before the request starts; passing true also appends
					// this filter to the saved list once results come back.
					NavigateToSearchResults(true);

				}
				else
				{
					DisplayAlert("", "Please Enter Search title", "OK");

				}
			};

			searchCancelBtn.Clicked += (sender, e) =>
			{
				searchLayout.IsVisible = false;
				// Cancel still runs the search, only without saving the filter.
				NavigateToSearchResults(false);

			};

			if (ListViewEnabled)
			{
				ListViewSwitchRef.IsToggled = true;
			}
			else
			{
				ListViewSwitchRef.IsToggled = false;

			}

			ListViewSwitchRef.Toggled += (sender, e) =>
			{
				ListViewEnabled = e.Value;

			};
		}



		/// <summary>
		/// Replays a saved filter. It sends a GET to the stored URL unchanged, reads the XML into
		/// SearchResponseProduct and pushes the results titled with the saved title. No sort is
		/// applied here. Request or parse exceptions inside the try are shown in an alert as
		/// ex.ToString().
		/// </summary>
		async void NavigateToSearchResults(string baseUrl, string searchTitle)
		{
			HttpClient client = new HttpClient();
			// Raises the response buffer cap to int.MaxValue so large XML bodies fit; each call
			// creates its own client.
			client.MaxResponseContentBufferSize = int.MaxValue;



			Uri uri = new Uri(baseUrl);
			try
			{
				activityIndicatorLayout.IsVisible = true;

				HttpResponseMessage response = await client.GetAsync(uri);



				if (response.IsSuccessStatusCode)
				{

					string responce = await response.Content.ReadAsStringAsync();
					// Hidden before the empty check, so each later branch leaves the indicator
					// off.
					activityIndicatorLayout.IsVisible = false;
					if (!String.IsNullOrWhiteSpace(responce))
					{
						var reader = new System.IO.StringReader(responce);

						var serializer = new XmlSerializer(typeof(SearchResponseProduct));

						var responceData = (SearchResponseProduct)serializer.Deserialize(reader);
						if (responceData != null && responceData.FilteredTanks != null && responceData.FilteredTanks.Count > 0)
						{
							await Navigation.PushAsync(new FilterTankDetails(responceData.FilteredTanks) { Title = searchTitle });

						}
						else
						{
							await DisplayAlert("OOPS", "No data found", "OK");
						}
					}
					else
					{
						await DisplayAlert("OOPS", "No data found", "OK");

					}

				}
				else
				{
					activityIndicatorLayout.IsVisible = false;
					await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
				}
			}
			catch (Exception ex)
			{

				activityIndicatorLayout.IsVisible = false;
				await DisplayAlert("OOPS", ex.ToString(), "OK");
			}
		}

		/// <summary>
		/// Runs each time the page appears, but getPickerDetails returns at once after the picker
		/// is filled, so the product list is fetched once per page instance. Delete_Clicked relies
		/// on the view model created here.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();
			await getPickerDetails();
			ListDataAvailableOrNot();

			quickSearchViewModel = new QuickSearchViewModel();
			BindingContext = quickSearchViewModel;

		}



		/// <summary>
		/// The button's CommandParameter carries the row's SearchData. Every stored entry with the
		/// same title is removed, then the list is written back, persisted and handed to the view
		/// model. Nothing happens when the key is absent.
		/// </summary>
		private async void Delete_Clicked(object sender, EventArgs e)
		{
			SearchData selectedSearch = (sender as Button).CommandParameter as SearchData;
			if (Application.Current.Properties.ContainsKey("SearchList"))
			{


				var ja = JsonConvert.DeserializeObject(Application.Current.Properties["SearchList"].ToString());

				var tempObj = JsonConvert.DeserializeObject<List<SearchData>>(ja.ToString());

				for (int i = 0; i < tempObj.Count; i++)
				{
					if (selectedSearch.searchTitle == tempObj[i].searchTitle)
					{
						tempObj.Remove(tempObj[i]);
						// Removal shifts later items left, so the index steps back. With titles
						// [A, A, B] and A deleted: i=0 removes, i becomes -1 then 0, the second A
						// is removed at index 0, and B stays.
						i--;
					}

				}

				var serializedSearchObject = JsonConvert.SerializeObject(tempObj);

				Application.Current.Properties["SearchList"] = serializedSearchObject;


				await Application.Current.SavePropertiesAsync();

				quickSearchViewModel.QuickSearchItemSource = tempObj;

			}



		}
		/// <summary>
		/// Fills ProductPicker from the ProductList request: "--Select--" and "All" first, then
		/// each product name. Credentials come from Properties, and are empty strings when no
		/// "userName" is stored.
		/// </summary>
		public async System.Threading.Tasks.Task getPickerDetails()
		{
			if (ProductPicker.Items.Count > 0)
				return;

			HttpClient client = new HttpClient();
			client.MaxResponseContentBufferSize = int.MaxValue;

			string userName = "", password = "";
			if (Application.Current.Properties.ContainsKey("userName"))
			{
				userName = Application.Current.Properties["userName"].ToString();
				password = Application.Current.Properties["password"].ToString();
			}

			// EscapeDataString percent-encodes the credentials so characters such as & or = in
			// them cannot split the query.
			Uri uri = new Uri("http://pogo.tankmonitor.example/TanksApi.aspx?Username=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password) + "&RequestType=ProductList");



			try
			{
				HttpResponseMessage response = await client.GetAsync(uri);



				if (response.IsSuccessStatusCode)
				{

					string responce = await response.Content.ReadAsStringAsync();
					activityIndicatorLayout.IsVisible = false;
					if (!String.IsNullOrWhiteSpace(responce))
					{

						var reader = new StringReader(responce);

						var serializer = new XmlSerializer(typeof(ProductListResponce));

						var responceData = (ProductListResponce)serializer.Deserialize(reader);

						ProductPicker.Items.Add("--Select--");
						ProductPicker.Items.Add("All");
						for (int i = 0; i < responceData.ProductList.Count; i++)
						{

							ProductPicker.Items.Add(responceData.ProductList[i].ProductName);
							// Removes the first empty-string item after each add, so blank product
							// names do not stay listed.
							ProductPicker.Items.Remove("");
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
					await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
				}
			}
			catch (Exception ex)
			{

				activityIndicatorLayout.IsVisible = false;
				await DisplayAlert("OOPS", ex.ToString(), "OK");
			}

		}

		/// <summary>
		/// True when a real product (not the placeholder) is chosen or any zone switch is on; the
		/// days-ago filter alone does not count. Example: picker on "--Select--" with only High on
		/// gives true.
		/// </summary>
		public bool validations()
		{
			var valid = false;
			if (ProductPicker.SelectedItem != null && ProductPicker.SelectedItem.ToString() != "--Select--")
			{

				valid = true;
			}

			if (criticalLevelSwitchref.IsToggled)
			{

				valid = true;
			}
			if (lowLevelSwitchRef.IsToggled)
			{

				valid = true;
			}
			if (okLevelSwitchRef.IsToggled)
			{
				valid = true;
			}
			if (highLavelSwitchRef.IsToggled)
			{
				valid = true;

			}

			return valid;

		}

		/// <summary>
		/// Builds the FilteredTanks query from the current controls by the same rules as
		/// Handle_Clicked, then requests it, optionally saves the filter, sorts and navigates.
		/// </summary>
		async void NavigateToSearchResults(bool isSaveClicked)
		{
			HttpClient client = new HttpClient();
			client.MaxResponseContentBufferSize = int.MaxValue;

			string userName = "", password = "";
			if (Application.Current.Properties.ContainsKey("userName"))
			{
				userName = Application.Current.Properties["userName"].ToString();
				password = Application.Current.Properties["password"].ToString();
			}

			string baseUrl = "http://pogo.tankmonitor.example/TanksApi.aspx?Username=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password) + "&RequestType=FilteredTanks";

			// "All" adds no ProductName parameter, so every product is returned. For other names
			// only & becomes %26, so "A&B" stays one value instead of starting a new parameter.
			if (ProductPicker.SelectedItem != null)
			{
				if (ProductPicker.SelectedItem.ToString() == "All")
				{
					var result = ProductPicker.SelectedItem.ToString().Replace("&", "%26");

				}
				else
				{
					var result = ProductPicker.SelectedItem.ToString().Replace("&", "%26");

					baseUrl = baseUrl + "&ProductName=" + result;
				}
			}

			// Each toggled zone appends its own Zone parameter; Critical plus Low gives
			// "&Zone=Critical&Zone=Low".
			if (criticalLevelSwitchref.IsToggled)
			{
				baseUrl = baseUrl + "&Zone=Critical";

			}
			if (lowLevelSwitchRef.IsToggled)
			{
				baseUrl = baseUrl + "&Zone=Low";
			}
			if (okLevelSwitchRef.IsToggled)
			{
				baseUrl = baseUrl + "&Zone=OK";
			}
			if (highLavelSwitchRef.IsToggled)
			{
				baseUrl = baseUrl + "&Zone=High";

			}
			if (ListViewSwitchRef.IsToggled)
			{
				ListViewSwitchRef.IsEnabled = true;

			}
			// The entry text is appended as typed, and only when the switch is on and the text is
			// non-empty.
			if (CommunicationsSwitch.IsToggled && !string.IsNullOrEmpty(NumberOfDaysAgoEntry.Text))
			{
				baseUrl += "&FilteredDate=" + NumberOfDaysAgoEntry.Text;

			}

			Uri uri = new Uri(baseUrl);


			try
			{



				activityIndicatorLayout.IsVisible = true;
				HttpResponseMessage response = await client.GetAsync(uri);



				if (response.IsSuccessStatusCode)
				{

					string responce = await response.Content.ReadAsStringAsync();
					activityIndicatorLayout.IsVisible = false;
					if (!String.IsNullOrWhiteSpace(responce))
					{
						var reader = new System.IO.StringReader(responce);
						var serializer = new XmlSerializer(typeof(SearchResponseProduct));
						var responceData = (SearchResponseProduct)serializer.Deserialize(reader);


						if (responceData != null && responceData.FilteredTanks != null && responceData.FilteredTanks.Count > 0)
						{

							// Saving happens only after a non-empty result, so a filter that
							// returns nothing is never stored. Titles are not checked for
							// duplicates; deleting one title removes all of its copies.
							if (isSaveClicked)
							{

								var list = new List<SearchData>();

								if (Application.Current.Properties.ContainsKey("SearchList"))
								{
									var ja = JsonConvert.DeserializeObject(Application.Current.Properties["SearchList"].ToString());
									list = JsonConvert.DeserializeObject<List<SearchData>>(ja.ToString());
								}
								var search = new SearchData() { };


								string productName = "";
								if (ProductPicker.SelectedItem != null)
								{

									productName = ProductPicker.SelectedItem.ToString();

								}

								search.ProductName = productName;
								search.CriticalLevel = criticalLevelSwitchref.IsToggled;
								search.LowLevel = lowLevelSwitchRef.IsToggled;
								search.OkLevel = okLevelSwitchRef.IsToggled;
								search.HighLevel = highLavelSwitchRef.IsToggled;
								// The URL embeds the credentials current at save time, and replay
								// uses those values.
								search.finalUrl = baseUrl;
								search.searchTitle = searchTitleRef.Text;
								list.Add(search);

								var serializedSearchObject = JsonConvert.SerializeObject(list);

								Application.Current.Properties["SearchList"] = serializedSearchObject;

								await Application.Current.SavePropertiesAsync();


							}


							// LINQ orderby is stable. "Product/Volume" sorts by ProductName, then
							// LastInch within a product. Pages pushed from here get no title,
							// unlike replayed ones.
							if (selectedSort == "Product/Volume")
							{

								List<FilteredTanks> SortedResponceData = new List<FilteredTanks>((from x in responceData.FilteredTanks orderby x.ProductName, x.LastInch select x).ToList());

								await Navigation.PushAsync(new FilterTankDetails(SortedResponceData));

							}
							else if (selectedSort == "Product/Status")
							{

								List<FilteredTanks> SortedResponceData = new List<FilteredTanks>((from x in responceData.FilteredTanks orderby x.ProductName, x.ZoneStatus select x).ToList());

								await Navigation.PushAsync(new FilterTankDetails(SortedResponceData));

							}
							else if (selectedSort == "Site/Tank")
							{

								List<FilteredTanks> SortedResponceData = new List<FilteredTanks>((from x in responceData.FilteredTanks orderby x.TankID select x).ToList());

								await Navigation.PushAsync(new FilterTankDetails(SortedResponceData));

							}
							else if (selectedSort == "Date (Ascending)")
							{

								List<FilteredTanks> SortedResponceData = new List<FilteredTanks>((from x in responceData.FilteredTanks orderby x.LastDate select x).ToList());

								await Navigation.PushAsync(new FilterTankDetails(SortedResponceData));

							}
							else if (selectedSort == "Date (Descending)")
							{

								List<FilteredTanks> SortedResponceData = new List<FilteredTanks>((from x in responceData.FilteredTanks orderby x.LastDate descending select x).ToList());

								await Navigation.PushAsync(new FilterTankDetails(SortedResponceData));

							}
							else
							{
								await Navigation.PushAsync(new FilterTankDetails(responceData.FilteredTanks));
							}

						}
						else
						{

							await DisplayAlert("OOPS", "No data found", "OK");

						}
					}

					else
					{
						await DisplayAlert("OOPS", "No data found", "OK");

					}
				}
				else
				{
					activityIndicatorLayout.IsVisible = false;
					await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
				}
			}
			catch (Exception ex)
			{
				activityIndicatorLayout.IsVisible = false;
				await DisplayAlert("OOPS", ex.ToString(), "OK");
			}

		}

		/// <summary>
		/// Shows a summary in searchLayout when validation passes. The request itself runs only
		/// after Save or Cancel calls NavigateToSearchResults(bool), which reads the controls
		/// again.
		/// </summary>
		async void Handle_Clicked(object sender, System.EventArgs e)
		{
			if (validations())
			{
				HttpClient client = new HttpClient();
				client.MaxResponseContentBufferSize = int.MaxValue;

				string userName = "", password = "";
				if (Application.Current.Properties.ContainsKey("userName"))
				{
					userName = Application.Current.Properties["userName"].ToString();
					password = Application.Current.Properties["password"].ToString();
				}

				string baseUrl = "http://pogo.tankmonitor.example/TanksApi.aspx?Username=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password) + "&RequestType=FilteredTanks";

				string productName = "";
				if (ProductPicker.SelectedItem != null)
				{
					if (ProductPicker.SelectedItem.ToString() == "All")
					{
						// Only "All" reaches here, so the summary shows "All"; other names are
						// shown with & already changed to %26.
						productName = ProductPicker.SelectedItem.ToString().Replace("&", "%26");

					}
					else
					{
						var result = ProductPicker.SelectedItem.ToString().Replace("&", "%26");

						baseUrl = baseUrl + "&ProductName=" + result;
						productName = result;
					}
				}

				if (criticalLevelSwitchref.IsToggled)
				{
					baseUrl = baseUrl + "&Zone=Critical";

				}
				if (lowLevelSwitchRef.IsToggled)
				{
					baseUrl = baseUrl + "&Zone=Low";
				}
				if (okLevelSwitchRef.IsToggled)
				{
					baseUrl = baseUrl + "&Zone=OK";
				}
				if (highLavelSwitchRef.IsToggled)
				{
					baseUrl = baseUrl + "&Zone=High";

				}
				if (ListViewSwitchRef.IsToggled)
				{
					ListViewSwitchRef.IsEnabled = true;

				}
				if (CommunicationsSwitch.IsToggled && !string.IsNullOrEmpty(NumberOfDaysAgoEntry.Text))
				{
					baseUrl += "&FilteredDate=" + NumberOfDaysAgoEntry.Text;

				}

				// Booleans concatenate as True or False. Product "Diesel" with only Critical on
				// reads "Product Name :Diesel", "Critical Level :True", then False for the other
				// three.
				var filterText = "Product Name :" + productName + "\n" +
				                 "Critical Level :" + criticalLevelSwitchref.IsToggled + "\n" +
				                 "Low Level :" + lowLevelSwitchRef.IsToggled + "\n" +
				                 "Ok Level :" + okLevelSwitchRef.IsToggled + "\n" +
				                 "High Level :" + highLavelSwitchRef.IsToggled;

				searchLayout.IsVisible = true;
				searchText.Text = filterText;
			}
			else
			{
				await DisplayAlert("", "Please Select at least one", "OK");
			}

		}
		/// <summary>
		/// Turning the switch off also clears the entry, so an old day count does not return when
		/// it is switched back on.
		/// </summary>
		void CommunicationsSwitch_Toggled_1(object sender, ToggledEventArgs e)
		{
			if (CommunicationsSwitch.IsToggled)
			{

				CheckDataComingDateLabel.IsVisible = true;
				NumberOfDaysAgoEntry.IsVisible = true;
			}
			else if (CommunicationsSwitch.IsToggled == false)
			{
				CheckDataComingDateLabel.IsVisible = false;
				NumberOfDaysAgoEntry.IsVisible = false;
				NumberOfDaysAgoEntry.Text = string.Empty;

			}

		}

		/// <summary>
		/// Only records the label; it takes effect on the next search started through Save or
		/// Cancel.
		/// </summary>
		public void SortPickerRef_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			selectedSort = SortPickerRef.SelectedItem.ToString();

		}


	}
}

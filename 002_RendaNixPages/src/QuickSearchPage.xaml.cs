/*
 * Shows the saved quick searches, which are stored as JSON under the "SearchList" application
 * property. Tapping a row fetches that search's finalUrl, reads the XML reply as a
 * SearchResponseProduct and opens FilterTankDetails with its filtered tanks. A row button removes
 * every saved entry with the clicked entry's searchTitle, saves the shortened list and gives it to
 * the view model. QuickSearchViewModel reads the same property once, when it is built, so later
 * changes reach the list only through assignments to QuickSearchItemSource.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;

namespace RendaNix.Pages
{
	public partial class QuickSearchPage : ContentPage
	{
		private QuickSearchViewModel quickSearchViewModel;

		async void Handle_Clicked(object sender, System.EventArgs e)
		{

			// The button's CommandParameter is expected to carry the SearchData of its own row.
			var selectedObj = (sender as Button).CommandParameter as Search.SearchData;

			if (Xamarin.Forms.Application.Current.Properties.ContainsKey("SearchList")) 
			{
				// The stored value is parsed twice: first into an untyped value, then its text
				// into the typed list. This accepts both a plain JSON array and one that was
				// encoded again as a JSON string.
				var obj = JsonConvert.DeserializeObject(Xamarin.Forms.Application.Current.Properties["SearchList"].ToString());
				var tempObj = JsonConvert.DeserializeObject<List<Search.SearchData>>(obj.ToString());

				// Matching is on searchTitle only, so every entry with that title is removed, not
				// just the clicked one.
				for (int i = 0; i < tempObj.Count; i++) 
				{
					if (selectedObj.searchTitle == tempObj[i].searchTitle) 
					{
						tempObj.Remove(tempObj[i]);
						// Stepping back rechecks the element that slid into slot i. For example,
						// with [A, A, B] and A clicked, i=0 removes the first A, i returns to 0
						// and removes the second A, leaving [B].
						i--;
					}
				}

				var details = JsonConvert.SerializeObject(tempObj);
				Xamarin.Forms.Application.Current.Properties["SearchList"] = details;
				// Persists the property dictionary so the removal survives an app restart.
				await Xamarin.Forms.Application.Current.SavePropertiesAsync();
				// A new list is assigned rather than changed in place, because only the setter
				// raises PropertyChanged and refreshes the bound list.
				quickSearchViewModel.QuickSearchItemSource = tempObj;
			}
		}

		public QuickSearchPage()
		{
			InitializeComponent();

			quickSearchViewModel = new QuickSearchViewModel();
            BindingContext = quickSearchViewModel;

            QuickListView.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with null; this return
                // ends that second call. Clearing also lets the same row be tapped again.
                if ((sender as ListView).SelectedItem == null)
                    return;

                var selectedSearch = e.SelectedItem as Search.SearchData;

                (sender as ListView).SelectedItem = null;

                NavigateToSearchResults(selectedSearch.finalUrl);
            };

		}

		private async void NavigateToSearchResults(string baseUrl)
		{
			HttpClient httpclient = new HttpClient();
			httpclient.MaxResponseContentBufferSize = int.MaxValue;

			Uri uri = new Uri(baseUrl);

			try
			{
				// Shown before the request; each outcome below hides it again.
				activityIndicatorLayout.IsVisible = true;

				HttpResponseMessage response = await httpclient.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					string strData = await response.Content.ReadAsStringAsync();

					activityIndicatorLayout.IsVisible = false;

					if (!string.IsNullOrWhiteSpace(strData))
					{
						var seializer = new XmlSerializer(typeof(SearchResponseProduct));
						SearchResponseProduct result = (SearchResponseProduct)seializer
							.Deserialize(new System.IO.StringReader(strData));
						// The page opens only when at least one filtered tank came back. A missing
						// or empty list gets the same "No data found" alert as an empty body.
						if (result != null && result.FilteredTanks != null && result.FilteredTanks.Count > 0)
						{
							await Navigation.PushAsync(new FilterTankDetails(result.FilteredTanks));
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
			catch (Exception err)
			{
				activityIndicatorLayout.IsVisible = false;
				// Failures from the request or from XML parsing are shown with the full exception
				// text.
				await DisplayAlert("OOPS", err.ToString(), "OK");
			}
		}
	}

	public class QuickSearchViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Starts as an empty list, so the binding has a source even when no searches are stored.
		/// </summary>
		private List<Search.SearchData> _quickSearchItemSource = new List<Search.SearchData>();

		public List<Search.SearchData> QuickSearchItemSource
		{
			get { return _quickSearchItemSource; }
			set
			{
				_quickSearchItemSource = value;
				OnPropertyChanged("QuickSearchItemSource");
			}
		}

		public QuickSearchViewModel()
		{
			DataBindingToList();
		}

		public void DataBindingToList()
		{
			// With no "SearchList" key, the empty initial list is kept.
			if (Xamarin.Forms.Application.Current.Properties.ContainsKey("SearchList"))
			{
				var obj = JsonConvert.DeserializeObject(Xamarin.Forms.Application.Current.Properties["SearchList"].ToString());
				QuickSearchItemSource = JsonConvert.DeserializeObject<List<Search.SearchData>>(obj.ToString());
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The null-conditional call skips the raise when nothing has subscribed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

/*
 * Runs the home screen of tank records: the constructor wires taps, switches, buttons and row
 * selection to a shared NewHomePageViewModel and to page navigation. Choosing a row in the list
 * view opens a popup whose details tap opens RendaNixTankDetails, while choosing a row in the grid
 * goes straight to TabbedHomePage. Each time the page appears, OnAppearing picks the list or grid
 * layout from Settings, then sends the stored credentials to a login endpoint. If the returned
 * contact has no email or phone number, it sends the user to AccountInfo.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Xml.Serialization;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using System.Collections.ObjectModel;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms.DataGrid;

namespace RendaNix.Pages
{
    public partial class NewHomePage : Xamarin.Forms.ContentPage
    {

        /// <summary>
        /// Set only in OnAppearing, and only when a stored user name exists; until then it is null
        /// when passed to the Mapping page.
        /// </summary>
        string UserNameGlobal;
        /// <summary>
        /// The last row chosen in the list or grid; the popup's details tap reads it, and it stays
        /// set after the popup closes.
        /// </summary>
        public Tanks selectedTankInfo;
        
        /// <summary>
        /// Holds the collection object that ListeviewItemSource returned when the page was built,
        /// not whatever the property returns later.
        /// </summary>
        public ObservableCollection<Tanks> SortedResponceData;
        public static GetEditorInstance EditorFactory;

        /// <summary>
        /// Signature for a factory that builds an editor page from its starting text; the static
        /// field above holds one such factory shared by all instances.
        /// </summary>
        public delegate ContentPage GetEditorInstance(string InitialEditorText);

            /// <summary>
            /// One view model serves both as the XAML binding source and as the target of every
            /// handler below, so both act on the same state.
            /// </summary>
            public NewHomePageViewModel newHomePageViewModel;
        public NewHomePage()
        {

            InitializeComponent();
            newHomePageViewModel = new NewHomePageViewModel();
            BindingContext = this.newHomePageViewModel;
            var tankDetailsTapGesture = new TapGestureRecognizer();
            tankDetailsTapGesture.Tapped += (s, e) => {
                // hide the menu
                popUpScrren.IsVisible = false;

                // The popup can open for a row that was not a Tanks instance, because the cast in
                // the list handler gives null, so navigation needs a selected tank.
                if (selectedTankInfo != null)
                {
                    Navigation.PushAsync(new RendaNixTankDetails(selectedTankInfo.TankID));
                }
            };
            tankDetailsRef.GestureRecognizers.Add(tankDetailsTapGesture);
            tankDetailsTapGesture.NumberOfTapsRequired = 1;

            var cancelMapInfoTapGesture = new TapGestureRecognizer();
            cancelMapInfoTapGesture.Tapped += (s, e) =>
            {
                // Once the popup is hidden, the grid's selection is cleared whether the grid or
                // the list layout is showing; if neither is visible, nothing is cleared.
                popUpScrren.IsVisible = false;
                if(!popUpScrren.IsVisible && GridViewLayoutStack.IsVisible)
                {
                    DataGrid002.SelectedItem = null;
                }
                else if(!popUpScrren.IsVisible && ListViewStackLayout.IsVisible)
                {
                    DataGrid002.SelectedItem = null;
                }
            };
            popUpScrren.GestureRecognizers.Add(cancelMapInfoTapGesture);
            cancelMapInfoTapGesture.NumberOfTapsRequired = 1;
            SearchTanks.Unfocused += (object sender, FocusEventArgs e) => {
                // Leaving the search box points the list back at the view model's full collection,
                // for example after a search narrowed it.
                homeListView.ItemsSource = newHomePageViewModel.ListeviewItemSource;
            };
            SearchTanks.TextChanged += (object sender, Xamarin.Forms.TextChangedEventArgs e) =>
            {
                
                // When the box is emptied, dropping focus lets the Unfocused handler reset the
                // list source, and loginFunctionAction then reloads the data.
                if (e.NewTextValue == null || e.NewTextValue == "")
                {
                    SearchTanks.Unfocus();
                    newHomePageViewModel.loginFunctionAction();
                }
            };

            tankNameSwitch.Toggled += (object sender, ToggledEventArgs e) =>
            {
                // Each column switch passes its new on/off state to the matching view model
                // method.
                newHomePageViewModel.TankNameVisibleSwitch(e.Value);
                
            };

            var filterTapButton = new TapGestureRecognizer();
            filterTapButton.Tapped += (s, e) =>
            {
                // The OK label closes the filter panel and reloads, so column choices take effect
                // on the refreshed data.
                FilterLayout.IsVisible = false;
                newHomePageViewModel.loginFunctionAction();
            };
            OKLabel.GestureRecognizers.Add(filterTapButton);
            filterTapButton.NumberOfTapsRequired = 1;

            tankIDSwitch.Toggled += (object sender, ToggledEventArgs e) =>
            {
                newHomePageViewModel.TankIdVisibleSwitch(e.Value);
                
            };
    
            productNameSwitch.Toggled += (object sender, ToggledEventArgs e) =>
            {
                newHomePageViewModel.ProductNameVisibleSwitch(e.Value);
                
            };

            gallonVolumeSwitch.Toggled += (object sender, ToggledEventArgs e) =>
            {
                newHomePageViewModel.VolumeVisibleSwitch(e.Value);
                
            };

            lastDateSwitch.Toggled += (object sender, ToggledEventArgs e) =>
            {
                // Unlike the other column switches, this one also closes the filter panel.
                FilterLayout.IsVisible = false;
                newHomePageViewModel.LastDateVisibleSwitch(e.Value);
            };


            QuickSearch.Clicked += (object sender, System.EventArgs e) =>
            {
                Navigation.PushAsync(new Search());
            };

            Sorting.Clicked += (object sender, System.EventArgs e) =>
            {
                Navigation.PushAsync(new PreferencesPage());
            };

            this.Mapping.Clicked += (object sender, System.EventArgs e) =>
            {
                Navigation.PushAsync(new Mapping(UserNameGlobal));
            };

            Title = "Home";
            SortedResponceData = newHomePageViewModel.ListeviewItemSource;

            DataGrid002.ItemSelected += (object sender, Xamarin.Forms.SelectedItemChangedEventArgs e) =>
            {
                // Setting SelectedItem to null below raises this event again with no item; this
                // return ends that second call. Clearing the selection lets the same row be chosen
                // again later.
                if (((Xamarin.Forms.DataGrid.DataGrid)sender).SelectedItem == null) return;
                selectedTankInfo = e.SelectedItem as Tanks;
                
                ((Xamarin.Forms.DataGrid.DataGrid)sender).SelectedItem = null;
                
                if (FilterLayout.IsVisible)
                {
                    FilterLayout.IsVisible = false;
                }
                if (selectedTankInfo != null)
                {
                    string TankIDSend = selectedTankInfo.TankID;
                    string productname = selectedTankInfo.ProductName;
                    // Grid rows skip the popup and open the tabbed page with the tank's ID and
                    // product name.
                    Navigation.PushAsync(new TabbedHomePage(TankIDSend, productname));
                    
                }
            };

            homeListView.ItemSelected += (object sender, Xamarin.Forms.SelectedItemChangedEventArgs e) =>
            {
                if (((ListView)sender).SelectedItem == null) return;
                selectedTankInfo = e.SelectedItem as Tanks;
                
                ((ListView)sender).SelectedItem = null;
                // List rows open the popup instead of navigating; its details tap then uses
                // selectedTankInfo.
                popUpScrren.IsVisible = true;

                if (FilterLayout.IsVisible)
                {
                    FilterLayout.IsVisible = false;
                }
                
            };
        }

        /// <summary>
        /// Each filter button only closes the filter panel.
        /// </summary>
        private void FilterByNameRef_Clicked(object sender, EventArgs e)
        {
            FilterLayout.IsVisible = false;
        }

        private void FilterByProductNameRef_Clicked(object sender, EventArgs e)
        {
            FilterLayout.IsVisible = false;
        }

        private void FilterbyGallonVolumeRef_Clicked(object sender, EventArgs e)
        {
            FilterLayout.IsVisible = false;
        }

        private void FilterByLastInchRef_Clicked(object sender, EventArgs e)
        {
            FilterLayout.IsVisible = false;
        }

        private void CreateNewRef_Clicked(object sender, EventArgs e)
        {
            popUpScrren.IsVisible = false;
            Navigation.PushAsync(new NewDisplaySet());
        }

        private void Handle_SearchButtonPressed1(object sender, EventArgs e)
        {
            var keyword = SearchTanks.Text;

            // The raw box text, which can be null or empty, goes to the view model unchanged.
            newHomePageViewModel.SearchClickEvent(keyword);
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The layout is chosen on every appearance, so a change made on another page applies
            // on return.
            if (Settings.isListOrGridVisible == true)
            {
                ListViewStackLayout.IsVisible = true;
                GridViewLayoutStack.IsVisible = false;
            }
            else
            {
                GridViewLayoutStack.IsVisible = true;
                ListViewStackLayout.IsVisible = false;
            }


            var client = new HttpClient();
            // Lifts the response buffer limit to int.MaxValue so a large reply is read in full; a
            // new client is made on each appearance.
            client.MaxResponseContentBufferSize = int.MaxValue;

            string UserName = "";
            string PassWord = "";
            // Without a stored user name, both credentials stay empty strings and are still sent.
            if (Application.Current.Properties.ContainsKey("userName"))
            {
                UserName = Application.Current.Properties["userName"].ToString();
                PassWord = Application.Current.Properties["password"].ToString();
                UserNameGlobal = UserName;
            }

            // Escaping keeps characters such as & or = in the credentials from splitting the query
            // string.
            Uri TankListClientURI = new Uri("http://tanklogin.example/LoginAPI.aspx?" +
                "Request+code=00&username=" + Uri.EscapeDataString(UserName) +
                "&password=" + Uri.EscapeDataString(PassWord));

            try
            {
                // Any exception from the request, the XML parsing or the later navigation is shown
                // as an alert with its full text.
                HttpResponseMessage response = await client.GetAsync(TankListClientURI);

                // A failed status or a blank body ends the method with no message.
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(ManageUsersResponceModel));

                        ManageUsersResponceModel responceData = (ManageUsersResponceModel)ser.Deserialize(new StringReader(content));

                        if (responceData != null)
                        {
                            // The response code is stored and saved before the contact check, so
                            // it is kept even if the page navigates away next.
                            Application.Current.Properties["ContactResponseCode"] = responceData.Contact.ResponseCode;
                            await Application.Current.SavePropertiesAsync();

                            if (string.IsNullOrWhiteSpace(responceData.Contact.ContactEMail) || string.IsNullOrWhiteSpace(responceData.Contact.ContactCellPhoneNumber))
                            {
                                // Awaiting the alert delays navigation until the user dismisses
                                // it. Because this runs on every appearance, coming back from
                                // AccountInfo repeats the check.
                                await this.DisplayAlert("", "Please Update Email and Phone number", "OK");
                                await Navigation.PushAsync(new AccountInfo());
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", ex.ToString(), "OK");
            }
        }
    }
}

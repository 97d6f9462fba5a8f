/*
 * Loads the signed-in user's tanks from a web API and exposes them to a list page through data
 * binding. Construction and RefreshCommand both run loginFunctionAction. That method downloads
 * XML, deserializes it into NewDataSet, copies the column visibility flags onto each tank, builds
 * a volume string and reformats the date. It then sorts by the order saved under the user name and
 * publishes the result in ListeviewItemSource. The visibility switch methods change only the view
 * model's own flags, so loaded tanks pick them up on the next load. SearchClickEvent filters the
 * last sorted list, and the property setters raise PropertyChanged for the bound view.
 */
using RendaNix.Pages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;

namespace RendaNix.Pages
{
    public class NewHomePageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Holds the last deserialized reply and is replaced on each successful load.
        /// </summary>
        public NewDataSet responceData;
        /// <summary>
        /// Starts empty so bindings have a collection before the first download finishes.
        /// </summary>
        private ObservableCollection<Tanks> _listeviewItemSource = new ObservableCollection<Tanks>();
        public ObservableCollection<Tanks> ListeviewItemSource
        {
            get { return _listeviewItemSource; }
            set
            {
                _listeviewItemSource = value;
                OnPropertyChanged("ListeviewItemSource");
            }
        }

        private bool _isLoadingVisible;
        public bool IsLoadingVisible
        {
            get { return _isLoadingVisible; }
            set
            {
                // Unlike the other setters, this one raises PropertyChanged only when the value
                // actually changes.
                if (_isLoadingVisible == value) return;
                _isLoadingVisible = value;
                OnPropertyChanged("IsLoadingVisible");
            }
        }
        
        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }


        /// <summary>
        /// All five column flags start true, so every column shows until a switch turns it off.
        /// </summary>
        private bool _isLastDateVisible=true;
        public bool IsLastDateVisible
        {
            get { return _isLastDateVisible; }
            set
            {
                _isLastDateVisible = value;
                OnPropertyChanged("IsLastDateVisible");
            }
        }

        private bool _isGallonVolumeVisible=true;
        public bool IsGallonVolumeVisible
        {
            get { return _isGallonVolumeVisible; }
            set
            {
                _isGallonVolumeVisible = value;
                OnPropertyChanged("IsGallonVolumeVisible");
            }
        }

        private bool _isProductNameVisible=true;
        public bool IsProductNameVisible
        {
            get { return _isProductNameVisible; }
            set
            {
                _isProductNameVisible = value;
                OnPropertyChanged("IsProductNameVisible");
            }
        }

        private bool _isTankNumberVisible=true;
        public bool IsTankNumberVisible
        {
            get { return _isTankNumberVisible; }
            set
            {
                _isTankNumberVisible = value;
                OnPropertyChanged("IsTankNumberVisible");
            }
        }


        private bool _isTankNameVisible=true;
        public bool IsTankNameVisible
        {
            get { return _isTankNameVisible; }
            set
            {
                _isTankNameVisible = value;
                OnPropertyChanged("IsTankNameVisible");
            }
        }

        public NewHomePageViewModel()
        {
            // The load starts without being awaited, so the constructor returns at once and the
            // list fills in later. As an async void method, its outcome shows only through the
            // properties it sets.
            loginFunctionAction();

            // Pull-to-refresh reruns the same full load, sort step included.
            _refreshCommand = new Command(() => loginFunctionAction());
        }

        private Command _refreshCommand;

        public Command RefreshCommand => _refreshCommand;
        

        public async void loginFunctionAction()
        {
            string userName = "";
            string password = "";
            // Without a stored user name, both credentials go out as empty strings.
            if(Application.Current.Properties.ContainsKey("userName"))
            {
                userName = Application.Current.Properties["userName"].ToString();
                password = Application.Current.Properties["password"].ToString();
            }
          

            IsLoadingVisible = true;
            var client = new HttpClient();
            // Raising the buffer limit to int.MaxValue lets a large tank list be read in full.
            client.MaxResponseContentBufferSize = int.MaxValue;

            var uri = new Uri("http://api.tankportal.example/TanksApi.aspx?Username=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password));

            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();

                    if (!string.IsNullOrWhiteSpace(content))
                    {
                       IsLoadingVisible = false;
                        // The XML root must match NewDataSet. Malformed XML throws and lands in
                        // the catch below, which clears both indicators.
                        XmlSerializer serializer = new XmlSerializer(typeof(NewDataSet));
                        responceData = (NewDataSet)serializer.Deserialize(new StringReader(content));
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                         {
                             IsLoadingVisible = false;
                             IsRefreshing = false;
                        });

                       
                       
                        for (int i = 0; i < responceData.Tanks.Count; i++)
                        {
                            Tanks obj = responceData.Tanks[i];
                            // Copies the current view-model flag onto the tank so each row can
                            // bind to its own property. For example, after
                            // TankNameVisibleSwitch(false) and a refresh, every row gets
                            // TankNameVisible false.
                            if(IsTankNameVisible)
                            {
                                obj.TankNameVisible = true;
                            }
                            else
                            {
                                obj.TankNameVisible =false;
                            }

                            if (IsTankNumberVisible)
                            {
                                obj.TankNumberVisible = true;
                            }
                            else
                            {
                                obj.TankNumberVisible = false;
                            }

                            if (IsProductNameVisible)
                            {
                                obj.ProductNameVisible = true;
                            }
                            else
                            {
                                obj.ProductNameVisible = false;
                            }

                            if (IsGallonVolumeVisible)
                            {
                                obj.GallonVolumeVisible = true;
                            }
                            else
                            {
                                obj.GallonVolumeVisible = false;
                            }

                            if (IsLastDateVisible)
                            {
                                obj.LastDateVisible = true;
                            }
                            else
                            {
                                obj.LastDateVisible = false;
                            }

                            // Drops the first four characters of the site ID, so "ABCD123" becomes
                            // "123", and the Site Number sort uses this trimmed value. An ID
                            // shorter than four characters throws and ends the whole load in the
                            // catch.
                            string siteID = responceData.Tanks[i].SiteID.Remove(0, 4);
                            obj.SiteID = siteID;
                            // LastInch "42", GallonVolume "1500" and Units "gal" give "42 / 1500
                            // gal".
                            string volstring = responceData.Tanks[i].LastInch + " / " + responceData.Tanks[i].GallonVolume + " " + responceData.Tanks[i].Units;
                            obj.LastInchAndGallonVolume = volstring;

                            // Parse and ToString both use the current culture. With a 12-hour
                            // pattern the text splits into date, time and AM/PM (three parts);
                            // otherwise it splits into date and time (two).
                            DateTime tempDate = System.DateTime.Parse(obj.LastDate);
                            string[] tempArr = tempDate.ToString().Split(' ');
                            string date = tempArr[0];
                            // In 24-hour mode the time is reparsed with the invariant h:mm:ss tt
                            // pattern, so "3:05:09 PM" becomes "15:05:09". Otherwise the parts are
                            // joined back unchanged.
                            if (Settings.isTimeStame24)
                            {
                                string time = "";
                                if (tempArr.Count() == 3)
                                {
                                    time = tempArr[1] + " " + tempArr[2];
                                }
                                else
                                {
                                    time = tempArr[1];
                                }
                                string outTime = DateTime.ParseExact(time, "h:mm:ss tt", CultureInfo.InvariantCulture).ToString("HH:mm:ss");
                                date = date + " " + outTime;
                            }
                            else
                            {
                                if (tempArr.Count() == 3)
                                {
                                    date = date + " " + tempArr[1] + " " + tempArr[2];
                                }
                                else
                                {
                                    date = date + " " + tempArr[1];
                                }
                            }
                            // LastDate now holds display text, and the date sorts below parse this
                            // reformatted value.
                            obj.LastDate = date;
                        }


                        // This read has no ContainsKey check, so a missing user name throws here
                        // and ends in the catch.
                        string userNameString = Application.Current.Properties["userName"].ToString();
                        string selectedSortOrder = "";

                        // The sort choice is stored per user, keyed by the user name itself.
                        if (Application.Current.Properties.ContainsKey(userNameString))
                        {
                            selectedSortOrder = Application.Current.Properties[userNameString].ToString();
                        }
                        else
                        {
                            selectedSortOrder = "";
                        }

                        if (selectedSortOrder == "Site Number")
                        {
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => x.SiteID).ToList());
                        }
                        else if (selectedSortOrder == "Tank Number")
                        {
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => x.TankNumber).ToList());
                        }
                        else if (selectedSortOrder == "Site/Tank")
                        {
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => x.TankID).ToList());
                        }
                        else if (selectedSortOrder == "Company Name")
                        {
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => x.Name).ToList());
                        }
                        else if (selectedSortOrder == "Date (Ascending)")
                        {

                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => DateTime.Parse(x.LastDate)).ToList());
                        }
                        else if (selectedSortOrder == "Date (Descending)")
                        {
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderByDescending(x => DateTime.Parse(x.LastDate)).ToList());
                        }
                        else if (selectedSortOrder == "Volume")
                        {
                            // GallonVolume is parsed as a number with the invariant culture, so
                            // 900 sorts before 1500, where a text comparison would put "1500"
                            // first. A value that doesn't parse throws when ToList runs and ends
                            // the load in the catch.
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => double.Parse(x.GallonVolume, CultureInfo.InvariantCulture)).ToList());
                        }
                        else if (selectedSortOrder == "Product")
                        {
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => x.ProductName).ToList());
                        }
                        else if (selectedSortOrder == "Alarms")
                        {
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => x.ZoneStatus).ToList());
                        }
                        else if (selectedSortOrder == "Product/Volume")
                        {
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => x.ProductName).ThenBy(x => double.Parse(x.GallonVolume, CultureInfo.InvariantCulture)).ToList());
                        }
                        else if (selectedSortOrder == "Product/Status")
                        {
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => x.ProductName).ThenBy(x => x.ZoneStatus).ToList());
                        }
                        else
                        {
                            // Any other choice, including an empty one when nothing is saved,
                            // falls back to TankID order, the same as Site/Tank.
                            sortOrderListTemp = new ObservableCollection<Tanks>(responceData.Tanks.OrderBy(x => x.TankID).ToList());
                        }

                        // When the reply has no tanks, the raw list, which is also empty, is
                        // published instead.
                        if (sortOrderListTemp.Count > 0)
                        {
                            ListeviewItemSource = sortOrderListTemp;
                        }
                        else
                        {
                            ListeviewItemSource = responceData.Tanks;
                        }

                        IsRefreshing = false;
                    }

                    else
                    {
                        IsLoadingVisible = false;
                        IsRefreshing = false;
                    }
                }
                else
                {
                    IsLoadingVisible = false;
                    IsRefreshing = false;
                }

            }
            catch (Exception)
            {
                IsLoadingVisible = false;
                IsRefreshing = false;
            }
        }

		/// <summary>
		/// Holds the last sorted list, and SearchClickEvent filters from it, so each search starts
		/// from the full list rather than from the previous results. It stays null until a load
		/// reaches the sort step.
		/// </summary>
		public ObservableCollection<Tanks> sortOrderListTemp;
		public void SortOrder()
		{
			
		}


        /// <summary>
        /// These switches only set the flag and notify; tanks already in the list keep their copied
        /// values until the next load.
        /// </summary>
        public void TankNameVisibleSwitch(Boolean isVisible)
        {
            IsTankNameVisible = isVisible;
        }

        public void TankIdVisibleSwitch(Boolean isVisible)
        {
            IsTankNumberVisible = isVisible;
        }

        public void ProductNameVisibleSwitch(Boolean isVisible)
        {
            IsProductNameVisible = isVisible;
        }

        public void VolumeVisibleSwitch(Boolean isVisible)
        {
            IsGallonVolumeVisible = isVisible;
        }

        public void LastDateVisibleSwitch(Boolean isVisible)
        {
            IsLastDateVisible = isVisible;
        }

        public void SearchClickEvent(string searchText)
        {
            List<Tanks> tempList;
            // TankID must contain the text under case-sensitive ordinal matching, while
            // ProductName only needs to start with it, ignoring case. An empty search matches
            // every tank. Before any sort has run, the bound list is filtered instead.
            tempList = (sortOrderListTemp ?? ListeviewItemSource).Where(x => x.TankID.Contains(searchText) || x.ProductName.StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase)).ToList();
            ListeviewItemSource = new ObservableCollection<Tanks>(tempList);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event with no subscribers do nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Drives the app's pages through the Phone test driver against the Server fake to check the home
 * screen's sort orders and list mode, a tank's detail tabs and zone limits, the search page with
 * saved and quick filters, and the tank maps. Each test first reaches the home through OpenHome,
 * then taps, types and picks named controls and reads back rows, labels, dialogs or map pins. Rows
 * come back as quoted cells joined by " | ", which HomeTanks and ResultTanks split into tank IDs.
 * Server data is changed, and failures are forced through Server.FailStatus or NetworkDown, before
 * the tap that sends the request.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using RendaNix.Pages;
using Xamarin.Forms;
using Xunit;
using Map = Xamarin.Forms.Maps.Map;

namespace RendaNix.Tests
{
    /* The sort order and the list/grid home (from Settings), a tank's tabs, search with saved filters,
       and the maps of tanks. */
    public class SearchTests : AppTest
    {
        /* Logs in and opens the home of PreferencesPage through Settings' sort order, choosing sort (and the list view). */
        void OpenHome(string user, string password, string sort, bool list = false)
        {
            // The sort is chosen only after logging in, because the first test shows the choice is
            // kept per user.
            LogIn(user, password);
            SortHome(sort, list);
        }

        /* The TankIDs of the home grid's rows, or of the search results (site and the short tank number). */
        string[] HomeTanks() => Phone.RowTexts("DataGrid002").Select(r => r.Split(" | ")[0].Trim('"')).ToArray();
        /// <summary>
        /// Result rows hold the short tank number in cell 0 and the site in cell 1, so the two are
        /// joined in reverse order. For example, a row starting "02" | "10010002" gives 1001000202,
        /// which is the ID that tankDetailsRef later shows for that row.
        /// </summary>
        string[] ResultTanks(string list = "DataGrid003") =>
            Phone.RowTexts(list).Select(r => r.Split(" | ")).Select(c => c[1].Trim('"') + c[0].Trim('"')).ToArray();

        /// <summary>
        /// Takes the map as the first child of the page's StackLayout. The casts throw on any other
        /// layout, so this is only called once a Mapping or FilteredMapping page is showing.
        /// </summary>
        Map MapOnScreen() => Phone.Look(() => (Map)((StackLayout)((ContentPage)Phone.Page).Content).Children[0]);
        /// <summary>
        /// Each pin becomes "label lat,lon". The doubles are formatted in the culture that is
        /// current when this runs, so the expected strings use dots.
        /// </summary>
        string[] Pins(Map map) => Phone.Look(() => map.Pins.Select(p => $"{p.Label} {p.Position.Latitude},{p.Position.Longitude}").ToArray());

        /// <summary>
        /// A null product leaves the picker as it is, so only the named switches are changed. Each
        /// switch gets one Toggle before Search runs.
        /// </summary>
        void SearchFor(string product, params string[] switches)
        {
            if (product != null) Phone.Pick("ProductPicker", product);
            foreach (var s in switches) Phone.Toggle(s);
            Phone.Tap("Search");
        }

        [Fact]
        public void SortOrder_OpensTheHomeInThatOrder_AndIsKeptForTheUser()
        {
            OpenHome("jsmith", "Tank2024", "Date (Descending)");

            Assert.IsType<NewHomePage>(Phone.Page);
            // Date (Descending) puts the latest reading first, so 1001000302 heads the grid. Its
            // reading time is the last cell of the row checked below.
            Assert.Equal(new[] { "1001000302", "1001000301", "1001000202", "1001000201", "1001000102", "1001000101" }, HomeTanks());
            // The first row is compared whole, so this also pins the cell order: ID, short tank
            // number, product and so on.
            Assert.Equal("\"1001000302\" | \"0003\" | \"Motor Oil\" | \"30 / 312 Gallons\" | \"OK\" | \"6/12/2025 6:05:00 PM\"", Phone.RowTexts("DataGrid002")[0]);

            // Restarting checks that the choice survives a restart. The same user's picker title
            // reports it, while the other user still sees the plain "Sort Order" title.
            Restart();
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Preferences/Manager");
            Phone.Tap("SortOrderRef");
            Assert.Equal("Current Sorting Order: Date (Descending)", Phone.Look(() => ((Picker)Phone.Page.FindByName("pickerRef")).Title));
            Phone.Menu("Logout");
            LogIn("mjones", "Fuel55");
            Phone.Menu("Preferences/Manager");
            Phone.Tap("SortOrderRef");
            Assert.Equal("Sort Order", Phone.Look(() => ((Picker)Phone.Page.FindByName("pickerRef")).Title));
        }

        /// <summary>
        /// For example, Tank Number lists the 01 tanks of sites 0001, 0002 and 0003 before their 02
        /// tanks.
        /// </summary>
        [Theory]
        [InlineData("Tank Number", "1001000101 1001000201 1001000301 1001000102 1001000202 1001000302")]
        [InlineData("Company Name", "1001000201 1001000101 1001000102 1001000202 1001000301 1001000302")]
        [InlineData("Alarms", "1001000201 1001000202 1001000102 1001000101 1001000301 1001000302")]
        [InlineData("Product/Status", "1001000101 1001000201 1001000202 1001000301 1001000302 1001000102")]
        [InlineData("Volume", "1001000201 1001000302 1001000102 1001000101 1001000202 1001000301")]
        public void SortOrder_OrdersTheHome(string sort, string tanks)
        {
            OpenHome("jsmith", "Tank2024", sort);
            Assert.Equal(tanks.Split(' '), HomeTanks());
        }

        [Fact]
        public void Home_AsAList_SearchesSwitchesColumnsAndOpensThePopup()
        {
            OpenHome("jsmith", "Tank2024", "Site Number", list: true);

            // Enter runs the text search over the list, which leaves 1001000101 and 1001000201.
            // The first of these still shows its name cell.
            Phone.Type("SearchTanks", "Di");
            Phone.Enter("SearchTanks");
            Assert.Equal(new[] { "1001000101", "1001000201" }, Phone.RowTexts("homeListView").Select(r => r.Split(" | ")[0].Trim('"')));
            Assert.Contains("\"Diesel Main\"", Phone.RowTexts("homeListView")[0]);

            // The column switches apply on OK, which reloads all tanks.
            Phone.Toggle("tankNameSwitch");
            Phone.Tap("OKLabel");
            Assert.Equal(6, Phone.RowTexts("homeListView").Count);
            // With the name switch turned off, the name cell disappears from the row.
            Assert.DoesNotContain("\"Diesel Main\"", Phone.RowTexts("homeListView")[0]);

            // In list mode a row is only selected, and the popup's tankDetailsRef opens the
            // details, unlike the grid, where selecting a row opens them at once.
            Phone.Select("homeListView", "1001000202");
            Phone.Tap("tankDetailsRef");
            Assert.IsType<RendaNixTankDetails>(Phone.Page);
            Assert.Equal("High", Phone.Text("ZoneStatusRef"));
            Phone.Back();
            Phone.Select("homeListView", "1");
            Phone.Tap("Create New");
            Assert.IsType<NewDisplaySet>(Phone.Page);
        }

        [Fact]
        public void Home_LoadsForAPasswordWithAHash_SearchesAllTanksAgain_AndStopsLoadingOnAServerError()
        {
            // Both the stored password and the typed one contain #, so the login and the home's
            // requests must carry it intact. Six rows show that the home loaded.
            Server.Store.User("jsmith").Password = "Tank#2024";
            OpenHome("jsmith", "Tank#2024", "Site Number");
            Assert.Equal(6, HomeTanks().Length);

            // A second search replaces the first rather than narrowing its results: "Motor" after
            // "Di" still finds 1001000302 among all six tanks.
            Phone.Type("SearchTanks", "Di");
            Phone.Enter("SearchTanks");
            Phone.Type("SearchTanks", "Motor");
            Phone.Enter("SearchTanks");
            Assert.Equal(new[] { "1001000302" }, HomeTanks());

            // With every request failing, the reload from OK must still clear the view model's
            // loading flag.
            Server.FailStatus = 500;
            Phone.Tap("OKLabel");
            Assert.False(Phone.Look(() => ((NewHomePage)Phone.Page).newHomePageViewModel.IsLoadingVisible));
        }

        [Fact]
        public void Home_SendsTheUserToAccountInfo_WhenPhoneOrEmailIsBlank()
        {
            // This account's phone or email is blank on the server, so the home asks for them
            // first, and answering the dialog opens AccountInfo.
            OpenHome("guest", "Guest123", "Site Number");

            Assert.Equal("Please Update Email and Phone number", Phone.Dialog.Message);
            Phone.Answer();
            Assert.IsType<AccountInfo>(Phone.Page);
        }

        [Fact]
        public void TankTabs_ShowTheTank_AndSavedZoneLimitsMoveTheHomeFigures()
        {
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Select("DataGrid002", "1001000101");

            Assert.IsType<RendaNixTankDetails>(Phone.Page);
            // The details tab shows this tank's level, volume, zone, site name, percent and
            // reading time.
            Assert.Equal(new[] { "60", "5000", "OK", "North Depot", "50", "6/12/2025 6:00:00 AM" },
                new[] { "LastInchRef", "GallonVolumeRef", "ZoneStatusRef", "NameRef", "PercentRef", "LastDateRef" }.Select(Phone.Text));
            // The battery and signal are those of the tank's transmitter, as Site Health shows them.
            Assert.Equal(new[] { "3.58", "12.4", "Good", "22", "3.3", "3.1" },
                new[] { "BatteryVoltageRef", "AuxVoltageRef", "BatteryStatusRef", "SignalStrengthref", "BatteryLowRef", "BatteryCriticalRef" }.Select(Phone.Text));
            // The Low label starts at the stored 2500, the value that the theory further below
            // expects to survive a refused save.
            Phone.Tab("Tank Status");
            Assert.Equal("Current Low value: 2500", Phone.Text("LowLabel"));
            // The limits are typed in falling order (9500, 9000, 6000, 1000, 200), which the save
            // accepts. A Low of 6000 on a tank holding 5000 gallons puts that tank in the Low
            // zone.
            foreach (var (entry, value) in new[] { ("MaxFill", "9500"), ("Full", "9000"), ("Low", "6000"), ("Critical", "1000"), ("Heel", "200") })
                Phone.Type("EnterNew" + entry + "Entry", value);
            Phone.Tap("Save");

            Assert.Equal("Current Low value: 6000", Phone.Text("LowLabel"));
            Phone.Tab("Tank History");
            Assert.IsType<TankDetailsPage>(Phone.Page);
            Phone.Menu("Home Page");
            // The home reached from the menu uses dataGrid, whose rows begin with the zone in
            // brackets, and its first row now reads Low for tank 01.
            Assert.StartsWith("[Low] | \"01\"", Phone.RowTexts("dataGrid")[0]);
        }

        [Fact]
        public void TankDetails_OnAServerError_SaysSo()
        {
            OpenHome("jsmith", "Tank2024", "Site Number", list: true);
            Phone.Select("homeListView", "1001000101");
            // The failure is set after the row is selected, so only the details request fails. The
            // test then checks that the alert appears and the activity indicator is gone.
            Server.FailStatus = 500;
            Phone.Tap("tankDetailsRef");

            Assert.Equal("No data found", Alert());
            Assert.DoesNotContain("activityIndicatorLayout", Phone.Screen());
        }

        [Fact]
        public void ZoneLimits_ShowAMessage_OnAServerErrorOrALostNetwork()
        {
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Select("DataGrid002", "1001000101");
            Phone.Tab("Tank Status");
            // Every field gets a value, so the empty-field check is not what stops the save here.
            foreach (var entry in new[] { "MaxFill", "Full", "Low", "Critical", "Heel" }) Phone.Type("EnterNew" + entry + "Entry", "1");
            Server.FailStatus = 500;
            Phone.Tap("Save");
            Assert.Equal("Something went wrong. Please try again.", Alert());

            // A lost network is tried after the 500 error. It must give the same message and leave
            // Phone.Crashes empty.
            NetworkDown();
            Phone.Tap("Save");
            Assert.Equal("Something went wrong. Please try again.", Alert());
            Assert.Empty(Phone.Crashes);
        }

        /// <summary>
        /// An empty Low, or a Low of 9600 above the Full of 9000, must both leave 2500 on screen
        /// and on the server. Only the empty field raises a dialog.
        /// </summary>
        [Theory]
        [InlineData("9500", "9000", "", "1000", "200")]
        [InlineData("9500", "9000", "9600", "1000", "200")]
        public void ZoneLimits_AreKept_WhenAFieldIsEmptyOrTheyAreOutOfOrder(string maxFill, string full, string low, string critical, string heel)
        {
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Select("DataGrid002", "1001000101");
            Phone.Tab("Tank Status");
            foreach (var (entry, value) in new[] { ("MaxFill", maxFill), ("Full", full), ("Low", low), ("Critical", critical), ("Heel", heel) })
                Phone.Type("EnterNew" + entry + "Entry", value);
            Phone.Tap("Save");

            if (low == "") Assert.Equal("One of the fields is empty. Please complete before submit.", Phone.Dialog.Message);
            else Assert.Empty(Phone.Dialogs);
            Assert.Equal("Current Low value: 2500", Phone.Text("LowLabel"));
            Assert.Equal(2500, Server.Store.Tanks.First(t => t.TankID == "1001000101").LowGallons);
        }

        [Fact]
        public void Search_SavesANamedFilter_AndRunsItAgainOnTodaysFigures()
        {
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Tap("Search");
            // The picker text starts with its selection, --Select--, and then lists All ahead of
            // the products.
            Assert.Equal("\"\" of --Select-- | All | Diesel | Diesel Exhaust Fluid | Heating Oil | Jet Fuel | Motor Oil | Unleaded Gasoline",
                Phone.Text("ProductPicker"));
            // The sort chosen here orders the results: Date (Descending) puts 1001000201 ahead of
            // 1001000102.
            Phone.Pick("SortPickerRef", "Date (Descending)");
            SearchFor("All", "criticalLevelSwitchref", "lowLevelSwitchRef");
            Phone.Type("searchTitleRef", "Running low");
            // Saving with a title stores the filter and also runs it, which lands on
            // FilterTankDetails.
            Phone.Tap("searchSaveBtn");

            Assert.IsType<FilterTankDetails>(Phone.Page);
            Assert.Equal(new[] { "1001000201", "1001000102" }, ResultTanks());
            // A result row opens the tank's tabs, with Tank Details marked by *.
            Phone.Select("DataGrid003", "1");
            Assert.Contains("tabs: Tank Details* | Tank Status | Tank History", Phone.Screen());
            Phone.Back();
            Phone.Back();

            // Back on the search, the products are listed once and the saved filter is offered.
            Assert.Equal(8, Phone.Look(() => ((Picker)Phone.Page.FindByName("ProductPicker")).Items.Count));
            // Saved filters are kept as a JSON array in Application.Current.Properties under
            // SearchList, and Single proves exactly one was stored.
            var saved = JsonConvert.DeserializeObject<Search.SearchData[]>(Phone.Look(() => Application.Current.Properties["SearchList"].ToString())).Single();
            Assert.Equal(("Running low", "All", true, true, false, false), (saved.searchTitle, saved.ProductName, saved.CriticalLevel, saved.LowLevel, saved.OkLevel, saved.HighLevel));
            // The stored URL carries one Zone parameter for each switched-on zone, Critical then
            // Low.
            Assert.EndsWith("&RequestType=FilteredTanks&Zone=Critical&Zone=Low", saved.finalUrl);

            // The saved filter is a query: run again, it finds the tanks that are low now.
            Server.Store.Tanks.First(t => t.TankID == "1001000101").LowGallons = 6000;
            // With the Low limit of 1001000101 raised to 6000, that tank is Low now. Running the
            // same saved query again therefore returns three tanks where the first run gave two.
            Phone.Select("QuickListView", "Running low");
            Assert.Equal("Running low", Phone.Page.Title);
            Assert.Equal(new[] { "1001000101", "1001000102", "1001000201" }, ResultTanks());
        }

        /// <summary>
        /// Zones are switch names separated by spaces, and an empty string means none. A days value
        /// turns on CommunicationsSwitch and types the count. An empty tanks string expects "No
        /// data found". For example, Motor Oil finds 1001000302 with 1 day but nothing with 100000
        /// days.
        /// </summary>
        [Theory]
        [InlineData("Diesel", "", null, "1001000101")]
        [InlineData("All", "highLavelSwitchRef", null, "1001000202")]
        [InlineData("All", "okLevelSwitchRef criticalLevelSwitchref", null, "1001000101 1001000201 1001000301 1001000302")]
        [InlineData("Motor Oil", "", "1", "1001000302")]
        [InlineData("Motor Oil", "", "100000", "")]
        [InlineData("Unleaded Gasoline", "okLevelSwitchRef", null, "")]
        public void Search_FindsTheTanksOfTheProductZonesAndDaysWithoutData(string product, string zones, string days, string tanks)
        {
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Tap("Search");
            // In list mode the results appear in filterListView, which ResultTanks is given by
            // name below.
            Phone.Toggle("ListViewSwitchRef");
            if (days != null)
            {
                Phone.Toggle("CommunicationsSwitch");
                Phone.Type("NumberOfDaysAgoEntry", days);
            }
            SearchFor(product, zones.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            // searchCancelBtn runs the search without saving it, so SearchList is never created.
            Phone.Tap("searchCancelBtn");

            if (tanks == "")
            {
                Assert.Equal("No data found", Phone.Dialog.Message);
                return;
            }
            Assert.Equal(tanks.Split(' '), ResultTanks("filterListView"));
            Assert.False(Phone.Look(() => Application.Current.Properties.ContainsKey("SearchList")));
        }

        [Fact]
        public void Search_AsksForAChoiceAndATitle()
        {
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Tap("Search");
            // Searching with nothing chosen raises the first alert. A product alone gets past
            // that, but saving without a title is refused and the page stays on Search.
            Phone.Tap("Search");
            Assert.Equal("Please Select at least one", Phone.Dialog.Message);
            Phone.Answer();

            SearchFor("Diesel");
            Phone.Tap("searchSaveBtn");
            Assert.Equal("Please Enter Search title", Phone.Dialog.Message);
            Phone.Answer();
            Assert.IsType<Search>(Phone.Page);
        }

        [Fact]
        public void Search_ListsAndFinds_ForAPasswordWithAnAmpersand()
        {
            // The password contains &, so the search's requests must carry it intact to get the
            // Diesel tank back.
            Server.Store.User("jsmith").Password = "Tank&2024";
            OpenHome("jsmith", "Tank&2024", "Site Number");
            Phone.Tap("Search");
            SearchFor("Diesel");
            Phone.Tap("searchCancelBtn");
            Assert.Equal(new[] { "1001000101" }, ResultTanks());
        }

        [Fact]
        public void SearchAndQuickSearch_ShowAFailure_WhenTheServerRefuses()
        {
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Tap("Search");
            SearchFor("Jet Fuel");
            Phone.Type("searchTitleRef", "Jet");
            Phone.Tap("searchSaveBtn");
            Phone.Back();
            // A day count that is not a whole number: the server answers 400.
            Phone.Toggle("CommunicationsSwitch");
            Phone.Type("NumberOfDaysAgoEntry", "1.5");
            Phone.Tap("Search");
            Phone.Tap("searchCancelBtn");
            Ok("Something went wrong. Please try again.");
            // The saved filter then fails from the search page's quick list and again from the
            // Quick Search page. Each time the message appears, the spinner layout is hidden, and
            // the page does not move.
            Server.FailStatus = 500;
            Phone.Select("QuickListView", "Jet");
            Ok("Something went wrong. Please try again.");
            Assert.False(Phone.Look(() => Phone.Page.FindByName<StackLayout>("activityIndicatorLayout").IsVisible));
            Phone.Menu("Quick Search");
            Phone.Select("QuickListView", "Jet");
            Ok("Something went wrong. Please try again.");
            Assert.IsType<QuickSearchPage>(Phone.Page);
        }

        [Fact]
        public void Results_AsAList_OpenDetailsAndHistoryFromThePopup()
        {
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Tap("Search");
            Phone.Toggle("ListViewSwitchRef");
            SearchFor("Heating Oil");
            Phone.Tap("searchCancelBtn");

            // Only the first ten cells are compared. Cells 0 and 1 give 02 and site 10010002,
            // which tankDetailsRef confirms as 1001000202.
            Assert.Equal("\"02\" | \"10010002\" | \"Heating Oil\" | \"90\" | \"5625\" | \"High\" | \"45 Riverfront Drive\" | \"\" | \"Peoria\" | \"IL\"",
                string.Join(" | ", Phone.RowTexts("filterListView")[0].Split(" | ").Take(10)));
            Phone.Select("filterListView", "1");
            Phone.Tap("tankHistoryRef");
            Assert.IsType<TankDetailsPage>(Phone.Page);
            Phone.Back();
            Phone.Select("filterListView", "1");
            Phone.Tap("tankDetailsRef");
            Assert.Equal("1001000202", Phone.Text("tankIdRef"));
        }

        [Fact]
        public void QuickSearch_FromTheMenu_RunsAndDeletesSavedFilters()
        {
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Tap("Search");
            SearchFor("Jet Fuel");
            Phone.Type("searchTitleRef", "Jet");
            Phone.Tap("searchSaveBtn");
            Phone.Back();
            // The Diesel filter is saved under the same title, Jet, so two entries share it.
            SearchFor("Diesel");
            Phone.Type("searchTitleRef", "Jet");
            Phone.Tap("searchSaveBtn");

            Phone.Menu("Quick Search");
            Assert.IsType<QuickSearchPage>(Phone.Page);
            // Selecting Jet runs the first entry: the result is the Jet Fuel tank 1001000301, not
            // the Diesel tank 1001000101.
            Phone.Select("QuickListView", "Jet");
            Assert.Equal(new[] { "1001000301" }, ResultTanks());
            Phone.Back();
            // Both filters of that title go.
            Phone.TapInRow("QuickListView", "Jet", "Delete");

            // After Delete the stored SearchList is an empty JSON array rather than a missing key.
            Assert.Empty(Phone.RowTexts("QuickListView"));
            Assert.Equal("[]", Phone.Look(() => Application.Current.Properties["SearchList"].ToString()));
        }

        [Fact]
        public void Map_PinsEveryTankOfTheClientThatHasAPosition()
        {
            // Site 10010002 gets position 0,0 and tank 1001000302 gets its own latitude. As a
            // result none of site 0002's tanks get pins, and 1001000302 is pinned at 39.9 instead
            // of its site's 39.83, keeping the site's longitude.
            Server.Store.Site("10010002").Latitude = Server.Store.Site("10010002").Longitude = 0;
            Server.Store.Tanks.First(t => t.TankID == "1001000302").GpsLat = 39.9;
            // The phone's position is set before the map opens. The last test shows that without
            // it the map falls back and a dialog appears.
            Phone.Gps(38.5, -90.2);
            OpenHome("mjones", "Fuel55", "Site Number");
            Phone.Tap("Map");

            Assert.IsType<Mapping>(Phone.Page);
            Assert.Equal(new[]
            {
                "Tank ID: 1001000101 39.8,-89.64", "Tank ID: 1001000102 39.8,-89.64",
                "Tank ID: 1001000301 39.83,-88.87", "Tank ID: 1001000302 39.9,-88.87",
            }, Pins(MapOnScreen()));
        }

        [Fact]
        public void Map_ShowsAFailure_WhenTheNetworkIsDown()
        {
            Phone.Gps(38.5, -90.2);
            OpenHome("mjones", "Fuel55", "Site Number");
            NetworkDown();
            Phone.Tap("Map");

            Ok("Something went wrong. Please try again.");
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void Maps_PinTheTanks_OnAPhoneThatWritesDecimalCommas()
        {
            Phone.Gps(38.5, -90.2);
            OpenHome("jsmith", "Tank2024", "Site Number");
            Map map, filtered;
            // The culture is switched through Phone.Act and put back in finally, so a failing step
            // cannot leave de-DE in place for later tests.
            Phone.Act(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));
            try
            {
                Phone.Tap("Map");
                map = MapOnScreen();
                Phone.Back();
                Phone.Tap("Search");
                SearchFor("All", "criticalLevelSwitchref");
                Phone.Tap("searchCancelBtn");
                Phone.Tap("Map");
                filtered = MapOnScreen();
            }
            finally { Phone.Act(() => CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture); }

            // The pins are read only after the culture is restored, so their text uses dots, while
            // both maps were built under de-DE.
            Assert.Contains("Tank ID: 1001000201 40.69,-89.59", Pins(map));
            Assert.Equal(new[] { "Tank ID: 1001000201 40.69,-89.59" }, Pins(filtered));
        }

        [Theory]
        [InlineData(true, 38.5, -90.2)]
        [InlineData(false, 37.6569046292386, -97.3744025260552)]
        public void FilteredMap_PinsTheResults_AroundThePhonesPosition(bool gps, double latitude, double longitude)
        {
            // Without Phone.Gps the page reports "Cannot get location" and centers on the fallback
            // position given in the second case.
            if (gps) Phone.Gps(38.5, -90.2);
            OpenHome("jsmith", "Tank2024", "Site Number");
            Phone.Tap("Search");
            SearchFor("All", "criticalLevelSwitchref");
            Phone.Tap("searchCancelBtn");
            Phone.Tap("Map");

            Assert.IsType<FilteredMapping>(Phone.Page);
            if (!gps) Assert.StartsWith("Cannot get location", Phone.Dialog.Message);
            var map = MapOnScreen();
            Assert.Equal((latitude, longitude), Phone.Look(() => (map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude)));
            Assert.Equal(new[] { "Tank ID: 1001000201 40.69,-89.59" }, Pins(map));
            // A pin's address joins the tank's zone and its product.
            Assert.Equal("Status: Critical Product Name: Diesel Exhaust Fluid", Phone.Look(() => map.Pins[0].Address));
        }
    }
}

/*
 * Checks the setup pages that add and edit sites and tanks by walking them through Phone and
 * comparing alert texts, on-screen fields and the records in Server.Store. The Check buttons
 * either suggest the next free site or tank ID or validate and pad a typed one, and only an
 * accepted ID shows the save button. Adding a tank runs StartNewTank, then Factors, then either a
 * specific gravity or counts typed by hand, then the close and save buttons. Server failures are
 * forced through Server.FailStatus.
 */
using System.Linq;
using RendaNix.Pages;
using Xunit;

namespace RendaNix.Tests
{
    /* Add and edit a site (with the GPS), add and edit a tank (with its calibration). */
    public class SetupTests : AppTest
    {
        /// <summary>
        /// The site ID entry stays empty until CheckNewSiteIDButton fills or checks it.
        /// </summary>
        void OpenAddNewSite()
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Add New Site");
            Phone.Tap("Add New Site");
        }

        /// <summary>
        /// Fills every field the save needs except the ID. The serial is a parameter so that a test
        /// can pass a taken or empty one, and the first test expects gx5001 to be stored as GX5001.
        /// </summary>
        void FillSite(string serial)
        {
            Phone.Type("EnterSiteNameEntry", "East Yard");
            Phone.Type("EnterNewCityEntry", "Bloomington");
            Phone.Type("EnterNewStateEntry", "IL");
            Phone.Type("EnterNewSerialNumberEntry", serial);
            Phone.Pick("CommunicationModePicker", "GSM (AT&T, T-Mobile)");
            Phone.Pick("EquipmentTypePicker", "TCP/IP");
        }

        /* Add New Tank at a site, a new tank's ID checked (suggested when empty), its details filled up to the calibration. */
        void StartNewTank(string site, string tankID = "")
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Add New Tank");
            Phone.Pick("getSitePicker", site);
            // For example, an empty ID at site 0003, which has tanks 01 and 02, is given 03.
            Phone.Type("EnterNewTankIDDEntry", tankID);
            Phone.Tap("CheckNewTankIDButton");
            Phone.Type("EnterNewTankNameEntry", "Diesel East");
            Phone.Type("EnterProductNameEntry", "Diesel");
            Phone.Type("SerialNumber5AEntry", "5A100234");
            // The transmitter serial is looked up here and fills TransmittalIDEntry, which shows
            // 30234 for 5A100234 in the first tank test.
            Phone.Tap("SerialNumber5AButton");
            Phone.Pick("SensorTypePicker", "4-20ma/1-5V");
            Phone.Pick("TankGeometryPicker", "Vertical Flat Bottom");
            // A vertical flat-bottom tank 96 inches high and 60 inches across is saved as 1175
            // gallons, which matches π×30²×96/231.
            Phone.Type("HeightEntry", "96");
            Phone.Type("DiameterEntry", "60");
            Phone.Tap("CloseTankGeometry");
            Phone.Pick("CScalePicker", "Gallons");
            Phone.Pick("BatteryIDPicker", "Lithium 3.6V");
            // Stops at the calibration page so that each test can choose its calibration route.
            Phone.Tap("CalibrationButton");
        }

        /* The factory factors of a sensor; "Yes": calibrate with a specific gravity, "No": by counts typed by hand. */
        void Factors(string sensor, string useGravity)
        {
            // A known sensor serial fills Factor1 to Factor4 on submit, and the prompt must be
            // answered before either route goes on.
            Phone.Type("SerialNumberEntry", sensor);
            Phone.Tap("CalibrationSubmitButton");
            Phone.Answer(useGravity);
        }

        [Fact]
        public void AddNewSite_SuggestsTheNextFreeID_AndSavesTheSiteWithItsPosition()
        {
            OpenAddNewSite();
            // The client already has three sites, so 0004 is suggested. Saving creates site
            // 10010004, which is client 1001 followed by the padded ID.
            Phone.Tap("CheckNewSiteIDButton");
            Assert.Equal("0004", Phone.Text("EnterNewSiteIDEntry"));
            FillSite("gx5001");
            // The position is set just before saving, so the site stores the phone's position at
            // save time.
            Phone.Gps(40.48, -88.99);
            Phone.Tap("SaveNewSiteButton");

            Assert.StartsWith("New site is successfully saved.", Alert());
            var site = Server.Store.Site("10010004");
            // The serial is stored in upper case, the picker choices as numeric IDs, and the
            // signed-in user as AddedBy.
            Assert.Equal(("East Yard", "GX5001", 8, 24, 40.48, -88.99, "jsmith"),
                (site.Name, site.SerialNumber, site.CommunicationModeID, site.EquipmentTypeID, site.Latitude, site.Longitude, site.AddedBy));
            Phone.Tap("Edit Existing Site");
            Assert.Contains("0004 East Yard", Phone.Screen());
        }

        [Fact]
        public void AddNewSite_SuggestsTheFirstID_ForAClientWithoutSites()
        {
            // Removing every site of client 1001 covers the empty case, where 0001 must be
            // suggested without a crash.
            Server.Store.Sites.RemoveAll(s => s.ClientID == 1001);
            OpenAddNewSite();
            Phone.Tap("CheckNewSiteIDButton");

            Assert.Empty(Phone.Crashes);
            Assert.Equal("0001", Phone.Text("EnterNewSiteIDEntry"));
        }

        [Fact]
        public void EditExistingSite_SavesTheChanges_AndTheHomeGridShowsThem()
        {
            OpenAddNewSite();
            Phone.Tap("Edit Existing Site");
            Phone.Pick("getSitePicker", "0001 North Depot");
            // Picking a site loads its stored values into the entries, for example latitude 39.8.
            Assert.Equal(("39.8", "10"), (Phone.Text("LatitudeEntry"), Phone.Text("CommunicationModeIDEntry")));
            Phone.Type("SiteNameEntry", "North Depot East");
            Phone.Pick("selectCommunicationModePicker", "Satellite (Orbcomm)");
            Phone.Gps(39.81, -89.6);
            // Get GPS Location copies the phone's position into the fields, so the save stores
            // 39.81,-89.6 together with the new mode's ID, 2.
            Phone.Tap("Get GPS Location");
            Phone.Tap("Save");

            Assert.Equal("Change is successfully saved.", Alert());
            var site = Server.Store.Site("10010001");
            Assert.Equal(("North Depot East", 2, 39.81, -89.6), (site.Name, site.CommunicationModeID, site.Latitude, site.Longitude));
            Phone.Menu("Home Page");
            Assert.Contains("Site: 0001 North Depot East", Phone.Screen());
        }

        [Fact]
        public void EditExistingSite_SavesANameWithAnAmpersand()
        {
            OpenAddNewSite();
            Phone.Tap("Edit Existing Site");
            Phone.Pick("getSitePicker", "0001 North Depot");
            // The name contains &, and it must reach the server whole.
            Phone.Type("SiteNameEntry", "North Depot & Annex");
            Phone.Tap("Save");

            Assert.Equal("Change is successfully saved.", Alert());
            Assert.Equal("North Depot & Annex", Server.Store.Site("10010001").Name);
        }

        [Fact]
        public void AddNewTank_FromFactoryFactorsAndGravity_SavesTheTank_AndTheHomeGridShowsIt()
        {
            StartNewTank("0003 Airport Farm");
            // Site 0003 has tanks 01 and 02, so 03 is suggested and the tank is created as
            // 1001000303.
            Assert.Equal(("03", "30234"), (Phone.Text("EnterNewTankIDEntry"), Phone.Text("TransmittalIDEntry")));
            Factors("5D1207", "Yes");
            // Factors 1 and 3 become the tank's saved zero and span counts, 412 and 3688.
            Assert.Equal(("412", "0", "3688", "11.52"), (Phone.Text("Factor1"), Phone.Text("Factor2"), Phone.Text("Factor3"), Phone.Text("Factor4")));
            Phone.Type("GravityEntry", "0.84");
            Phone.Tap("GravitySubmitButton");
            Phone.Tap("CloseCalibrationButton");
            Phone.Tap("SaveNewTankButton");

            Assert.StartsWith("New tank is successfully created.", Alert());
            var tank = Server.Store.Tanks.Single(t => t.TankID == "1001000303");
            Assert.Equal((412.0, 3688.0, 137.0, 1, "751207", 1175.0), (tank.ZeroCount, tank.SpanCount, tank.SpanInches, tank.CalibrationStatus, tank.SensorSerialNumber, tank.CapacityGallons));
            Phone.Menu("Home Page");
            // The new tank, which has no reading yet, is at index 6, after the six existing tanks,
            // and it is shown as Critical.
            Assert.StartsWith("[Critical] | \"03\" | \"0\" | \"0\" | \"Gallons\" | \"1116\" | \"1175\" | \"0\" | \"Diesel\"", Phone.RowTexts("dataGrid")[6]);
            // With no reading yet, the tank still has a row on the sorted home grid, and its details show its sensor.
            SortHome("Site Number");
            Phone.Select("DataGrid002", "1001000303");
            Assert.Equal("751207", Phone.Text("SensorIDref"));
        }

        [Fact]
        public void TankNamesWithAnAmpersand_AreSavedWhole()
        {
            StartNewTank("0003 Airport Farm");
            // Retyping the name replaces the "Diesel East" that StartNewTank typed.
            Phone.Type("EnterNewTankNameEntry", "Diesel & Oil");
            Factors("5D1207", "Yes");
            Phone.Type("GravityEntry", "0.84");
            Phone.Tap("GravitySubmitButton");
            Phone.Tap("CloseCalibrationButton");
            Phone.Tap("SaveNewTankButton");
            Assert.StartsWith("New tank is successfully created.", Alert());
            Assert.Equal("Diesel & Oil", Server.Store.Tanks.Single(t => t.TankID == "1001000303").Name);

            // EditTankButton on the same page edits tanks of the site picked at the start, 0003,
            // whose tank 01 is 1001000301.
            Phone.Tap("EditTankButton");
            Phone.Pick("getTankPicker", "01 Jet A");
            Phone.Type("TankNameEntry", "Jet A & B");
            Phone.Tap("Save");
            Assert.Equal("Edit tank is successfully saved.", Alert());
            Assert.Equal("Jet A & B", Server.Store.Tanks.Single(t => t.TankID == "1001000301").Name);
        }

        [Fact]
        public void AddNewTank_TakesAShortSerialAndZeroWithDecimals_WithoutCrashing()
        {
            StartNewTank("0001 North Depot");
            // A one-character serial must end in the not-found alert rather than a crash.
            Phone.Type("SerialNumber5AEntry", "5");
            Phone.Tap("SerialNumber5AButton");
            Assert.Equal("No serial number found. Please obtain Transmittal ID from device label", Alert());
            Factors("751207", "Yes");
            // A gravity of 0.0 is refused, and the test then takes the counts route.
            Phone.Type("GravityEntry", "0.0");
            Phone.Tap("GravitySubmitButton");
            Assert.Equal("Specific gravity is empty or has value of 0. Please try again before submit.", Alert());
            Factors("751207", "No");
            // A lone "." and then "0.0" as the current inches must not crash, and the gravity then
            // shows N/A.
            Phone.Type("CurrentInchesEntry", ".");
            Phone.Type("CurrentInchesEntry", "0.0");

            Assert.Empty(Phone.Crashes);
            Assert.Equal("N/A", Phone.Text("CalculatedSpecificGravity"));
        }

        [Fact]
        public void EditExistingTank_SavesTheChanges()
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Add New Tank");
            Phone.Pick("getSitePicker", "0001 North Depot");
            Phone.Tap("EditTankButton");
            Phone.Pick("getTankPicker", "01 Diesel Main");
            // Picking a tank loads its stored values, such as its transmittal ID.
            Assert.Equal("TX4410", Phone.Text("TransmittalIDEntry"));
            Phone.Type("TankNameEntry", "Diesel Main East");
            Phone.Pick("BatteryTypeIDPicker", "Solar Rechargeable");
            // The typed counts replace the stored calibration, which is saved as zero 400, span
            // 3700 and 115 inches, with status 1.
            Phone.Type("ZeroCountEntry", "400");
            Phone.Type("CurrentCountsEntry", "3700");
            Phone.Type("CurrentInchesEntry", "115");
            Phone.Tap("Save");

            Assert.Equal("Edit tank is successfully saved.", Alert());
            var tank = Server.Store.Tanks.Single(t => t.TankID == "1001000101");
            Assert.Equal(("Diesel Main East", 3, 400.0, 3700.0, 115.0, 1), (tank.Name, tank.BatteryID, tank.ZeroCount, tank.SpanCount, tank.SpanInches, tank.CalibrationStatus));
            Assert.Equal("115", Phone.Text("CurrentInchesEntry"));
        }

        [Fact]
        public void SetupPages_ShowAFailure_WhenTheServerFails()
        {
            OpenAddNewSite();
            // Each request fails in turn, and each alert is answered through Ok.
            Server.FailStatus = 500;
            Phone.Tap("CheckNewSiteIDButton");
            Ok("Add new site failed. Please try again or contact Fabrikam.");
            Phone.Tap("Edit Existing Site");
            Ok("Edit site failed. Please try again or contact Contoso.");
            // FailStatus 0 lets the tank page's site picker load before failing is turned on again
            // for the edit button, which raises two alerts.
            Server.FailStatus = 0;
            Phone.Menu("Add New Tank");
            Phone.Pick("getSitePicker", "0001 North Depot");
            Server.FailStatus = 500;
            Phone.Tap("EditTankButton");
            Ok("Edit tank failed. Please try again or contact Contoso.");
            Ok("Edit tank failed. Please try again or contact Contoso.");

            Assert.Empty(Phone.Crashes);
        }

        /// <summary>
        /// Site 0002 exists, so 2 is taken. 12345 is too long, 000 is out of range, and 7 is free
        /// and padded to 0007. Only the free ID shows the save button.
        /// </summary>
        [Theory]
        [InlineData("2", "This site ID number already exists. Please try a different number.")]
        [InlineData("12345", "Site ID is 4-digit number only. Please try again!")]
        [InlineData("000", "Invalid input. Site ID must be from 1 to 9999. Please try again.")]
        [InlineData("7", null)]
        public void SiteID_IsCheckedAndPadded(string typed, string alert)
        {
            OpenAddNewSite();
            Phone.Type("EnterNewSiteIDEntry", typed);
            Phone.Tap("CheckNewSiteIDButton");

            Assert.Equal(alert, Alert());
            Assert.Equal(alert == null, Phone.Screen().Contains("SaveNewSiteButton"));
            if (alert == null) Assert.Equal("0007", Phone.Text("EnterNewSiteIDEntry"));
        }

        /// <summary>
        /// The taken serial and the empty one are both refused on save, and site 10010004 is never
        /// created.
        /// </summary>
        [Theory]
        [InlineData("TX4422", "The serial number entered is already used for ClientID: 1001 and SiteID: 0002.")]
        [InlineData("", "One of the fields is empty OR New Site ID contains letters or special characters!")]
        public void SiteSave_IsRefused_ForATakenSerialOrAMissingField(string serial, string alert)
        {
            OpenAddNewSite();
            Phone.Tap("CheckNewSiteIDButton");
            FillSite(serial);
            Phone.Tap("SaveNewSiteButton");

            Assert.StartsWith(alert, Alert());
            Assert.Null(Server.Store.Site("10010004"));
        }

        /// <summary>
        /// Tank 01 exists at site 0001, so 1 is taken. 123 is too long, 00 is out of range, and 7
        /// is free and padded to 07.
        /// </summary>
        [Theory]
        [InlineData("1", "This tank ID number already exists. Please try a different number.")]
        [InlineData("123", "Tank ID is a two-digit number. Please try again.")]
        [InlineData("00", "Invalid input. Tank ID must be from 1 to 99. Please try again.")]
        [InlineData("7", null)]
        public void TankID_IsCheckedAndPadded(string typed, string alert)
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Add New Tank");
            Phone.Pick("getSitePicker", "0001 North Depot");
            Phone.Type("EnterNewTankIDDEntry", typed);
            Phone.Tap("CheckNewTankIDButton");

            Assert.Equal(alert, Alert());
            Assert.Equal(alert == null, Phone.Screen().Contains("SaveNewTankButton"));
            if (alert == null) Assert.Equal("07", Phone.Text("EnterNewTankIDEntry"));
        }

        [Fact]
        public void UnknownSerials_GetTheirAlerts_AndZeroFactorsAreRefusedForGravity()
        {
            StartNewTank("0001 North Depot");
            // Three failure paths are covered: 5A999999 is an unknown transmitter, 751999 has no
            // factory factors, and 9025a17 has a zero factor, so its gravity route is refused.
            Phone.Type("SerialNumber5AEntry", "5A999999");
            Phone.Tap("SerialNumber5AButton");
            Assert.Equal("No serial number found. Please obtain Transmittal ID from device label", Alert());
            Phone.Type("SerialNumberEntry", "751999");
            Phone.Tap("CalibrationSubmitButton");
            Assert.Equal("This serial number does not have any calibration factor. Current measurement will be used.", Alert());

            Factors("9025a17", "Yes");
            Phone.Type("GravityEntry", "0.84");
            Phone.Tap("GravitySubmitButton");
            Assert.Equal("One of the factory calibration factor is zero. Please use current measurement instead.", Alert());
        }

        [Fact]
        public void CountsTypedByHand_GiveTheSpecificGravity_AndACalibrationWithoutASpanIsRefused()
        {
            StartNewTank("0001 North Depot");
            Factors("751207", "No");
            // With the zero count and the current count both at 412 there is no span, so the page
            // shows a gravity of 1.20 but the save fails. Retyping the current count as 3688 lets
            // the save through, storing 412, 3688 and 96 on tank 1001000103.
            Phone.Type("ZeroCountEntry", "412");
            Phone.Type("CurrentCountsEntry", "412");
            Phone.Type("CurrentInchesEntry", "96");
            Assert.Equal("1.20", Phone.Text("CalculatedSpecificGravity"));
            Phone.Tap("CloseCalibrationButton");
            Phone.Tap("SaveNewTankButton");
            Assert.Equal("Add new tank failed. Please try again or contact Tankline Support.", Alert());

            Phone.Tap("CalibrationButton");
            Phone.Type("CurrentCountsEntry", "3688");
            Phone.Tap("CloseCalibrationButton");
            Phone.Tap("SaveNewTankButton");
            Assert.StartsWith("New tank is successfully created.", Alert());
            Assert.Equal((412.0, 3688.0, 96.0), Server.Store.Tanks.Where(t => t.TankID == "1001000103").Select(t => (t.ZeroCount, t.SpanCount, t.SpanInches)).Single());
        }
    }
}

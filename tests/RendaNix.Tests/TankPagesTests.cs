/*
 * Drives the tank pages through the simulated Phone as signed-in users, then checks the screens,
 * dialogs and the Server's store. Three helpers do the common steps: one opens a home-grid row's
 * history for a date range, one opens account info, and one saves a history range in the graph
 * settings and returns home. Tests call them after LogIn. Failure tests set Server.FailStatus to
 * 500 after signing in and check the message and that Phone.Crashes stays empty. Range tests build
 * their expected dates from DateTime.Today, so they hold on any day.
 */
using System;
using RendaNix.Pages;
using Xunit;

namespace RendaNix.Tests
{
    /* A tank's history and plot, a site's health (the home grid's row buttons); Settings (24-hour time,
       the history range, sort order) and account info (from the menu's Preferences/Manager). */
    public class TankPagesTests : AppTest
    {
        /// <summary>
        /// Opens the History page of the home-grid row keyed by row, sets both pickers to
        /// yyyy-MM-dd dates and submits. Tests that need the prefilled range tap the row button
        /// themselves and skip the pickers.
        /// </summary>
        void History(string row, string from, string to)
        {
            Phone.TapInRow("dataGrid", row, "History");
            Phone.Pick("fromDateRef", from);
            Phone.Pick("toDateRef", to);
            Phone.Tap("submitRef");
        }

        void OpenAccountInfo()
        {
            Phone.Menu("Preferences/Manager");
            Phone.Tap("AccountInfoRef");
        }

        /// <summary>
        /// Saves a history range in the graph settings and returns to the Home Page, so the next
        /// History tap opens with that range prefilled. customDays is typed only when given, which
        /// is how "Custom Days" gets its number.
        /// </summary>
        void PickRange(string choice, string customDays = null)
        {
            Phone.Menu("Preferences/Manager");
            Phone.Tap("GraphSettingsRef");
            Phone.Pick("DateChangeRef", choice);
            if (customDays != null) Phone.Type("CustomDayRef", customDays);
            Phone.Tap("Save");
            Phone.Menu("Home Page");
        }

        [Fact]
        public void History_ListsTheTanksReadingsOfTheDays_NewestFirst()
        {
            LogIn("mjones", "Fuel55");
            History("1", "2025-06-08", "2025-06-09");

            // Newest first spans both days: 6/9 at 6 PM, then 6/9 at 6 AM, then the two 6/8
            // readings. A failed reading stays in the list with "Error" in both number columns.
            Assert.Equal(new[]
            {
                "\"01\" | \"6/9/2025\" | \"6:00:00 PM\" | \"79.2\" | \"6600.0\"",
                "\"01\" | \"6/9/2025\" | \"6:00:00 AM\" | \"83.0\" | \"6917.0\"",
                "\"01\" | \"6/8/2025\" | \"6:00:00 PM\" | \"Error\" | \"Error\"",
                "\"01\" | \"6/8/2025\" | \"6:00:00 AM\" | \"90.5\" | \"7542.0\"",
            }, Phone.RowTexts("TankHistoryList"));
            // The "Error" row must render without the page throwing.
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void History_OnAServerError_SaysSo()
        {
            LogIn("mjones", "Fuel55");
            // Set after LogIn, so the sign-in still works and only the history request gets the
            // 500.
            Server.FailStatus = 500;
            History("1", "2025-06-08", "2025-06-09");

            Assert.Equal("No data found", Alert());
            // The loading layout must be taken down after the failed request, not left over the
            // page.
            Assert.DoesNotContain("activityIndicatorLayout", Phone.Screen());
        }

        [Fact]
        public void Plot_ChartsEachGoodReadingOfTheTank()
        {
            LogIn("mjones", "Fuel55");
            Phone.TapInRow("dataGrid", "2", "Plot");

            Assert.IsType<PlotChart>(Phone.Page);
            var points = Phone.Text("Chart").Trim().Split('\n');
            // Tank of row 2 has 17 points, from 06/03 at 3735 down to 06/12 at 1038.
            Assert.Equal(17, points.Length);
            Assert.Equal("06/03/2025 06:05: 3735", points[0].Trim());
            // The last point is the home grid's current amount.
            Assert.Equal("06/12/2025 06:05: 1038", points[16].Trim());
        }

        [Fact]
        public void SiteHealth_ShowsBatteryAndSignalOfTheSitesTanks()
        {
            LogIn("mjones", "Fuel55");
            Phone.TapInRow("dataGrid", "3", "Site Health");

            Assert.Equal(new[]
            {
                "\"TX4422\" | \"01\" | \"Alkaline 6V\" | \"Low\" | \"5.1\" | \"0\" | \"9\" | \"06/12/2025 07:00:00 AM\"",
                "\"TX4422\" | \"02\" | \"Alkaline 6V\" | \"Low\" | \"5.1\" | \"0\" | \"9\" | \"06/12/2025 07:10:00 AM\"",
            }, Phone.RowTexts("sitehealthGrid"));
        }

        [Fact]
        public void SiteHealthAndPlot_WithAServerError_SaySo()
        {
            LogIn("mjones", "Fuel55");
            Server.FailStatus = 500;
            Phone.TapInRow("dataGrid", "3", "Site Health");
            Ok("Something went wrong. Please try again.");
            // Back to the home grid with the server still failing, so the Plot page also meets the
            // 500.
            Phone.Back();
            Phone.TapInRow("dataGrid", "2", "Plot");
            Ok("Something went wrong. Please try again.");
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void Settings_24HourSwitch_ChangesLaterTimes_AndSortOrderOpensPreferences()
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Preferences/Manager");
            // Turns the 24-hour switch on before the Sort Order tap, so every later time on the
            // home grid and in history uses the 24-hour form.
            Phone.Toggle("TimeRefSwitch");
            Phone.Tap("SortOrderRef");
            Assert.IsType<PreferencesPage>(Phone.Page);

            Phone.Menu("Home Page");
            // The fifth home-grid row shows its reading as 18:00:00, where the 12-hour form would
            // show 6:00:00 PM.
            Assert.Contains("\"06/12/2025 18:00:00\"", Phone.RowTexts("dataGrid")[4]);
            History("5", "2025-06-12", "2025-06-12");
            Assert.Equal("\"01\" | \"6/12/2025\" | \"18:00:00\" | \"70.0\" | \"12112.0\"", Phone.RowTexts("TankHistoryList")[0]);

            Phone.Menu("Preferences/Manager");
            // The switch reads back "on" when the page is opened again, so the choice is kept.
            Assert.Equal("on", Phone.Text("TimeRefSwitch"));
            Phone.Toggle("TimeRefSwitch");
            Phone.Menu("Home Page");
            History("5", "2025-06-12", "2025-06-12");
            // After toggling off, the same reading reads 6:00:00 PM again; the third column of the
            // first history row holds the time.
            Assert.Equal("6:00:00 PM", Phone.RowTexts("TankHistoryList")[0].Split(" | ")[2].Trim('"'));
        }

        [Fact]
        public void AccountInfo_EditsAndSavesOwnDetailsAndPassword()
        {
            LogIn("mjones", "Fuel55");
            OpenAccountInfo();
            Assert.Equal("Mary Jones", Phone.Text("contactNameRef"));
            Assert.Equal("Operator", Phone.Text("RollRef"));

            Phone.Tap("Edit");
            Phone.Type("phoneNumRef", "555-010-0199");
            Phone.Type("contactEmailRef", "mjones@example.info");
            Phone.Type("PasswordRef", "Fuel66");
            // Update sends phone, email and password together; the success dialog must be answered
            // before the page returns to Settings.
            Phone.Tap("Update");
            Assert.Equal("Contact Details Updated Successfuly", Phone.Dialog.Message);
            Phone.Answer();
            Assert.IsType<Settings>(Phone.Page);

            // Opened again, the page reads the details with the new password.
            Phone.Tap("AccountInfoRef");
            Assert.Equal("mjones@example.info", Phone.Text("contactEmailRef"));
            Assert.Equal("555-010-0199", Phone.Text("phoneNumRef"));
            Phone.Menu("Logout");
            // Signing in with the new password proves it was saved on the server, not only on the
            // page.
            LogIn("mjones", "Fuel66");
            Assert.IsType<WebViewHomePage>(Phone.Page);
        }

        [Fact]
        public void AccountInfo_ServerError_IsShown_AndTheIndicatorGoes()
        {
            LogIn("mjones", "Fuel55");
            OpenAccountInfo();
            Phone.Tap("Edit");
            // Set after Edit, so the details load normally and only the Update request fails.
            Server.FailStatus = 500;
            Phone.Tap("Update");

            Ok("Something went wrong. Please try again.");
            // The "(busy)" marker must be gone once the error is shown.
            Assert.DoesNotContain("(busy)", Phone.Screen());
        }

        /// <summary>
        /// Each choice maps to a day count, and "120" is a list entry named only by its number.
        /// Example: "15 Days" gives from = today minus 15 days and to = today.
        /// </summary>
        [Theory]
        [InlineData("1 Day", 1)]
        [InlineData("15 Days", 15)]
        [InlineData("120", 120)]
        public void HistoryRange_StartsTheChosenDaysBeforeToday(string choice, int days)
        {
            LogIn("mjones", "Fuel55");
            PickRange(choice);
            Phone.TapInRow("dataGrid", "1", "History");

            Assert.Equal(DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd"), Phone.Text("fromDateRef"));
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Phone.Text("toDateRef"));
        }

        [Fact]
        public void CustomDays_CountOnlyOnceSaved()
        {
            LogIn("mjones", "Fuel55");
            Phone.Menu("Preferences/Manager");
            Phone.Tap("GraphSettingsRef");
            // "Custom Days" saved without a number is refused with a prompt.
            Phone.Pick("DateChangeRef", "Custom Days");
            Phone.Tap("Save");
            Assert.Equal("Please enter days", Phone.Dialog.Message);
            Phone.Answer();
            // Left without a number: the range stays the last one kept.
            Phone.Menu("Home Page");
            Phone.TapInRow("dataGrid", "1", "History");
            // mjones's kept range is 60 days, so the refused custom choice leaves from = today
            // minus 60.
            Assert.Equal(DateTime.Today.AddDays(-60).ToString("yyyy-MM-dd"), Phone.Text("fromDateRef"));

            PickRange("Custom Days", "45");
            Phone.TapInRow("dataGrid", "1", "History");
            // Once saved with 45, the custom number becomes the range, so from = today minus 45.
            Assert.Equal(DateTime.Today.AddDays(-45).ToString("yyyy-MM-dd"), Phone.Text("fromDateRef"));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void History_WithoutReadingsInTheRange_SaysSo()
        {
            LogIn("mjones", "Fuel55");
            Phone.TapInRow("dataGrid", "1", "History");
            // Submits the prefilled dates unchanged; this tank has no readings in that range.
            Phone.Tap("submitRef");

            Assert.Equal("No data found", Phone.Dialog.Message);
        }

        [Fact]
        public void History_FromAfterTo_IsRefused()
        {
            LogIn("mjones", "Fuel55");
            // A from date one day after the to date is refused before any list is shown.
            History("1", "2025-06-09", "2025-06-08");

            Assert.Equal("From date is less than to date", Phone.Dialog.Message);
            Phone.Answer();
            Assert.DoesNotContain("TankHistoryList", Phone.Screen());
        }

        /// <summary>
        /// Each row breaks one field and names the message it must raise.
        /// </summary>
        [Theory]
        [InlineData("contactEmailRef", "mary.jones@acme", "Please Enter Valid Email")]
        [InlineData("contactEmailRef", "", "Please Enter Valid Email")]
        [InlineData("contactNameRef", " ", "Please Enter Contact Name")]
        [InlineData("phoneNumRef", "", "Please Enter Phone Number")]
        public void AccountInfo_ChecksTheFields_AndSavesNothing(string field, string value, string message)
        {
            LogIn("mjones", "Fuel55");
            OpenAccountInfo();
            Phone.Tap("Edit");
            // A valid email is typed first, so only the field under test is wrong; the empty-email
            // row then overwrites it with "".
            Phone.Type("contactEmailRef", "mary.jones@acme.com");
            Phone.Type(field, value);
            Phone.Tap("Update");

            Assert.Equal(message, Phone.Dialog.Message);
            // The store still holds the email mjones had before, so a refused Update saves
            // nothing.
            Assert.Equal("mjones@example.com", Server.Store.User("mjones").ContactEMail);
        }

        [Fact]
        public void AccountInfo_WithNoMailAddressOnFile_AsksForOne()
        {
            // The email is cleared in the store before sign-in, so the page loads with no address
            // and Update is tapped with nothing typed.
            Server.Store.User("mjones").ContactEMail = null;
            LogIn("mjones", "Fuel55");
            OpenAccountInfo();
            Phone.Tap("Edit");
            Phone.Tap("Update");

            Assert.Equal("Please Enter Valid Email", Phone.Dialog.Message);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void AccountInfo_WithoutPermission105_CannotBeEdited()
        {
            LogIn("guest", "Guest123");
            OpenAccountInfo();

            Assert.Equal("Site Guest", Phone.Text("contactNameRef"));
            // For guest, tapping Edit throws from the phone host, so the page offers no way to
            // edit.
            Assert.Throws<RendaNixHost.PhoneException>(() => Phone.Tap("Edit"));
        }
    }
}

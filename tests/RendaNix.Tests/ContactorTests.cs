/*
 * Tests the remote-contactor screens: the manager and preference pages, the device grids and
 * history, device editing, notes and auto-send schedules. Each test logs in as a seeded user and
 * works through taps and picks. It then checks rows, entry texts, dialog messages, the backend
 * store, or the server log collected in Sent. The schedule tests compare that log against the days
 * and UTC time the app derives from the picked zone and time. The failure tests either set
 * Server.FailStatus or take the network down mid-flow. Each test then expects an alert with no
 * crash.
 */
using System.Linq;
using System.Text.RegularExpressions;
using RendaNix.Pages;
using Xunit;

namespace RendaNix.Tests
{
    /* The remote-contactor manager and preferences, the device grids and history, a device, its notes and
       its auto-send schedules. Bolt Farms (kwong, an Admin) has devices 0101 Pump House (Central time, AC detection on)
       and 0102 North Gate (Eastern time, AC detection off); Relay Resale (reseller) holds the spare serial numbers. */
    public class ContactorTests : AppTest
    {
        /// <summary>
        /// The generic failure text that most pages show for a failed request.
        /// </summary>
        const string oops = "Something went wrong. Please try again.";

        /// <summary>
        /// Logs in and opens a menu item, ready for the test's taps.
        /// </summary>
        void Open(string user, string password, string item)
        {
            LogIn(user, password);
            Phone.Menu(item);
        }

        /// <summary>
        /// Opens the device grid as the seeded Admin user, the starting point of most device tests.
        /// </summary>
        void DeviceGrid()
        {
            Open("kwong", "Relay123", "Remote Contactor Manager");
            Phone.Tap("Device Home Page");
        }

        [Theory]
        [InlineData("guest", "Guest123", "")]
        [InlineData("mjones", "Fuel55", "")]
        [InlineData("kwong", "Relay123", "manageusersbutton addnewuserbutton")]
        [InlineData("reseller", "Resell99", "manageusersbutton addnewuserbutton serialtransferbutton viewclientsbutton addnewclientbutton")]
        public void Manager_EnablesTheButtonsOfTheUsersPermissionLevel(string user, string password, string enabled)
        {
            Open(user, password, "Remote Contactor Manager");

            // The whole screen as text, one control per line.
            var screen = Phone.Screen();
            // A button counts as enabled unless its screen line reads "name: Button [label]
            // (disabled)". The regex allows any label between the brackets.
            var on = new[] { "manageusersbutton", "addnewuserbutton", "serialtransferbutton", "viewclientsbutton", "addnewclientbutton" }
                .Where(b => !Regex.IsMatch(screen, b + @": Button \[[^\]]*\] \(disabled\)"));
            // Names join in the array's order, so the expected string lists them in that order;
            // when all five are disabled the result is an empty string.
            Assert.Equal(enabled, string.Join(" ", on));
        }

        [Fact]
        public void Manager_AddsAUser_WhoIsListed_Edited_AndDeleted()
        {
            Open("kwong", "Relay123", "Remote Contactor Manager");
            Phone.Tap("Add New User");
            Phone.Type("contactnameEntry", "Ann Bell");
            Phone.Type("usernameEntry", "tlee");
            Phone.Type("passwordEntry", "Pass11");
            Phone.Type("confirmpasswordEntry", "Pass11");
            Phone.Type("emailEntryforAdd", "ann@bolt.example");
            Phone.Type("phonenumberEntry", "5550100403");
            Phone.Pick("phoneCarrierPicker", "Verizon");
            Phone.Pick("userrollPicker", "Installer");
            // The first username typed is already taken, so the save is refused and retried with
            // another.
            Phone.Tap("savenewuserbutton");
            Ok("This username has already been taken. Please use a differen one.");
            Phone.Type("usernameEntry", "abell");
            Phone.Tap("savenewuserbutton");
            Ok("New user is added.");

            Phone.Tap("Manage Users");
            // The new user comes first in the list, with a role label and the role picked.
            Assert.Contains("\"abell\" | \"User Roll: \" | \"Installer\"", Phone.RowTexts("manageUserListView")[0]);
            // Selecting a row opens that user's details for editing.
            Phone.Select("manageUserListView", "abell");
            Assert.Equal("ann@bolt.example", Phone.Text("contactemailEntry"));
            Phone.Type("phonenumberEntry", "5550100499");
            Phone.Tap("userinfoeditButton");
            Ok("User info change is saved.");
            Phone.Select("manageUserListView", "abell");
            // Reopening the user shows the number saved by the edit.
            Assert.Equal("5550100499", Phone.Text("phonenumberEntry"));
            Phone.Tap("deleteuserButton");
            Phone.Answer("Yes");
            Ok("This user is deleted.");
            Assert.DoesNotContain(Phone.RowTexts("manageUserListView"), r => r.Contains("abell"));
        }

        [Fact]
        public void Reseller_TransfersASerialNumber_ViewsClients_AndAddsAClient()
        {
            Open("reseller", "Resell99", "Remote Contactor Manager");
            Phone.Tap("Serial Number Transfer");
            Phone.Pick("listofserialnumbertotransferPicker", "RC24005");
            Phone.Pick("listofclientidforresellerPicker", "1001 Acme Fuels");
            Phone.Tap("transferserialnumberbutton");
            // A serial number and a client without a billing plan are refused.
            Ok("Please complete all the fields before submit.");
            Phone.Pick("billingcycleplanPicker", "12-Month Plan");
            Phone.Tap("transferserialnumberbutton");
            Ok("Serial number transfer is successful.");
            Phone.Tap("CANCEL");

            Phone.Tap("Add New Client");
            // The page fills in the next client ID after the two existing clients.
            Assert.Equal("1003", Phone.Text("clientidentry"));
            Phone.Type("clientnameentry", "Cedar Co-op");
            Phone.Type("contactnameEntryFirstUser", "Carl Cedar");
            Phone.Type("usernameEntryFirstUser", "ccedar");
            Phone.Type("passwordEntryFirstUser", "Cedar1");
            Phone.Type("confirmpasswordEntryFirstUser", "Cedar1");
            Phone.Type("emailEntryforAddFirstUser", "carl@cedar.example");
            Phone.Type("phonenumberEntryFirstUser", "5550100501");
            Phone.Pick("phoneCarrierPickerFirstUser", "AT&T");
            Phone.Tap("createnewclientbutton");
            Ok("Successful!");

            Phone.Menu("Remote Contactor Manager");
            Phone.Tap("View Clients");
            // The counts of used and total serial numbers after the transfer.
            Assert.Equal("4", Phone.Text("totalusedsnlabel"));
            Assert.Equal("6", Phone.Text("totalsnlabel"));
            // A picker reads as the quoted selection, " of ", then its options; EndsWith checks
            // the options whatever is selected.
            Assert.EndsWith("of 1001 Acme Fuels | 1002 Bolt Farms | 1003 Cedar Co-op", Phone.Text("ListofAssignedClientsPicker"));
            Phone.Pick("ListofAssignedClientsPicker", "1001 Acme Fuels");
            // Nothing is selected, and the client's only serial number is the one just transferred
            // to it.
            Assert.Equal("\"\" of RC24005", Phone.Text("assignedsnPicker"));
        }

        [Fact]
        public void Preferences_TwentyFourHourSwitch_HoldsForTheGridAndTheHistory_AndUserInfoShowsOwnDetails()
        {
            Open("kwong", "Relay123", "Remote Contactor Preferences");
            Phone.Tap("userinfobutton");
            Assert.Equal("Kim Wong", Phone.Text("nameEntry"));
            Phone.Back();
            Phone.Tap("preferencesbutton");
            // Turning the 24-hour switch on in preferences drops AM/PM from times on the grid and
            // the history opened from it.
            Phone.Toggle("timeformatSwitch");

            Phone.Menu("Remote Contactor Manager");
            Phone.Tap("Device Home Page");
            Assert.Contains("[06/12/2025 10:45:00]", Phone.RowTexts("dataGrid")[2]);
            // Tapping a row's time cell opens that device's history.
            Phone.TapInRow("dataGrid", "3", "06/12/2025 10:45:00");
            Assert.StartsWith("\"06/12/2025 10:45:00\"", Phone.RowTexts("HistoryDataGrid")[0]);
        }

        [Fact]
        public void DeviceGrids_ShowEnabledInputsInTheDevicesZone_ShowAll_AndHistory()
        {
            DeviceGrid();
            // North Gate keeps Eastern time: its 09:45 Central report shows 10:45; its input 01 (AC detection) is off.
            Assert.Equal(new[] { "AC power on?", "Pump running?", "Gate closed?" }, Phone.RowTexts("dataGrid").Select(r => r.Split(" | ")[1].Trim('[', ']')));
            Assert.Equal("[North Gate] | [Gate closed?] | [Yes] | [06/12/2025 10:45:00 AM] | [3.22] | [Low] | [0102] | [RC24002]", Phone.RowTexts("dataGrid")[2]);
            // The history of Pump House, reached from its time cell.
            Phone.TapInRow("dataGrid", "1", "06/12/2025 07:15:00 AM");
            Assert.Equal("Device Name: Pump House / ID: 0101", Phone.Text("DeviceInfo"));
            Assert.Equal(3, Phone.RowTexts("HistoryDataGrid").Count);

            Phone.Menu("Remote Contactors");
            // The all-devices list hides the disabled input until Show All adds it as a fourth
            // row, and Hide Inactive removes it again.
            Assert.Equal(3, Phone.RowTexts("DataTest").Count);
            Phone.Tap("Show All");
            Assert.Equal(4, Phone.RowTexts("DataTest").Count);
            Phone.TapInRow("DataTest", "4", "06/12/2025 10:45:00 AM");
            // North Gate's history, newest report first.
            Assert.Equal(new[] { "\"06/12/2025 10:45:00 AM\" | \"Yes\" | \"3.22\" | \"Low\"", "\"06/10/2025 07:00:00 PM\" | \"No\" | \"3.41\" | \"Good\"" },
                Phone.RowTexts("HistoryDataGrid"));
            Phone.Back();
            Phone.Tap("Hide Inactive");
            Assert.Equal(3, Phone.RowTexts("DataTest").Count);
        }

        [Fact]
        public void Device_IsEdited_WithItsACDetectionKept_AndDeleted()
        {
            DeviceGrid();
            Phone.TapInRow("dataGrid", "1", "Pump House");
            // The edit page opens with AC detection Yes selected.
            Assert.Equal("\"Yes\" of Yes | No", Phone.Text("ACDetectionEditPicker"));
            // '&' and '#' in the name must survive the save.
            Phone.Type("LocationEntryEdit", "Pump House & Well #2");
            Phone.Pick("timezonePicker", "Eastern Standard Time (ET)");
            Phone.Pick("SerialNumberPickerEdit", "RC24003");
            Phone.Gps(42.5, -93.1);
            Phone.Tap("GetLocationButtonEdit");
            Phone.Tap("SAVE CHANGE");
            Ok("Change is successfully saved.");

            // Row 1 now shows the new name and serial number.
            Assert.Equal("[Pump House & Well #2] | [Pump running?] | [No] | [06/12/2025 08:15:00 AM] | [3.55] | [Good] | [0101] | [RC24003]", Phone.RowTexts("dataGrid")[1]);
            Phone.TapInRow("dataGrid", "1", "Pump House & Well #2");
            // AC detection keeps Yes after an edit that never touched it, and the latitude is the
            // one taken from the GPS.
            Assert.Equal("\"Yes\" of Yes | No", Phone.Text("ACDetectionEditPicker"));
            Assert.Equal("42.5", Phone.Text("LatitudeEntryEdit"));
            Phone.Tap("DELETE THIS DEVICE");
            Phone.Answer("Yes");
            Ok("This device is successfully deleted");
            // Both of Pump House's input rows go, leaving North Gate's single row.
            Assert.Single(Phone.RowTexts("dataGrid"));
        }

        [Fact]
        public void ContactorPages_OnAServerErrorOrALostNetwork_ShowAnAlert_InsteadOfCrashing()
        {
            DeviceGrid();
            // The failure is set for one request only and cleared before Back, so the grid reloads
            // normally and the next case starts clean.
            Server.FailStatus = 500;
            Phone.TapInRow("dataGrid", "1", "06/12/2025 07:15:00 AM");
            Assert.Equal(oops, Alert());
            Server.FailStatus = 0;
            Phone.Back();
            Server.FailStatus = 500;
            Phone.TapInRow("dataGrid", "1", "Pump House");
            Assert.Equal(oops, Alert());
            Server.FailStatus = 0;
            Phone.Back();

            Phone.TapInRow("dataGrid", "1", "Pump House");
            Phone.Tap("Auto Send");
            Phone.Tap("ADD NEW AUTO SEND");
            Phone.Toggle("Sun");
            Phone.Pick("timeZonePicker", "Central Standard Time (CT)");
            // The submit fails for lack of a connection; the network is not restored, so every
            // later request in the test fails too.
            NetworkDown();
            Phone.Tap("SUBMIT");
            Ok("The auto send set up failed. Please try again or contact Contoso.");
            Server.FailStatus = 500;
            Phone.Back();
            // Back reloads the schedule list and shows the generic failure.
            Assert.Equal(oops, Alert());
            Phone.TapInRow("AutoSendListView", "1", "EDIT");
            Assert.Equal(oops, Alert());
            Phone.Menu("Remote Contactors");
            Assert.Equal(oops, Alert());
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void HomeGrid_OfAUserWithNoRole_AndANoteAndTheManager_OnALostNetwork_ShowAnAlert_InsteadOfCrashing()
        {
            DeviceGrid();
            // With the user's permissions cleared in the store, reloading the home grid fails.
            Server.Store.User("kwong").Permissions.Clear();
            Phone.Menu("Remote Contactors");
            Assert.Equal(oops, Alert());

            Phone.Menu("Remote Contactor Manager");
            Phone.Tap("Device Home Page");
            Phone.TapInRow("dataGrid", "1", "Pump House");
            Phone.Tap("Notes");
            Phone.Tap("addnewnote");
            Phone.Type("addnoteEntry", "Checked wiring at panel.");
            // The network is taken down after the note is typed, so only the submit fails.
            NetworkDown();
            Phone.Tap("addnewNoteButton");
            Ok("Failed to add new note. Please try again or contact Fabrikam Support.");
            Phone.Menu("Remote Contactor Manager");
            // The manager page raises two failure alerts; Alert answers each in turn.
            Assert.Equal(new[] { oops, oops }, new[] { Alert(), Alert() });
            Phone.Tap("My User Info");
            Assert.Equal(oops, Alert());
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void NewDevice_NeedsAFreeDeviceID_AndJoinsTheGridWithItsNote()
        {
            Open("kwong", "Relay123", "Add Remote Contactor");
            Phone.Pick("SerialNumberPicker", "RC24003");
            Phone.Type("LocationEntry", "Well Pump");
            // "101" matches Pump House's existing ID "0101", so the save is refused.
            Phone.Type("DeviceIDEntry", "101");
            Phone.Type("CityEntry", "Nevada");
            Phone.Type("StateEntry", "IA");
            Phone.Pick("timezonePicker", "Mountain Standard Time (MT)");
            Phone.Type("AddANoteEntry", "Installed by the barn.");
            Phone.Tap("SAVE");
            Ok("Device ID that you chose already exists. Please try a different ID.");
            // The list pads the ID to four digits, showing "0007".
            Phone.Type("DeviceIDEntry", "7");
            Phone.Tap("SAVE");
            Ok("New device is successfully saved.");
            Assert.Empty(Phone.Crashes);

            Phone.Menu("Remote Contactors");
            Phone.Tap("Show All");
            // The new device's input 01 heads the list only after Show All, since it is shown as
            // inactive.
            Assert.StartsWith("[Well Pump] | [0007] | [01]", Phone.RowTexts("DataTest")[0]);
            Phone.Menu("Remote Contactor Manager");
            Phone.Tap("Device Home Page");
            Phone.TapInRow("dataGrid", "1", "Well Pump");
            Assert.Equal("\"Mountain Standard Time (MT)\" of Alaskan Standard Time (AKT) | Pacific Standard Time (PT) | Central Standard Time (CT) | Eastern Standard Time (ET) | Mountain Standard Time (MT) | Hawaiian Standard Time (HAT)",
                Phone.Text("timezonePicker"));
            // A new device starts with AC detection No.
            Assert.Equal("\"No\" of Yes | No", Phone.Text("ACDetectionEditPicker"));
            Phone.Tap("Notes");
            // The note entered when the device was added is that device's first note.
            Assert.Contains("\"Installed by the barn.\"", Phone.RowTexts("notesListview")[0]);
        }

        [Fact]
        public void Notes_AreListed_AndOneIsAdded()
        {
            DeviceGrid();
            Phone.TapInRow("dataGrid", "1", "Pump House");
            Phone.Tap("Notes");
            // Pump House has one seeded note.
            Assert.Single(Phone.RowTexts("notesListview"));
            Phone.Tap("addnewnote");
            // An empty note is refused before any request is made.
            Phone.Tap("addnewNoteButton");
            Ok("Please complete the field before submit.");
            Phone.Type("addnoteEntry", "Checked wiring at panel.");
            Phone.Tap("addnewNoteButton");
            Ok("Add new note is successful.");
            // The new note is listed first, with generic ID 2 and the logged-in user as author.
            Assert.StartsWith("\"Generic ID: \" | \"2\" | \"Note: \" | \"Checked wiring at panel.\" | \"Author: \" | \"kwong\"", Phone.RowTexts("notesListview")[0]);
        }

        [Fact]
        public void AutoSend_IsEdited_AndASecondIsAdded_InAnyZoneItOffers_ThenNoMore()
        {
            DeviceGrid();
            Phone.TapInRow("dataGrid", "1", "Pump House");
            Phone.Tap("Auto Send");
            Phone.TapInRow("AutoSendListView", "1", "EDIT");
            // Adds Saturday to the seeded schedule's days.
            Phone.Toggle("Sat");
            Phone.Pick("timePicker", "18:45");
            Phone.Tap("autoSendEditButton");
            Ok("Change is successfully saved.");
            // 18:45 Central on Monday to Saturday is 00:45 UTC on Tuesday to Sunday.
            Assert.Contains("[autosend] device 10020101 schedule 0: S-TWTFS 00:45 UTC", Sent);

            // A second schedule is added in another zone.
            Phone.Tap("ADD NEW AUTO SEND");
            Phone.Pick("timeZonePicker", "Atlantic Standard Time (AST)");
            Phone.Pick("timePicker", "21:30");
            // A submit with no day picked is refused.
            Phone.Tap("SUBMIT");
            Ok("Please complete all the fields before submit.");
            Phone.Toggle("Sun");
            Phone.Tap("SUBMIT");
            Ok("The auto send is successfully set up.");
            var list = (RCReadAutoSend)Phone.Page;
            // With two schedules the add button is hidden; Look reads the property on the UI
            // thread.
            Assert.False(Phone.Look(() => ((Xamarin.Forms.Button)list.FindByName("addnewAutoSendBtn")).IsVisible));

            Phone.TapInRow("AutoSendListView", "2", "EDIT");
            // Disabling the second schedule is logged as "off" in place of days and time.
            Phone.Pick("autosendEnabledPicker", "No");
            Phone.Tap("autoSendEditButton");
            Ok("Change is successfully saved.");
            Assert.Equal("[autosend] device 10020101 schedule 1: off", Sent.Last());
            // Only Sunday was picked, and only its letter is upper case in the day string.
            Assert.Contains("\"Smtwtfs\" | \"Time: \" | \"21\" | \":\" | \"30\" | \"Active: \" | \"False\"", Phone.RowTexts("AutoSendListView")[1]);
        }

        /// <summary>
        /// Each case adds a Sunday schedule and checks the logged UTC days and time, where letters
        /// mark the days that are on. Hawaii 09:00 plus 10 hours is 19:00 on Sunday. Samoa 14:00
        /// plus 11 hours passes midnight, giving 01:00 on Monday. Pacific 16:00 plus 8 hours gives
        /// 00:00 on Monday.
        /// </summary>
        [Theory]
        [InlineData("Hawaiian Standard Time (HAT)", "09:00", "S------ 19:00 UTC")]
        [InlineData("Samoa Standard Time (ST)", "14:00", "-M----- 01:00 UTC")]
        [InlineData("Pacific Standard Time (PT)", "16:00", "-M----- 00:00 UTC")]
        public void AutoSend_TimeZone_SetsTheHoursWestOfUtc(string zone, string time, string utc)
        {
            DeviceGrid();
            // North Gate has no schedule yet, so the list opens with a dialog that is answered
            // first.
            Phone.TapInRow("dataGrid", "3", "North Gate");
            Phone.Tap("Auto Send");
            Phone.Answer();
            Phone.Tap("ADD NEW AUTO SEND");
            Phone.Toggle("Sun");
            Phone.Pick("timeZonePicker", zone);
            Phone.Pick("timePicker", time);
            Phone.Tap("SUBMIT");
            Ok("The auto send is successfully set up.");
            Assert.Equal("[autosend] device 10020102 schedule 0: " + utc, Sent.Last());
        }
    }
}

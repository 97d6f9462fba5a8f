using System.Linq;
using RendaNix.Pages;
using RendaNix.Server;
using Xunit;

namespace RendaNix.Tests
{
    /* A tank's alerts, an alert's actions, the contacts actions are sent to.
       Seed: tank 1001000101 has "Diesel low" (Low Level 25: an email to Dispatch Desk, a voice message to Night
       Supervisor) and "Diesel posting" (New Posting, no action); contacts Dispatch Desk, John Smith (mail),
       Night Supervisor (voice), Office Fax (fax). */
    public class AlertTests : AppTest
    {
        /// <summary>
        /// Logs in as the seeded user and opens the alert list of the home grid's row "1", the tank
        /// whose list the first test finds to hold the two seeded alerts.
        /// </summary>
        void OpenAlerts()
        {
            LogIn("jsmith", "Tank2024");
            Phone.TapInRow("dataGrid", "1", "Alert");
        }

        /// <summary>
        /// Opens the named alert's action list from the seeded tank.
        /// </summary>
        void OpenActions(string alert)
        {
            OpenAlerts();
            Phone.TapInRow("alertListView", alert, "View Actions");
            // Answers any dialog raised on opening, so callers go on from the action page whether
            // or not the alert shows one; the alert added with ID 40000 and the freshly added
            // battery alert both go through this.
            if (Phone.Dialog != null) Phone.Answer();
        }

        /// <summary>
        /// Fills and saves the add page from the open alert list; the caller deals with any dialog
        /// or refusal that follows.
        /// </summary>
        void AddAlert(string type, string setPoint, string name)
        {
            Phone.Tap("Add New Alert");
            Phone.Pick("alertPicker", type);
            // A null set point leaves the entry untouched, for types that take none or have it
            // fixed by the page.
            if (setPoint != null) Phone.Type("setPointEntry", setPoint);
            Phone.Type("alertNameEntry", name);
            Phone.Tap("SaveButtonAlert");
        }

        /// <summary>
        /// Logs in and opens the contact list from the menu rather than from a tank's row.
        /// </summary>
        void OpenContacts()
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Manage Contacts");
        }

        [Fact]
        public void Alerts_ListAddEditDelete_FromTheHomeGridsAlertColumn()
        {
            OpenAlerts();
            Assert.IsType<AlertPage>(Phone.Page);
            // Splitting at " | [" keeps the text before the first bracketed button, so a row
            // ending in "| [Edit] | [Delete]" compares on its three quoted labels alone.
            Assert.Equal(new[] { "\"Diesel low\" | \"Tank Low Level\" | \"25\"", "\"Diesel posting\" | \"Tank New Posting\" | \"1\"" },
                Phone.RowTexts("alertListView").Select(r => r.Split(" | [")[0]));

            // A saved alert joins after the two seeded ones, so it is read at index 2.
            AddAlert("Tank High Level", "95", "Diesel high");
            Assert.StartsWith("\"Diesel high\" | \"Tank High Level\" | \"95\"", Phone.RowTexts("alertListView")[2]);

            // The edit page names its entries "alertname" and "setpoint", not the add page's
            // "alertNameEntry" and "setPointEntry".
            Phone.TapInRow("alertListView", "Diesel high", "Edit");
            Phone.Type("alertname", "Diesel nearly full");
            Phone.Type("setpoint", "90");
            Phone.Tap("Save");
            Assert.Equal("Your change is successfully saved.", Phone.Dialog.Message);
            // The dialog must be answered before the list is read again.
            Phone.Answer();
            Assert.StartsWith("\"Diesel nearly full\" | \"Tank High Level\" | \"90\"", Phone.RowTexts("alertListView")[2]);

            // Delete asks first; "Yes" confirms, and a second dialog reports the result.
            Phone.TapInRow("alertListView", "Diesel nearly full", "Delete");
            Phone.Answer("Yes");
            Assert.Equal("This alert is successfully deleted", Phone.Dialog.Message);
            Phone.Answer();
            // Back to the seeded two rows, so the add and delete left nothing behind.
            Assert.Equal(2, Phone.RowTexts("alertListView").Count);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void DeletingTheLastAlert_EmptiesTheList()
        {
            LogIn("jsmith", "Tank2024");
            // Row "2" of the home grid is a tank whose list has one alert, so deleting row "1"
            // leaves it empty.
            Phone.TapInRow("dataGrid", "2", "Alert");
            Phone.TapInRow("alertListView", "1", "Delete");
            Phone.Answer("Yes");
            // Answers the deletion result; the empty-list message follows as a further dialog.
            Phone.Answer();
            Assert.Equal("This tank has no alert yet. Please set up!", Phone.Dialog.Message);
            Phone.Answer();
            Assert.Empty(Phone.RowTexts("alertListView"));
        }

        /* Set points: percent full 0-100 for low and high level, volts x 100 0-3000 for a low battery, 1 for a new
           posting (fixed by the page), none for load and unload detection. Out of range, nothing is saved. */
        [Theory]
        [InlineData("Tank Low Level", "100", "Tank Low Level")]
        [InlineData("Tank Low Level", "101", null)]
        [InlineData("Tank High Level", "-5", null)]
        [InlineData("Tank Battery Low Detection", "3000", "Tank Battery Low Detection")]
        [InlineData("Tank Battery Low Detection", "3001", null)]
        [InlineData("New Posting", null, "Tank New Posting")]
        [InlineData("Tank Load Detection", null, "Tank Load Detection")]
        public void AnAlertIsSaved_OnlyWithASetPointItsTypeTakes(string type, string setPoint, string saved)
        {
            // Each case adds to the seeded list: a refused alert leaves 2 rows, and an accepted
            // one becomes row index 2. For example, "101" for Low Level is one past its top of 100
            // and is refused, while "3000" for a low battery sits exactly at its top and is saved.
            OpenAlerts();
            AddAlert(type, setPoint, "New one");
            // A refusal keeps the add page open, so the message is answered and Back returns to
            // the list before the rows are read.
            if (saved == null) { Ok("Failed to save alert!"); Phone.Back(); }

            var rows = Phone.RowTexts("alertListView");
            if (saved == null) Assert.Equal(2, rows.Count);
            else Assert.StartsWith("\"New one\" | \"" + saved + "\"", rows[2]);
        }

        [Fact]
        public void ALevelAlert_TakesItsSetPoint_AfterNewPostingWasPicked()
        {
            // New Posting fixes its set point on the page; picking Low Level afterwards must let
            // the typed 30 through instead of the fixed 1.
            OpenAlerts();
            Phone.Tap("Add New Alert");
            Phone.Pick("alertPicker", "New Posting");
            Phone.Pick("alertPicker", "Tank Low Level");
            Phone.Type("setPointEntry", "30");
            Phone.Type("alertNameEntry", "Diesel very low");
            Phone.Tap("SaveButtonAlert");
            Assert.StartsWith("\"Diesel very low\" | \"Tank Low Level\" | \"30\"", Phone.RowTexts("alertListView")[2]);
        }

        [Fact]
        public void AlertsActionsAndNewAlerts_ShowAFailedRequest_InsteadOfCrashing()
        {
            // Each step below meets the 500 status, since FailStatus is never cleared; every page
            // the test reaches must answer with its own dialog.
            OpenActions("Diesel low");
            Phone.Tap("Add New Action");
            // Set after the add page opens and before a type is picked, so it is the picker's
            // request that fails first.
            Server.FailStatus = 500;
            Phone.Pick("actionTypePicker", "Send an email");
            Ok("Error occurred! Please try again!");
            // Each Back returns to a page that reloads and fails in turn: first the action list,
            // then the alert list. Each page has its own wording, matched exactly.
            Phone.Back();
            Ok("Error occured! Please try again!");
            Phone.Back();
            Ok("Something went wrong. Please try again.");
            Phone.Tap("Add New Alert");
            Ok("Something went wrong. Please try again.");
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void ActionPages_TakeABigAlarmID_AndAnEnabledValueNotInThePicker()
        {
            // Added straight to the store for the seeded tank with an ID far above the seeded ones
            // and with no actions, so opening it proves the action pages take that ID.
            Server.Store.Alarms.Add(new Alarm { AlarmID = 40000, InputIdentifier = "1001000101", AlarmTypeID = 1, AlarmName = "Diesel very low", SetPoint = "10" });
            OpenActions("Diesel very low");
            Assert.IsType<ActionAlertPage>(Phone.Page);

            // The edit page is pushed by hand on the UI thread with an enabled value of "Yes",
            // which its True/False picker does not offer, so Save must ask for a choice instead of
            // failing.
            Phone.Act(() => Phone.Page.Navigation.PushAsync(new EditAction("1", "Yes")));
            Phone.Tap("Save");
            Ok("Please select True or False before click Save button.");
            Assert.Empty(Phone.Crashes);
        }

        [Theory]
        [InlineData("150", "Failed to edit alert!")]
        [InlineData("", "Alarm name and set point cannot be empty.")]
        public void EditingAnAlert_RefusesASetPointOutOfRange_OrEmpty(string setPoint, string message)
        {
            // Seeded "Diesel low" is a Low Level alert, so "150" lies beyond its 0-100 range and
            // the empty case lacks a set point altogether.
            OpenAlerts();
            Phone.TapInRow("alertListView", "Diesel low", "Edit");
            Phone.Type("setpoint", setPoint);
            Phone.Tap("Save");
            Assert.Equal(message, Phone.Dialog.Message);
            // In both cases the store still holds the seeded 25 for alarm "1".
            Assert.Equal("25", Server.Store.Alarm("1").SetPoint);
        }

        [Fact]
        public void Actions_ListDisableAddWithANewDestinationDelete()
        {
            OpenActions("Diesel low");
            Assert.IsType<ActionAlertPage>(Phone.Page);
            // The seeded actions of "Diesel low", each showing its type, contact with address, and
            // enabled flag.
            Assert.Equal(new[] { "\"Send an email\" | \"Dispatch Desk (dispatch@example.com)\" | \"True\"",
                "\"Send a telephone voice message\" | \"Night Supervisor (555-010-0200)\" | \"True\"" },
                Phone.RowTexts("ActionListView").Select(r => r.Split(" | [")[0]));

            // Row "1" is the email action; turning it off shows "False" in the first row once the
            // save dialog is answered.
            Phone.TapInRow("ActionListView", "1", "Edit");
            Phone.Pick("enabledPicker", "False");
            Phone.Tap("Save");
            Phone.Answer();
            Assert.Contains("\"False\"", Phone.RowTexts("ActionListView")[0]);

            Phone.Tap("Add New Action");
            Phone.Pick("actionTypePicker", "Send an email");
            // A destination created here joins the contact list and is then picked from the same
            // list to make the action.
            Phone.Tap("NewDestinationEmailButton");
            Phone.Type("entryFirstVal", "Yard Foreman");
            Phone.Type("entrySecondVal", "yard@acme.example");
            Phone.Tap("Save");
            Assert.Equal("Your change is successfully saved.", Phone.Dialog.Message);
            Phone.Answer();
            Phone.TapInRow("destinationEmailListView", "Yard Foreman", "Select");
            Phone.Answer("Yes");
            Assert.Equal("Your action is successfully saved.", Phone.Dialog.Message);
            Phone.Answer();
            // Read at index 2, after the two seeded actions.
            Assert.StartsWith("\"Send an email\" | \"Yard Foreman (yard@acme.example)\" | \"True\"", Phone.RowTexts("ActionListView")[2]);

            Phone.TapInRow("ActionListView", "Yard Foreman", "Delete");
            Phone.Answer("Yes");
            Assert.Equal("Action is successfully deleted.", Phone.Dialog.Message);
            Phone.Answer();
            Assert.Equal(2, Phone.RowTexts("ActionListView").Count);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void DeletingTheLastAction_EmptiesTheList()
        {
            OpenActions("Diesel low");
            // Deleting row "1" twice clears both seeded actions. Each pass confirms with "Yes" and
            // answers the result, so the empty-list message is the dialog left at the end.
            for (int i = 0; i < 2; i++)
            {
                Phone.TapInRow("ActionListView", "1", "Delete");
                Phone.Answer("Yes");
                Phone.Answer();
            }
            Assert.Equal("This alert has no action yet. Please set up!", Phone.Dialog.Message);
            Phone.Answer();
            Assert.Empty(Phone.RowTexts("ActionListView"));
        }

        /* Each action type goes to the client's contacts of one kind: mail, fax (reports) or voice. */
        [Theory]
        [InlineData("Send an email", "Dispatch Desk", "John Smith")]
        [InlineData("Send a report", "Office Fax")]
        [InlineData("Send a telephone voice message", "Night Supervisor")]
        public void AnActionType_OffersTheContactsOfItsKind(string type, params string[] destinations)
        {
            OpenActions("Diesel low");
            Phone.Tap("Add New Action");
            Phone.Pick("actionTypePicker", type);
            // RowTexts with no list name reads the rows on screen: one per contact of the type's
            // kind, with a Select button. The email type lists both mail contacts in seed order.
            Assert.Equal(destinations.Select(d => "\"" + d + "\" | [Select]"), Phone.RowTexts());
        }

        [Theory]
        [InlineData("Diesel low", "Send an email", "Dispatch Desk", "Error occurred! Please try again!")]   // it has that action already
        [InlineData("Battery", "Send an email", "Dispatch Desk", "Add new action feature can only be set up with alert type 'New Posting', 'Low Level', 'High Level', and 'Load Detection'. Please contact RendaNix for more info.")]
        public void AnAction_IsRefusedTwiceToOneContact_AndForAnAlertWithoutAReport(string alert, string type, string destination, string message)
        {
            OpenAlerts();
            // A low-battery alert with 250, inside its 0-3000 range, is made first so that an
            // alert of a type outside the allowed list exists.
            if (alert == "Battery") AddAlert("Tank Battery Low Detection", "250", alert);
            Phone.TapInRow("alertListView", alert, "View Actions");
            // The new battery alert has no actions, so a dialog may greet the action page.
            if (Phone.Dialog != null) Phone.Answer();
            Phone.Tap("Add New Action");
            Phone.Pick("actionTypePicker", type);
            // Either case picks the mail contact from the email destination list, as both use
            // "Send an email".
            Phone.TapInRow("destinationEmailListView", destination, "Select");
            Phone.Answer("Yes");
            Assert.Equal(message, Phone.Dialog.Message);
        }

        [Theory]
        [InlineData("Yard Foreman", "yard-at-acme", "Error occured! Please try again!")]
        [InlineData("", "yard@acme.example", "Contact Name and Address cannot be empty.")]
        public void ANewDestination_NeedsANameAndAMailAddress(string name, string address, string message)
        {
            OpenActions("Diesel low");
            Phone.Tap("Add New Action");
            Phone.Pick("actionTypePicker", "Send an email");
            Phone.Tap("NewDestinationEmailButton");
            Phone.Type("entryFirstVal", name);
            Phone.Type("entrySecondVal", address);
            // Both cases are refused: the address lacks a mail form, or the name is empty.
            Phone.Tap("Save");
            Assert.Equal(message, Phone.Dialog.Message);
            // The store keeps exactly the four seeded contacts, so nothing was saved.
            Assert.Equal(4, Server.Store.Contacts.Count);
        }

        [Fact]
        public void Contacts_ListEditDuplicateDelete()
        {
            OpenContacts();
            Assert.IsType<UserActionList>(Phone.Page);
            // Columns are name, mail address, voice number and fax number, with "Not Available"
            // where the contact is not of that kind.
            Assert.Equal(new[] { "\"Dispatch Desk\" | \"dispatch@example.com\" | \"Not Available\" | \"Not Available\" | [Edit] | [Delete] | [Duplicate]",
                "\"John Smith\" | \"jsmith@example.com\" | \"Not Available\" | \"Not Available\" | [Edit] | [Delete] | [Duplicate]",
                "\"Office Fax\" | \"Not Available\" | \"Not Available\" | \"555-010-0300\" | [Edit] | [Delete] | [Duplicate]",
                "\"Night Supervisor\" | \"Not Available\" | \"555-010-0200\" | \"Not Available\" | [Edit] | [Delete] | [Duplicate]" },
                Phone.RowTexts("ActionUserListView"));

            Phone.TapInRow("ActionUserListView", "Dispatch Desk", "Edit");
            Phone.Type("displayNameRef", "Dispatch Office");
            Phone.Type("addressRef", "desk@acme.example");
            Phone.Tap("Update");
            Assert.Equal("Record Updated", Phone.Dialog.Message);
            Phone.Answer();
            // The edited contact keeps its place as the first row.
            Assert.StartsWith("\"Dispatch Office\" | \"desk@acme.example\"", Phone.RowTexts("ActionUserListView")[0]);

            // Dispatch Office has an email for "Diesel low": Office Fax gets a report (by fax) for it.
            Phone.TapInRow("ActionUserListView", "Dispatch Office", "Duplicate");
            Phone.Pick("CopyTOref", "Office Fax");
            // The kind of the copy follows the picked target, so the page shows Fax for the fax
            // contact.
            Assert.Equal("Fax", Phone.Text("CommToRef"));
            Phone.Tap("Submit");
            Assert.Equal("Record Updated", Phone.Dialog.Message);
            Phone.Answer();
            // Assert.Single also fails if the copy was stored twice, not only if it is missing.
            Assert.Single(Server.Store.Actions, a => a.AlarmID == 1 && a.OutputIdentifierID == 4 && a.ActionTypeID == 9);

            // Deleting a contact also takes its actions away: contact 3 had the seeded voice
            // action, and none remains after.
            Phone.TapInRow("ActionUserListView", "Night Supervisor", "Delete");
            Assert.Equal("Record deleted", Phone.Dialog.Message);
            Phone.Answer();
            // Three of the four seeded contacts are left.
            Assert.Equal(3, Phone.RowTexts("ActionUserListView").Count);
            Assert.DoesNotContain(Server.Store.Actions, a => a.OutputIdentifierID == 3);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void Contacts_TakeAPasswordAndANameWithAHashOrAmpersand()
        {
            // '#' and '&' have special meaning in a URL query. The password is set with '#' in the
            // store before logging in, and a contact name gets '&'; each step then checks the
            // value survived the request unchanged.
            Server.Store.User("jsmith").Password = "Tank#2024";
            LogIn("jsmith", "Tank#2024");
            Phone.Menu("Manage Contacts");
            Assert.Equal(4, Phone.RowTexts("ActionUserListView").Count);

            Phone.TapInRow("ActionUserListView", "Dispatch Desk", "Edit");
            Phone.Type("displayNameRef", "Dispatch & Yard");
            Phone.Tap("Update");
            Ok("Record Updated");
            // The store holds the name with its '&' as typed.
            Assert.Equal("Dispatch & Yard", Server.Store.Contact("1").DisplayName);

            Phone.TapInRow("ActionUserListView", "Dispatch & Yard", "Duplicate");
            Phone.Pick("CopyTOref", "Office Fax");
            Phone.Tap("Submit");
            Ok("Record Updated");

            Phone.TapInRow("ActionUserListView", "Night Supervisor", "Delete");
            Ok("Record deleted");

            Phone.Menu("Edit Actions");
            Phone.Pick("UserActionRef", "Email");
            // After the voice contact's deletion, the Email filter still lists both mail contacts.
            Assert.Equal(2, Phone.RowTexts("ActionUserListView").Count);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void Contacts_ShowAFailedRequest_AndRefuseADuplicateWithoutATarget()
        {
            OpenContacts();
            Phone.TapInRow("ActionUserListView", "John Smith", "Duplicate");
            // With no target picked, Submit is refused before any request is made.
            Phone.Tap("Submit");
            Ok("Please select a contact to copy to.");
            Phone.Pick("CopyTOref", "Office Fax");
            // From here every request fails; FailStatus stays at 500 for the rest of the test.
            Server.FailStatus = 500;
            Phone.Tap("Submit");
            Ok("Something went wrong. Please try again.");
            Phone.Back();
            // Back reloads the contact list, and the failed load shows as an empty-list message.
            Ok("No User Actions Available");

            // The rows already on screen stay tappable, so delete and update are both tried and
            // each shows the failure dialog.
            Phone.TapInRow("ActionUserListView", "Night Supervisor", "Delete");
            Ok("Something went wrong. Please try again.");
            Phone.TapInRow("ActionUserListView", "Dispatch Desk", "Edit");
            Phone.Tap("Update");
            Ok("Something went wrong. Please try again.");
            Assert.Empty(Phone.Crashes);
        }

        /* A contact keeps an address of its own kind: a mail address, or a phone or fax number of 7 digits or more. */
        [Theory]
        [InlineData("Dispatch Desk", "addressRef", "desk@acme", "dispatch@example.com")]
        [InlineData("Night Supervisor", "phoneNumRef", "call me", "555-010-0200")]
        [InlineData("Office Fax", "FaxNumRef", "555-01", "555-010-0300")]
        [InlineData("Office Fax", "FaxNumRef", "555-010-0399", "555-010-0399")]
        public void AContactsAddress_MustFitItsType(string contact, string entry, string typed, string kept)
        {
            OpenContacts();
            Phone.TapInRow("ActionUserListView", contact, "Edit");
            // The address is typed into the entry that matches the contact's kind.
            Phone.Type(entry, typed);
            Phone.Tap("Update");
            // Address holds the mail, voice or fax value alike. A refused edit leaves the seeded
            // value: "555-01" has five digits, under the seven needed, while the ten-digit
            // "555-010-0399" is stored.
            Assert.Equal(kept, Server.Store.Contacts.Single(c => c.DisplayName == contact).Address);
        }

        [Theory]
        [InlineData("Email", "\"Dispatch Desk\" | \"1\" | \"dispatch@example.com\" | \"\" | \"\"", "\"John Smith\" | \"2\" | \"jsmith@example.com\" | \"\" | \"\"")]
        [InlineData("Voice", "\"Night Supervisor\" | \"3\" | \"\" | \"555-010-0200\" | \"\"")]
        [InlineData("Fax", "\"Office Fax\" | \"4\" | \"\" | \"\" | \"555-010-0300\"")]
        public void EditActions_ListsTheContactsOfThePickedType(string type, params string[] rows)
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Edit Actions");
            Phone.Pick("UserActionRef", type);
            // Columns are name, contact ID, mail, voice and fax, with empty strings for the kinds
            // the contact lacks.
            Assert.Equal(rows, Phone.RowTexts("ActionUserListView"));
        }
    }
}

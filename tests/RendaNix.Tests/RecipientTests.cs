/*
 * Drives the remote contactor screens for one client. Starting from a device's alarm list, the
 * tests edit an alarm, add, edit and delete recipients, and add, disable and delete actions. The
 * outcome is checked both on screen and in the fake server's store. AlarmsTo reads the store
 * directly, so the assertions do not rely on the screens alone. Most tests begin with Alarm, which
 * logs in and opens an alarm page; AddRecipient then works on that page's first row. SlowProxy
 * delays one request code, so the test shows whether a page waits for the late answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using RendaNix.Pages;
using RendaNix.Server;
using Xamarin.Forms;
using Xunit;

namespace RendaNix.Tests
{
    /* A device's alarms, the client's recipients, an alarm's actions and their destinations.
       Bolt Farms (kwong): device 0101 Pump House has alarms 9001 "AC power on?" (input 01) and 9002 "Pump running?" (02),
       device 0102 North Gate 9003 and 9004 "Gate closed?". Recipients: Kim Wong (text via Verizon, email and voice; text
       and email on 9001 and 9002), Gate Crew (text via T-Mobile), Night Watch (voice, off, on 9003 and 9004). */
    public class RecipientTests : AppTest
    {
        /* The alarm page of a row (by its question) of the device grid. */
        void Alarm(string question)
        {
            // The question is both the row key and the text of the tap target, because that cell
            // opens the alarm's page.
            LogIn("kwong", "Relay123");
            Phone.Menu("Remote Contactor Manager");
            Phone.Tap("Device Home Page");
            Phone.TapInRow("dataGrid", question, question);
        }

        /* Add Recipient on the alarm page's first row: Ann Bell, 5155550103 at the carrier, the mail address, the boxes
           ticked; saved. */
        void AddRecipient(string carrier, string email, params string[] boxes)
        {
            // Row "1" is the page's first alarm; only the channels whose boxes are named, such as
            // textCB1 or emailCB1, get actions.
            Phone.TapInRow("AlertListView", "1", "Add Recipient");
            Phone.Type("nameEntry", "Ann Bell");
            Phone.Type("textEntry", "5155550103");
            // The carrier decides the gateway domain of the text address, which is built as
            // number@gateway.
            Phone.Pick("providerPicker", carrier);
            Phone.Type("emailEntry", email);
            foreach (string box in boxes) Phone.Toggle(box);
            Phone.Tap("saveBtnRC");
        }

        /// <summary>
        /// Returns the alarm ids, in ascending order, of every action with at least one destination
        /// matching both this name and this address. An action with two matching destinations
        /// counts once, but two actions on one alarm list its id twice. For example, matches on
        /// 9002 and 9001 give [9001, 9002], and no match gives an empty array.
        /// </summary>
        int[] AlarmsTo(string name, string address) => Server.Store.RCActions
            .Where(a => Server.Store.RCDestinations.Any(d => d.ActionEmailID == a.ActionEmailID && d.DisplayName == name && d.Address == address))
            .Select(a => a.AlarmID).OrderBy(a => a).ToArray();

        [Fact]
        public void Alarm_QuestionAndReverseSense_AreEdited()
        {
            Alarm("AC power on?");
            Assert.IsType<RemoteContactorAlertPage>(Phone.Page);
            Phone.TapInRow("AlertListView", "1", "Edit Alert");
            // Clearing the question and submitting first checks the empty-field alert before the
            // valid edit is made.
            Phone.Tap("clearEntryButton");
            Phone.Tap("SubmitChangeButton");
            Ok("Question field and/or reverse sense is empty.");
            Phone.Type("QuestionEditorEdit", "Mains power on?");
            Phone.Pick("ReverseSensePickerEdit", "Reverse");
            Phone.Tap("SubmitChangeButton");
            Ok("Alert change is successfully saved.");

            // The row shows the new question and sense, while the answer and last alert date are
            // unchanged.
            Assert.StartsWith("\"Question: \" | \"Mains power on?\" | \"Answer: \" | \"Yes\" | \"Reverse Sense: \" | \"Reverse\" | \"Last Alert Date: \" | \"06/11/2025 02:30:00 PM\"",
                Phone.RowTexts("AlertListView")[0]);
            Phone.TapInRow("AlertListView", "1", "Edit Alert");
            // Reopening the editor must show the saved question and the existing answer.
            Assert.Equal("Current question: Mains power on?", Phone.Text("questionlabel"));
            Assert.Equal("Yes", Phone.Text("StatusEntryEdit"));
        }

        [Fact]
        public void Recipient_IsAdded_ForBothAlarmsOfTheDevice_Edited_AndDeletedWithItsActions()
        {
            Alarm("Pump running?");
            // ann@bolt is refused as invalid. Only the mail field is retyped before saving again,
            // so the other entries must have been kept.
            AddRecipient("Sprint", "ann@bolt", "textCB1", "emailCB1");
            Ok("Email address is invalid. Please try again.");
            Phone.Type("emailEntry", "ann@example.com");
            Phone.Tap("saveBtnRC");
            Ok("Setup is successfully saved.");
            // Although the recipient was added from the second alarm, the text and mail actions
            // cover both alarms of the device.
            Assert.Equal(new[] { 9001, 9002 }, AlarmsTo("Ann Bell", "5155550103@messaging.sprint.example"));
            Assert.Equal(new[] { 9001, 9002 }, AlarmsTo("Ann Bell", "ann@example.com"));

            Phone.TapInRow("AlertListView", "1", "View Recipients");
            // Split('"')[3] takes the second quoted cell of each row: for "\"X\" | \"Name\"" the
            // parts are "", "X", " | ", "Name". The names come back sorted and include the new
            // recipient.
            Assert.Equal(new[] { "Ann Bell", "Gate Crew", "Kim Wong", "Night Watch" }, Phone.RowTexts("DestinationList").Select(r => r.Split('"')[3]));
            Phone.TapInRow("DestinationList", "Ann Bell", "Select");
            // The edit page splits the stored address back into its carrier suffix and ticks both
            // channels that have actions.
            Assert.Equal(("@messaging.sprint.example", "[x]", "[x]"), (Phone.Text("providerEntry"), Phone.Text("textCB"), Phone.Text("emailCB")));
            Phone.Type("textlabel", "5155550104");
            // The new number re-addresses the text destination on both alarms, and unticking mail
            // removes its actions.
            Phone.Toggle("emailCB");
            Phone.Tap("savebtnRC");
            Ok("Change is saved successfully.");
            Assert.Equal(new[] { 9001, 9002 }, AlarmsTo("Ann Bell", "5155550104@messaging.sprint.example"));
            Assert.Empty(AlarmsTo("Ann Bell", "ann@example.com"));

            Phone.TapInRow("DestinationList", "Ann Bell", "Delete");
            // A cancelled confirm must keep the recipient; only the second, confirmed delete
            // removes it.
            Phone.Answer("Cancel");
            Phone.TapInRow("DestinationList", "Ann Bell", "Delete");
            Phone.Answer("Yes");
            Ok("Ann Bell is deleted successfully.");
            Assert.DoesNotContain(Phone.RowTexts("DestinationList"), r => r.Contains("Ann Bell"));
            Assert.DoesNotContain(Server.Store.RCDestinations, d => d.DisplayName == "Ann Bell");
            // Four actions on these alarms means only those of the seeded recipients remain, so
            // every action of the deleted recipient went with it.
            Assert.Equal(4, Server.Store.RCActions.Count(a => a.AlarmID is 9001 or 9002));
        }

        [Fact]
        public void Actions_AreTurnedOff_VoiceDestinationsAddedEditedPicked_AndActionsDeleted()
        {
            Alarm("AC power on?");
            Phone.TapInRow("AlertListView", "1", "Actions");
            Assert.IsType<RCActionPage>(Phone.Page);
            Phone.TapInRow("ActionListView", "1", "Edit/View Details");
            // The first action is the seeded text, and the picker labels it with its name and full
            // address.
            Assert.StartsWith("\"Kim Wong (5155550142@vtext.example)\" of", Phone.Text("UserListPickerForEdit"));
            Phone.Pick("EnabledPickerEdit", "No");
            Phone.Tap("SubmitActionChangeButton");
            Ok("Action change is sucessfully saved.");
            Assert.Contains("\"Send text\" | \"Recipient Active: \" | \"No\" | \"Recipient: \" | \"Kim Wong (5155550142@vtext.example)\"", Phone.RowTexts("ActionListView")[0]);
            // The store's Enabled flag must change, not only the row text.
            Assert.False(Server.Store.RCActions.Single(a => a.ActionID == 1).Enabled);

            Phone.Tap("addnewactionbuttonTopofPage");
            Phone.Pick("ActionTypeAddPicker", "Send voice");
            Phone.Tap("ADD NEW RECIPIENT");
            Phone.Type("DisplayNameEntryVoice", "Ann Bell");
            Phone.Type("PhoneNumberEntryVoice", "515-555-0101");
            // The voice number needs exactly ten digits, so 515-555-0101 is refused and 5155550101
            // is accepted.
            Phone.Tap("addnewdestinationButtonVoice");
            Ok("One of the fields is empty and/or invalid input (phone number needs 10 digits).");
            Phone.Type("PhoneNumberEntryVoice", "5155550101");
            Phone.Tap("addnewdestinationButtonVoice");
            Ok("New destination is added.");
            Phone.TapInRow("DestinationList", "Ann Bell", "Edit");
            Phone.Type("cellEntryVoice", "5155550102");
            Phone.Tap("SAVE");
            Ok("Change for this destination is sucessfully saved.");
            // After the edit, the row label carries the new number, so the row is found by that
            // text.
            Phone.TapInRow("DestinationList", "Ann Bell (5155550102)", "Select");
            Ok("This recipient is added successfully to receive alert.");
            Assert.Contains(Phone.RowTexts("ActionListView"), r => r.Contains("\"Send voice\" | \"Recipient Active: \" | \"Yes\" | \"Recipient: \" | \"Ann Bell (5155550102)\""));

            Phone.TapInRow("ActionListView", "Ann Bell", "Delete");
            Phone.Answer("Yes");
            Ok("Action deletion is successful.");
            Assert.DoesNotContain(Phone.RowTexts("ActionListView"), r => r.Contains("Ann Bell"));
            // Deleting the action from the first alarm's page leaves the one on the paired alarm,
            // so the destination still reaches 9002.
            Assert.Equal(new[] { 9002 }, AlarmsTo("Ann Bell", "5155550102"));
        }

        /* A text destination's address is the number at its carrier's mail gateway (AT&T goes pre-escaped). */
        [Theory]
        [InlineData("AT&T", "txt.att.example")]
        [InlineData("U.S. Cellular", "email.uscc.example")]
        public void TextDestination_GoesToTheCarriersGateway_AndIsEditedThere(string carrier, string gateway)
        {
            Alarm("AC power on?");
            Phone.TapInRow("AlertListView", "1", "Actions");
            Phone.Tap("addnewactionbuttonTopofPage");
            Phone.Pick("ActionTypeAddPicker", "Send text");
            Phone.Tap("ADD NEW RECIPIENT");
            Phone.Type("DisplayNameEntry", "Ann Bell");
            Phone.Type("PhoneNumberEntry", "5155550103");
            Phone.Pick("PhoneCarrierPicker", carrier);
            Phone.Tap("addnewdestinationButton");
            Ok("New destination is added.");
            // The list label shows the name with number@gateway in parentheses.
            Assert.Contains(Phone.RowTexts("DestinationList"), r => r.Contains("Ann Bell (5155550103@" + gateway + ")"));

            Phone.TapInRow("DestinationList", "Ann Bell", "Edit");
            // The edit page shows only the gateway part, with its @.
            Assert.Equal("@" + gateway, Phone.Text("carrierEntry"));
            // A nine-digit number is refused with the failure alert.
            Phone.Type("cellEntry", "515555010");
            Phone.Tap("SAVE");
            Ok("Failed to save change. Please try again.");
            Phone.Type("cellEntry", "5155550104");
            Phone.Tap("SAVE");
            Ok("Change for this destination is sucessfully saved.");
            // Single also proves the edit replaced the address and did not add a second
            // destination.
            Assert.Single(Server.Store.RCDestinations, d => d.DisplayName == "Ann Bell" && d.Address == "5155550104@" + gateway);
        }

        /* An action picked for an alarm also goes to the other input's alarm of the device (n+1 from 01, n-1 from 02). */
        [Theory]
        [InlineData("AC power on?", 9001, 9002)]
        [InlineData("Gate closed?", 9003, 9004)]
        public void PickedDestination_AlertsBothAlarmsOfTheDevice_Once(string question, int first, int second)
        {
            Alarm(question);
            Phone.TapInRow("AlertListView", "1", "Actions");
            Phone.Tap("addnewactionbuttonTopofPage");
            Phone.Pick("ActionTypeAddPicker", "Send text");
            Phone.TapInRow("DestinationList", "Gate Crew", "Select");
            Ok("This recipient is added successfully to receive alert.");
            // Both alarms of the device get the action, and AlarmsTo returns them in order.
            Assert.Equal(new[] { first, second }, AlarmsTo("Gate Crew", "5155550177@tmomail.example"));

            Phone.Tap("addnewactionbuttonTopofPage");
            Phone.Pick("ActionTypeAddPicker", "Send text");
            Phone.TapInRow("DestinationList", "Gate Crew", "Select");
            // A second pick of the same recipient is refused and adds nothing, so the action count
            // stays at one per alarm.
            Ok("This recipient is already set up to receive alert.");
            Assert.Equal(2, AlarmsTo("Gate Crew", "5155550177@tmomail.example").Length);
        }

        /* The email action is sent as "email" by the add page and as "textemail" by the recipient's page: both reach the
           email destination; a voice destination already alerted is not set up twice. */
        [Fact]
        public void EmailAction_FromEitherPage_ReachesTheEmailDestination_AndAVoiceOneIsNotDoubled()
        {
            Alarm("Gate closed?");
            AddRecipient("Verizon", "ann@example.com", "emailCB1");
            Ok("Setup is successfully saved.");
            Assert.Equal(new[] { 9003, 9004 }, AlarmsTo("Ann Bell", "ann@example.com"));
            // Only the mail box was ticked, so the number has no text action at the picked
            // gateway.
            Assert.Empty(AlarmsTo("Ann Bell", "5155550103@vtext.example"));

            Phone.TapInRow("AlertListView", "1", "View Recipients");
            // The first pass unticks mail and removes its actions from both alarms, and the second
            // ticks it again and restores them. Each pass first checks that the box shows the
            // previous save.
            foreach (var tick in new[] { false, true })
            {
                Phone.TapInRow("DestinationList", "Ann Bell", "Select");
                Assert.Equal(tick ? "[ ]" : "[x]", Phone.Text("emailCB"));
                Phone.Toggle("emailCB");
                Phone.Tap("savebtnRC");
                Ok("Change is saved successfully.");
                Assert.Equal(tick ? new[] { 9003, 9004 } : new int[0], AlarmsTo("Ann Bell", "ann@example.com"));
            }

            Phone.Back();
            Phone.TapInRow("AlertListView", "1", "Actions");
            Phone.Tap("addnewactionbuttonTopofPage");
            Phone.Pick("ActionTypeAddPicker", "Send voice");
            Phone.TapInRow("DestinationList", "Night Watch", "Select");
            // Night Watch already has voice actions on both alarms, so this pick fails and the
            // alarm list stays at the original two.
            Ok("Failed to add this recipient. Please try again.");
            Assert.Equal(new[] { 9003, 9004 }, AlarmsTo("Night Watch", "5155550190"));
        }
            /* A slow network for one request code: the server answers it a second late (it holds the store meanwhile). */
        sealed class SlowProxy : IWebProxy
        {
            /// <summary>
            /// The fake server whose store is locked and whose proxy address every request is sent
            /// to.
            /// </summary>
            readonly BackendServer server;
            /// <summary>
            /// The request code to slow down, matched within the request's query string.
            /// </summary>
            readonly string code;
            public SlowProxy(BackendServer server, string code) { this.server = server; this.code = code; }
            public ICredentials Credentials { get; set; }
            /// <summary>
            /// Nothing is bypassed, so every request passes through GetProxy.
            /// </summary>
            public bool IsBypassed(Uri host) => false;
            /// <summary>
            /// When the query names the slow code, a new thread locks the store, signals, and
            /// sleeps a second while holding the lock. held.Wait makes sure the lock is taken
            /// before the request goes out. The trailing &amp; stops a longer code from matching:
            /// "code=RCGetRecipientInfoAll&amp;" does not contain "code=RCGetRecipientInfo&amp;".
            /// </summary>
            public Uri GetProxy(Uri destination)
            {
                if (destination.Query.Contains("code=" + code + "&"))
                {
                    var held = new ManualResetEventSlim();
                    new Thread(() => { lock (server.Store) { held.Set(); Thread.Sleep(1000); } }).Start();
                    held.Wait();
                }
                // Every request, slowed or not, is routed to the fake server's proxy address.
                return server.ProxyUri;
            }
        }

        /* A mail address with a long top-level domain is taken; the looked-up destination ids are awaited on a slow
           network; a number with no carrier and an address the server refuses are not reported saved. */
        [Fact]
        public void RecipientSaves_TakeLongDomains_WaitForSlowLookups_AndReportRefusals()
        {
            // HttpClient.DefaultProxy is static, so this applies to every later request in the
            // process that uses the default proxy, not just to one page.
            HttpClient.DefaultProxy = new SlowProxy(Server, "RCGetRecipientInfo");
            Alarm("AC power on?");
            // The .info address checks that a top-level domain of more than three letters passes
            // the mail check.
            AddRecipient("Sprint", "ann@example.info", "textCB1", "emailCB1");
            Ok("Setup is successfully saved.");
            // Both actions exist even though the destination lookup answered late, so the save
            // waited for it.
            Assert.Equal(new[] { 9001, 9002 }, AlarmsTo("Ann Bell", "5155550103@messaging.sprint.example"));
            Assert.Equal(new[] { 9001, 9002 }, AlarmsTo("Ann Bell", "ann@example.info"));

            Phone.TapInRow("AlertListView", "1", "Actions");
            Phone.Tap("addnewactionbuttonTopofPage");
            Phone.Pick("ActionTypeAddPicker", "Send email");
            Phone.Tap("ADD NEW RECIPIENT");
            Phone.Type("DisplayNameEntryEmail", "Cy Dee");
            Phone.Type("EmailEntry", "cy@example.info");
            Phone.Tap("addnewdestinationButtonEmail");
            Ok("New destination is added.");
            Phone.Back();
            Phone.Back();

            Phone.TapInRow("AlertListView", "1", "View Recipients");
            Phone.TapInRow("DestinationList", "Cy Dee", "Select");
            Phone.Type("textlabel", "5155550108");
            Phone.Tap("savebtnRC");
            // A number with no carrier chosen is refused before any change is saved.
            Ok("One or more fields are empty. Please complete before SAVE.");
            Phone.Pick("providerPicker", "Sprint");
            Phone.Toggle("textCB");
            Phone.Tap("savebtnRC");
            Ok("Change is saved successfully.");
            // Once a carrier is picked and text is ticked, the number gets text actions on both
            // alarms.
            Assert.Equal(new[] { 9001, 9002 }, AlarmsTo("Cy Dee", "5155550108@messaging.sprint.example"));

            Phone.TapInRow("DestinationList", "Kim Wong", "Select");
            // Nine digits for an existing recipient are refused, and the store still holds the old
            // address.
            Phone.Type("textlabel", "515555014");
            Phone.Tap("savebtnRC");
            Ok("Failed to save change. Please try again or contact your administration.");
            Assert.Contains(Server.Store.RCDestinations, d => d.DisplayName == "Kim Wong" && d.Address == "5155550142@vtext.example");
        }

        /* Every page of the job shows a server error (and a save after a failed load fails) instead of crashing. */
        [Fact]
        public void ServerErrors_AreShown_OnEveryPage_WithoutACrash()
        {
            // Handles the generic error dialog at least once, then repeats while a dialog remains,
            // because one page can show it for each failed load.
            void Oops()
            {
                do Ok("Something went wrong. Please try again."); while (Phone.Dialog != null);
            }
            LogIn("kwong", "Relay123");
            Phone.Menu("Remote Contactor Manager");
            Phone.Tap("Device Home Page");
            // The failure is switched on only after navigating, so the page is reached normally
            // and only its own loads fail.
            Server.FailStatus = 500;
            Phone.TapInRow("dataGrid", "AC power on?", "AC power on?");
            Oops();
            Server.FailStatus = 0;
            Phone.Back();
            Phone.TapInRow("dataGrid", "AC power on?", "AC power on?");
            Server.FailStatus = 500;
            // Each page is opened and left while the server fails, and going back shows the error
            // again on the page returned to.
            foreach (var button in new[] { "View Recipients", "Add Recipient" })
            {
                Phone.TapInRow("AlertListView", "1", button);
                Oops();
                Phone.Back();
                Oops();
            }

            Server.FailStatus = 0;
            Phone.TapInRow("AlertListView", "1", "Actions");
            Server.FailStatus = 500;
            Phone.TapInRow("ActionListView", "1", "Edit/View Details");
            Oops();
            // A save after a failed load fails with its own alert, not the generic one.
            Phone.Tap("SubmitActionChangeButton");
            Ok("Action change failed. Please try again.");
            Phone.Tap("CancelActionEditButton");
            Phone.Tap("addnewactionbuttonTopofPage");
            Phone.Pick("ActionTypeAddPicker", "Send text");
            Oops();
            Phone.Tap("ADD NEW RECIPIENT");
            Oops();
            Phone.Back();
            Oops();
            Phone.Back();
            Oops();

            Server.FailStatus = 0;
            Phone.Tap("addnewactionbuttonTopofPage");
            Phone.Pick("ActionTypeAddPicker", "Send voice");
            Server.FailStatus = 500;
            // Editing a destination on the voice list also shows the error and then refuses the
            // save.
            Phone.TapInRow("DestinationList", "Night Watch", "Edit");
            Oops();
            Phone.Tap("SAVE");
            Ok("Failed to save change. Please try again.");
            Phone.Back();
            Oops();
            Phone.Back();
            Oops();
            Phone.Back();
            Oops();

            Server.FailStatus = 0;
            Phone.TapInRow("AlertListView", "1", "View Recipients");
            Server.FailStatus = 500;
            Phone.TapInRow("DestinationList", "Kim Wong", "Select");
            Oops();
            // None of these failures may have crashed the app.
            Assert.Empty(Phone.Crashes);
        }

        /* The earlier form of the recipient list shows the client's recipients. */
        [Fact]
        public void PeopleList_ShowsTheClientsRecipients()
        {
            // Look runs the lambda through Phone and returns its result, and WaitIdle lets the
            // page finish loading before the list is read.
            var view = Phone.Look(() => new RCPeopleListPage("1002"));
            Phone.WaitIdle();
            // ItemsSource is cast back to the recipient models and read inside Look as well; the
            // names come back in name order.
            Assert.Equal(new[] { "Gate Crew", "Kim Wong", "Night Watch" },
                Phone.Look(() => ((IEnumerable<RCRecipientListModel>)view.FindByName<ListView>("DestinationList").ItemsSource).Select(r => r.DisplayName)));
        }
    }
}

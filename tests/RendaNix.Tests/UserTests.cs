/*
 * Drives user administration through the simulated Phone, mostly signed in as jsmith, who may
 * manage users. It covers the newer "Manage Users" pages and the older "User Accounts" pages,
 * checking the lists shown and Server.Store. Helpers open a user on either set of pages, change
 * the signed-in user through Logout, and reduce list rows to their first column. Many tests end by
 * signing in as the changed user: a disabled account is refused, tank wildcards decide the
 * home-grid rows, and permissions decide which pages show data. Failure tests set
 * Server.FailStatus, cut the network or stop the server mid-flow, and require Phone.Crashes to
 * stay empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using RendaNix.Pages;
using Xunit;

namespace RendaNix.Tests
{
    /* Manage users (list, sort, edit, add); a user's tank access and permissions; the older user pages. */
    public class UserTests : AppTest
    {
        /* jsmith (who manages users) opens a user of "Manage Users". */
        void OpenUser(string user)
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Manage Users");
            Phone.Select("manageUserLV", user);
        }

        void OpenOlderUser(string user)
        {
            // Same as OpenUser but on the older "User Accounts" list, whose list control is
            // manageUserListView rather than manageUserLV.
            LogIn("jsmith", "Tank2024");
            Phone.Menu("User Accounts");
            Phone.Select("manageUserListView", user);
        }

        /// <summary>
        /// Logs out before signing in, so a saved change can be checked from the changed user's
        /// side.
        /// </summary>
        void SwitchUser(string user, string password)
        {
            Phone.Menu("Logout");
            LogIn(user, password);
        }

        /// <summary>
        /// Keeps the first column of each row with its quotes trimmed; for example, "\"guest - Site
        /// Guest\" | \"\"" becomes guest - Site Guest.
        /// </summary>
        string[] Rows(string list) => Phone.RowTexts(list).Select(r => r.Split(" | ")[0].Trim('"')).ToArray();

        [Fact]
        public void ManageUsers_SortsAndEdits_AndTheListShowsTheSave()
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Manage Users");
            // By default the list is in username order: guest, jsmith, mjones, retired.
            Assert.Equal(new[] { "guest - Site Guest", "jsmith - John Smith", "mjones - Mary Jones", "retired - Former Staff" }, Rows("manageUserLV"));
            // Signing in sets the user's last log-on.
            Assert.Matches(@"^""jsmith - John Smith"" \| ""\d\d/\d\d/\d{4} \d\d:\d\d [AP]M""$", Phone.RowTexts("manageUserLV")[1]);
            // guest has not signed in during this test, so its last log-on column is empty.
            Assert.EndsWith("| \"\"", Phone.RowTexts("manageUserLV")[0]);
            Phone.Tap("SortRef");
            // Sorting by last name puts Jones before Smith, so mjones moves ahead of jsmith.
            Phone.Toggle("lastnameSwitch");
            Assert.Equal(new[] { "guest - Site Guest", "mjones - Mary Jones", "jsmith - John Smith", "retired - Former Staff" }, Rows("manageUserLV"));

            Phone.Select("manageUserLV", "mjones");
            Assert.StartsWith("\"True\"", Phone.Text("activePicker"));
            // Clearing the last name makes SAVE refuse with the complete-all-fields alert, and
            // nothing is saved.
            Phone.Type("lastnameEntry", "");
            Phone.Tap("saveBtn");
            Assert.Equal("Please complete all fields before SAVE CHANGE", Alert());
            Phone.Type("lastnameEntry", "Jonas");
            // Setting active to "False" disables mjones, which the sign-in at the end checks.
            Phone.Pick("activePicker", "False");
            Phone.Tap("saveBtn");
            Assert.Equal("Successfully!", Alert());
            Phone.Back();
            // Index 1 is still mjones under the last-name sort, now shown as Jonas.
            Assert.Equal("mjones - Mary Jonas", Rows("manageUserLV")[1]);

            SwitchUser("mjones", "Fuel55");
            Assert.Equal("Please check credentials OR this user account is disabled.", Alert());
        }

        /// <summary>
        /// Fills every field with fixed values except the username and the confirmation, so theory
        /// rows vary only those. The password is Pump2025, so "Pump2025" as confirm matches.
        /// </summary>
        void FillNewUser(string name, string confirm)
        {
            Phone.Type("usernameEntry", name);
            Phone.Type("passwordEntry", "Pump2025");
            Phone.Type("confirmpassEntry", confirm);
            Phone.Type("firstEntry", "Ann");
            Phone.Type("lastEntry", "Lee");
            Phone.Type("emailEntry", "alee@acme.example");
            Phone.Type("cellEntry", "555-010-0110");
            Phone.Pick("providerPicker", "U.S. Cellular");
            Phone.Pick("rolePicker", "Manager");
            Phone.Tap("SAVE");
        }

        [Fact]
        public void AddUser_AFreeNameIsAdded_AndThatUserLogsInWithTheRolesPermissions()
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Manage Users");
            Phone.Tap("AddUserRef");
            FillNewUser("alee", "Pump2025");
            Assert.Equal("Successfully! Do you want to assign what tanks this user can see?", Phone.Dialog.Message);
            // Declining the tank-access offer returns to the user list with the new user already
            // saved.
            Phone.Answer("Maybe later!");
            Assert.Contains("alee - Ann Lee", Rows("manageUserLV"));
            // The "U.S. Cellular" provider choice is stored as the user's cell gateway domain.
            Assert.Equal("email.uscc.example", Server.Store.User("alee").CellGateway);

            SwitchUser("alee", "Pump2025");
            Assert.IsType<WebViewHomePage>(Phone.Page);
            Phone.Menu("Manage Users");
            Assert.DoesNotContain("manageUserLV", Phone.Screen());   // a Manager may not manage users (700)
        }

        [Theory]
        [InlineData("MJONES", "Pump2025", "This username is already taken. Please pick another one.")]
        [InlineData("a lee", "Pump2025", "Username cannot contain space.")]
        [InlineData("alee", "Pump2026", "Passwords don't match.")]
        public void AddUser_RefusesATakenNameASpaceOrAnotherConfirmation(string name, string confirm, string message)
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("Manage Users");
            Phone.Tap("AddUserRef");
            FillNewUser(name, confirm);
            Assert.Equal(message, Alert());
            Assert.IsType<LDAddNewUser>(Phone.Page);
            // Client 1001 still has its 4 users, so no refused form adds one.
            Assert.Equal(4, Server.Store.UsersOf(1001).Count());
        }

        [Fact]
        public void TankAccess_DeletesAndAddsWildcards_AndTheHomeGridFollows()
        {
            OpenUser("guest");
            Phone.Tap("tankaccessBtn");
            // guest starts with the two tanks of site 0003.
            Assert.Equal(new[] { "1001-0003-01", "1001-0003-02" }, Rows("TWCardRef"));
            Phone.Select("TWCardRef", "1001-0003-01");
            // Confirming the delete removes 1001-0003-01 at once.
            Phone.Answer("Yes");
            Phone.Tap("ADD");
            // SAVE with no site or tank picked is refused with the add-failure alert.
            Phone.Tap("SAVE");
            Assert.Equal("Failed to add new permission. Please try again.", Alert());
            Phone.Pick("sitePicker", "0001 North Depot");
            Phone.Pick("tankPicker", "02 Gasoline");
            Phone.Tap("SAVE");
            // The new wildcard 1001-0001-02 is appended after the remaining one.
            Assert.Equal(new[] { "1001-0003-02", "1001-0001-02" }, Rows("TWCardRef"));

            SwitchUser("guest", "Guest123");
            // The product column (index 8) of guest's home grid now lists one tank of each
            // wildcard.
            Assert.Equal(new[] { "Unleaded Gasoline", "Motor Oil" }, Phone.RowTexts("dataGrid").Select(r => r.Split(" | ")[8].Trim('"')));
        }

        [Fact]
        public void TankAccess_AnotherSiteDropsTheTankPicked_AndTheLastDeleteEmptiesTheList()
        {
            OpenUser("guest");
            Phone.Tap("tankaccessBtn");
            Phone.Tap("ADD");
            Phone.Pick("sitePicker", "0001 North Depot");
            Phone.Pick("tankPicker", "02 Gasoline");
            // Changing the site after picking a tank clears the tank, so the SAVE that follows
            // fails and the store keeps guest's two wildcards.
            Phone.Pick("sitePicker", "0002 River Terminal");
            Phone.Tap("SAVE");
            Assert.Equal("Failed to add new permission. Please try again.", Alert());
            Assert.Equal(new[] { "1001-0003-01", "1001-0003-02" }, Server.Store.User("guest").WildCards());
            Phone.Select("TWCardRef", "1001-0003-01");
            Phone.Answer("Yes");
            Phone.Select("TWCardRef", "1001-0003-02");
            Phone.Answer("Yes");
            // Deleting the last wildcard shows the no-access alert and leaves the list empty.
            Assert.Equal("This user has no tank access permission. Click Add to assign.", Alert());
            Assert.Empty(Rows("TWCardRef"));
        }

        /// <summary>
        /// Site "All" gives the client-wide 1001-*-* (6 rows). A site with tank "All" gives
        /// 1001-0002-*, which adds 2 rows to guest's 2, giving 4. One tank gives 1001-0001-01, so 2
        /// + 1 = 3.
        /// </summary>
        [Theory]
        [InlineData("All", null, "1001-*-*", 6)]
        [InlineData("0002 River Terminal", "All", "1001-0002-*", 4)]
        [InlineData("0001 North Depot", "01 Diesel Main", "1001-0001-01", 3)]
        public void AWildcard_OpensItsTanks(string site, string tank, string wildcard, int rows)
        {
            OpenUser("guest");
            Phone.Tap("tankaccessBtn");
            Phone.Tap("ADD");
            Phone.Pick("sitePicker", site);
            // A null tank leaves the tank picker alone, as the client-wide row has no tank to
            // pick.
            if (tank != null) Phone.Pick("tankPicker", tank);
            Phone.Tap("SAVE");
            Assert.Equal(wildcard, Rows("TWCardRef").Last());

            SwitchUser("guest", "Guest123");
            Assert.Equal(rows, Phone.RowTexts("dataGrid").Count);
        }

        [Fact]
        public void Permissions_AreSavedAsTicked_AndDecideWhatTheUserMaySee()
        {
            OpenUser("mjones");
            Phone.Tap("permissionBtn");
            // mjones starts with 100 and 105 ticked and 700 not.
            Assert.Equal(new[] { "[x]", "[x]", "[ ]" }, new[] { "CB100", "CB105", "CB700" }.Select(Phone.Text));
            Phone.Toggle("CB100");
            Phone.Toggle("CB700");
            Phone.Tap("SAVE");
            Assert.Equal("Successfully!", Alert());
            // Unticking 100 and ticking 700 leaves 105 and 700.
            Assert.Equal(new[] { 105, 700, 5000 }, Server.Store.User("mjones").Permissions.OrderBy(n => n));   // the remote-contactor role stays
            Phone.Back();
            Phone.Tap("permissionBtn");
            Assert.Equal(new[] { "[ ]", "[x]", "[x]" }, new[] { "CB100", "CB105", "CB700" }.Select(Phone.Text));

            SwitchUser("mjones", "Fuel55");
            // Without 100, mjones's home page shows no tank grid.
            Assert.DoesNotContain("dataGrid", Phone.Screen());
            Phone.Menu("Manage Users");
            // With 700, mjones now sees all 4 users.
            Assert.Equal(4, Phone.RowTexts("manageUserLV").Count);
        }

        [Fact]
        public void OlderPages_EditTankAccessSitePingAndDelete()
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("User Accounts");
            Phone.TapInRow("manageUserListView", "mjones", "Edit");
            Phone.Type("cellRef", "555-010-0199");
            Phone.Pick("userRollRef", "Manager");
            Phone.Tap("updateRef");
            Assert.Equal("User Details Updated", Alert());
            // mjones is the third row of the older list; its role column now reads Manager after
            // the update.
            Assert.Equal("\"mjones\" | \"Mary Jones\" | \"Manager\" | [Edit] | [Delete]", Phone.RowTexts("manageUserListView")[2]);

            Phone.Select("manageUserListView", "guest");
            // Selecting guest and tapping editRef opens the edit page for guest.
            Phone.Tap("editRef");
            Phone.Type("contactNameRef", "Gus Guest");
            Phone.Tap("updateRef");
            Alert();
            // After the alert the page stays open and shows the new name.
            Assert.Equal("Gus Guest", Phone.Text("contactNameRef"));

            Phone.Tap("userPingSiteRef");
            // guest's site-ping preference starts False; the reopened page must read back True
            // after the save.
            Assert.StartsWith("\"False\"", Phone.Text("prefValueRef"));
            Phone.Pick("prefValueRef", "True");
            Phone.Tap("savePrefBtn");
            Assert.Equal("Site ping preference for this user is successfully saved.", Alert());
            Phone.Tap("userPingSiteRef");
            Assert.StartsWith("\"True\"", Phone.Text("prefValueRef"));
            Phone.Back();

            Phone.Tap("accessRef");
            Phone.Tap("addAccessRef");
            Phone.Pick("getSitePicker", "0001 North Depot");
            Phone.Pick("getTankPicker", "All");
            Phone.Tap("SAVE");
            // Picking site 0001 with tank "All" appends the site wildcard 1001-0001-*.
            Assert.Equal(new[] { "1001-0003-01", "1001-0003-02", "1001-0001-*" }, Rows("TWCardRef"));
            Phone.Select("TWCardRef", "1001-0003-01");
            Phone.Answer("Yes");
            Assert.Equal("This permission is successfully deleted", Alert());
            // The store keeps expanded tank IDs without dashes: 1001-0001-* gives 1001000101 and
            // 1001000102, and the remaining 1001-0003-02 gives 1001000302.
            Assert.Equal(new[] { "1001000101", "1001000102", "1001000302" }, Server.Store.User("guest").Tanks);

            Phone.Tap("deleteRef");
            // Deleting guest from its own page returns to the ManageUsers list without guest.
            Phone.Answer("OK");
            Assert.IsType<ManageUsers>(Phone.Page);
            Assert.Equal(new[] { "jsmith", "mjones", "retired" }, Rows("manageUserListView"));
            Phone.TapInRow("manageUserListView", "jsmith", "Delete");
            // Deleting jsmith is refused with an alert, so the admin account stays.
            Assert.Equal("Admin cannot be deleted. Please Conatct Fabrikam Customer Support", Alert());
        }

        [Fact]
        public void OlderPages_AddTankAccess_AnotherSiteDropsTheTankPicked_AndARefusedSaveStays()
        {
            // Adds a site of client 1001 that has no tanks, so picking it leaves the tank picker
            // with no tank to choose.
            Server.Store.Sites.Add(new RendaNix.Server.Site { SiteID = "10010004", ClientID = 1001, Name = "Empty Yard" });
            OpenOlderUser("guest");
            Phone.Tap("accessRef");
            Phone.Tap("addAccessRef");
            Phone.Pick("getSitePicker", "0001 North Depot");
            Phone.Pick("getTankPicker", "02 Gasoline");
            Phone.Pick("getSitePicker", "0004 Empty Yard");
            Assert.DoesNotContain("Gasoline", Phone.Text("getTankPicker"));
            Phone.Tap("SAVE");
            Assert.Equal("Failed to add new permission. Please try again.", Alert());
            // The refused SAVE keeps the add page open, and the store keeps guest's two wildcards.
            Assert.IsType<AddNewTankAccess>(Phone.Page);
            Assert.Equal(new[] { "1001-0003-01", "1001-0003-02" }, Server.Store.User("guest").WildCards());
        }

        [Fact]
        public void OlderPages_TakeAnAmpersandInThePasswordAndTheNames()
        {
            // jsmith's password gets an ampersand, so sign-in must carry it intact.
            Server.Store.User("jsmith").Password = "Tank&2024";
            // A user whose name contains an ampersand and who has two site wildcards; the older
            // pages must list, edit and delete it by that name.
            var bb = new RendaNix.Server.User { UserName = "b&b", Password = "Bb1234", ClientID = 1001, UserRoll = "Guest", ContactName = "Bed Breakfast", ContactEMail = "", ContactCellPhoneNumber = "" };
            Server.Store.AddUser(bb);
            Server.Store.SetWildCards(bb, new List<string> { "1001-0001-*", "1001-0002-*" });
            LogIn("jsmith", "Tank&2024");
            Phone.Menu("User Accounts");
            Phone.TapInRow("manageUserListView", "mjones", "Edit");
            Phone.Type("contactNameRef", "Mary & Co");
            Phone.Tap("updateRef");
            Assert.Equal("User Details Updated", Alert());
            // The ampersand in the edited contact name reaches the store unchanged.
            Assert.Equal("Mary & Co", Server.Store.User("mjones").ContactName);

            Phone.Select("manageUserListView", "b&b");
            Phone.Tap("accessRef");
            Assert.Equal(new[] { "1001-0001-*", "1001-0002-*" }, Rows("TWCardRef"));
            Phone.Tap("addAccessRef");
            Phone.Pick("getSitePicker", "0003 Airport Farm");
            Phone.Pick("getTankPicker", "All");
            Phone.Tap("SAVE");
            Phone.Select("TWCardRef", "1001-0001-*");
            Phone.Answer("Yes");
            Assert.Equal("This permission is successfully deleted", Alert());
            // After adding site 0003 and deleting site 0001, b&b keeps 1001-0002-* followed by
            // 1001-0003-*.
            Assert.Equal(new[] { "1001-0002-*", "1001-0003-*" }, Server.Store.User("b&b").WildCards());
            Phone.Tap("deleteRef");
            Phone.Answer("OK");
            Assert.Null(Server.Store.User("b&b"));
            // Deleting guest from its row's Delete button, answered "Ok", removes it from the
            // store as well.
            Phone.TapInRow("manageUserListView", "guest", "Delete");
            Phone.Answer("Ok");
            Assert.Null(Server.Store.User("guest"));
        }

        [Fact]
        public void OlderPages_AServerError_ShowsAFailure_AndNothingCrashes()
        {
            OpenOlderUser("guest");
            Phone.Tap("editRef");
            // Set after the edit page is open, so only the update and the later requests get the
            // 500.
            Server.FailStatus = 500;
            Phone.Tap("updateRef");
            Assert.Equal("Please Check Credentials", Alert());
            // A failed update keeps the edit page open.
            Assert.IsType<EditManageUserPage>(Phone.Page);
            Phone.Back();
            Phone.Tap("deleteRef");
            Phone.Answer("OK");
            Assert.Equal("Please Check Credentials", Alert());
            Phone.Tap("accessRef");
            Assert.Equal("Something went wrong. Please try again.", Alert());
            Phone.Tap("addAccessRef");
            Assert.Equal("Something went wrong. Please try again.", Alert());
            Phone.Back();
            // Leaving the add-access page reloads the access list, which fails too.
            Assert.Equal("Something went wrong. Please try again.", Alert());
            Phone.Back();
            Phone.Back();
            // Returning to the user list reloads it and shows the credentials alert.
            Assert.Equal("Please Check Credentials", Alert());
            Phone.Tap("ADD NEW USER");
            Phone.Type("userNameRef", "plee");
            Phone.Pick("UserRoleRef", "Operator");
            Phone.Tap("SaveRef");
            // The add-user form also reports the 500 as a credentials alert.
            Assert.Equal("Please Check Credentials", Alert());
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void ManageUsers_ALostNetwork_ShowsAFailure_AndNothingCrashes()
        {
            OpenUser("mjones");
            NetworkDown();
            Phone.Tap("permissionBtn");
            Assert.Equal("Something went wrong. Please try again.", Alert());
            Assert.IsType<LDAddEditUsers>(Phone.Page);  // no unticked boxes left to save over the user's permissions
            Phone.Tap("tankaccessBtn");
            Assert.Equal("Something went wrong. Please try again.", Alert());
            // Set before two Back taps, so the user list reloaded on return gets the 500 and
            // alerts.
            Server.FailStatus = 500;
            Phone.Back();
            Phone.Back();
            Assert.Equal("Something went wrong. Please try again.", Alert());

            // Permissions loaded, then the service gone before SAVE.
            Server.FailStatus = 0;
            // Sets HttpClient's process-wide default proxy to Server.ProxyUri, so the following
            // requests go through the server's proxy.
            HttpClient.DefaultProxy = new WebProxy(Server.ProxyUri);
            Phone.Menu("Manage Users");
            Phone.Select("manageUserLV", "mjones");
            Phone.Tap("permissionBtn");
            // The server stops after the permissions are loaded, so only SAVE meets the lost
            // service.
            Server.Stop();
            Phone.Tap("SAVE");
            Assert.Equal("Failed to save change. Please try again.", Alert());
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void OlderPages_AddUser_NeedsMatchingPasswordsAndAFreeName_AndTheUserLogsIn()
        {
            LogIn("jsmith", "Tank2024");
            Phone.Menu("User Accounts");
            Phone.Tap("ADD NEW USER");
            Phone.Type("userNameRef", "GUEST");
            Phone.Type("passwordRef", "Pump77");
            Phone.Type("ConfirmpasswordRef", "Pump78");
            Phone.Pick("UserRoleRef", "Operator");
            Phone.Tap("SaveRef");
            // Mismatched passwords are refused before the name is checked.
            Assert.Equal("Passwords Do Not Match", Alert());
            Phone.Type("ConfirmpasswordRef", "Pump77");
            Phone.Tap("SaveRef");
            // GUEST clashes with guest regardless of case, so the save is refused with the
            // credentials alert.
            Assert.Equal("Please Check Credentials", Alert());
            // Only the username changes; the matching passwords and role typed earlier stay in the
            // form.
            Phone.Type("userNameRef", "plee");
            Phone.Tap("SaveRef");
            Assert.Contains("plee", Rows("manageUserListView"));

            SwitchUser("plee", "Pump77");
            Assert.IsType<WebViewHomePage>(Phone.Page);
        }

        [Fact]
        public void OlderPages_ListNothingForAUserWhoMayNotManageUsers()
        {
            // mjones lacks permission 700, so the older list alerts and shows no rows.
            LogIn("mjones", "Fuel55");
            Phone.Menu("User Accounts");
            Assert.Equal("Please Check Credentials", Alert());
            Assert.Empty(Phone.RowTexts("manageUserListView"));
        }
    }
}

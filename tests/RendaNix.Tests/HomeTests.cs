/*
 * Checks what a logged-in user sees: the side menu routes to each page and back to login, the home
 * grid lists the user's tanks under their sites with figures from the latest reading, and each
 * row's Ping button sends one request per site until the site has answered. Network failures must
 * appear as dialogs and leave Phone.Crashes empty.
 */
using System.Linq;
using RendaNix.Pages;
using Xunit;

namespace RendaNix.Tests
{
    /* The menu and logout; the home grid and a site's ping. */
    public class HomeTests : AppTest
    {
        [Fact]
        public void Menu_OpensEachPage_AndLogoutReturnsToLogin()
        {
            LogIn("jsmith", "Tank2024");

            Phone.Menu("Preferences/Manager");
            Assert.IsType<Settings>(Phone.Page);
            Phone.Menu("Manage Users");
            Assert.IsType<LDListOfUsers>(Phone.Page);
            Phone.Menu("Home Page");
            Assert.IsType<WebViewHomePage>(Phone.Page);
            Phone.Menu("Logout");
            Assert.IsType<LoginPage>(Phone.Page);
        }

        [Fact]
        public void HomeGrid_ShowsTheUsersTanksBySite_WithFiguresFromTheLatestReading()
        {
            LogIn("mjones", "Fuel55");

            // Screen renders the page as text, with indented numbered rows under each site header,
            // which the pattern below relies on.
            var screen = Phone.Screen();
            // The pattern fixes both order and grouping: two rows under each site, in ascending
            // site number, and the third site must be absent for this user.
            Assert.Matches(@"Site: 0001 North Depot\n  1\..*\n  2\..*\n  Site: 0002 River Terminal\n  3\..*\n  4\..*\n", screen);
            Assert.DoesNotContain("Airport Farm", screen);
            // 1001000101: vertical, 120 in for 10,000 gal, at 60 in: half full; max fill 9,500; low below 2,500.
            Assert.Equal(new[] { "[OK]", "\"01\"", "\"60\"", "\"5000\"", "\"Gallons\"", "\"4500\"", "\"10000\"", "\"50\"", "\"Diesel\"", "\"06/12/2025 06:00:00 AM\"" },
                Phone.RowTexts("dataGrid")[0].Split(" | ").Take(10));
            // 1001000102: a horizontal cylinder, 96 in for 8,000 gal, at 18 in holds 1,038 gal: low.
            Assert.StartsWith("[Low] | \"02\" | \"18\" | \"1038\"", Phone.RowTexts("dataGrid")[1]);
        }

        [Fact]
        public void Ping_IsSentOnceForASite()
        {
            LogIn("jsmith", "Tank2024");

            // Rows 1 and 2 are tanks of the same site, so the second tap must hit the
            // already-pinged check.
            Phone.TapInRow("dataGrid", "1", "Ping");
            Assert.StartsWith("Ping request for site 10010001 received!", Phone.Dialog.Message);
            Phone.Answer();
            Phone.TapInRow("dataGrid", "2", "Ping");
            Assert.Equal(" This site 10010001 is already pinged.", Phone.Dialog.Message);
            // Two taps still put only one ping message in the outbox.
            Assert.Single(Sent, s => s.StartsWith("[ping]"));
        }

        [Fact]
        public void Ping_CanBeSentAgain_OnceTheSiteHasAnswered()
        {
            LogIn("jsmith", "Tank2024");
            Phone.TapInRow("dataGrid", "1", "Ping");
            Phone.Answer();

            // Clearing the site's PingRequested flag in the store is how the test marks the site
            // as answered; reopening Home Page reloads the grid so the next tap sees the cleared
            // flag.
            Server.Store.Site("10010001").PingRequested = null;
            Phone.Menu("Home Page");
            Phone.TapInRow("dataGrid", "1", "Ping");
            Assert.StartsWith("Ping request for site 10010001 received!", Phone.Dialog.Message);
        }

        [Fact]
        public void NoNetwork_IsShown_NotACrash()
        {
            LogIn("jsmith", "Tank2024");
            // With the network down, reloading the home page must end in the generic error dialog
            // rather than a crash.
            NetworkDown();
            Phone.Menu("Home Page");
            Ok("Something went wrong. Please try again.");
            Assert.Empty(Phone.Crashes);
        }
    }
}

/*
 * Checks the login page: empty-field alerts, refused and failing logins, the remember-me option
 * across restarts, a fingerprint login that needs a remembered manual login first, and the contact
 * menu that opens a phone or mail link. Restart is used to show what the app keeps between
 * launches. The fingerprint and remember-me tests depend on a prior LogIn with remember set.
 */
using System.Linq;
using RendaNix.Pages;
using Xunit;

namespace RendaNix.Tests
{
    /* Log in. */
    public class LoginTests : AppTest
    {
        [Fact]
        public void RightCredentials_ReachTheHomeGrid()
        {
            LogIn("jsmith", "Tank2024");

            Assert.IsType<WebViewHomePage>(Phone.Page);
            // Six grid rows checks that the grid was filled with this user's tanks, not just shown
            // empty.
            Assert.Equal(6, Phone.RowTexts("dataGrid").Count);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void EmptyFields_GetTheirAlerts()
        {
            // The user name is checked before the password, so an empty form reports only the user
            // name.
            Phone.Tap("signInRef");
            Assert.Equal("Please Enter Username", Phone.Dialog.Message);
            Phone.Answer();

            Phone.Type("userNameRef", "jsmith");
            Phone.Tap("signInRef");
            Assert.Equal("Please Enter Password", Phone.Dialog.Message);
        }

        [Fact]
        public void WrongPassword_IsRefused()
        {
            LogIn("jsmith", "Tank2025");

            // The same message covers a wrong password and a disabled account, so the alert does
            // not say which one applied.
            Assert.Equal("Please check credentials OR this user account is disabled.", Phone.Dialog.Message);
            Phone.Answer();
            Assert.IsType<LoginPage>(Phone.Page);
        }

        [Fact]
        public void ServerError_IsShown_AndTheIndicatorGoes()
        {
            Server.FailStatus = 500;
            LogIn("jsmith", "Tank2024");

            Ok("Something went wrong. Please try again.");
            // After the failure, the busy indicator must no longer be shown.
            Assert.DoesNotContain("(busy)", Phone.Screen());
        }

        [Fact]
        public void RememberMe_FillsTheFieldsAfterARestart_AndOnlyThen()
        {
            LogIn("jsmith", "Tank2024", remember: true);
            // After the restart, the saved user name, password and toggle state are all restored.
            Restart();
            Assert.Equal("jsmith", Phone.Text("userNameRef"));
            Assert.Equal("Tank2024", Phone.Text("passwordRef"));
            Assert.Equal("on", Phone.Text("rememberButtonRef"));

            // Switching remember off and signing in must drop the saved values; ?? "" treats a
            // null user name as empty.
            Phone.Toggle("rememberButtonRef");
            Phone.Tap("signInRef");
            Restart();
            Assert.Equal("", Phone.Text("userNameRef") ?? "");
        }

        [Fact]
        public void Fingerprint_IsRefusedBeforeAManualLogin_AndLogsInAfterIt()
        {
            // With no remembered manual login there is nothing for the fingerprint to unlock, so
            // the tap only alerts.
            Phone.Tap("touchIdRef");
            Assert.Equal("You need to login atleast once in manually", Phone.Dialog.Message);
            Phone.Answer();

            LogIn("jsmith", "Tank2024", remember: true);
            Restart();
            Phone.Tap("touchIdRef");
            // The answer picks the fingerprint prompt's result; a failed match must keep the login
            // page.
            Phone.Answer("not recognised");
            Assert.IsType<LoginPage>(Phone.Page);

            Phone.Tap("touchIdRef");
            Phone.Answer("recognised");
            Assert.IsType<WebViewHomePage>(Phone.Page);
        }

        [Fact]
        public void ContactUs_OpensTheChosenNumberOrMail()
        {
            // Sales opens a tel: link with only the digits, so "+1 (555) 010-3000" becomes
            // 15550103000; feedback opens a mailto: link, and Cancel opens nothing, so exactly two
            // links are recorded.
            Phone.Tap("RCContactUsButton");
            Phone.Answer("Sales +1 (555) 010-3000");
            Phone.Tap("RCContactUsButton");
            Phone.Answer("Give Feedback");
            Phone.Tap("RCContactUsButton");
            Phone.Answer("Cancel");

            Assert.Equal(new[] { "tel:15550103000", "mailto:service@company.example?subject=Email To Service Department&body=" },
                Phone.Opened.Select(u => u.ToString()));
        }
    }
}

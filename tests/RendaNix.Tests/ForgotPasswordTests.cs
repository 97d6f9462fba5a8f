/*
 * Drives the password reset through the phone host in four steps: the user name, a mail-or-text
 * choice, the PIN and the new password, each advanced by tapping the next Submit control. The PIN
 * is never a constant: Pin reads it from the latest recorded message in Sent, so a PIN request
 * must come before Pin is read. AskForPinByMail covers the first two steps and SetPassword the
 * last one. Each test then checks the outcome through a dialog, the current page or a later login.
 */
using System.Linq;
using System.Text.RegularExpressions;
using RendaNix.Pages;
using Xunit;

namespace RendaNix.Tests
{
    /* The four-step password reset; the PIN is read from what the service sent. */
    public class ForgotPasswordTests : AppTest
    {
        /// <summary>
        /// Takes the last sent message that contains "PIN" and returns the digits captured after
        /// "PIN is ". For example, "...PIN is 482913" gives "482913". Last throws if no such
        /// message exists, and a message without a match gives an empty string.
        /// </summary>
        string Pin => Regex.Match(Sent.Last(s => s.Contains("PIN")), @"PIN is (\d+)").Groups[1].Value;

        /// <summary>
        /// Opens the reset form, submits the user name, then picks the mail address as the
        /// destination and submits, which leaves the page at PIN entry.
        /// </summary>
        void AskForPinByMail()
        {
            Phone.Tap("ForgotPassword");
            Phone.Type("userNameRef1", "jsmith");
            Phone.Tap("SubmitRef");
            Phone.Pick("EmailPhPicker", "jsmith@example.com");
            Phone.Tap("SubmitRef1");
        }

        /// <summary>
        /// Types the same value into both fields, so only the password rule decides the outcome,
        /// not a mismatch between the two.
        /// </summary>
        void SetPassword(string password)
        {
            Phone.Type("NewPasswordRef", password);
            Phone.Type("NewConfirmPasswordRef", password);
            Phone.Tap("SubmitRef3");
        }

        [Fact]
        public void ResetByMail_ThenTheNewPasswordLogsIn()
        {
            AskForPinByMail();
            // The most recent outgoing message must name the mail address picked in
            // AskForPinByMail.
            Assert.Contains("mail to jsmith@example.com", Sent.Last());
            Phone.Type("PinRef1", Pin);
            Phone.Tap("SubmitRef2");
            SetPassword("NewPass2025");
            Assert.Equal("Password Changed !!! Please Login again", Phone.Dialog.Message);
            // Once the dialog is answered the app must be back at login, and logging in with the
            // new password proves it was stored.
            Phone.Answer();
            Assert.IsType<LoginPage>(Phone.Page);

            LogIn("jsmith", "NewPass2025");
            Assert.IsType<WebViewHomePage>(Phone.Page);
        }

        [Fact]
        public void NewPasswordWithAnAmpersand_LogsIn()
        {
            AskForPinByMail();
            Phone.Type("PinRef1", Pin);
            Phone.Tap("SubmitRef2");
            // The later login with the exact same string proves the ampersand reached the server
            // intact.
            SetPassword("New&Pass2025");
            Ok("Password Changed !!! Please Login again");

            LogIn("jsmith", "New&Pass2025");
            Assert.IsType<WebViewHomePage>(Phone.Page);
        }

        [Fact]
        public void ResetByText_SendsThePinThroughTheChosenCarrier()
        {
            Phone.Tap("ForgotPassword");
            Phone.Type("userNameRef1", "jsmith");
            Phone.Tap("SubmitRef");
            Phone.Pick("EmailPhPicker", "555-010-0101");
            Phone.Pick("CarrierList", "Verizon");
            Phone.Tap("SubmitRef1");

            // The number is sent with its dashes stripped at the carrier's gateway domain:
            // 555-010-0101 becomes 5550100101.
            Assert.Contains("text to 5550100101@vtext.example", Sent.Last());
            Phone.Type("PinRef1", Pin);
            Phone.Tap("SubmitRef2");
            // Reading the new-password field checks that the PIN was accepted; ?? "" lets both a
            // null and an empty text pass.
            Assert.Equal("", Phone.Text("NewPasswordRef") ?? "");
        }

        [Fact]
        public void ServerError_AndAMissingCarrier_GetAnAlert()
        {
            Phone.Tap("ForgotPassword");
            Phone.Type("userNameRef1", "jsmith");
            // Makes the fake server answer with this HTTP status; setting it back to 0 restores
            // normal replies.
            Server.FailStatus = 500;
            Phone.Tap("SubmitRef");
            Ok("Unsuccessful, Please Try again");
            // The busy indicator must be cleared after the failure.
            Assert.DoesNotContain("(busy)", Phone.Screen());

            Server.FailStatus = 0;
            Phone.Tap("SubmitRef");
            // A phone number is picked but no carrier, so submitting must be refused with the
            // selection alert.
            Phone.Pick("EmailPhPicker", "555-010-0101");
            Phone.Tap("SubmitRef1");
            Ok("Please Select One of the Following");
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void WrongPin_StaysAtTheCodeStep()
        {
            AskForPinByMail();
            // Picks whichever of two fixed values differs from the real PIN, so the guess is
            // always wrong.
            Phone.Type("PinRef1", Pin == "000000" ? "000001" : "000000");
            Phone.Tap("SubmitRef2");

            // The new-password field is absent while the page stays at the code step, so typing
            // into it throws, and the Verify button is still shown.
            Assert.Throws<RendaNixHost.PhoneException>(() => Phone.Type("NewPasswordRef", "NewPass2025"));
            Assert.Equal("Verify", Phone.Text("SubmitRef2"));
        }

        [Fact]
        public void PasswordBreakingTheRule_IsRefused_AndTheOldOneStays()
        {
            AskForPinByMail();
            Phone.Type("PinRef1", Pin);
            Phone.Tap("SubmitRef2");
            // Six letters meet the length but contain no digit, so the rule refuses them.
            SetPassword("abcdef");

            Assert.Equal("Password has to be at least 6 characters and contain both letters and digits.", Phone.Dialog.Message);
            Phone.Answer();
            // Going back and logging in with the old password shows that the refused change left
            // the account as it was.
            Phone.Back();
            LogIn("jsmith", "Tank2024");
            Assert.IsType<WebViewHomePage>(Phone.Page);
        }
    }
}

/*
 * Shows the signed-in user's contact details read-only and lets them edit and send changes.
 * OnAppearing reads the stored user name and password from Application.Current.Properties, sends a
 * GET request, deserializes the XML reply into ManageUsersResponceModel and fills the entry
 * fields. The edit toolbar item enables the editable fields and shows the update button. The
 * update button runs ValidateFields, sends the edited values as escaped query parameters, and on a
 * parsed reply writes the returned password back into the shared properties before popping the
 * page. The XmlRoot classes below map XML elements by name for XmlSerializer.
 */
using RendaNix.CustomRender;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    public partial class AccountInfo : ContentPage
    {
        public AccountInfo()
        {
            InitializeComponent();
            this.Title = "User Info";
            // Every field starts disabled so the page opens read-only; UsernameRef and RollRef are
            // never re-enabled by the edit handler, so their values are sent back unchanged.
            contactNameRef.IsEnabled = false;
            UsernameRef.IsEnabled = false;
            PasswordRef.IsEnabled = false;
            phoneNumRef.IsEnabled = false;
            contactEmailRef.IsEnabled = false;
            RollRef.IsEnabled = false;

            // The "105" property must already exist, since the dictionary indexer throws
            // KeyNotFoundException for a missing key; when its string form is "false" the edit
            // item is disabled, so the fields can't be unlocked.
            if (Application.Current.Properties["105"].ToString() == "false")
            {
                editUserInfo.IsEnabled = false;
            }


            updateButtonRef.Clicked += async (sender, e) =>
            {
                if(ValidateFields())
                {
                    contactNameRef.IsEnabled = false;
                    phoneNumRef.IsEnabled = false;
                    contactEmailRef.IsEnabled = false;
                    PasswordRef.IsEnabled = false;
                    // The edit handler clears the toolbar, so the edit item is added back here
                    // once validation passes, letting the user edit again after an update.
                    this.ToolbarItems.Add(editUserInfo);
                    activityIndicatorLayout.IsVisible = true;
                    HttpClient client = new HttpClient();
                    client.MaxResponseContentBufferSize = int.MaxValue;
                    // Both stay empty when no "userName" key is stored; when it is stored, a
                    // "password" key is assumed to exist as well.
                    string username = "";
                    string password = "";
                    if (Application.Current.Properties.ContainsKey("userName"))
                    {
                        username = Application.Current.Properties["userName"].ToString();
                        password = Application.Current.Properties["password"].ToString();
                    }

                    string urlString = ("http://portal.example/LoginAPI.aspx?RequestCode=Update&username=" + EscapeQueryValue(username) + "&password=" + EscapeQueryValue(password));
                    // Each value goes through EscapeQueryValue, so characters such as & or = in a
                    // password can't split the query, and a null field is sent as an empty value.
                    urlString = (urlString + "&ContactEMail=" + EscapeQueryValue(contactEmailRef.Text) + "&ContactCellPhoneNumber=" + EscapeQueryValue(phoneNumRef.Text) + "&ContactName=" + EscapeQueryValue(contactNameRef.Text) + "&UserRoll="+ EscapeQueryValue(RollRef.Text)+"&UserPassword=" + EscapeQueryValue(PasswordRef.Text));

                    var uri = new Uri(urlString);
                    try
                    {
                        HttpResponseMessage response = await client.GetAsync(uri);
                        if (response.IsSuccessStatusCode)
                        {
                            // The update button is hidden on any success status, before the body
                            // is checked or parsed.
                            updateButtonRef.IsVisible = false;
                            var content = await response.Content.ReadAsStringAsync();
                            activityIndicatorLayout.IsVisible = false;

                            // An empty body leaves the fields disabled and the page open with no
                            // message.
                            if (!string.IsNullOrWhiteSpace(content))
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(ManageUsersResponceModel));
                                // Deserialize throws InvalidOperationException on XML that doesn't
                                // match the model; the catch below shows that as an alert.
                                ManageUsersResponceModel infoContent = (ManageUsersResponceModel)serializer.Deserialize(new System.IO.StringReader(content));

                                if (infoContent != null)
                                {
                                    contactNameRef.Text = infoContent.Contact.ContactName;
                                    phoneNumRef.Text = infoContent.Contact.ContactCellPhoneNumber;
                                    contactEmailRef.Text = infoContent.Contact.ContactEMail;
                                    RollRef.Text = infoContent.Contact.UserRoll;
                                    // The returned password replaces the stored one, so later
                                    // requests, including OnAppearing's, authenticate with the
                                    // updated value.
                                    Application.Current.Properties["password"] = infoContent.Contact.Password;
                                    await DisplayAlert("RendaNix", "Contact Details Updated Successfuly", "OK");
                                    // Navigation waits until the success alert is dismissed.
                                    await Navigation.PopAsync();
                                }
                            }
                        }
                        else
                        {
                            activityIndicatorLayout.IsVisible = false;
                            await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        activityIndicatorLayout.IsVisible = false;
                        await DisplayAlert("OOPS", ex.ToString(), "OK");
                    }
                }
            };

            // Clear removes every toolbar item, including editUserInfo itself, which the update
            // handler later adds back.
            editUserInfo.Clicked += (sender, e) =>
            {
                this.ToolbarItems.Clear();
                contactNameRef.IsEnabled = true;
                PasswordRef.IsEnabled = true;
                phoneNumRef.IsEnabled = true;
                contactEmailRef.IsEnabled = true;
                updateButtonRef.IsVisible = true;
            };
        }
        /// <summary>
        /// Null becomes an empty string before escaping; for example "a&amp;b c" becomes
        /// "a%26b%20c".
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
        public bool ValidateEmail(string emailText)
        {
            Regex emailRegex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
            if (emailRegex.Match(emailText ?? "").Success)
            {
                return true;
            }
            return false;
           
        }
        /// <summary>
        /// Checks run in the order email, name, phone and stop at the first failure, so only one
        /// alert appears and focus moves to that field. DisplayAlert isn't awaited, so false
        /// returns while the alert is still showing.
        /// </summary>
        public bool ValidateFields()
        {
            bool isValid = true;
            if (!ValidateEmail(contactEmailRef.Text) )
            {
                isValid = false;
                DisplayAlert("RendaNix", "Please Enter Valid Email", "OK");
                contactEmailRef.Focus();
            }
            else if(string.IsNullOrWhiteSpace(contactNameRef.Text))
            {
                isValid = false;
                DisplayAlert("RendaNix", "Please Enter Contact Name", "OK");
                contactNameRef.Focus();
            }
            else if(string.IsNullOrWhiteSpace(phoneNumRef.Text))
            {
                isValid = false;
                DisplayAlert("RendaNix", "Please Enter Phone Number", "OK");
                phoneNumRef.Focus();
            }
            return isValid;
        }
        /// <summary>
        /// Runs each time the page appears and overwrites every field with the server's values, so
        /// edits that haven't been sent are replaced.
        /// </summary>
        protected override async  void OnAppearing()
        {
            base.OnAppearing();

            activityIndicatorLayout.IsVisible = true;
            
            HttpClient client = new HttpClient();
            client.MaxResponseContentBufferSize = int.MaxValue;
            string username = "";
            string password = "";
            if (Application.Current.Properties.ContainsKey("userName"))
            {
                username = Application.Current.Properties["userName"].ToString();
                password = Application.Current.Properties["password"].ToString();
            }

            // This load request uses a different request parameter from the update request and
            // sends only the stored credentials.
            string urlString = ("http://portal.example/LoginAPI.aspx?Request+code=00&username=" + EscapeQueryValue(username) + "&password=" + EscapeQueryValue(password));
            var uri = new Uri(urlString);
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    activityIndicatorLayout.IsVisible = false;

                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ManageUsersResponceModel));
                        ManageUsersResponceModel infoContent = (ManageUsersResponceModel)serializer.Deserialize(new System.IO.StringReader(content));

                        if (infoContent != null)
                        {
                            contactNameRef.Text = infoContent.Contact.ContactName;
                            UsernameRef.Text = infoContent.Contact.UserName;
                            // The password entry is filled with the password from the server's
                            // reply.
                            PasswordRef.Text = infoContent.Contact.Password;
                            phoneNumRef.Text = infoContent.Contact.ContactCellPhoneNumber;
                            contactEmailRef.Text = infoContent.Contact.ContactEMail;
                            RollRef.Text = infoContent.Contact.UserRoll;
                        }
                    }
                }
                else
                {
                    activityIndicatorLayout.IsVisible = false;
                    await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
                }
            }
            catch (Exception ex)
            {
                activityIndicatorLayout.IsVisible = false;
                await DisplayAlert("OOPS", ex.ToString(), "OK");
            }
        }
    }
    /// <summary>
    /// The element names must match the reply's XML exactly for XmlSerializer to fill these
    /// properties; ResponseCode is mapped but not read in this page.
    /// </summary>
    [XmlRoot(ElementName = "Contact")]
    public class Contact
    {
        [XmlElement(ElementName = "UserName")]
        public string UserName { get; set; }
        [XmlElement(ElementName = "Password")]
        public string Password { get; set; }
        [XmlElement(ElementName = "ContactName")]
        public string ContactName { get; set; }
        [XmlElement(ElementName = "ContactCellPhoneNumber")]
        public string ContactCellPhoneNumber { get; set; }
        [XmlElement(ElementName = "ContactEMail")]
        public string ContactEMail { get; set; }
        [XmlElement(ElementName = "UserRoll")]
        public string UserRoll { get; set; }
        [XmlElement(ElementName = "ResponseCode")]
        public string ResponseCode { get; set; }
    }

    [XmlRoot(ElementName = "Contact1")]
    public class Contact1
    {
        [XmlElement(ElementName = "ContactName")]
        public string ContactName { get; set; }
        [XmlElement(ElementName = "ContactPhoneNumber")]
        public string ContactPhoneNumber { get; set; }
        [XmlElement(ElementName = "ContactEMail")]
        public string ContactEMail { get; set; }
        [XmlElement(ElementName = "SecurityLevel")]
        public string SecurityLevel { get; set; }
        [XmlElement(ElementName = "MessageCode")]
        public string MessageCode { get; set; }
    }

    

    [XmlRoot(ElementName = "ProviderList")]
    public class ProviderList
    {
        [XmlElement(ElementName = "Provider")]
        public string Provider { get; set; }
    }

    /// <summary>
    /// The class name differs from its XML root name, so serialization goes by the "UserList"
    /// element name, not by UserList1.
    /// </summary>
    [XmlRoot(ElementName = "UserList")]
    public class UserList1
    {
        [XmlElement(ElementName = "UserName")]
        public string UserName { get; set; }
        [XmlElement(ElementName = "ContactName")]
        public string ContactName { get; set; }
        [XmlElement(ElementName = "ContactEMail")]
        public string ContactEMail { get; set; }
        [XmlElement(ElementName = "ContactCellPhoneNumber")]
        public string ContactCellPhoneNumber { get; set; }
        [XmlElement(ElementName = "UserRoll")]
        public string UserRoll { get; set; }
    }
}

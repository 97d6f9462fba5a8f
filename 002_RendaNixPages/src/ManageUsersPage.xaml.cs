/*
 * Edits one user account. The page binds an existing user record to its form and offers a fixed
 * list of roles. On update it sends the edited fields, together with the signed-in credentials, to
 * a login web API as a GET query. A non-blank reply counts as success, after which the page
 * confirms and pops itself off the navigation stack. The two XML classes map the reply's Contact
 * element and its NewDataSet wrapper for XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.Xml.Serialization;
using System.Net.Http;
using RendaNix.CustomRender;

namespace RendaNix.Pages
{
    /// <summary>
    /// XmlSerializer matches these element names literally, and a property whose element is absent
    /// stays null.
    /// </summary>
    [XmlRoot(ElementName = "Contact")]
    public class ManageUserContact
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

    [XmlRoot(ElementName = "NewDataSet")]
    public class ManageUsersResponceModel
    {
        /// <summary>
        /// Binds the dataset's inline XSD block, which sits in the XML Schema namespace rather than
        /// the default one.
        /// </summary>
        [XmlElement(ElementName = "schema", Namespace = "http://www.w3.org/2001/XMLSchema")]
        public Schema Schema { get; set; }
        [XmlElement(ElementName = "UserList")]
        public List<UserList> UserList { get; set; }
        [XmlElement(ElementName = "Contact")]
        public ManageUserContact Contact { get; set; }
    }

    public partial class EditManageUserPage : ContentPage
    {
        public EditManageUserPage(UserList editUserData)
        {
            InitializeComponent();

            // The form controls take their starting values from this record through bindings.
            gridRef.BindingContext = editUserData;
            userRollRef.Items.Add("Admin");
            userRollRef.Items.Add("Manager");
            userRollRef.Items.Add("Installer");
            userRollRef.Items.Add("Operator");
            userRollRef.Items.Add("Guest");

            // The page pops only when EditManageUserData returns true, so after a failure it stays
            // open; that method has already shown an alert in that case.
            updateRef.Clicked += async (sender, e) =>
            {
                if (await EditManageUserData())
                {
                    await DisplayAlert("Successful", "User Details Updated", "OK");
                    await Navigation.PopAsync();
                }
            };
        }

        public async Task<bool> EditManageUserData()
        {
            activityIndicatorLayout.IsVisible = true;

            var client = new HttpClient();
            client.MaxResponseContentBufferSize = int.MaxValue;

            // Both keys must already be in Application.Current.Properties, and the indexer throws
            // KeyNotFoundException when one is missing; this line runs before the try block.
            string userName = Application.Current.Properties["userName"].ToString();
            string password = Application.Current.Properties["password"].ToString();

            // An empty control or an unselected role sends an empty value rather than the text
            // "null". Escaping each value keeps characters such as & or spaces from splitting the
            // query.
            var uri = new Uri("http://api.tankportal.example/LoginAPI.aspx?Requestcode=43&username=" + Uri.EscapeDataString(userName) + "&Password=" + Uri.EscapeDataString(password) + "&LoginName=" + Uri.EscapeDataString(userNameRef.Text ?? string.Empty) + "&ContactCellPhoneNumber=" + Uri.EscapeDataString(cellRef.Text ?? string.Empty) + "&ContactEMail=" + Uri.EscapeDataString(contactEmailRef.Text ?? string.Empty) + "&ContactName=" + Uri.EscapeDataString(contactNameRef.Text ?? string.Empty) + "&UserRoll=" + Uri.EscapeDataString(userRollRef.SelectedItem?.ToString() ?? string.Empty));

            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();

                    activityIndicatorLayout.IsVisible = false;


                    // The body is not parsed, so any non-blank text is taken as success.
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        return true;
                    }
                    else
                    {

                        activityIndicatorLayout.IsVisible = false;
                        await DisplayAlert("OOPS", "Please Check Credentials", "OK");
                    }
                }
                else
                {
                    activityIndicatorLayout.IsVisible = false;
                    await DisplayAlert("OOPS", "Please Check Credentials", "OK");
                }

            }
            catch (Exception ex)
            {
                activityIndicatorLayout.IsVisible = false;
                // Shows the user the full exception text, stack trace included.
                await DisplayAlert("OOPS", ex.ToString(), "OK");
            }
            return false;
        }
    }
}

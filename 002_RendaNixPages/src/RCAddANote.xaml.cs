/*
 * Collects a note for one device and submits it to a web service. The constructor stores the
 * device identifiers and reads the saved user name, and the add button sends the note with them in
 * a GET request, closing the page on success.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCAddANote : ContentPage
    {
        private string DeviceID = "";
        private string serialnumber = "";
        private string userName = "";
        
        public RCAddANote(string deviceIDRef, string serialnumberRef)
        {
            DeviceID = deviceIDRef;
            serialnumber = serialnumberRef;
            InitializeComponent();
            // Without this key, userName stays empty and an empty UserName is sent.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("userName"))
            {
                userName = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
            }
            // Shows only the last four characters of the device ID. Math.Max keeps the start at
            // zero, so a 10-character ID starts at index 6 and a 3-character ID is shown whole.
            deviceIDInfo.Text = "Device ID: "+DeviceID.Substring(Math.Max(0, DeviceID.Length - 4))+"  Serial Number: "+serialnumber;
            deviceIDInfo.FontAttributes = FontAttributes.Bold;
        }

        async void cancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void addnewNoteButton_Clicked(object sender, EventArgs e)
        {
            // A null or empty note stops here and nothing is sent.
            if (String.IsNullOrEmpty(addnoteEntry.Text))
            {
                await DisplayAlert("Warning", "Please complete the field before submit.", "OK");
            }
            else
            {
                try
                {
                    HttpClient client = new HttpClient();
                    // Escaping keeps spaces or ampersands in the note from breaking the query
                    // string.
                    string url = "http://pogo.rendanix.example/MultipleAPIs.aspx?code=RCAddNewNote" + "&DeviceID=" + Uri.EscapeDataString(DeviceID) + "&Note=" + Uri.EscapeDataString(addnoteEntry.Text) + "&UserName=" + Uri.EscapeDataString(userName ?? "");

                    var response = await client.GetAsync(url);
                    // On failure the page stays open so the user can retry.
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Add new note is successful.", "OK");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to add new note. Please try again or contact Fabrikam Support.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("OOPS", "Failed to add new note. Please try again or contact Fabrikam Support.", "OK");
                }
            }
        }
    }
}

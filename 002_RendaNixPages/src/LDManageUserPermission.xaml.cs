/*
 * Edits the numbered task permissions of one user name. The constructor starts a fetch of the
 * user's task numbers and ticks the checkbox for each of nine fixed numbers that appears, and any
 * other numbers are ignored. Save builds a star-wrapped list from the checkbox states and sends it
 * in a GET query, then reports the result in an alert. A failed load shows an alert and pops the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LDManageUserPermission : ContentPage
    {
        HttpClient client = new HttpClient();
        public LDManageUserPermission(string usernameref)
        {
            
            InitializeComponent();

            // Both the load and the save read the name back from this label, with whitespace
            // trimmed.
            usernameLabel.Text = usernameref;
            Title = "Manage User Permission";
            // Not awaited, so the checkboxes fill in after the page is already showing.
            GetPermissions();
        }

        public async void GetPermissions()
        {
            try
            {
                // The load request wraps the name in single quotes, while the save request does
                // not.
                var url = "http://users.api.example/MultipleAPIs.aspx?code=LDGetUserPermissions&username='" + Uri.EscapeDataString(usernameLabel.Text.TrimEnd().TrimStart()) + "'";
                var responded = await client.GetStringAsync(url);
                var message = JsonConvert.DeserializeObject<List<TaskNumberInfo>>(responded).ToList();

                // These lines only turn checks on, never off.
                if (message.Find(x => x.TaskNumber == 100) != null) { CB100.IsChecked = true; }
                if (message.Find(x => x.TaskNumber == 105) != null) { CB105.IsChecked = true; }
                if (message.Find(x => x.TaskNumber == 555) != null) { CB555.IsChecked = true; }
                if (message.Find(x => x.TaskNumber == 655) != null) { CB655.IsChecked = true; }
                if (message.Find(x => x.TaskNumber == 660) != null) { CB660.IsChecked = true; }
                if (message.Find(x => x.TaskNumber == 665) != null) { CB665.IsChecked = true; }
                if (message.Find(x => x.TaskNumber == 700) != null) { CB700.IsChecked = true; }
                if (message.Find(x => x.TaskNumber == 710) != null) { CB710.IsChecked = true; }
                if (message.Find(x => x.TaskNumber == 720) != null) { CB720.IsChecked = true; }
            }
            catch (Exception)
            {
                await DisplayAlert("Warning", "Something went wrong. Please try again.", "OK");
                // Leaves the page because the current permissions could not be shown.
                await Navigation.PopAsync();
            }
        }

        async void cancelBtn_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void saveBtn_Clicked(object sender, System.EventArgs e)
        {
            // Example: ticking CB100 and CB700 gives "*100**700*", and ticking none sends an empty
            // tasklist.
            var permissionresult = "";

            if (CB100.IsChecked) { permissionresult += "*100*"; }
            if (CB105.IsChecked) { permissionresult += "*105*"; }
            if (CB555.IsChecked) { permissionresult += "*555*"; }
            if (CB655.IsChecked) { permissionresult += "*655*"; }
            if (CB660.IsChecked) { permissionresult += "*660*"; }
            if (CB665.IsChecked) { permissionresult += "*665*"; }
            if (CB700.IsChecked) { permissionresult += "*700*"; }
            if (CB710.IsChecked) { permissionresult += "*710*"; }
            if (CB720.IsChecked) { permissionresult += "*720*"; }

            // tasklist holds only digits and asterisks and is appended as it is.
            var url = "http://users.api.example/MultipleAPIs.aspx?code=LDSaveUserPermissions&username=" + Uri.EscapeDataString(usernameLabel.Text.TrimStart()
                .TrimEnd()) + "&tasklist=" + permissionresult;
            try
            {
                var responded = await client.GetAsync(url);
                // Only the status code decides the message, and the response body is not read.
                if (responded.IsSuccessStatusCode)
                {
                    await DisplayAlert("", "Successfully!", "OK");
                }
                else
                {
                    await DisplayAlert("Warning", "Failed to save change. Please try again.", "OK");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Warning", "Failed to save change. Please try again.", "OK");
            }
        }
    }

    /// <summary>
    /// Deserialization target for the load response, of which only TaskNumber is read.
    /// </summary>
    public class TaskNumberInfo : ContentPage
    {
        public int TaskNumber { get; set; }
    }
}

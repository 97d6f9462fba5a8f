/*
 * Edits an alarm's name and set point. The constructor fills the two entries from the caller's
 * values and keeps the alarm ID. The save handler sends all three as escaped query values in one
 * HTTP GET and returns to the previous page only on a success status.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAlert : ContentPage
    {
        string alarmid;

        public EditAlert(String alertnameref, string setpointref, string alarmidref)
        {
            InitializeComponent();
            this.Title = "Edit Alert";
            alertname.Text = alertnameref;
            setpoint.Text = setpointref;
            alarmid = alarmidref;
        }

        public async void SaveEditButton_HandleClicked(object sender, EventArgs e)
        {
            // Both fields must be non-empty; the set point text is sent as typed, with no numeric
            // check here.
            if (string.IsNullOrEmpty(alertname.Text) || string.IsNullOrEmpty(setpoint.Text))
            {
                await DisplayAlert("Warning", "Alarm name and set point cannot be empty.", "OK");
            }
            else
            {
                var alertEditAPI = new HttpClient();
                HttpResponseMessage response = await alertEditAPI.GetAsync("http://devices.example/AlertEditAPI.aspx?AlarmID="
                    + Uri.EscapeDataString(alarmid ?? "") + "&AlarmName=" + Uri.EscapeDataString(alertname.Text)
                    +"&SetPoint=" + Uri.EscapeDataString(setpoint.Text)
                    );
               
                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Notification", "Your change is successfully saved.", "OK");
                    await Navigation.PopAsync();
                 }
                else
                {
                    // On failure the page stays open with the edited values so the user can retry.
                    await DisplayAlert("Warning", "Failed to edit alert!", "OK");
                }
            }

        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}

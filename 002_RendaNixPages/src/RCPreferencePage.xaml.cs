/*
 * Shows a preferences page: the constructor loads the saved user name and matches the time-format
 * switch to the shared 24-hour flag. Two buttons swap between the menu and preferences layouts,
 * and a third opens the user-info page with the loaded name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCPreferencePage : ContentPage
    {
        private string userName = "";
        /// <summary>
        /// Static, so the 24-hour choice outlives this page and is shared by every instance and with
        /// RCPreferenceManagerPage's, but it is not written to Properties and resets when the app restarts.
        /// </summary>
        public static bool is24 { get => RCPreferenceManagerPage.is24; set => RCPreferenceManagerPage.is24 = value; }
        public RCPreferencePage()
        {
            InitializeComponent();

            // Checking the key first means a missing name leaves userName empty rather than
            // throwing on lookup.
            if (Application.Current.Properties.ContainsKey("userName"))
                userName = Application.Current.Properties["userName"].ToString();

            // The switch is set before the Toggled handler is attached, so this first assignment
            // is never written back to the flag.
            if (RCPreferencePage.is24 == true)
            {
                timeformatSwitch.IsToggled = true;
            }
            else
            {
                timeformatSwitch.IsToggled = false;
            }
            // Every toggle updates the shared flag at once.
            timeformatSwitch.Toggled += (sender, e) =>
            {
                RCPreferencePage.is24 = e.Value;
            };

        }

        void Preferencesbutton_Clicked(System.Object sender, System.EventArgs e)
        {
            menuStackLayout.IsVisible = false;
            preferencesStackLayout.IsVisible = true;
        }

        /// <summary>
        /// Cancel only swaps the layouts back. A switch change is not undone because the flag was
        /// already written.
        /// </summary>
        void CancelButton_Clicked(System.Object sender, System.EventArgs e)
        {
            menuStackLayout.IsVisible = true;
            preferencesStackLayout.IsVisible = false;
        }

        private async void Userinfobutton_Clicked(System.Object sender, System.EventArgs e)
        {
            // The name was read once, in the constructor.
            await Navigation.PushAsync(new RCUserInfo(this.userName));
        }
    }
}

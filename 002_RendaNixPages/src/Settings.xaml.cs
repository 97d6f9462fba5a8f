/*
 * A settings page holding two static flags that other pages read: isTimeStame24 picks 24-hour
 * times in ViewModel, and PreferencesPage sets isListOrGridVisible. The constructor matches the
 * switch to the flag and writes changes back. Three tap rows open graph date settings, account
 * info and sort preferences.
 */
using Xamarin.Forms;

namespace RendaNix.Pages
{
    public partial class Settings : ContentPage
    {
        public static bool isTimeStame24 = false;
        public static bool isListOrGridVisible = false;
        public Settings()
        {
            InitializeComponent();
            // Runs before the Toggled handler is attached, so restoring the saved state does not
            // fire it.
            if (isTimeStame24)
            {
                TimeRefSwitch.IsToggled = true;
            }
            else
            {
                TimeRefSwitch.IsToggled = false;
            }
            TimeRefSwitch.Toggled += (sender, e) =>
            {
                // Takes effect the next time a ViewModel is built; existing histories keep their
                // formatted times.
                isTimeStame24 = e.Value;
            };


            var GraphSettingsRefTap = new TapGestureRecognizer();
            GraphSettingsRefTap.Tapped += (s, e) =>
            {
                Navigation.PushAsync(new GraphDateSettings());
            };
            GraphSettingsRef.GestureRecognizers.Add(GraphSettingsRefTap);
            GraphSettingsRefTap.NumberOfTapsRequired = 1;

            var AccountInfoRefTap = new TapGestureRecognizer();
            AccountInfoRefTap.Tapped += (s, e) =>
            {
                Navigation.PushAsync(new AccountInfo());
            };
            AccountInfoRef.GestureRecognizers.Add(AccountInfoRefTap);
            AccountInfoRefTap.NumberOfTapsRequired = 1;

            var SortOrderTap = new TapGestureRecognizer();
            SortOrderTap.Tapped += (s, e) =>
            {
                Navigation.PushAsync(new PreferencesPage());
            };
            SortOrderRef.GestureRecognizers.Add(SortOrderTap);
            SortOrderTap.NumberOfTapsRequired = 1;
           
        }
       
    }
}

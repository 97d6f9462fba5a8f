/*
 * Lets the user pick a sort order, stored in Application.Current.Properties under a key equal to
 * the value of the "userName" property. The picker's title shows the current choice. Picking an
 * item saves it and rebuilds the home page as the Detail of the MasterDetailPage. A toggle writes
 * Settings.isListOrGridVisible, and a button opens Settings. Every handler reads "userName", so
 * that property must exist before this page is built.
 */
using System;

using Xamarin.Forms;

namespace RendaNix.Pages
{
    public partial class PreferencesPage : ContentPage
    {
        
        string globalselectedSortItem;

        
        
        /// <summary>
        /// Reveals the picker and shows the saved order as its title, without the prefix the
        /// constructor adds.
        /// </summary>
        void Handle_Clicked1(object sender, System.EventArgs e)
        {
            SortSelector.IsVisible = true;
            SortSelector.HorizontalOptions = LayoutOptions.CenterAndExpand;
            var emailcheck = Application.Current.Properties["userName"].ToString();


            if (Application.Current.Properties.ContainsKey(emailcheck))
            {
            
                var sortLoc = Application.Current.Properties["" + emailcheck +""].ToString();
                    pickerRef.Title = sortLoc;
            }            
           
        }

        /// <summary>
        /// The first choice is added, later choices overwrite it; each rebuilds the home page so the
        /// new order takes effect.
        /// </summary>
        void Handle_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The handler expects the sender to be a Picker with a selected item.
            var picker = sender as Picker;

            var emailcheck = Application.Current.Properties["userName"].ToString();

            if (Application.Current.Properties.ContainsKey(emailcheck))
            {
                // Overwrites the saved choice, then reads it back from the same key.
                Application.Current.Properties[emailcheck] = picker.SelectedItem.ToString();
                var sortLoc = Application.Current.Properties["" + emailcheck + ""].ToString();
                globalselectedSortItem = sortLoc;

                (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new NewHomePage());
            }
            else
            {
                // Add is reached only when the key is absent, since Add throws on a key that is
                // already present.
                Application.Current.Properties.Add(emailcheck, picker.SelectedItem.ToString());
                (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new NewHomePage());

            }
        }

        void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            // Writes a static shared with other pages; it is held in memory only, not in
            // Properties.
            Settings.isListOrGridVisible = e.Value;
        }

        void Handle_Clicked3(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new Settings());
        }

        public PreferencesPage()
        {
            InitializeComponent();
            Title = "Sort";
           
            NavigationPage.SetBackButtonTitle(this, "Back");

            
            var emailcheck = Application.Current.Properties["userName"].ToString();

            if (Application.Current.Properties.ContainsKey(emailcheck))
            {

                var sortLoc = Application.Current.Properties["" + emailcheck + ""].ToString();
                // The constructor labels the title with a prefix; Handle_Clicked1 later replaces
                // it with the bare value.
                pickerRef.Title = "Current Sorting Order: "+ sortLoc;
            }
        }

       
    }
}

/*
 * Builds the app's main shell: a side menu from MasterPage and a detail area that starts with
 * WebViewHomePage inside a red-barred navigation page. Choosing a menu item either signs out or
 * swaps in a new detail page.
 */
using System;
using Xamarin.Forms;

namespace RendaNix.Pages
{
    public class MainPageCS : MasterDetailPage
    {
        MasterPage masterPage;
        public MainPageCS()
        {
            masterPage = new MasterPage();
            Master = masterPage;
            Detail = new NavigationPage(new WebViewHomePage())
            {
                BarBackgroundColor = Color.Red,
                BarTextColor = Color.White
            };

            masterPage.ListView.ItemSelected += OnItemSelected;
        }
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;
            if (item != null)
            {
                // Logout is matched by title and has no TargetType, so it is handled before
                // Activator is reached; it replaces the whole root with a fresh login page.
                if (item.Title == "Logout")
                {
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }
                else
                {
                    // A new instance of TargetType is created through its parameterless
                    // constructor on every selection, so pages keep no state between visits.
                    Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType))
                    {
                        BarBackgroundColor = Color.Red,
                        BarTextColor = Color.White
                    };
                    // Clearing the selection lets the same item fire again; it also raises
                    // ItemSelected with a null item, which the null check above ignores.
                    masterPage.ListView.SelectedItem = null;
                    IsPresented = false;
                }
            }
        }
    }
}

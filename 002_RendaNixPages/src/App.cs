/*
 * Starts the app on a login page inside a navigation stack; its two static fields hold values
 * shared by every page.
 */
using RendaNix.Pages;
using Xamarin.Forms;

namespace RendaNix
{
    public class App : Application
    {
        public static NewDataSet responcedata;
        public static string loginUserIdName;

        public App()
        {
            MainPage = new NavigationPage(new LoginPage());
        }
    }
}

using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RendaNix.CustomRender;

namespace RendaNix.Pages
{
    public partial class MasterPage : ContentPage
    {
        public string userResponseCode;

        public ListView ListView { get { return listView; } }

        public MasterPage()
        {
            InitializeComponent();
            this.BackgroundColor = Color.Snow;
            var masterPageItems = new List<MasterPageItem>();

            masterPageItems.Add(new MasterPageItem
            {
                Title = "Home Page",
                IconSource = "Home.png",
                TargetType = typeof(WebViewHomePage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Preferences/Manager",
                IconSource = "Preferences.png",
                TargetType = typeof(Settings)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Manage Users",
                IconSource = "Preferences.png",
                TargetType = typeof(LDListOfUsers)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Logout",
                IconSource = "Logout.png"
            });
            listView.ItemsSource = masterPageItems;
        }
    }
}

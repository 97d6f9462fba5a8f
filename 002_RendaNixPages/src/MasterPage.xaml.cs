/*
 * Supplies the side-menu list for MainPageCS. The constructor fills the XAML ListView with
 * MasterPageItem entries, each pairing a title and an icon file with the page type to open.
 * MainPageCS subscribes through the ListView property and builds the chosen page from TargetType.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RendaNix.CustomRender;

namespace RendaNix.Pages
{
    public partial class MasterPage : ContentPage
    {
        public string userResponseCode;

        /// <summary>
        /// Exposes the XAML-generated listView so the shell can attach its ItemSelected handler and
        /// clear the selection.
        /// </summary>
        public ListView ListView { get { return listView; } }

        public MasterPage()
        {
            InitializeComponent();
            this.BackgroundColor = Color.Snow;
            var masterPageItems = new List<MasterPageItem>();

            // Entries appear in the order they are added. Each TargetType must be a Page with a
            // public parameterless constructor, because MainPageCS creates it through
            // Activator.CreateInstance.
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
            // Title and target are set independently: "Manage Users" opens LDListOfUsers, while
            // the next entry, "User Accounts", opens ManageUsers.
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Manage Users",
                IconSource = "Preferences.png",
                TargetType = typeof(LDListOfUsers)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "User Accounts",
                IconSource = "Preferences.png",
                TargetType = typeof(ManageUsers)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Add New Site",
                IconSource = "Preferences.png",
                TargetType = typeof(AddNewSite)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Add New Tank",
                IconSource = "Preferences.png",
                TargetType = typeof(AddNewTank)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Manage Contacts",
                IconSource = "Preferences.png",
                TargetType = typeof(UserActionList)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Edit Actions",
                IconSource = "Preferences.png",
                TargetType = typeof(EditUserActionPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Quick Search",
                IconSource = "Preferences.png",
                TargetType = typeof(QuickSearchPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Remote Contactor Manager",
                IconSource = "Preferences.png",
                TargetType = typeof(RCPreferenceManagerPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Remote Contactor Preferences",
                IconSource = "Preferences.png",
                TargetType = typeof(RCPreferencePage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Remote Contactors",
                IconSource = "Home.png",
                TargetType = typeof(RemoteContactorHomePage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Add Remote Contactor",
                IconSource = "Preferences.png",
                TargetType = typeof(RCAddNewDevice)
            });
            // Logout has no TargetType and MainPageCS recognises it only by the exact title
            // "Logout", so renaming it would send it to Activator with a null type.
            masterPageItems.Add(new MasterPageItem
            {
                Title = "Logout",
                IconSource = "Logout.png"
            });
            // Assigned once the list is complete; a plain List does not notify the ListView, so
            // items added to it later would not appear.
            listView.ItemsSource = masterPageItems;
        }
    }
}

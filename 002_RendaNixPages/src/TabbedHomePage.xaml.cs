/*
 * Hosts three tabs, each built from the passed tank ID, and copies the selected tab's title onto
 * the page title.
 */
using System;
using Xamarin.Forms;
using RendaNix.CustomRender;

namespace RendaNix.Pages
{
	public partial class TabbedHomePage : TabbedPage
	{
        public string TankIDObj;
        public string ProductNameObj;

        public TabbedHomePage (string selectTankID,string selectProductName)
		{
            TankIDObj = selectTankID;
            ProductNameObj = selectProductName;

			CurrentPageChanged += CurrentPageHasChanged;
            Children.Add(new RendaNixTankDetails(TankIDObj));
            Children.Add(new TankZoneStatus(TankIDObj));
            Children.Add(new TankDetailsPage(TankIDObj));

			InitializeComponent ();
		}

        protected void CurrentPageHasChanged(object sender, EventArgs e)
        {
            // The page title follows the title of the active tab.
            Title = CurrentPage.Title;
        }
	}
}

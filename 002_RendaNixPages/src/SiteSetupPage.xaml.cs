/*
 * Loads the page's XAML layout and titles it "Site SetUp"; the page adds no other behaviour of its
 * own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using System.Net.Http;
using Newtonsoft.Json;
using Syncfusion.SfDataGrid.XForms;

namespace RendaNix.Pages
{
    public partial class SiteSetupPage : ContentPage
    {
        public SiteSetupPage()
        {
            InitializeComponent();
            Title = "Site SetUp";
        }
    }

}

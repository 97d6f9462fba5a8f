/*
 * Loads the tank setup page's XAML layout and sets its navigation title to "Tank SetUp"; no
 * further logic or state is defined here.
 */
using RendaNix.CustomRender;
using Syncfusion.SfDataGrid.XForms;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Path = System.IO.Path;

namespace RendaNix.Pages
{
    public partial class TankSetupPage : ContentPage
    {
        public TankSetupPage()
        {
            this.InitializeComponent();
            Title = "Tank SetUp";
        }
    }

}

/*
 * Builds the inventory page from its XAML layout and titles it "Inventory".
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfDataGrid.XForms;

namespace RendaNix.Pages
{
    public partial class InventoryPage : ContentPage
    {
        public InventoryPage()
        {
            InitializeComponent();
            Title = "Inventory";
        }
    }
}

/*
 * A page titled "Sort Order" that only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    public partial class SortOrder : ContentPage
    {
        public SortOrder()
        {
            InitializeComponent();
            Title = "Sort Order";

            
        }

    }
}

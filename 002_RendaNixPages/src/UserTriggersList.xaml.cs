/*
 * Builds only the layout defined in the page's XAML, with no other logic.
 */
using Xamarin.Forms;

namespace RendaNix.Pages
{
	public partial class UserTriggersList : ContentPage
	{
		public UserTriggersList ()
		{
			InitializeComponent ();
		}
	}
}

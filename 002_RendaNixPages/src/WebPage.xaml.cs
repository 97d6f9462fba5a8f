/*
 * Page whose layout comes entirely from XAML; code only loads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
	public partial class WebPage : ContentPage
	{
		public WebPage ()
		{
			InitializeComponent ();
		}
	}
}

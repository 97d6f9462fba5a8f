/*
 * Empty content page whose constructor runs no code.
 */
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    public partial class RCAddNewUsers : ContentPage
    {
        public RCAddNewUsers()
        {
        }
    }
}

/*
 * Page type that carries one integer ClientID; the tank-access page deserializes a JSON list of
 * these and reads the first element.
 */
using System.Xml.Serialization;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfChart.XForms;

namespace RendaNix.Pages
{
	public class ClientIDInfo : Xamarin.Forms.ContentPage
	{
		public int ClientID { get; set; }

		public ClientIDInfo()
		{
		}
	}
}

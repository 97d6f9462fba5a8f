/*
 * Page type holding a user's name, active flag, first and last names, and last log-on text;
 * UserNameDetail turns "u1", "A", "B" into "u1 - A B".
 */
using System.Xml.Serialization;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfChart.XForms;

namespace RendaNix.Pages
{
	public class LDUserInfo : Xamarin.Forms.ContentPage
	{
		public string UserName { get; set; }

		public bool Active { get; set;}

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string LastLogOnDate { get; set; }

		public string UserNameDetail { get { return UserName + " - " + FirstName + " " + LastName; } }
	}
}

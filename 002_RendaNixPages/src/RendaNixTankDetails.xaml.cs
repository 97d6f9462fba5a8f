/*
 * Shows one tank's details on a Xamarin.Forms page. Each time the page appears it requests tank
 * data for the id given to the constructor, sending the user name and password stored in the
 * application properties as query values. It deserializes the XML reply into TankDetailsDataSet
 * and copies the SelectedTank fields into labels. Three date fields are re-rendered through a
 * repeated split-and-reformat step that follows Settings.isTimeStame24. Sequence and SelectedTank
 * are XmlSerializer mappings for the reply, and failures during the request and parsing end in an
 * alert rather than a thrown exception.
 */
using RendaNix.Pages;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Xml.Serialization;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml;
using System.Globalization;

namespace RendaNix.Pages
{
	public partial class RendaNixTankDetails : ContentPage
	{
		/// <summary>
		/// Tank id passed in from the caller; it is appended to the request query as given, without
		/// escaping.
		/// </summary>
		public string selectedTankIdObj;
		/// <summary>
		/// Only stores the id and sets the title, so nothing is fetched until OnAppearing runs when
		/// the page is shown.
		/// </summary>
		public RendaNixTankDetails(string selectedTankId)
		{
			InitializeComponent ();
			selectedTankIdObj = selectedTankId;
			Title = "Tank Details";
		}
		/// <summary>
		/// Runs on every appearance, so returning to this page fetches the tank again and rebinds
		/// every label. The Uri is built before the try block, while the request, the parsing and
		/// the binding run inside it, so exceptions from those steps become alerts.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();			
			activityIndicatorLayout.IsVisible = true;
			HttpClient client = new HttpClient();
			client.MaxResponseContentBufferSize = int.MaxValue;		
			string username = "";
			string password = "";
			// Only userName is checked, and once it exists password is read as well, so both keys
			// must be stored together. With no stored login, empty values are sent.
			if (Application.Current.Properties.ContainsKey("userName"))
			{
				username = Application.Current.Properties["userName"].ToString();
				password = Application.Current.Properties["password"].ToString();
			}
			Uri uri = new Uri("http://api.example/TanksApi.aspx?Username="+Uri.EscapeDataString(username)+"&Password="+ Uri.EscapeDataString(password)+"&TankID="+selectedTankIdObj+"");
			try
			{
				var response = await client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					var result = await response.Content.ReadAsStringAsync();
					// The spinner is hidden as soon as a body arrives, so every later path,
					// including the no-data alert further down, already has it off.
					activityIndicatorLayout.IsVisible = false;
					// An empty or whitespace body is reported as a credentials problem rather than
					// as a missing tank.
					if (!string.IsNullOrWhiteSpace(result))
					{
						XmlSerializer ser = new XmlSerializer(typeof(TankDetailsDataSet));
						TextReader tr = new StringReader(result);
						// XmlSerializer throws InvalidOperationException when the reply does not
						// match the mapped types; the catch below turns that into an alert.
						TankDetailsDataSet dataSet = (TankDetailsDataSet)ser.Deserialize(tr);
						if (dataSet != null && dataSet.SelectedTank != null)
						{
							tankIdRef.Text = dataSet.SelectedTank.TankID;
							clientIdRef.Text = dataSet.SelectedTank.ClientID;
							siteIdRef.Text = dataSet.SelectedTank.SiteID;
							activeRef.Text = dataSet.SelectedTank.Active;
							TankTypeIDRef.Text = dataSet.SelectedTank.TankTypeID;
							TankNumberRef.Text = dataSet.SelectedTank.TankNumber;
							TankNameRef.Text = dataSet.SelectedTank.TankName;
							// DateTime.Parse and ToString both use the current culture, and the
							// text is split on spaces into date, time and AM/PM designator. The
							// step therefore expects a culture whose default format has those
							// three parts, as en-US gives "3/4/2020 1:05:09 PM". A missing
							// TankInstallDate element leaves the string null, so Parse throws and
							// the catch shows the alert.
							DateTime Date = DateTime.Parse(dataSet.SelectedTank.TankInstallDate);
							string[] strArr = Date.ToString().Split(' '); 
							string customDateFormat = strArr[0];



							// In 24-hour mode the time and designator are reparsed with the
							// invariant culture and rewritten, so "1:05:09 PM" becomes "13:05:09"
							// and the label reads "3/4/2020 13:05:09". Otherwise the three parts
							// are joined back unchanged.
							if (Settings.isTimeStame24)
							{								
								DateTime DateCustomFormat = DateTime.ParseExact(strArr[1] + " " + strArr[2], "h:mm:ss tt", CultureInfo.InvariantCulture);
								var customTimeFormat = DateCustomFormat.ToString("HH:mm:ss");
								customDateFormat += " " + customTimeFormat;
							}
							else
							{
								customDateFormat += " " + strArr[1] + " " + strArr[2];

							}

							TankInstallDateRef.Text = customDateFormat;



							LastInchRef.Text = dataSet.SelectedTank.LastInch;
							// Same split and reformat as the install date, applied to the last
							// reading time.
							DateTime LastDate_Date = DateTime.Parse(dataSet.SelectedTank.LastDate);
							string[] LastDate_strArr = LastDate_Date.ToString().Split(' ');
							string LastDate_customDateFormat = LastDate_strArr[0];


							if (Settings.isTimeStame24)
							{								
								DateTime DateCustomFormat = DateTime.ParseExact(LastDate_strArr[1] + " " + LastDate_strArr[2], "h:mm:ss tt", CultureInfo.InvariantCulture);
								var customTimeFormat = DateCustomFormat.ToString("HH:mm:ss");
								LastDate_customDateFormat += " " + customTimeFormat;
							}
							else
							{
								LastDate_customDateFormat += " " + LastDate_strArr[1] + " " + LastDate_strArr[2];

							}
							LastDateRef.Text = LastDate_customDateFormat;
							GallonVolumeRef.Text = dataSet.SelectedTank.GallonVolume;
							BatteryIDRef.Text = dataSet.SelectedTank.BatteryID;
							BatteryVoltageRef.Text = dataSet.SelectedTank.BatteryVoltage;
							AuxVoltageRef.Text = dataSet.SelectedTank.AuxVoltage;
							BatteryStatusRef.Text = dataSet.SelectedTank.BatteryStatus;
							SignalStrengthref.Text = dataSet.SelectedTank.SignalStrength;
							SensorIDref.Text = dataSet.SelectedTank.SensorID;

							// Third copy of the same date pattern, for the customer report time; a
							// change to the date display has to be made in all three places.
							DateTime CustomerReportTimeRef_Date = DateTime.Parse(dataSet.SelectedTank.CustomerReportTime);
							string[] CustomerReportTimeRef_strArr = CustomerReportTimeRef_Date.ToString().Split(' ');
							string CustomerReportTimeRef_customDateFormat = CustomerReportTimeRef_strArr[0];


							if (Settings.isTimeStame24)
							{
								DateTime DateCustomFormat = DateTime.ParseExact(CustomerReportTimeRef_strArr[1] + " " + CustomerReportTimeRef_strArr[2], "h:mm:ss tt", CultureInfo.InvariantCulture);
								var customTimeFormat = DateCustomFormat.ToString("HH:mm:ss");
								CustomerReportTimeRef_customDateFormat += " " + customTimeFormat;
							}
							else
							{
								CustomerReportTimeRef_customDateFormat += " " + CustomerReportTimeRef_strArr[1] + " " + CustomerReportTimeRef_strArr[2];

							}

							CustomerReportTimeRef.Text = CustomerReportTimeRef_customDateFormat;

							ReadingDifferenceRef.Text = dataSet.SelectedTank.ReadingDifference;
							NameRef.Text = dataSet.SelectedTank.Name;
							SiteNumberRef.Text = dataSet.SelectedTank.SiteNumber;
							ZoneStatusRef.Text = dataSet.SelectedTank.ZoneStatus;

							ProductNameref.Text = dataSet.SelectedTank.ProductName;
							TankTypeNameRef.Text = dataSet.SelectedTank.TankTypeName;
							RouteRef.Text = dataSet.SelectedTank.Route;
							UnitsRef.Text = dataSet.SelectedTank.Units;
							PercentRef.Text = dataSet.SelectedTank.Percent;
							AvailableStorageRef.Text = dataSet.SelectedTank.AvailableStorage;
							CapacityRef.Text = dataSet.SelectedTank.Capacity;
							BatteryLowRef.Text = dataSet.SelectedTank.BatteryLow;
							BatteryMaxRef.Text = dataSet.SelectedTank.BatteryMax;
							BatteryCriticalRef.Text = dataSet.SelectedTank.BatteryCritical;
							BatteryMinRef.Text = dataSet.SelectedTank.BatteryMin;
							// Leaves after a full bind so none of the alerts below run.
							return;
						}
						else
						{
							// Reached when the XML parsed but produced no data set or no
							// SelectedTank.
							await DisplayAlert("OOPS", "No data found", "OK");
						}
					}
					else
					{
						activityIndicatorLayout.IsVisible = false;
						await DisplayAlert("OOPS", "Please Check Credentials", "OK");
					}
				}
				else
				{
					// A non-success HTTP status is shown as missing data, not as a server or login
					// error.
					activityIndicatorLayout.IsVisible = false;
					await DisplayAlert("OOPS", "No data found", "OK");
				}
			}
			catch (Exception ex)
			{
				activityIndicatorLayout.IsVisible = false;
				// Shows the full exception text, stack trace included, in the alert.
				await DisplayAlert("OOPS", ex.ToString(), "OK");
			}
		}
	}
	/// <summary>
	/// Mapping for an XML Schema sequence element; both it and its element children are matched
	/// only in the XML Schema namespace, not the default one.
	/// </summary>
	[XmlRoot(ElementName = "sequence", Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class Sequence
	{
		[XmlElement(ElementName = "element", Namespace = "http://www.w3.org/2001/XMLSchema")]
		public List<Element> Element { get; set; }
	}
	/// <summary>
	/// Maps the tank record of the reply. Each property binds to the child element of the same
	/// name, and most are kept as raw strings, so numbers and dates arrive unparsed and the page
	/// formats them itself. An element that is absent leaves its property null.
	/// </summary>
	[XmlRoot(ElementName = "SelectedTank")]
	public class SelectedTank
	{
		[XmlElement(ElementName = "TankID")]
		public string TankID { get; set; }
		[XmlElement(ElementName = "ClientID")]
		public string ClientID { get; set; }
		[XmlElement(ElementName = "SiteID")]
		public string SiteID { get; set; }
		[XmlElement(ElementName = "Active")]
		public string Active { get; set; }
		[XmlElement(ElementName = "TankTypeID")]
		public string TankTypeID { get; set; }
		[XmlElement(ElementName = "TransmittalID")]
		public TransmittalID TransmittalID { get; set; }
		[XmlElement(ElementName = "TankNumber")]
		public string TankNumber { get; set; }
		[XmlElement(ElementName = "TankName")]
		public string TankName { get; set; }
		[XmlElement(ElementName = "TankInstallDate")]
		public string TankInstallDate { get; set; }
		[XmlElement(ElementName = "ContactName")]
		public ContactName ContactName { get; set; }
		[XmlElement(ElementName = "LastInch")]
		public string LastInch { get; set; }
		[XmlElement(ElementName = "LastDate")]
		public string LastDate { get; set; }
		[XmlElement(ElementName = "GallonVolume")]
		public string GallonVolume { get; set; }
		[XmlElement(ElementName = "GallonUllege")]
		public string GallonUllege { get; set; }
		[XmlElement(ElementName = "BatteryID")]
		public string BatteryID { get; set; }
		[XmlElement(ElementName = "BatteryVoltage")]
		public string BatteryVoltage { get; set; }
		[XmlElement(ElementName = "AuxVoltage")]
		public string AuxVoltage { get; set; }
		[XmlElement(ElementName = "BatteryStatus")]
		public string BatteryStatus { get; set; }
		[XmlElement(ElementName = "SignalStrength")]
		public string SignalStrength { get; set; }
		[XmlElement(ElementName = "SensorID")]
		public string SensorID { get; set; }
		[XmlElement(ElementName = "CustomerReportTime")]
		public string CustomerReportTime { get; set; }
		[XmlElement(ElementName = "ReadingDifference")]
		public string ReadingDifference { get; set; }
		[XmlElement(ElementName = "Name")]
		public string Name { get; set; }
		[XmlElement(ElementName = "SiteNumber")]
		public string SiteNumber { get; set; }
		[XmlElement(ElementName = "ZoneStatus")]
		public string ZoneStatus { get; set; }
		[XmlElement(ElementName = "ProductName")]
		public string ProductName { get; set; }
		[XmlElement(ElementName = "TankTypeName")]
		public string TankTypeName { get; set; }
		[XmlElement(ElementName = "Route")]
		public string Route { get; set; }
		[XmlElement(ElementName = "Units")]
		public string Units { get; set; }
		[XmlElement(ElementName = "Percent")]
		public string Percent { get; set; }
		[XmlElement(ElementName = "AvailableStorage")]
		public string AvailableStorage { get; set; }
		[XmlElement(ElementName = "Capacity")]
		public string Capacity { get; set; }
		[XmlElement(ElementName = "BatteryLow")]
		public string BatteryLow { get; set; }
		[XmlElement(ElementName = "BatteryMax")]
		public string BatteryMax { get; set; }
		[XmlElement(ElementName = "BatteryCritical")]
		public string BatteryCritical { get; set; }
		[XmlElement(ElementName = "BatteryMin")]
		public string BatteryMin { get; set; }
		[XmlElement(ElementName = "UsedOn")]
		public string UsedOn { get; set; }
		[XmlElement(ElementName = "AMod")]
		public string AMod { get; set; }
		[XmlElement(ElementName = "DMod")]
		public DMod DMod { get; set; }
		[XmlElement(ElementName = "Empty")]
		public Empty Empty { get; set; }
	}
}

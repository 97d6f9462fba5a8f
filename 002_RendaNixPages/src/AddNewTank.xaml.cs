/*
 * Runs a multi-step form for creating a tank record. The form picks a site, settles on a two-digit
 * tank ID, collects names, sensor, battery, scale, geometry dimensions and calibration values, and
 * sends them all as query parameters of one GET request. The constructor starts two async loads
 * that are not awaited: one fills the site picker, the other the battery-type picker. Choosing a
 * site then loads that site's tanks and proposes the next free ID. Picker handlers turn the
 * displayed text into numeric code strings held in fields, and the save handler reads those fields
 * later, so each picker must be chosen before saving. Most handlers only toggle IsVisible on XAML
 * controls to open, collapse or reset a stage, and every caught failure ends in the same generic
 * warning alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.IO;
using System.Xml.Serialization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

namespace RendaNix.Pages
{
	public partial class AddNewTank : ContentPage
	{
		/// <summary>
		/// Set by GetSite from the first row of the client-ID lookup. It prefixes siteid and is
		/// sent as ClientID, and it stays null when no userName is stored.
		/// </summary>
		string clientID;
		/// <summary>
		/// Numeric value of the last tank's two-digit ID prefix. GetTank and
		/// CheckNewTankIDButton_Clicked both overwrite it while proposing the next ID.
		/// </summary>
		int LastTankItem;
		/// <summary>
		/// Next ID proposed by GetTank, for example "04". GetTankPicker_SelectedIndexChanged copies
		/// it into EnterNewTankIDEntry when the "&lt;Add New Tank&gt;" row is picked.
		/// </summary>
		string NewTankID;
		/// <summary>
		/// clientID joined with the first four characters of the chosen site's text. It is the key
		/// for the tank lookups, it is sent as SiteID on save and it is passed to EditExistingTank.
		/// </summary>
		string siteid;
		/// <summary>
		/// BatteryID of the chosen battery type, kept as a string for the save URL.
		/// </summary>
		string batteryIDD;
		/// <summary>
		/// Display-unit code from CScalePicker: "0", "2", "3" or "5", per the comment in
		/// CScalePicker_SelectedIndexChanged.
		/// </summary>
		string CScaleFactor;
		/// <summary>
		/// Shape code set by TankGeometryPicker_SelectedIndexChanged. It takes the values 0 to 7, 9
		/// and 10, and no case produces 8.
		/// </summary>
		string TankTypeID;
		/// <summary>
		/// Sensor code set by SensorTypePicker_SelectedIndexChanged and sent as C_SensorType.
		/// </summary>
		string SensorTypeID;

		//TankBatteryType
		List<TankBatteryTypeModel> tankBatteryTypeList = new List<TankBatteryTypeModel>();

		/// <summary>
		/// Builds the page and starts both picker loads. GetSite and GetTankBatteryType are async
		/// void, so the constructor returns before either finishes, and each picker fills only when
		/// its response arrives.
		/// </summary>
		public AddNewTank()
		{
			// Must run first: it creates the named XAML controls that both loader methods assign
			// ItemsSource to.
			InitializeComponent();

			GetSite();
			GetTankBatteryType();
		}

		/// <summary>
		/// Finds the user's client ID, then downloads the site list as XML and binds it to
		/// getSitePicker. Both values feed GetSitePicker_SelectedIndexChanged, which builds siteid
		/// from clientID and the picked site text.
		/// </summary>
		private async void GetSite()
        {
			try
			{
				// Used only for the site request; the client-ID lookup below creates its own
				// HttpClient.
				HttpClient client = new HttpClient();
				string userName = "";
				string password = "";

				// Without a stored userName the client-ID lookup is skipped and clientID stays
				// null. That null carries through into siteid and the save URL.
				if (Application.Current.Properties.ContainsKey("userName"))
				{
					userName = Application.Current.Properties["userName"].ToString();
					password = Application.Current.Properties["password"].ToString();

					var clientUri = "http://pogo.rendanix.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(userName);
					string siteInfo = await new System.Net.Http.HttpClient().GetStringAsync(clientUri);
					// Only the first row is used. An empty list makes the [0] index throw, which
					// lands in the catch below and leaves the site picker empty.
					var GetSiteClientID = JsonConvert.DeserializeObject<List<ClientIDInfo>>(siteInfo).ToList();
					clientID = GetSiteClientID[0].ClientID.ToString();
				}

				// Unlike every other endpoint here, the site list comes back as XML, so it is read
				// with XmlSerializer into SiteListInfo rather than with Json.NET.
				string uriSite = "http://pogo.rendanix.example/SitesAPI.aspx?username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password);
				HttpResponseMessage responseSite = await client.GetAsync(uriSite);
				string contentSite = await responseSite.Content.ReadAsStringAsync();
				XmlSerializer serializerSite = new XmlSerializer(typeof(SiteListInfo));
				TextReader readerSite = new StringReader(contentSite);

				SiteListInfo siteInform = (SiteListInfo)serializerSite.Deserialize(readerSite);
				// Drops rows whose Column1 is null, so the picker never shows blank entries. The
				// site handler later takes a substring of each item's text.
				siteInform.Column1.RemoveAll(x => x.Column1 == null);

				// The picker's Items are the display text of each remaining row.
				// GetSitePicker_SelectedIndexChanged reads that text back by index.
				getSitePicker.ItemsSource = siteInform.Column1;
			}
			catch (Exception ex)
			{
				// Catches any network, XML or index failure in this method.
				await DisplayAlert("Warning", "Add new tank failed. Please try again or contact Tankline Support.", "OK");
			}
		}

		/// <summary>
		/// Moves the form to the tank-selection stage for the newly chosen site and clears
		/// everything entered for the previous site.
		/// </summary>
		public void GetSitePicker_SelectedIndexChanged(Object sender, EventArgs e)
		{
			// SelectedIndex is -1 when the selection is cleared, and then nothing changes.
			if (getSitePicker.SelectedIndex != -1)
			{
				// EnterNewTankIDDEntry is the box where the user types an ID. It is a different
				// control from EnterNewTankIDEntry, which is hidden just below and holds the
				// checked ID.
				EnterNewTankIDDEntry.IsVisible = true;
				CheckNewTankIDButton.IsVisible = true;

				// Example: with clientID "123" and a picked item "0042 Main Yard", siteid becomes
				// "1230042". The first four characters of the site text are taken as the site
				// number.
				siteid = clientID + getSitePicker.Items[getSitePicker.SelectedIndex].Substring(0, 4);
				// GetTank is async void, so the resets below run before the tank list arrives.
				// getTankPicker refills whenever the response comes back.
				GetTank(siteid);

				//Resets variables for new item selection from Picker
				EnterNewTankIDEntry.IsVisible = false;
				EnterNewTankNameEntry.IsVisible = false;
				SerialNumber5AStackLayOut.IsVisible = false;
				TransmittalIDStackLayOut.IsVisible = false;
				EnterProductNameEntry.IsVisible = false;
				SensorTypePicker.IsVisible = false;
				TankGeometryPicker.IsVisible = false;
				SaveNewTankButton.IsVisible = false;
				NewTankIDLabel.IsVisible = false;
				VerticalFlatBottomImage.IsVisible = false;
				VerticalConeBottomImage.IsVisible = false;
				HorizontalFlatEndsImage.IsVisible = false;
				HorizontalDomeEndsImage.IsVisible = false;
				ConeImage.IsVisible = false;
				IrregularImage.IsVisible = false;
				ObroundHorizontalType2Image.IsVisible = false;
				RectangleImage.IsVisible = false;
				ObroundHorizontalType1Image.IsVisible = false;
				ObroundVerticalType1Image.IsVisible = false;
				HeightEntry.IsVisible = false;
				// Text is cleared as well as hidden, because SaveNewTankButton_Clicked sends every
				// dimension entry whether or not it is visible.
				HeightEntry.Text = null;
				DiameterEntry.IsVisible = false;
				DiameterEntry.Text = null;
				TopDiameterEntry.IsVisible = false;
				TopDiameterEntry.Text = null;
				BottomDiameterEntry.IsVisible = false;
				BottomDiameterEntry.Text = null;
				CrownHeightEntry.IsVisible = false;
				CrownHeightEntry.Text = null;
				ConeHeightEntry.IsVisible = false;
				ConeHeightEntry.Text = null;
				SensorCrownEntry.IsVisible = false;
				SensorCrownEntry.Text = null;
				LengthEntry.IsVisible = false;
				LengthEntry.Text = null;
				MaximumConeGallonsEntry.IsVisible = false;
				MaximumConeGallonsEntry.Text = null;
				WidthEntry.IsVisible = false;
				WidthEntry.Text = null;
				HeightLabel.IsVisible = false;
				DiameterLabel.IsVisible = false;
				TopDiameterLabel.IsVisible = false;
				BottomDiameterLabel.IsVisible = false;
				CrownHeightLabel.IsVisible = false;
				ConeHeightLabel.IsVisible = false;
				SensorCrownLabel.IsVisible = false;
				LengthLabel.IsVisible = false;
				MaximumConeGallonsLabel.IsVisible = false;
				WidthLabel.IsVisible = false;
				SaveTankGeometryButton.IsVisible = false;
				Line2.IsVisible = false;
				CalibrationGroupStackLayout.IsVisible = false;
				// Unlocks the tank picker for the new site's list.
				getTankPicker.IsEnabled = true;
				NewTankNameLabel.IsVisible = false;
				ProductNameLabel.IsVisible = false;
				SensorTypeLabel.IsVisible = false;
				CScaleFactorStackLayOut.IsVisible = false;
				BatteryTypeStackLayOut.IsVisible = false;
				TankGeometryLabel.IsVisible = false;
				ExpandAgain.IsVisible = false;
				TankGeometryPicker.IsEnabled = true;
				// Stays visible after the reset so the user can open EditExistingTank for the
				// newly chosen siteid.
				EditTankButton.IsVisible = true;
				CloseTankGeometry.IsVisible = false;
			}
		}

		/// <summary>
		/// Loads the site's tanks, puts a "&lt;Add New Tank&gt;" row into getTankPicker, and stores
		/// the proposed next ID in NewTankID.
		/// </summary>
		protected async void GetTank(string SiteID)
		{
			try
			{
				string uriTank = "http://pogo.rendanix.example/GetTankAPI.aspx?SiteID=" + SiteID;
				var siteUriTank = await new System.Net.Http.HttpClient().GetStringAsync(uriTank);
				var TankList = JsonConvert.DeserializeObject<List<SiteModel>>(siteUriTank).ToList();

				// A site with no tanks gets the sentinel row as its only item, and the ID starts
				// at "01".
				if (!TankList.Any())
				{
					getTankPicker.Title = "No Tank. Click to Add New Tank";
					SiteModel NewTankList = new SiteModel();
					NewTankList.TankID = "<Add New Tank>";
					TankList.Add(NewTankList);
					getTankPicker.ItemsSource = TankList;
					NewTankID = "01";
				}
				else
	            {
					getTankPicker.Title = "Tank";
					SiteModel NewTankList = new SiteModel(); //Adds "<Add New Tank>" in the first index
					NewTankList.TankID = "<Add New Tank>";
					TankList.Insert(0, NewTankList);
					getTankPicker.ItemsSource = TankList;

					//To create a new tank ID number below.

					List<string> TankListID = TankList.Select(l => l.TankID).ToList();
					// Two entries means the sentinel plus exactly one real tank. "02" is proposed
					// without reading that tank's ID, so an existing "05" still yields "02".
					if (TankListID.Count == 2)
					{
						NewTankID = "02";
					}
					else
					{
						// Otherwise the first two characters of the last entry's TankID are
						// parsed, which relies on the server's ordering. Example: ["<Add New
						// Tank>", "01A", "03B"] gives "03", so 3, then 4, then "04". A non-numeric
						// prefix throws FormatException, which is caught below.
						LastTankItem = int.Parse((TankListID[TankListID.Count - 1]).ToString().Substring(0, 2));
						int nextTankItem = LastTankItem + 1;
						NewTankID = (nextTankItem).ToString();
						// Values under 10 are padded to two digits, so 4 becomes "04". A last ID
						// of 99 gives "100".
						if (nextTankItem < 10)
						{
							NewTankID = "0" + NewTankID;
						}

					}
				}
			}
			catch (Exception ex)
			{
				// Catches network, JSON and parse failures; the tank picker keeps its previous
				// items.
				await DisplayAlert("Warning", "Add new tank failed. Please try again or contact Tankline Support.", "OK");
			}
		}

		/// <summary>
		/// Acts only when the picked row is the "&lt;Add New Tank&gt;" sentinel. Choosing an
		/// existing tank changes nothing on this page.
		/// </summary>
		public void GetTankPicker_SelectedIndexChanged(Object sender, EventArgs e)
		{
			//Below happens if "Add New Tank" selected.
			if (getTankPicker.SelectedIndex != -1)
			{
				// Compares the displayed text, so this relies on the exact sentinel string that
				// GetTank inserts.
				if (getTankPicker.Items[getTankPicker.SelectedIndex] == "<Add New Tank>")
				{
					EnterNewTankNameEntry.IsVisible = true;
					EnterNewTankIDEntry.IsVisible = true;
					EnterProductNameEntry.IsVisible = true;
					SerialNumber5AStackLayOut.IsVisible = true;
					SensorTypePicker.IsVisible = true;
					TankGeometryPicker.IsVisible = true;
					SaveNewTankButton.IsVisible = true;
					NewTankIDLabel.IsVisible = true;
					// Pre-fills the ID that GetTank computed for this site.
					EnterNewTankIDEntry.Text = NewTankID;
					CalibrationButton.IsVisible = true;
					CalibrationLabel.IsVisible = true;
					CalibrationGroupStackLayout.IsVisible = true;
					NewTankNameLabel.IsVisible = true;
					ProductNameLabel.IsVisible = true;
					SensorTypeLabel.IsVisible = true;
					CScaleFactorStackLayOut.IsVisible = true;
					BatteryTypeStackLayOut.IsVisible = true;
					TankGeometryLabel.IsVisible = true;

				}
			}
		}

		/// <summary>
		/// Shows the sketch and the dimension fields for the chosen tank shape and records its
		/// TankTypeID. Only visibility changes here; entry text is cleared by the site-change and
		/// typed-ID-change handlers.
		/// </summary>
		private void TankGeometryPicker_SelectedIndexChanged(Object sender, EventArgs e)
		{
			//Resets the Entry fields every time user selects a different index. Also only shows the entry fields that needs to be filled out
			HeightEntry.IsVisible = false;
			DiameterEntry.IsVisible = false;
			TopDiameterEntry.IsVisible = false;
			BottomDiameterEntry.IsVisible = false;
			CrownHeightEntry.IsVisible = false;
			ConeHeightEntry.IsVisible = false;
			SensorCrownEntry.IsVisible = false;
			LengthEntry.IsVisible = false;
			MaximumConeGallonsEntry.IsVisible = false;
			WidthEntry.IsVisible = false;
			HeightLabel.IsVisible = false;
			DiameterLabel.IsVisible = false;
			TopDiameterLabel.IsVisible = false;
			BottomDiameterLabel.IsVisible = false;
			CrownHeightLabel.IsVisible = false;
			ConeHeightLabel.IsVisible = false;
			SensorCrownLabel.IsVisible = false;
			LengthLabel.IsVisible = false;
			MaximumConeGallonsLabel.IsVisible = false;
			WidthLabel.IsVisible = false;

			// Indexes Items with SelectedIndex, so a selection must exist. ExpandAgain_Clicked
			// also calls this method directly and relies on the picker still holding its last
			// choice.
			switch (TankGeometryPicker.Items[TankGeometryPicker.SelectedIndex])
			{
				// Every case follows the same pattern. It shows one of the ten shape images, hides
				// the other nine, reveals that shape's dimension entries and labels, and sets
				// TankTypeID. Text matching no case changes no image and leaves TankTypeID as it
				// was.
				case "Vertical Flat Bottom":
					VerticalFlatBottomImage.IsVisible = true;
					VerticalConeBottomImage.IsVisible = false;
					HorizontalFlatEndsImage.IsVisible = false;
					HorizontalDomeEndsImage.IsVisible = false;
					ConeImage.IsVisible = false;
					IrregularImage.IsVisible = false;
					ObroundHorizontalType2Image.IsVisible = false;
					RectangleImage.IsVisible = false;
					ObroundHorizontalType1Image.IsVisible = false;
					ObroundVerticalType1Image.IsVisible = false;

					HeightEntry.IsVisible = true;
					HeightLabel.IsVisible = true;
					DiameterEntry.IsVisible = true;
					DiameterLabel.IsVisible = true;

					// Vertical flat bottom needs only height and diameter.
					TankTypeID = "0";
					break;
				case "Vertical Cone Bottom":
					VerticalConeBottomImage.IsVisible = true;
					VerticalFlatBottomImage.IsVisible = false;
					HorizontalFlatEndsImage.IsVisible = false;
					HorizontalDomeEndsImage.IsVisible = false;
					ConeImage.IsVisible = false;
					IrregularImage.IsVisible = false;
					ObroundHorizontalType2Image.IsVisible = false;
					RectangleImage.IsVisible = false;
					ObroundHorizontalType1Image.IsVisible = false;
					ObroundVerticalType1Image.IsVisible = false;

					// The vertical cone bottom shape needs the most inputs: height, both
					// diameters, crown height, cone height and sensor crown.
					HeightEntry.IsVisible = true;
					HeightLabel.IsVisible = true;
					TopDiameterEntry.IsVisible = true;
					TopDiameterLabel.IsVisible = true;
					BottomDiameterEntry.IsVisible = true;
					BottomDiameterLabel.IsVisible = true;
					CrownHeightEntry.IsVisible = true;
					CrownHeightLabel.IsVisible = true;
					ConeHeightEntry.IsVisible = true;
					ConeHeightLabel.IsVisible = true;
					SensorCrownEntry.IsVisible = true;
					SensorCrownLabel.IsVisible = true;

					TankTypeID = "1";
					break;
				case "Horizontal Flat Ends":
					HorizontalFlatEndsImage.IsVisible = true;
					VerticalFlatBottomImage.IsVisible = false;
					VerticalConeBottomImage.IsVisible = false;
					HorizontalDomeEndsImage.IsVisible = false;
					ConeImage.IsVisible = false;
					IrregularImage.IsVisible = false;
					ObroundHorizontalType2Image.IsVisible = false;
					RectangleImage.IsVisible = false;
					ObroundHorizontalType1Image.IsVisible = false;
					ObroundVerticalType1Image.IsVisible = false;

					LengthEntry.IsVisible = true;
					LengthLabel.IsVisible = true;
					DiameterEntry.IsVisible = true;
					DiameterLabel.IsVisible = true;

					TankTypeID = "2";
					break;
				case "Horizontal Dome Ends":
					HorizontalDomeEndsImage.IsVisible = true;
					VerticalFlatBottomImage.IsVisible = false;
					VerticalConeBottomImage.IsVisible = false;
					HorizontalFlatEndsImage.IsVisible = false;
					ConeImage.IsVisible = false;
					IrregularImage.IsVisible = false;
					ObroundHorizontalType2Image.IsVisible = false;
					RectangleImage.IsVisible = false;
					ObroundHorizontalType1Image.IsVisible = false;
					ObroundVerticalType1Image.IsVisible = false;

					LengthEntry.IsVisible = true;
					LengthLabel.IsVisible = true;
					DiameterEntry.IsVisible = true;
					DiameterLabel.IsVisible = true;
					ConeHeightEntry.IsVisible = true;
					ConeHeightLabel.IsVisible = true;
					MaximumConeGallonsEntry.IsVisible = true;
					MaximumConeGallonsLabel.IsVisible = true;

					// Dome ends reuse the cone height entry and add maximum cone gallons on top of
					// length and diameter.
					TankTypeID = "3";
					break;
				case "Cone":
					ConeImage.IsVisible = true;
					VerticalFlatBottomImage.IsVisible = false;
					VerticalConeBottomImage.IsVisible = false;
					HorizontalFlatEndsImage.IsVisible = false;
					HorizontalDomeEndsImage.IsVisible = false;
					IrregularImage.IsVisible = false;
					ObroundHorizontalType2Image.IsVisible = false;
					RectangleImage.IsVisible = false;
					ObroundHorizontalType1Image.IsVisible = false;
					ObroundVerticalType1Image.IsVisible = false;

					HeightEntry.IsVisible = true;
					HeightLabel.IsVisible = true;
					TopDiameterEntry.IsVisible = true;
					TopDiameterLabel.IsVisible = true;
					BottomDiameterEntry.IsVisible = true;
					BottomDiameterLabel.IsVisible = true;

					TankTypeID = "4";
					break;
				// Irregular reveals no dimension fields. SaveNewTankButton_Clicked still sends
				// every dimension, replacing blanks with "0".
				case "Irregular":
					IrregularImage.IsVisible = true;
					VerticalFlatBottomImage.IsVisible = false;
					VerticalConeBottomImage.IsVisible = false;
					HorizontalFlatEndsImage.IsVisible = false;
					HorizontalDomeEndsImage.IsVisible = false;
					ConeImage.IsVisible = false;
					ObroundHorizontalType2Image.IsVisible = false;
					RectangleImage.IsVisible = false;
					ObroundHorizontalType1Image.IsVisible = false;
					ObroundVerticalType1Image.IsVisible = false;

					TankTypeID = "5";
					break;
				case "Obround Horizontal Type 2":
					ObroundHorizontalType2Image.IsVisible = true;
					VerticalFlatBottomImage.IsVisible = false;
					VerticalConeBottomImage.IsVisible = false;
					HorizontalFlatEndsImage.IsVisible = false;
					HorizontalDomeEndsImage.IsVisible = false;
					ConeImage.IsVisible = false;
					IrregularImage.IsVisible = false;
					RectangleImage.IsVisible = false;
					ObroundHorizontalType1Image.IsVisible = false;
					ObroundVerticalType1Image.IsVisible = false;

					LengthEntry.IsVisible = true;
					LengthLabel.IsVisible = true;
					WidthEntry.IsVisible = true;
					WidthLabel.IsVisible = true;
					DiameterEntry.IsVisible = true;
					DiameterLabel.IsVisible = true;

					TankTypeID = "6";
					break;
				case "Rectangle":
					RectangleImage.IsVisible = true;
					VerticalFlatBottomImage.IsVisible = false;
					VerticalConeBottomImage.IsVisible = false;
					HorizontalFlatEndsImage.IsVisible = false;
					HorizontalDomeEndsImage.IsVisible = false;
					ConeImage.IsVisible = false;
					IrregularImage.IsVisible = false;
					ObroundHorizontalType2Image.IsVisible = false;
					ObroundHorizontalType1Image.IsVisible = false;
					ObroundVerticalType1Image.IsVisible = false;

					LengthEntry.IsVisible = true;
					LengthLabel.IsVisible = true;
					HeightEntry.IsVisible = true;
					HeightLabel.IsVisible = true;
					WidthEntry.IsVisible = true;
					WidthLabel.IsVisible = true;

					TankTypeID = "7";
					break;
				case "Obround Horizontal Type 1":
					ObroundHorizontalType1Image.IsVisible = true;
					VerticalFlatBottomImage.IsVisible = false;
					VerticalConeBottomImage.IsVisible = false;
					HorizontalFlatEndsImage.IsVisible = false;
					HorizontalDomeEndsImage.IsVisible = false;
					ConeImage.IsVisible = false;
					IrregularImage.IsVisible = false;
					ObroundHorizontalType2Image.IsVisible = false;
					RectangleImage.IsVisible = false;
					ObroundVerticalType1Image.IsVisible = false;

					LengthEntry.IsVisible = true;
					LengthLabel.IsVisible = true;
					HeightEntry.IsVisible = true;
					HeightLabel.IsVisible = true;
					DiameterEntry.IsVisible = true;
					DiameterLabel.IsVisible = true;

					// The code jumps from 7 to 9 here, and nothing in this method sets TankTypeID
					// to 8.
					TankTypeID = "9";
					break;
				case "Obround Vertical Type 1":
					ObroundVerticalType1Image.IsVisible = true;
					VerticalFlatBottomImage.IsVisible = false;
					VerticalConeBottomImage.IsVisible = false;
					HorizontalFlatEndsImage.IsVisible = false;
					HorizontalDomeEndsImage.IsVisible = false;
					ConeImage.IsVisible = false;
					IrregularImage.IsVisible = false;
					ObroundHorizontalType2Image.IsVisible = false;
					RectangleImage.IsVisible = false;
					ObroundHorizontalType1Image.IsVisible = false;

					HeightEntry.IsVisible = true;
					HeightLabel.IsVisible = true;
					WidthEntry.IsVisible = true;
					WidthLabel.IsVisible = true;
					DiameterEntry.IsVisible = true;
					DiameterLabel.IsVisible = true;

					TankTypeID = "10";
					break;
			}

			//Do not show Save button until user finishes assigning correct parameter values.
			SaveTankGeometryButton.IsVisible = false;
			// Saving is hidden while the geometry panel is open. SaveTankGeometryButton_Clicked or
			// CloseTankGeometry_Clicked brings it back.
			SaveNewTankButton.IsVisible = false;

			//Shows Line that divides Labels and Entries from the rest of the page
			Line2.IsVisible = true;

			//Shows Close Button
			CloseTankGeometry.IsVisible = true;
		}

		//The method will fetch tank battery type from database and display the information to Battery Type picker
		public async void GetTankBatteryType()
		{
			// Replaces tankBatteryTypeList with the server's list, so the battery handler searches
			// the same rows the picker shows.
			try
			{
				var TankBatteryTypeUri = "http://pogo.rendanix.example/MultipleAPIs.aspx?code=GetTankBatteryType";
				string TankBatteryType = await new System.Net.Http.HttpClient().GetStringAsync(TankBatteryTypeUri);
				tankBatteryTypeList = JsonConvert.DeserializeObject<List<TankBatteryTypeModel>>(TankBatteryType).ToList();
				BatteryIDPicker.ItemsSource = tankBatteryTypeList;
			}
			catch (Exception ex)
			{
				await DisplayAlert("Warning", "Add new tank failed. Please try again or contact Tankline Support.", "OK");
			}
		}

		/// <summary>
		/// Maps the chosen battery name back to its BatteryID.
		/// </summary>
		private void BatteryIDPicker_SelectedIndexChanged(Object sender, EventArgs e)
		{
			var SelectedIndex = BatteryIDPicker.SelectedIndex;
			// Matches the selected item's text against BatteryType1. If two rows share a name,
			// First picks the earlier row's ID.
			batteryIDD = tankBatteryTypeList.Where(x => x.BatteryType1 == BatteryIDPicker.Items[SelectedIndex]).Select(x => x.BatteryID).First().ToString();
		}

		/// <summary>
		/// Collapses the geometry panel while keeping its entry text for the save request. It
		/// disables TankGeometryPicker so TankTypeID cannot change, and offers ExpandAgain to
		/// reopen the panel.
		/// </summary>
		public void SaveTankGeometryButton_Clicked(Object sender, EventArgs e)
		{
			//Reset all entries, Picker, Iamges and Buttons
			HeightEntry.IsVisible = false;
			DiameterEntry.IsVisible = false;
			TopDiameterEntry.IsVisible = false;
			BottomDiameterEntry.IsVisible = false;
			CrownHeightEntry.IsVisible = false;
			ConeHeightEntry.IsVisible = false;
			SensorCrownEntry.IsVisible = false;
			LengthEntry.IsVisible = false;
			MaximumConeGallonsEntry.IsVisible = false;
			WidthEntry.IsVisible = false;
			VerticalFlatBottomImage.IsVisible = false;
			VerticalConeBottomImage.IsVisible = false;
			HorizontalFlatEndsImage.IsVisible = false;
			HorizontalDomeEndsImage.IsVisible = false;
			ConeImage.IsVisible = false;
			IrregularImage.IsVisible = false;
			ObroundHorizontalType2Image.IsVisible = false;
			RectangleImage.IsVisible = false;
			ObroundHorizontalType1Image.IsVisible = false;
			ObroundVerticalType1Image.IsVisible = false;
			SaveTankGeometryButton.IsVisible = false;
			ExpandAgain.IsVisible = true;
			SaveNewTankButton.IsVisible = true;
			TankGeometryPicker.IsEnabled = false;
			HeightLabel.IsVisible = false;
			DiameterLabel.IsVisible = false;
			TopDiameterLabel.IsVisible = false;
			BottomDiameterLabel.IsVisible = false;
			CrownHeightLabel.IsVisible = false;
			ConeHeightLabel.IsVisible = false;
			SensorCrownLabel.IsVisible = false;
			LengthLabel.IsVisible = false;
			MaximumConeGallonsLabel.IsVisible = false;
			WidthLabel.IsVisible = false;
			Line2.IsVisible = false;
			CloseTankGeometry.IsVisible = false;

		}

		/// <summary>
		/// Reopens the geometry panel for the shape already chosen.
		/// </summary>
		private void ExpandAgain_Clicked(Object sender, EventArgs e)
		{
			// Called first because the geometry handler rebuilds the visible dimension fields and
			// hides SaveNewTankButton. The lines after it then adjust the buttons it set.
			TankGeometryPicker_SelectedIndexChanged(sender, e);
			SaveTankGeometryButton.IsVisible = false;
			ExpandAgain.IsVisible = false;
			TankGeometryPicker.IsEnabled = true;
			CloseTankGeometry.IsVisible = true;
		}

		/// <summary>
		/// Opens the calibration section: the four factor entries, the measurement entries and the
		/// serial-number lookup. The save button stays hidden until this section is saved or
		/// closed.
		/// </summary>
		private void CalibrationButton_Clicked(Object sender, EventArgs e)
		{
			CalibrationLabel.IsVisible = true;
			CalibrationButton.IsVisible = false;
			Factor1.IsVisible = true;
			Factor2.IsVisible = true;
			Factor3.IsVisible = true;
			Factor4.IsVisible = true;

			CalibrationGroupStackLayout.IsVisible = true;
			ZeroCountEntry.IsVisible = true;
			CurrentCountsEntry.IsVisible = true;
			CurrentInchesEntry.IsVisible = true;
			Line1.IsVisible = true;
			SerialNumberStackLayOut.IsVisible = true;
			SerialNumberandVolCountStackLayOut.IsVisible = true;
			SaveNewTankButton.IsVisible = false;
			CloseCalibrationButton.IsVisible = true;
		}

		/// <summary>
		/// Collapses the calibration section and shows the save button again. Factor and
		/// measurement entries are only hidden, so their text still feeds the save request and its
		/// required-field check.
		/// </summary>
		private void SaveCalibrationButton_Clicked(Object sender, EventArgs e)
		{
			Factor1.IsVisible = false;
			Factor2.IsVisible = false;
			Factor3.IsVisible = false;
			Factor4.IsVisible = false;
			SaveCalibrationButton.IsVisible = false;
			CalibrationLabel.IsVisible = true;
			CalibrationButton.IsVisible = true;
			ScaleFactorStackLayout.IsVisible = false;
			ZeroCountEntry.IsVisible = false;
			CurrentCountsEntry.IsVisible = false;
			CurrentInchesEntry.IsVisible = false;
			Line1.IsVisible = false;
			SaveNewTankButton.IsVisible = true;
			SerialNumberStackLayOut.IsVisible = false;
			CaliFactorStackLayout1.IsVisible = false;
			CaliFactorStackLayout2.IsVisible = false;
			CloseCalibrationButton.IsVisible = false;
			SpecificGravityStackLayOut.IsVisible = false;
		}

		/// <summary>
		/// Validates the ID typed in EnterNewTankIDDEntry against the site's current tanks and
		/// writes the accepted two-digit ID into EnterNewTankIDEntry. An accepted ID opens the rest
		/// of the form.
		/// </summary>
		private async void CheckNewTankIDButton_Clicked(Object sender, EventArgs e)
		{
			try
			{
				// Fetches the tanks again instead of reusing GetTank's list, so tanks added since
				// the site was picked are included.
				var TankUri = "http://pogo.rendanix.example/GetTankAPI.aspx?SiteID=" + siteid;
				var siteUriTank = await new System.Net.Http.HttpClient().GetStringAsync(TankUri);
				var TankList = JsonConvert.DeserializeObject<List<SiteModel>>(siteUriTank).ToList();

				// An empty box means "propose one". This branch has no sentinel row and no
				// two-tank special case, so it can differ from GetTank's NewTankID.
				if (string.IsNullOrEmpty(EnterNewTankIDDEntry.Text)) 
				{
					if (!TankList.Any())
					{
						EnterNewTankIDEntry.Text = "01";
					}
					else
					{
						// Every TankID is cut to its first two characters. An ID shorter than two
						// characters throws, which is caught below.
						List<string> TankListID = TankList.Select(l => l.TankID.Substring(0,2)).ToList();

						// Takes the last entry in server order. Example: prefixes ["01", "04"]
						// give 4, then 5, then "05".
						LastTankItem = int.Parse(TankListID[TankListID.Count-1]);
						LastTankItem += 1;
						if (LastTankItem < 10)
						{
							EnterNewTankIDEntry.Text = "0" + LastTankItem.ToString();
						}
						else
	                    {
							EnterNewTankIDEntry.Text = LastTankItem.ToString();
						}
					}

					EnterNewTankNameEntry.IsVisible = true;
					EnterNewTankIDEntry.IsVisible = true;
					EnterProductNameEntry.IsVisible = true;
					SerialNumber5AStackLayOut.IsVisible = true;
					SensorTypePicker.IsVisible = true;
					TankGeometryPicker.IsVisible = true;
					SaveNewTankButton.IsVisible = true;
					NewTankIDLabel.IsVisible = true;
					CalibrationButton.IsVisible = true;
					CalibrationLabel.IsVisible = true;
					CalibrationGroupStackLayout.IsVisible = true;
					NewTankNameLabel.IsVisible = true;
					ProductNameLabel.IsVisible = true;
					SensorTypeLabel.IsVisible = true;
					BatteryTypeStackLayOut.IsVisible = true;
					CScaleFactorStackLayOut.IsVisible = true;
					TankGeometryLabel.IsVisible = true;
					CloseCalibrationButton.IsVisible = false;
					SerialNumberStackLayOut.IsVisible = false;
					SerialNumberandVolCountStackLayOut.IsVisible = false;

				}
				else
				{
					// Only the literal texts "0" and "00" are rejected here; the length switch
					// below handles everything else.
					if (EnterNewTankIDDEntry.Text == "0" || EnterNewTankIDDEntry.Text == "00")
					{
						await DisplayAlert("Warning", "Invalid input. Tank ID must be from 1 to 99. Please try again.", "OK");

					}
					else
					{
						List<string> TankListID = TankList.Select(l => l.TankID.Substring(0, 2)).ToList();

						// Lengths 1 and 2 are handled and return. Any other length falls through
						// to the warning and full reset after the switch.
						switch (EnterNewTankIDDEntry.Text.Length)
						{
							case 1: //if length = 1, add 0 in front and auto-populate the box
								// Pads one digit, so "7" becomes "07", which is then compared with
								// the existing two-character prefixes.
								EnterNewTankIDEntry.Text = "0" + EnterNewTankIDDEntry.Text;

								// FirstOrDefault returns null when nothing matches, so a non-null
								// result means the ID is already used. Example: an existing "07B"
								// has the prefix "07", which matches.
								object existingPaddedTankID = TankListID.FirstOrDefault(x => x.ToString() == EnterNewTankIDEntry.Text);

								if (existingPaddedTankID != null)
								{
									await DisplayAlert("Warning", "This tank ID number already exists. Please try a different number.", "OK");
								}
								else
								{
									EnterNewTankNameEntry.IsVisible = true;
									EnterNewTankIDEntry.IsVisible = true;
									EnterProductNameEntry.IsVisible = true;
									SerialNumber5AStackLayOut.IsVisible = true;
									SensorTypePicker.IsVisible = true;
									TankGeometryPicker.IsVisible = true;
									SaveNewTankButton.IsVisible = true;
									NewTankIDLabel.IsVisible = true;
									CalibrationButton.IsVisible = true;
									CalibrationLabel.IsVisible = true;
									CalibrationGroupStackLayout.IsVisible = true;
									NewTankNameLabel.IsVisible = true;
									ProductNameLabel.IsVisible = true;
									SensorTypeLabel.IsVisible = true;
									CScaleFactorStackLayOut.IsVisible = true;
									BatteryTypeStackLayOut.IsVisible = true;
									TankGeometryLabel.IsVisible = true;
									CloseCalibrationButton.IsVisible = false;
									SerialNumberStackLayOut.IsVisible = false;
									SerialNumberandVolCountStackLayOut.IsVisible = false;
								}
								// Returning here skips the "two-digit number" warning below,
								// whether or not a duplicate was found.
								return;
							case 2: //if length = 2, no need to add 0
								// A two-character ID is copied unchanged. The duplicate check
								// below compares it exactly, so "7a" and "07" are different IDs.
								EnterNewTankIDEntry.Text = EnterNewTankIDDEntry.Text;
								object existingTankID = TankListID.FirstOrDefault(x => x.ToString() == EnterNewTankIDEntry.Text);

								if (existingTankID != null)
								{
									await DisplayAlert("Warning", "This tank ID number already exists. Please try a different number.", "OK");
								}
								else
								{
									EnterNewTankNameEntry.IsVisible = true;
									EnterNewTankIDEntry.IsVisible = true;
									EnterProductNameEntry.IsVisible = true;
									SerialNumber5AStackLayOut.IsVisible = true;
									SensorTypePicker.IsVisible = true;
									TankGeometryPicker.IsVisible = true;
									SaveNewTankButton.IsVisible = true;
									NewTankIDLabel.IsVisible = true;
									CalibrationButton.IsVisible = true;
									CalibrationLabel.IsVisible = true;
									CalibrationGroupStackLayout.IsVisible = true;
									NewTankNameLabel.IsVisible = true;
									ProductNameLabel.IsVisible = true;
									SensorTypeLabel.IsVisible = true;
									CScaleFactorStackLayOut.IsVisible = true;
									BatteryTypeStackLayOut.IsVisible = true;
									TankGeometryLabel.IsVisible = true;
									CloseCalibrationButton.IsVisible = false;
									SerialNumberStackLayOut.IsVisible = false;
									SerialNumberandVolCountStackLayOut.IsVisible = false;
								}
								return;
						}

						// Reached only for lengths of three or more. It hides the form and clears
						// every dimension entry, matching the reset in
						// EnterNewTankIDDEntry_TextChanged.
						await DisplayAlert("Warning", "Tank ID is a two-digit number. Please try again.", "OK");
						EnterNewTankIDEntry.IsVisible = false;
						EnterNewTankNameEntry.IsVisible = false;
						SerialNumber5AStackLayOut.IsVisible = false;
						TransmittalIDStackLayOut.IsVisible = false;
						EnterProductNameEntry.IsVisible = false;
						SensorTypePicker.IsVisible = false;
						TankGeometryPicker.IsVisible = false;
						SaveNewTankButton.IsVisible = false;
						NewTankIDLabel.IsVisible = false;
						VerticalFlatBottomImage.IsVisible = false;
						VerticalConeBottomImage.IsVisible = false;
						HorizontalFlatEndsImage.IsVisible = false;
						HorizontalDomeEndsImage.IsVisible = false;
						VerticalFlatBottomImage.IsVisible = false;
						VerticalConeBottomImage.IsVisible = false;
						HorizontalFlatEndsImage.IsVisible = false;
						HorizontalDomeEndsImage.IsVisible = false;
						ConeImage.IsVisible = false;
						IrregularImage.IsVisible = false;
						ObroundHorizontalType2Image.IsVisible = false;
						RectangleImage.IsVisible = false;
						ObroundHorizontalType1Image.IsVisible = false;
						ObroundVerticalType1Image.IsVisible = false;
						HeightEntry.IsVisible = false;
						HeightEntry.Text = null;
						DiameterEntry.IsVisible = false;
						DiameterEntry.Text = null;
						TopDiameterEntry.IsVisible = false;
						TopDiameterEntry.Text = null;
						BottomDiameterEntry.IsVisible = false;
						BottomDiameterEntry.Text = null;
						CrownHeightEntry.IsVisible = false;
						CrownHeightEntry.Text = null;
						ConeHeightEntry.IsVisible = false;
						ConeHeightEntry.Text = null;
						SensorCrownEntry.IsVisible = false;
						SensorCrownEntry.Text = null;
						LengthEntry.IsVisible = false;
						LengthEntry.Text = null;
						MaximumConeGallonsEntry.IsVisible = false;
						MaximumConeGallonsEntry.Text = null;
						WidthEntry.IsVisible = false;
						WidthEntry.Text = null;
						HeightLabel.IsVisible = false;
						DiameterLabel.IsVisible = false;
						TopDiameterLabel.IsVisible = false;
						BottomDiameterLabel.IsVisible = false;
						CrownHeightLabel.IsVisible = false;
						ConeHeightLabel.IsVisible = false;
						SensorCrownLabel.IsVisible = false;
						LengthLabel.IsVisible = false;
						MaximumConeGallonsLabel.IsVisible = false;
						WidthLabel.IsVisible = false;
						SaveTankGeometryButton.IsVisible = false;
						Line2.IsVisible = false;
						CalibrationGroupStackLayout.IsVisible = false;
						getTankPicker.IsEnabled = true;
						NewTankNameLabel.IsVisible = false;
						ProductNameLabel.IsVisible = false;
						SensorTypeLabel.IsVisible = false;
						CScaleFactorStackLayOut.IsVisible = false;
						BatteryTypeStackLayOut.IsVisible = false;
						TankGeometryLabel.IsVisible = false;
						ExpandAgain.IsVisible = false;
						TankGeometryPicker.IsEnabled = true;
					}
				}

			}
			catch (Exception ex)
			{
				// Catches lookup, JSON and parse failures; the form stays as it was.
				await DisplayAlert("Warning", "Add new tank failed. Please try again or contact Tankline Support.", "OK");
			}
		}

		/// <summary>
		/// Same collapse as SaveTankGeometryButton_Clicked. Entry text is kept, the shape picker is
		/// locked and ExpandAgain is offered.
		/// </summary>
		private void CloseTankGeometry_Clicked(Object sender, EventArgs e)
		{
			//Resetting all entries, image, label and buttons

			HeightEntry.IsVisible = false;
			DiameterEntry.IsVisible = false;
			TopDiameterEntry.IsVisible = false;
			BottomDiameterEntry.IsVisible = false;
			CrownHeightEntry.IsVisible = false;
			ConeHeightEntry.IsVisible = false;
			SensorCrownEntry.IsVisible = false;
			LengthEntry.IsVisible = false;
			MaximumConeGallonsEntry.IsVisible = false;
			WidthEntry.IsVisible = false;
			VerticalFlatBottomImage.IsVisible = false;
			VerticalConeBottomImage.IsVisible = false;
			HorizontalFlatEndsImage.IsVisible = false;
			HorizontalDomeEndsImage.IsVisible = false;
			ConeImage.IsVisible = false;
			IrregularImage.IsVisible = false;
			ObroundHorizontalType2Image.IsVisible = false;
			RectangleImage.IsVisible = false;
			ObroundHorizontalType1Image.IsVisible = false;
			ObroundVerticalType1Image.IsVisible = false;
			SaveTankGeometryButton.IsVisible = false;
			ExpandAgain.IsVisible = true;
			SaveNewTankButton.IsVisible = true;
			TankGeometryPicker.IsEnabled = false;
			CloseTankGeometry.IsVisible = false;
			HeightLabel.IsVisible = false;
			DiameterLabel.IsVisible = false;
			TopDiameterLabel.IsVisible = false;
			BottomDiameterLabel.IsVisible = false;
			CrownHeightLabel.IsVisible = false;
			ConeHeightLabel.IsVisible = false;
			SensorCrownLabel.IsVisible = false;
			LengthLabel.IsVisible = false;
			MaximumConeGallonsLabel.IsVisible = false;
			WidthLabel.IsVisible = false;
			Line2.IsVisible = false;
		}

		/// <summary>
		/// Looks up factory calibration factors by sensor serial number. With no match it opens the
		/// manual-measurement section. With a match it fills the factors and branches on whether
		/// specific gravity will be used.
		/// </summary>
		public async void CalibrationSubmitButton_Clicked(Object sender, EventArgs e)
		{
			try
			{
				if (!string.IsNullOrEmpty(SerialNumberEntry.Text))
				{
					if (SerialNumberEntry.Text.StartsWith("5D"))
					{
						// Replace swaps every occurrence of "5D", not only the leading one.
						// Example: "5D15D2" becomes "751752".
						SerialNumberEntry.Text = SerialNumberEntry.Text.Replace(SerialNumberEntry.Text.Substring(0, 2), "75");
					}
			

					string uriCalibrationFactor = "http://pogo.rendanix.example/MultipleAPIs.aspx?Code=FindCalibrationFactors&SerialNumber=" + SerialNumberEntry.Text;
					string siteUriCalibrationFactor = await new System.Net.Http.HttpClient().GetStringAsync(uriCalibrationFactor);

					var CalFactorList = JsonConvert.DeserializeObject<List<CalibrationFactorModel>>(siteUriCalibrationFactor).ToList();

					// With no factors found, all factor and measurement fields are cleared. The
					// save check needs Factor1 to Factor4 non-empty, so they must then be typed in
					// by hand.
					if (!CalFactorList.Any())
					{
						await DisplayAlert("Warning", "This serial number does not have any calibration factor. Current measurement will be used.", "OK");
						ScaleFactorStackLayout.IsVisible = true;
						SpecificGravityStackLayOut.IsVisible = false;
						SaveCalibrationButton.IsVisible = false;
						Factor1.Text = string.Empty;
						Factor2.Text = string.Empty;
						Factor3.Text = string.Empty;
						Factor4.Text = string.Empty;
						ZeroCountEntry.Text = string.Empty;
						CurrentInchesEntry.Text = string.Empty;
						CurrentCountsEntry.Text = string.Empty;

					}
					else
					{
						// Only the first row's Co, Cm and Rm are used if the server returns
						// several.
						var Co = CalFactorList.Select(x => x.Co).First();
						var Cm = CalFactorList.Select(x => x.Cm).First();
						var Rm = CalFactorList.Select(x => x.Rm).First();

						Factor1.Text = Co.ToString();
						// Factor2 is always "0" when factors are found.
						Factor2.Text = "0";
						Factor3.Text = Cm.ToString();
						Factor4.Text = Rm.ToString();

						CaliFactorStackLayout1.IsVisible = true;
						CaliFactorStackLayout2.IsVisible = true;

						// DisplayAlert with accept and cancel buttons returns true for "Yes".
						if (await DisplayAlert("Notification", "Do you want to use specific gravity for this calibration?", "Yes", "No") == true)
						{
							// The "Yes" path waits for GravitySubmitButton_Clicked to derive the
							// measurement fields from the entered gravity.
							SpecificGravityStackLayOut.IsVisible = true;
							ScaleFactorStackLayout.IsVisible = false;
							CalculatedSpecificGravityStackLayOut.IsVisible = false;
						}
						else
						{
							// The "No" path clears the measurements for manual entry.
							// CurrentInchesEntry_TextChanged then shows the gravity they imply in
							// CalculatedSpecificGravity.
							SpecificGravityStackLayOut.IsVisible = false;
							ZeroCountEntry.Text = string.Empty;
							CurrentCountsEntry.Text = string.Empty;
							CurrentInchesEntry.Text = string.Empty;
							ScaleFactorStackLayout.IsVisible = true;
							SaveCalibrationButton.IsVisible = false;
							CalculatedSpecificGravityStackLayOut.IsVisible = true;
						}
					}
				}
				else
				{
					// The lookup never runs without a serial number.
					await DisplayAlert("Warning", "Serial Number is empty. Please complete before submit.", "OK");
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert("Warning", "Add new tank failed. Please try again or contact Tankline Support.", "OK");
			}
		}

		//Closing the calibration portion of the page
		private void CloseCalibrationButton_Clicked(Object sender, EventArgs e)
		{
			//Resetting all entries, box, labels and buttons
			SerialNumberandVolCountStackLayOut.IsVisible = false;
			// Only the serial and volume-count layout is hidden. Factor entries and their text
			// stay in place for the save.
			CalibrationButton.IsVisible = true;
			SaveNewTankButton.IsVisible = true;
			CloseCalibrationButton.IsVisible = false;

		}

		/// <summary>
		/// Any edit to the typed ID hides the whole form and clears the dimensions, so
		/// CheckNewTankIDButton must be pressed again. The check writes to EnterNewTankIDEntry
		/// rather than this box, so it does not trigger this reset.
		/// </summary>
		private void EnterNewTankIDDEntry_TextChanged(Object sender, TextChangedEventArgs e)
		{
			EnterNewTankIDEntry.IsVisible = false;
			EnterNewTankNameEntry.IsVisible = false;
			SerialNumber5AStackLayOut.IsVisible = false;
			TransmittalIDStackLayOut.IsVisible = false;
			EnterProductNameEntry.IsVisible = false;
			SensorTypePicker.IsVisible = false;
			TankGeometryPicker.IsVisible = false;
			SaveNewTankButton.IsVisible = false;
			NewTankIDLabel.IsVisible = false;
			VerticalFlatBottomImage.IsVisible = false;
			VerticalConeBottomImage.IsVisible = false;
			HorizontalFlatEndsImage.IsVisible = false;
			HorizontalDomeEndsImage.IsVisible = false;
			ConeImage.IsVisible = false;
			IrregularImage.IsVisible = false;
			ObroundHorizontalType2Image.IsVisible = false;
			RectangleImage.IsVisible = false;
			ObroundHorizontalType1Image.IsVisible = false;
			ObroundVerticalType1Image.IsVisible = false;
			HeightEntry.IsVisible = false;
			HeightEntry.Text = null;
			DiameterEntry.IsVisible = false;
			DiameterEntry.Text = null;
			TopDiameterEntry.IsVisible = false;
			TopDiameterEntry.Text = null;
			BottomDiameterEntry.IsVisible = false;
			BottomDiameterEntry.Text = null;
			CrownHeightEntry.IsVisible = false;
			CrownHeightEntry.Text = null;
			ConeHeightEntry.IsVisible = false;
			ConeHeightEntry.Text = null;
			SensorCrownEntry.IsVisible = false;
			SensorCrownEntry.Text = null;
			LengthEntry.IsVisible = false;
			LengthEntry.Text = null;
			MaximumConeGallonsEntry.IsVisible = false;
			MaximumConeGallonsEntry.Text = null;
			WidthEntry.IsVisible = false;
			WidthEntry.Text = null;
			HeightLabel.IsVisible = false;
			DiameterLabel.IsVisible = false;
			TopDiameterLabel.IsVisible = false;
			BottomDiameterLabel.IsVisible = false;
			CrownHeightLabel.IsVisible = false;
			ConeHeightLabel.IsVisible = false;
			SensorCrownLabel.IsVisible = false;
			LengthLabel.IsVisible = false;
			MaximumConeGallonsLabel.IsVisible = false;
			WidthLabel.IsVisible = false;
			SaveTankGeometryButton.IsVisible = false;
			Line2.IsVisible = false;
			CalibrationGroupStackLayout.IsVisible = false;
			getTankPicker.IsEnabled = true;
			NewTankNameLabel.IsVisible = false;
			ProductNameLabel.IsVisible = false;
			SensorTypeLabel.IsVisible = false;
			CScaleFactorStackLayOut.IsVisible = false;
			BatteryTypeStackLayOut.IsVisible = false;
			TankGeometryLabel.IsVisible = false;
			ExpandAgain.IsVisible = false;
			TankGeometryPicker.IsEnabled = true;
			CloseTankGeometry.IsVisible = false;
		}

		/// <summary>
		/// Text matching none of the four branches leaves CScaleFactor at its previous value.
		/// </summary>
		private void CScalePicker_SelectedIndexChanged(Object sender, EventArgs e)
		{
			//Flow Volume Display - {0 - Inches}, {2 - Counts}, {3 - Gallons}, {5 - Percent}
			if (CScalePicker.Items[CScalePicker.SelectedIndex] == "Inches")
			{
				CScaleFactor = "0";
			}
			else if (CScalePicker.Items[CScalePicker.SelectedIndex] == "Counts")
			{
				CScaleFactor = "2";
			}

			else if (CScalePicker.Items[CScalePicker.SelectedIndex] == "Gallons")
			{
				CScaleFactor = "3";
			}

			else if (CScalePicker.Items[CScalePicker.SelectedIndex] == "Percent")
			{
				CScaleFactor = "5";
			}
		}

		/// <summary>
		/// Fills blank dimensions with "0", checks the required fields, and sends the whole tank as
		/// one GET request. Only the HTTP status of the reply decides which alert is shown.
		/// </summary>
		private async void SaveNewTankButton_Clicked(Object sender, EventArgs e)
		{
			try
			{
				// The blank-to-"0" substitution writes into the visible entries, so a failed or
				// cancelled save leaves the zeros behind.
				if (string.IsNullOrEmpty(HeightEntry.Text))
	            {
					HeightEntry.Text = "0";
				}

				if (string.IsNullOrEmpty(DiameterEntry.Text))
	            {
					DiameterEntry.Text = "0";
				}

				if (string.IsNullOrEmpty(TopDiameterEntry.Text))
				{
					TopDiameterEntry.Text = "0";
				}

				if (string.IsNullOrEmpty(BottomDiameterEntry.Text))
				{
					BottomDiameterEntry.Text = "0";
				}

				if (string.IsNullOrEmpty(CrownHeightEntry.Text))
				{
					CrownHeightEntry.Text = "0";
				}

				if (string.IsNullOrEmpty(ConeHeightEntry.Text))
				{
					ConeHeightEntry.Text = "0";
				}

				if (string.IsNullOrEmpty(LengthEntry.Text))
				{
					LengthEntry.Text = "0";
				}

				if (string.IsNullOrEmpty(MaximumConeGallonsEntry.Text))
				{
					MaximumConeGallonsEntry.Text = "0";
				}

				if (string.IsNullOrEmpty(WidthEntry.Text))
				{
					WidthEntry.Text = "0";
				}

				// Besides names and pickers, the check needs all four factors, a TransmittalID
				// from SerialNumber5AButton_Clicked or typed by hand, and a calibration serial
				// number. Dimension fields are never blank here, because of the step above.
				if (!string.IsNullOrEmpty(EnterNewTankNameEntry.Text)
					&& !string.IsNullOrEmpty(EnterProductNameEntry.Text)
					&& SensorTypePicker.SelectedIndex != -1
					&& TankGeometryPicker.SelectedIndex != -1
					&& CScalePicker.SelectedIndex != -1
					&& !string.IsNullOrEmpty(Factor1.Text)
					&& !string.IsNullOrEmpty(Factor2.Text)
					&& !string.IsNullOrEmpty(Factor3.Text)
					&& !string.IsNullOrEmpty(Factor4.Text)
					&& BatteryIDPicker.SelectedIndex != - 1
					&& !string.IsNullOrEmpty(TransmittalIDEntry.Text)
					&& !string.IsNullOrEmpty(SerialNumberEntry.Text))
				
					{

					// The code-set values clientID, siteid, TankTypeID, CScaleFactor, batteryIDD
					// and SensorTypeID are appended without escaping. Typed text goes through
					// Uri.EscapeDataString.
					var clientUri = "&ClientID=" + clientID;
					var siteUri = "&SiteID=" + siteid;
					var tankUri = "&TankID=" + Uri.EscapeDataString(EnterNewTankIDEntry.Text ?? string.Empty);
					var tankTypeUri = "&TankTypeID=" + TankTypeID;
					var TransmittalID = "&TransmittalID=" + Uri.EscapeDataString(TransmittalIDEntry.Text ?? string.Empty);
					var tankNameUri = "&TankName=" + Uri.EscapeDataString(EnterNewTankNameEntry.Text) + "&ProductName=" + Uri.EscapeDataString(EnterProductNameEntry.Text);
					var heightUri = "&Height=" + Uri.EscapeDataString(HeightEntry.Text ?? string.Empty);
					var diameterUri = "&Diameter=" + Uri.EscapeDataString(DiameterEntry.Text ?? string.Empty);
					var topDiameterUri = "&TopDiameter=" + Uri.EscapeDataString(TopDiameterEntry.Text ?? string.Empty);
					var bottomDiameterUri = "&BottomDiameter=" + Uri.EscapeDataString(BottomDiameterEntry.Text ?? string.Empty);
					var crownHeightUri = "&CrownHeight=" + Uri.EscapeDataString(CrownHeightEntry.Text ?? string.Empty);
					var coneHeightUri = "&ConeHeight=" + Uri.EscapeDataString(ConeHeightEntry.Text ?? string.Empty);
					var lengthUri = "&Length=" + Uri.EscapeDataString(LengthEntry.Text ?? string.Empty);
					var maxConeGallonUri = "&MaximumConeGallons=" + Uri.EscapeDataString(MaximumConeGallonsEntry.Text ?? string.Empty);
					var widthUri = "&Width=" + Uri.EscapeDataString(WidthEntry.Text ?? string.Empty);
					var currentCountUri = "&CurrentCount=" + Uri.EscapeDataString(CurrentCountsEntry.Text ?? string.Empty);
					var zeroCountUri = "&ZeroCount=" + Uri.EscapeDataString(ZeroCountEntry.Text ?? string.Empty);
					var currentInchUri = "&CurrentInch=" + Uri.EscapeDataString(CurrentInchesEntry.Text ?? string.Empty);
					var cScaleFactorUri = "&C_Scale=" + CScaleFactor;
					var batteryID = "&BatteryID=" + batteryIDD;
					// The serial number is upper-cased with the invariant culture, so device
					// settings do not change the letters sent.
					var sensorSerialNumber = "&SensorSerialNumber=" + Uri.EscapeDataString(SerialNumberEntry.Text.ToUpperInvariant());
					var sensorTypeUri = "&C_SensorType=" + SensorTypeID;

					HttpResponseMessage AddNewTank = await new HttpClient().GetAsync("http://pogo.rendanix.example/MultipleAPIs.aspx?Code=AddNewTank" + clientUri + siteUri + tankUri + tankTypeUri + TransmittalID + tankNameUri + heightUri + diameterUri + topDiameterUri + bottomDiameterUri + crownHeightUri + coneHeightUri + lengthUri + maxConeGallonUri + widthUri + currentCountUri + zeroCountUri + currentInchUri + batteryID + cScaleFactorUri + sensorSerialNumber + sensorTypeUri);

					// Only the status code is examined; the response body is not read.
					if (AddNewTank.IsSuccessStatusCode)
					{
						await DisplayAlert("Notification", "New tank is successfully created. If you want to modify change, please click Edit Existing Tank button.", "OK");
					}
					else
					{
						await DisplayAlert("Warning", "Add new tank failed. Please try again or contact Tankline Support.", "OK");
					}

				}

				else
				{
					// Dimension entries are not part of this check and so cannot trigger this
					// warning.
					await DisplayAlert("Warning", "One of the fields is empty. Please complete before submit. Thank you.", "OK");
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert("Warning", "Add new tank failed. Please try again or contact Tankline Support.", "OK");
			}
		}

		/// <summary>
		/// Passes the current siteid, which is null until a site has been picked.
		/// </summary>
		private async void EditTankButton_Clicked(Object sender, EventArgs e)
        {
			await Navigation.PushAsync(new EditExistingTank(siteid));
		}

		/// <summary>
		/// Turns a specific gravity and the factory factors into the zero-count, current-count and
		/// current-inches values.
		/// </summary>
		private async void GravitySubmitButton_Clicked(Object sender, EventArgs e)
		{
			//Check to ensure gravity entry is not empty or zero.
			if (!decimal.TryParse(GravityEntry.Text, out decimal gravity) || gravity == 0)
			{
				// TryParse uses the device's current culture, so the decimal separator follows the
				// device settings.
				await DisplayAlert("Warning", "Specific gravity is empty or has value of 0. Please try again before submit.", "OK");
			}
			else if (Factor1.Text == "0" || Factor3.Text == "0" || Factor4.Text == "0")
			{
				await DisplayAlert("Warning", "One of the factory calibration factor is zero. Please use current measurement instead.", "OK");
			}
			else
			{
				//Calculation is 10 / GS  * RM.
				decimal CalculationResult = (Convert.ToDecimal(Factor4.Text) / gravity) * 10;
				// ZeroCount takes Co and CurrentCounts takes Cm straight from the factor entries.
				ZeroCountEntry.Text = Factor1.Text;
				CurrentCountsEntry.Text = Factor3.Text;
				// Example: Rm "500" and gravity 1.25 give 500 / 1.25 × 10 = 4000. Math.Round on a
				// decimal rounds halves to even, so 2.5 becomes 2.
				CurrentInchesEntry.Text = Math.Round(CalculationResult).ToString();
				ScaleFactorStackLayout.IsVisible = true;
				SaveCalibrationButton.IsVisible = false;
			}
		}

		/// <summary>
		/// The inverse of the gravity formula above, recomputed on every keystroke in
		/// CurrentInchesEntry, including when GravitySubmitButton_Clicked sets the text.
		/// </summary>
		private void CurrentInchesEntry_TextChanged(Object sender, TextChangedEventArgs e)
		{
			//Generates the specific gravity upon entering current inches from calibration
			if (!string.IsNullOrEmpty(Factor4.Text)
				&& decimal.TryParse(CurrentInchesEntry.Text, out decimal inches) && inches != 0)
			{
				// Example: Rm "500" and 4000 inches give 10 × 500 / 4000 = 1.25, which matches the
				// gravity used in the example above.
				CalculatedSpecificGravity.Text =	(Math.Round((10 * Convert.ToDecimal(Factor4.Text)) / inches, 2)).ToString();
			}
			else
            {
				// Shown when Factor4 is empty, when the inches text does not parse, or when it is
				// zero, which avoids dividing by zero.
				CalculatedSpecificGravity.Text = "N/A";
            }
		}

		/// <summary>
		/// Uses the 5A serial number to look up the TransmittalID that the save request requires,
		/// or asks for it to be typed in.
		/// </summary>
		private async void SerialNumber5AButton_Clicked(Object sender, EventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(SerialNumber5AEntry.Text))
					{
						await DisplayAlert("Warning", "The field is empty. Please complete before submit.", "OK");
					}
					else
					{
						// Drops the first two characters before the lookup, or the whole text if
						// it is shorter. Example: "5A1234" is sent as "1234".
						string uri = "http://pogo.rendanix.example/MultipleAPIs.aspx?Code=GetTankSerialNumber&SerialNumber5A=" + SerialNumber5AEntry.Text.Remove(0, Math.Min(2, SerialNumber5AEntry.Text.Length));
						string siteUri = await new System.Net.Http.HttpClient().GetStringAsync(uri);

						var SerialNumList = JsonConvert.DeserializeObject<List<GetTankSerialNumber5A>>(siteUri).ToList();
					
						if (SerialNumList.Any())
						{
							TransmittalIDStackLayOut.IsVisible = true;
							// Only the first match's TransmittalID is used.
							TransmittalIDEntry.Text = SerialNumList.Select(x => x.TransmittalID).First().ToString();
						}
						else
						{
							await DisplayAlert("Warning", "No serial number found. Please obtain Transmittal ID from device label", "OK");
							TransmittalIDStackLayOut.IsVisible = true;
							TransmittalIDEntry.Placeholder = "Obtain from device label";
							// Clears the entry so the required-field check blocks saving until an
							// ID is typed.
							TransmittalIDEntry.Text = null;
						}
					}
			
			}
			catch (Exception ex)
			{
				await DisplayAlert("Warning", "Add new tank failed. Please try again or contact Tankline Support.", "OK");
			}
		}

		//{7 - 0-5V w/ Channel#2 Enabled}, {10 - 9016/9025}, {11 - Cytel}, {13 - 4-20ma/1-5V}, {14 -  0-5V}, {15 - No Sensor connected}
		private void SensorTypePicker_SelectedIndexChanged(Object sender, EventArgs e)
		{

			// Maps the displayed sensor name to its code. A name matching no case leaves
			// SensorTypeID unchanged.
			string confirmString = (SensorTypePicker.Items[SensorTypePicker.SelectedIndex]).ToString();
			switch (confirmString)
			{
				case "0-5V w/ Channel#2 Enabled":
					SensorTypeID = "7";
					break;
				case "9016/9025":
					SensorTypeID = "10";
					break;
				case "Cytel":
					SensorTypeID = "11";
					break;
				case "4-20ma/1-5V":
					SensorTypeID = "13";
					break;
				case "0-5V":
					SensorTypeID = "14";
					break;
				case "No Sensor connected":
					SensorTypeID = "15";
					break;
			}
		}

	}
}

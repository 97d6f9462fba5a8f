/*
 * Shows the notes stored for one device. The constructor keeps the device ID and serial number,
 * shows a shortened ID in the header and opens the add-note page from a button. Every time the
 * page appears, it fetches the device's notes as JSON from a web endpoint and binds them to the
 * list.
 */
using RendaNix.Services.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCReadNotes : ContentPage
    {

        public RCReadNotes(string DeviceIDRef, string serialnumberRef)
        {
            DeviceID = DeviceIDRef;
            serialnumber = serialnumberRef;

            InitializeComponent();

            addnewnote.Clicked += (sender, e) =>
            {
                Navigation.PushAsync(new RCAddANote(DeviceID, serialnumber));
            };
            // Math.Max keeps only the last four characters: "ABC123456" becomes "3456", and an ID
            // shorter than four is shown whole.
            DeviceInfo.Text = "Device ID: " + DeviceID.Substring(Math.Max(0, DeviceID.Length - 4)) + "  Serial Number: " + serialnumber;
            DeviceInfo.FontAttributes = FontAttributes.Bold;
        }
        string DeviceID = "";
        string serialnumber = "";


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading here, not in the constructor, means notes added on RCAddANote show up
            // after navigating back.
            getNotes();

        }
        public async void getNotes()
        {
			System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
			// Escaping keeps the query string valid, and a null ID is sent as empty.
			var responseString = await httpClient.GetStringAsync("http://notes-api.example/MultipleAPIs.aspx?code=RCGetNotes&SiteID=" + Uri.EscapeDataString(DeviceID ?? ""));
			var getNotesList = JsonConvert.DeserializeObject<List<RCNotesModel>>(responseString).ToList();
			// When the list is empty, only an alert is shown and the list view keeps its earlier
			// items.
			if (getNotesList.Any() == false)
			{
				await DisplayAlert("", "There is no note for this device.", "OK");

			}
			else
			{
				notesListview.ItemsSource = getNotesList;

			}
        }
    }
}

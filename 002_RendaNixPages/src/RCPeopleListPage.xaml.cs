/*
 * This embeddable view lists a client's recipients. The constructor stores the client ID and
 * immediately starts GetRecipientList, which fetches the list and binds it to DestinationList.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCPeopleListPage : ContentView
    {
        HttpClient client = new HttpClient();
        string clientid = "";
        public RCPeopleListPage(string clientidref)
        {
            clientid = clientidref;
            InitializeComponent();

            // This call is not awaited, so the view is returned before the data arrives, and the
            // list fills in later.
            GetRecipientList();
        }

        public async void GetRecipientList()
        {
            try
            {
                var MyData = JsonConvert.DeserializeObject<List<RCRecipientListModel>>(await client.GetStringAsync("http://api.tankalerts.example/MultipleAPIs.aspx?code=RCGetListOfRecipients&ClientID=" + Uri.EscapeDataString(clientid ?? "")));
                DestinationList.ItemsSource = MyData.ToList();
            }
            catch (Exception ex)
            {
                // A ContentView has no DisplayAlert of its own, so the alert is shown through the
                // application's main page.
                await Application.Current.MainPage.DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }
    }
}

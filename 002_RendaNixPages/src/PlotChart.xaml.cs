/*
 * Fetches plot records for one tank id over HTTP when the page is built, parses the JSON array
 * into Data and shows it as the chart's amountSeries items, with an alert if any step throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlotChart : ContentPage
    {
        #region STUFF

        public List<LDPlotModel> Data { get; set; }
        public PlotChart(string tankidref)
        {
            // Must run before GetPlotData, which needs the amountSeries that this call creates from
            // the XAML.
            InitializeComponent();
            Title = "Plot";
            // The call is not awaited, so the page opens with an empty chart that fills once the
            // request finishes.
            GetPlotData(tankidref);
        }

        #endregion

        #region Methods

        public async void GetPlotData(string tankid)
        {
            // Request, parsing and binding share one catch, so network or JSON errors all end in
            // the same alert and Data keeps its previous value.
            try
            {
                HttpClient client = new HttpClient();
                var response = await client.GetStringAsync("http://data.example/multipleAPIs.aspx?code=Plot&tankid=" + tankid);

                // A JSON body of null deserializes to null, and ToList then throws, which also
                // leads to the alert.
                Data = JsonConvert.DeserializeObject<List<LDPlotModel>>(response).ToList();
                amountSeries.ItemsSource = Data;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        #endregion
    }
}

using System;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using Syncfusion.SfDataGrid.XForms;

namespace RendaNix.Pages
{
    /// <summary>
    /// SiteHealthPage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteHealthPage : ContentPage
    {
        HttpClient client = new HttpClient();
        /// <summary>
        ///  Initializes a new instance of the <see cref="RendaNix.Pages.SiteHealthPage"/> class.
        /// </summary>
        /// <param name="siteidRef">Siteid reference.</param>
        public SiteHealthPage(string siteidRef)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates sitehealthGrid. The load is not
            // awaited, so the constructor returns with an empty grid that fills once the response
            // arrives.
            getsitehealthinfo(siteidRef);
        }
        /// <summary>
        ///  get site health information through webservice.
        /// </summary>
        /// <returns>The site health information.</returns>
        /// <param name="siteid">Siteid.</param>
        public async void getsitehealthinfo(string siteid)
        {
            try
            {
                // The site id is appended to the query string exactly as passed in.
                var content = await client.GetStringAsync("http://data.sitemonitor.example/MultipleAPIs.aspx?code=SiteHealth&siteid=" + siteid + "");

                // The JSON must be an array whose item fields match the grid's MappingName values,
                // such as TransmittalID and LastDate.
                var post = JsonConvert.DeserializeObject<ObservableCollection<SiteHealthModel>>(content);
                // The grid receives a List copy, so later changes to post do not reach it.
                var data = post.ToList();
                this.sitehealthGrid.ItemsSource = data;
                // The style is applied only after a successful load.
                this.sitehealthGrid.GridStyle = new CustomStyle();
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        /// <summary>
        ///custom grid style
        /// </summary>
        public class CustomStyle : DataGridStyle
        {
            public CustomStyle() : base()
            {

            }

            /// <summary>
            /// Headers the foreground color.
            /// </summary>
            /// <returns>The header foreground color.</returns>
            public override Color GetHeaderForegroundColor()
            {
                return Color.Black;
            }

            /// <summary>
            /// Alternating rows the background color.
            /// </summary>
            /// <returns>The alternating row background color.</returns>
            public override Color GetAlternatingRowBackgroundColor()
            {
                return Color.FromHex("#ffefea");
            }
        }

    }

}

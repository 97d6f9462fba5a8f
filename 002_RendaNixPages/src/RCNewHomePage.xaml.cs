/*
 * Loads a user's remote contactor devices into a data grid and sends taps on grid cell buttons to
 * detail pages. The constructor wires the help button, runs the first load and sets column
 * headers, and OnAppearing reloads each time the page is shown. GetHomePageInfo reads the stored
 * user name, fetches the client ID, then fetches the grid rows using the time format chosen by
 * RCPreferencePage.is24. The button handlers read IDs from the tapped button's CommandParameter,
 * ClassId and AutomationId and push the matching page.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using Syncfusion.SfDataGrid.XForms;



namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RCNewHomePage : ContentPage
    {
     
        /// <summary>
        /// Passed as alertStatusRef; the value "Active" makes GetHomePageInfo keep only rows whose
        /// Enabled text is "true".
        /// </summary>
        string alertStatus = "Active";
        /// <summary>
        /// One client instance serves both requests of every load.
        /// </summary>
        HttpClient client = new HttpClient();

        ObservableCollection<ContactorHomePageModel> Homepage { get; set; }
        int aaa;


        public RCNewHomePage()
        {
            InitializeComponent();
            HelperBtn.Clicked += (object sender, EventArgs e) =>
            {
                DisplayAlert("Home Page Guide", "When you click on each cell it will take you to a certain page: " +
                "\n*Click the cell under DEVICE NAME will take you to Device Info page. "+
                "You can view and edit your device's basic info. "+
                "You can also set up Report AutoSend and add personal notes for this device." +
                "\n*Click the cell under QUESTION/ALERTS will take you to Alert page. " +
                "You can view and edit the device's basic alert info. " +
                "You can also add recipients to receive alert on scheduled AutoSend time or whenever the device status changes." +
                "\n*Click the cell under ANSWER, LASTDATE&TIME/HISTORY, BATTERY(VOLTS), or BATTERYSTATUS will take you to device history page." +
                "\n*Click the cell under DEVICE or SERIALNUMBER will take you to Device Info page. " +
                "You can view and edit your device's basic info. " +
                "You can also set up Report AutoSend and add personal notes for this device.", 
                "OK"); 
            };
            // When is24 is true the server is asked for "24"; any other value, including false,
            // sends "AMPM".
            if(RCPreferencePage.is24 == true)
            {
                GetHomePageInfo("24",alertStatus);
            }
            else
            {
                GetHomePageInfo("AMPM", alertStatus);
            }
            // The "\n" splits these headers over two lines, and they are centred to match.
            LastDateColumn.HeaderText = "Last Date\n&Time/History";
            BatteryColumn.HeaderText = "Battery\n(Volts)";
            BatteryColumn.HeaderTextAlignment = TextAlignment.Center;
            LastDateColumn.HeaderTextAlignment = TextAlignment.Center;
            deviceNameColumn.HeaderText = "Device Name";
            deviceNameColumn.HeaderTextAlignment = TextAlignment.Center;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs every time the page becomes visible, including after returning from a pushed
            // detail page. On first display this comes after the constructor's own load.
            if (RCPreferencePage.is24 == true)
            {
                GetHomePageInfo("24", alertStatus);
            }
            else
            {
                GetHomePageInfo("AMPM", alertStatus);
            }
        }


        /// <summary>
        /// Makes two requests in sequence, because the second needs the client ID from the first.
        /// If no "userName" is stored, nothing is fetched and the grid keeps its current rows.
        /// </summary>
        public async void GetHomePageInfo(string timeformat,string alertStatusRef)
        {

            if (Application.Current.Properties.ContainsKey("userName"))
            {
                string userName = Application.Current.Properties["userName"].ToString();
           
                var clientIDJson = await client.GetStringAsync("http://monitor.example/GetClientIDAPI.aspx?username=" + Uri.EscapeDataString(userName));
                var clientIDInfos = JsonConvert.DeserializeObject<System.Collections.Generic.List<ClientIDInfo>>(clientIDJson);
                // Only the first returned entry is used. An empty list makes the [0] index throw.
                var clientID = clientIDInfos.ToList()[0].ClientID.ToString();

                var content = await client.GetStringAsync("http://monitor.example/MultipleAPIs.aspx?code=RemoteContactorHomePage&ClientID=" + clientID + "&TimeFormat=" + timeformat);
                var homePageItems = JsonConvert.DeserializeObject<ObservableCollection<ContactorHomePageModel>>(content);
              
                var final = homePageItems.ToList();
                if (alertStatusRef == "Active")
                {
                    // This is an exact string match, so for example "True" or "1" would be
                    // filtered out.
                    final = final.Where(x => x.Enabled == "true").ToList();
                }
               
                // Each load replaces the whole item source and assigns a fresh style instance.
                dataGrid.ItemsSource = final;
                dataGrid.GridStyle = new CustomStyle();

            }
        }


        void Button_Clicked_2(object sender, EventArgs e)
        {
            // The cast requires the sender to be a Button. Any of the three properties being null
            // makes ToString throw.
            var button = (Button)sender;
            var siteID = button.CommandParameter.ToString();
            var siteName = button.AutomationId.ToString();
            // ClassId is trimmed here, but not in the other handlers.
            var btnName = button.ClassId.ToString().Trim();

            this.Navigation.PushAsync(new RemoteContactorAddEditDeletePage(siteID, siteName, btnName));
        }


        void Button_Clicked_3(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var zoneID = button.CommandParameter.ToString();
            var siteName = button.ClassId.ToString();
            var id = button.AutomationId.ToString();
            this.Navigation.PushAsync(new RemoteContactorAlertPage(zoneID, siteName, id));
        }

        /// <summary>
        /// ClassId and AutomationId are read the other way round here compared with
        /// Button_Clicked_2. ClassId is the name and AutomationId is the third argument.
        /// </summary>
        void Button_Clicked_1(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var siteID = button.CommandParameter.ToString();
            var siteName = button.ClassId.ToString();
            var btnName = button.AutomationId.ToString();


            this.Navigation.PushAsync(new RemoteContactorHistoryPage(siteID, siteName, btnName));



        }
        public void DataGrid_QueryRowHeight_1(object sender, QueryRowHeightEventArgs e)
        {
            // Row 0 is the header row, so it keeps its default height. Setting Handled makes the
            // grid use the height the grid computes for the data row.
            if (e.RowIndex > 0)
            {
                e.Height = dataGrid.GetRowHeight(e.RowIndex);
                e.Handled = true;
            }
        }



        /// <summary>
        /// Black header text and AliceBlue alternate rows; other colours come from DataGridStyle.
        /// </summary>
        public class CustomStyle : DataGridStyle
        {
            public override Color GetHeaderForegroundColor()
            {
                return Color.Black;
            }
            public override Color GetAlternatingRowBackgroundColor()
            {
                return Color.AliceBlue;
            }

        }

        /// <summary>
        /// Inside this class, EventHandler&lt;T&gt; refers to this nested delegate and not
        /// System.EventHandler&lt;T&gt;.
        /// </summary>
        public delegate void EventHandler<TEventArgs>(object sender, TEventArgs e);

    }
}

/*
 * Shows a tank's history for a chosen date range. The constructor presets the start date from the
 * shared chart-range setting. The submit button's handler first calls ValidateFields, then
 * requests XML history over HTTP with the stored credentials. It reshapes each record for display
 * and binds the rows to the list, newest first. MyViewModel separately builds OxyPlot axes and a
 * line series from fixed sample values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Net.Http;


namespace RendaNix.Pages
{
    public partial class TankDetailsPage : ContentPage

    {
        /// <summary>
        /// Holds the rows built by the latest request that returned non-empty XML. Each such submit
        /// replaces the list rather than appending to it.
        /// </summary>
        public List<TankHistory> tankHistoryObj;
        public string selectedTankIdInfo;
        public TankDetailsPage(string selectedTankId)

        {
            Title = "Tank History";
            InitializeComponent();
            // The tank id is kept so the click handler, which runs later, can put it into the
            // query.
            selectedTankIdInfo = selectedTankId;
            //update fromdateref based on chart date setting
            if (GraphDateSettings.selectedDateValue == "1 Day")
            {
                fromDateRef.Date = DateTime.Now.AddDays(-1);
            }
            else if (GraphDateSettings.selectedDateValue == "3 Days")
            {
                fromDateRef.Date = DateTime.Now.AddDays(-3);
            }
            else if (GraphDateSettings.selectedDateValue == "7 Days")
            {
                fromDateRef.Date = DateTime.Now.AddDays(-7);
            }
            else if (GraphDateSettings.selectedDateValue == "15 Days")
            {
                fromDateRef.Date = DateTime.Now.AddDays(-15);
            }
            else if (GraphDateSettings.selectedDateValue == "30")
            {
                fromDateRef.Date = DateTime.Now.AddDays(-30);
            }
            else if (GraphDateSettings.selectedDateValue == "60")
            {
                fromDateRef.Date = DateTime.Now.AddDays(-60);
            }
            else if (GraphDateSettings.selectedDateValue == "90")
            {
                fromDateRef.Date = DateTime.Now.AddDays(-90);
            }
            else if (GraphDateSettings.selectedDateValue == "120")
            {
                fromDateRef.Date = DateTime.Now.AddDays(-120);
            }
            else
            {
                // Any other setting is read as a plain day count, so "45" moves the start back 45
                // days. A non-numeric value makes Int32.Parse throw here, inside the constructor.
                fromDateRef.Date = DateTime.Now.AddDays(-Int32.Parse(GraphDateSettings.selectedDateValue));
            }
            
            Title = "Tank History";
            // The header and list stay hidden until a request returns at least one record.
            listViewHeader.IsVisible = false;
            TankHistoryList.IsVisible = false;
            // Each click builds a fresh HttpClient and request from the current date pickers.
            // Nothing happens if the date range fails validation.
            submitRef.Clicked += async (sender, e) =>
            {
                if (ValidateFields() == true)
                {
                    activityIndicatorLayout.IsVisible = true;

                    HttpClient cli = new HttpClient();
                    cli.MaxResponseContentBufferSize = int.MaxValue;

                    var username = "";
                    var password = "";
                    // The credentials stay empty strings unless a userName has been stored. The
                    // password is read under the same key check.
                    if (Application.Current.Properties.ContainsKey("userName"))
                    {
                        username = Application.Current.Properties["userName"].ToString();
                        password = Application.Current.Properties["password"].ToString();
                    }
                    // Month, day and year are joined with hyphens and no zero padding, so month 3
                    // and day 5 give "3-5-" followed by the four-digit year.
                    var fromDateString = fromDateRef.Date.Month.ToString() + "-" + fromDateRef.Date.Day.ToString() + "-" + fromDateRef.Date.Year.ToString();
                    var toDateString = toDateRef.Date.Month.ToString() + "-" + toDateRef.Date.Day.ToString() + "-" + toDateRef.Date.Year.ToString();
                    // Only the username and password are escaped. The tank id and both date
                    // strings go into the query unchanged.
                    Uri myURI = new Uri("http://tankservice.example/TankHistoryApi.aspx?Username="+ Uri.EscapeDataString(username) + "&Password=" + Uri.EscapeDataString(password) + "&TankID=" + selectedTankIdInfo + "&StartingDateTime=" + fromDateString + "&EndingDateTime=" + toDateString);
                    try

                    {
                        HttpResponseMessage response = await cli.GetAsync
                                  (myURI);

                        if (response.IsSuccessStatusCode)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            // The spinner is hidden as soon as the body is read, before parsing,
                            // so a later parse error reaches the catch with the spinner already
                            // hidden.
                            activityIndicatorLayout.IsVisible = false;
                            // An empty or whitespace body is treated as a credentials problem, not
                            // as an empty result.
                            if (!string.IsNullOrWhiteSpace(content))
                            {
                                tankHistoryObj = new List<TankHistory>();

                        XmlSerializer serializer = new XmlSerializer(typeof(TankHistoryRoot));
                        // The XML must match TankHistoryRoot's serializer mapping; otherwise
                        // Deserialize throws and the catch shows the error.
                        TankHistoryRoot tanksData = (TankHistoryRoot)serializer.Deserialize(new StringReader(content));

                        

                                if (tanksData.TankHistory.Count > 0)
                                {
                                    listViewHeader.IsVisible = true;
                                    TankHistoryList.IsVisible = true;
                                    for (int i = 0; i < tanksData.TankHistory.Count; i++)
                                    {
                                        TankHistory tankHistoryData = new TankHistory();
                                        string removeTankKeyData = tanksData.TankHistory[i].TankID;
                                        // The first eight characters of each TankID are dropped
                                        // before display. An id shorter than eight characters
                                        // makes Remove throw.
                                        removeTankKeyData = removeTankKeyData.Remove(0, 8);
                                        tankHistoryData.TankID = removeTankKeyData;
                                        DateTime dtime = DateTime.Parse(tanksData.TankHistory[i].ServerTime);
                                        // The parsed time is reformatted with the current culture
                                        // and split on spaces. Part 0 is the date, part 1 the
                                        // clock time and part 2 the AM/PM designator, which relies
                                        // on a 12-hour culture format.
                                        string[] serverTimeDateSplit = dtime.ToString().Split(' ');
                                        tankHistoryData.ServerTime = serverTimeDateSplit[0];
                                        if (Settings.isTimeStame24)
                                        {
                                            // For 24-hour display, the time and designator are
                                            // re-parsed with the invariant culture, so "2:07:09
                                            // PM" becomes "14:07:09".
                                            string convertedTime24 = DateTime.ParseExact(serverTimeDateSplit[1] + " " + serverTimeDateSplit[2], "h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture).ToString("HH:mm:ss");
                                            tankHistoryData.time = convertedTime24;
                                        }
                                        else {
                                            tankHistoryData.time = serverTimeDateSplit[1] + " " + serverTimeDateSplit[2];
                                        }
                                        tankHistoryData.InchLevel = tanksData.TankHistory[i].InchLevel;
                                        tankHistoryData.Amount = tanksData.TankHistory[i].Amount;
                                        // This is a string comparison, so only the exact text
                                        // "33536.0" is replaced; "33536" would pass through
                                        // unchanged.
                                        if (tankHistoryData.Amount == "33536.0")
                                        {
                                            tankHistoryData.Amount = "Error";
                                        }
                                        if (tankHistoryData.InchLevel.ToString() == "33536.0")
                                        {
                                            tankHistoryData.InchLevel = "Error";

                                        }
                                        tankHistoryObj.Add(tankHistoryData);
                                    }
                                    // LINQ ordering is stable, so sorting by time and then by date
                                    // groups the rows by date, newest first, with each date's rows
                                    // still ordered newest time first. Parsing a time-only string
                                    // yields today's date with that time, which is enough to order
                                    // rows within a day.
                                    TankHistoryList.ItemsSource = (tankHistoryObj.OrderByDescending(x => DateTime.Parse(x.time))).OrderByDescending(x => DateTime.Parse(x.ServerTime));
                                }
                                else {
                                    await DisplayAlert("OOPS", "No data found", "OK");
                                }
                                
                            }
                            else {
                                activityIndicatorLayout.IsVisible = false;
                                await DisplayAlert("OOPS", "Please Check Credentials", "OK");
                            }

                        }
                        else
                        {
                            activityIndicatorLayout.IsVisible = false;
                            await DisplayAlert("OOPS", "No data found", "OK");
                        }
                    }
                    catch (Exception f)
                    {
                        activityIndicatorLayout.IsVisible = false;
                        // The alert shows the whole exception text, including its stack trace.
                        await DisplayAlert("OOPS", f.ToString(), "OK");
                    }
                }
            };
        }
        /// <summary>
        /// Returns false and shows an alert when the start date is after the end date; equal dates
        /// pass. The alert is not awaited, so the result returns while the alert is still open.
        /// </summary>
        public bool ValidateFields()
        {
            var validate = true;
            if (fromDateRef.Date > toDateRef.Date)
            {
                DisplayAlert("OOPS", "From date is less than to date", "OK");
                validate = false;
            }

            return validate;
        }


    }

    /// <summary>
    /// Builds OxyPlot chart parts: a bottom category axis with fixed day labels, a left linear
    /// axis, and a line series with seven fixed points drawn as white-edged circle markers of size
    /// 4.
    /// </summary>
    public class MyViewModel
    {
        public LDPlotModel Model { get; set; }

        public MyViewModel()
        {
            // Axes
            var catAxis = new OxyPlot.Axes.CategoryAxis();
            catAxis.Position = OxyPlot.Axes.AxisPosition.Bottom;
            catAxis.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            catAxis.MinorGridlineStyle = OxyPlot.LineStyle.Dot;
            // A category axis places labels by index, so these four take positions 0 through 3 in
            // the order they are added.
            catAxis.Labels.Add("Mon, 4/24");
            catAxis.Labels.Add("Tue, 4/25");
            catAxis.Labels.Add("Wed, 4/26");
            catAxis.Labels.Add("Thu, 4/27");

            var valueAxis = new OxyPlot.Axes.LinearAxis();
            valueAxis.Position = OxyPlot.Axes.AxisPosition.Left;
            valueAxis.MajorGridlineStyle = OxyPlot.LineStyle.Dot;
            catAxis.MinorGridlineStyle = OxyPlot.LineStyle.Dot;

            // Create model
            this.Model = new LDPlotModel();

            // Add a series
            var linesSeries = new OxyPlot.Series.LineSeries
            {
                MarkerType = OxyPlot.MarkerType.Circle,
                MarkerSize = 4,
                MarkerStroke = OxyPlot.OxyColors.White
            };
            // Points are given as (x, y) pairs, with x rising from 0 to 8.9 in the order they are
            // added.
            linesSeries.Points.Add(new OxyPlot.DataPoint(0, 6));
            linesSeries.Points.Add(new OxyPlot.DataPoint(1.4, 2.1));
            linesSeries.Points.Add(new OxyPlot.DataPoint(2.0, 4.2));
            linesSeries.Points.Add(new OxyPlot.DataPoint(3.3, 2.3));
            linesSeries.Points.Add(new OxyPlot.DataPoint(4.7, 7.4));
            linesSeries.Points.Add(new OxyPlot.DataPoint(6.0, 6.2));
            linesSeries.Points.Add(new OxyPlot.DataPoint(8.9, 8.9));
        }
    }

}

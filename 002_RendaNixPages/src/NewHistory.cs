/*
 * Turns raw TankHistory records into chart items. ViewModel sorts them by ServerTime, converts
 * each time to UTC and shifts it back six hours. It then formats a display time in 12- or 24-hour
 * form per Settings.isTimeStame24 and leaves out readings with one specific inch value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace RendaNix.Pages
{
    public class NewTankHistory
    {
        public string ServerTime { get; set; }
        public double InchLevel { get; set; }
        public string Time { get; set; }
        public double Amount { get; set; }

        public NewTankHistory(string serverTime, double inchLevel, string convertedTime, double amount)
        {
            ServerTime = serverTime;
            Amount = amount;
            InchLevel = inchLevel;
            Time = convertedTime;
        }
    }

    public class ViewModel
    {
        public List<NewTankHistory> newData { get; set; }

        public ViewModel(List<TankHistory> Data)
        {
            newData = new List<NewTankHistory>();

            // Sorts the ServerTime text rather than parsed times, so the order is chronological
            // only when the strings sort that way.
            var ordered = Data.OrderBy(x => x.ServerTime).ToList();

            for (int i = 0; i < ordered.Count; i++)
            {
                DateTime timeConverted = DateTimeOffset.Parse(ordered[i].ServerTime).UtcDateTime;
                timeConverted = timeConverted.AddHours(-6);
                // Relies on the current culture printing a date, a time and an AM/PM marker
                // separated by spaces, e.g. time "2:07:09" and marker "PM" at indexes 1 and 2.
                var splited = timeConverted.ToString().Split(' ');
                var arg = "";

                if (Settings.isTimeStame24)
                {
                    // Rebuilds the 12-hour parts and reformats them, e.g. "2:07:09 PM" becomes
                    // "14:07:09".
                    var time24 = DateTime.ParseExact(splited[1] + " " + splited[2], "h:mm:ss tt", CultureInfo.InvariantCulture).ToString("HH:mm:ss");
                    arg = splited[0] + " " + time24;
                }
                else
                    arg = splited[0] + " " + splited[1] + " " + splited[2];
                var tnk = new NewTankHistory(ordered[i].ServerTime, Convert.ToDouble(ordered[i].InchLevel), arg, Convert.ToDouble(ordered[i].Amount));

                // Compares the printed double against a fixed text value and leaves matching
                // readings out of newData.
                if (tnk.InchLevel.ToString() != "33536")
                {
                    newData.Add(tnk);
                }
            }
        }
    }

}

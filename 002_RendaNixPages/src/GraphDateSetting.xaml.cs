/*
 * Lets the user choose a graph date range from a picker, or type a custom number of days, and
 * keeps the choice in static fields so it outlives the page instance. The stored choice is shown
 * again as the picker title when the page is next opened.
 */
using System;

using Xamarin.Forms;

namespace RendaNix.Pages
{
    public partial class GraphDateSettings : ContentPage
    {
        void Handle_Save(object sender, EventArgs e)
        {
            // The title takes the entry text before any check, so it changes even when an empty
            // custom entry is rejected below.
            DateChangeRef.Title = CustomDayRef.Text;
            if ((string)DateChangeRef.SelectedItem == "Custom Days")
            {
                if (string.IsNullOrEmpty(CustomDayRef.Text))
                {
                    DisplayAlert("", "Please enter days", "OK");
                    return;
                }
                selectedDateValue = CustomDayRef.Text;
            }
            else
            {
                CustomDayStack.IsVisible = false;
            }
          
        }

        public static bool oneday = false;
        public static bool threedays = false;
        public static bool sevendays = false;
        public static bool fifteendays = false;
        public static bool onemonthday = false;
        public static bool defaultmonth = true;
        /// <summary>
        /// Starts at "60" and is the picker title on first open.
        /// </summary>
        public static String selectedDateValue = "60";
        public GraphDateSettings()
		{
			InitializeComponent();

            DateChangeRef.SelectedIndexChanged += (sender, e) =>
            {
                Picker picker = (Picker)sender;
                // Picking "Custom Days" only reveals the entry, and Handle_Save stores its value
                // later.
                if (picker.Items[picker.SelectedIndex] == "Custom Days")
                {
                    CustomDayStack.IsVisible = true;
                }
                else selectedDateValue = picker.Items[picker.SelectedIndex];
            };
            Title = "Graph/Date Settings";
            DateChangeRef.Title = selectedDateValue;
        }
    }
}

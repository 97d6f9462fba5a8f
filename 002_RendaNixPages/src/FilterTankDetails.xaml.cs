/*
 * Shows tank search results either as a ListView or as a DataGrid, chosen by
 * Search.ListViewEnabled. The constructor first derives a short TempTankId for each tank, then
 * hooks a Mapping button that opens a map page with the whole list, and sets up tap handlers on a
 * popup. In list mode, selecting a row stores it in selectedTankInfo and shows the popup, whose
 * detail and history rows then navigate with that stored tank. In grid mode, selecting a row goes
 * straight to a tabbed page. Each handler clears the selection after a pick, so the same row can
 * be chosen again.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Series;

using System.Collections.Generic;



namespace RendaNix.Pages
{
    public partial class FilterTankDetails : ContentPage
    {
        public FilteredTanks selectedTankInfo;
        public FilterTankDetails(List<FilteredTanks> filterTankDetails)
        {
            InitializeComponent();
            for (int i = 0; i < filterTankDetails.Count; i++)
            {
                var filterzone = filterTankDetails[i];

                // Keeps the last two characters, e.g. "TK1042" gives "42"; a TankID shorter than
                // two characters makes Substring throw.
                filterzone.TempTankId = filterzone.TankID.Substring(filterzone.TankID.Length - 2);
                filterTankDetails[i] = filterzone;

                NavigationPage.SetBackButtonTitle(this, "Back");

            }
            Title = "Search Results";



            Mapping.Clicked += (sender, e) =>
            {
                Navigation.PushAsync(new FilteredMapping(filterTankDetails));
            };

            var tankDetailsCommand = new TapGestureRecognizer();
            tankDetailsCommand.Tapped += (s, e) =>
            {
                popUpScrren.IsVisible = false;
                // selectedTankInfo is set only by a list selection, so it is null if the popup is
                // tapped before any row was picked.
                if (selectedTankInfo != null)
                {
                    Navigation.PushAsync(new RendaNixTankDetails(selectedTankInfo.TankID));
                }
            };
            tankDetailsRef.GestureRecognizers.Add(tankDetailsCommand);
            tankDetailsCommand.NumberOfTapsRequired = 1;

            var tankHistoryCommand = new TapGestureRecognizer();
            tankHistoryCommand.Tapped += (s, e) =>
            {
                popUpScrren.IsVisible = false;
                if (selectedTankInfo != null)
                {
                    Navigation.PushAsync(new TankDetailsPage (selectedTankInfo.TankID));
                }
            };
            tankHistoryRef.GestureRecognizers.Add(tankHistoryCommand);
            tankHistoryCommand.NumberOfTapsRequired = 1;

            var lineGraphCommand = new TapGestureRecognizer();
            lineGraphCommand.Tapped += (s, e) =>
            {
                popUpScrren.IsVisible = false;
            };
            lineGraphRef.GestureRecognizers.Add(lineGraphCommand);
            lineGraphCommand.NumberOfTapsRequired = 1;

            var popUpScrrenCommand = new TapGestureRecognizer();
            popUpScrrenCommand.Tapped += (s, e) =>
            {
                popUpScrren.IsVisible = false;
            };
            popUpScrren.GestureRecognizers.Add(popUpScrrenCommand);
            popUpScrrenCommand.NumberOfTapsRequired = 1;

            if (Search.ListViewEnabled)
            {

                filterListView.ItemsSource = filterTankDetails;
                filterListView.ItemSelected += (sender, e) =>
                {
                    // Clearing SelectedItem below raises ItemSelected again with a null item; this
                    // early return absorbs that second call.
                    if (((ListView)sender).SelectedItem == null)
                        return;
                    else
                    {
                        // Stored before the selection is cleared, so the popup's tap handlers can
                        // still reach the chosen tank.
                        selectedTankInfo = (e.SelectedItem as FilteredTanks);
                        ((ListView)sender).SelectedItem = null;

                        popUpScrren.IsVisible = true;
                    }
                };
                // Only one of the two views is shown; the other one is hidden.
                DataGrid003.IsVisible = false;
            }
            else
            {
                


                DataGrid003.ItemsSource = filterTankDetails;
                DataGrid003.ItemSelected += (sender, e) =>
                {
                    if (((Xamarin.Forms.DataGrid.DataGrid)sender).SelectedItem == null) return;
                    else
                    {
                        selectedTankInfo = (e.SelectedItem as FilteredTanks);
                        ((Xamarin.Forms.DataGrid.DataGrid)sender).SelectedItem = null;

                        // Grid mode skips the popup and opens the tabbed page with the tank ID and
                        // product name.
                        Navigation.PushAsync(new TabbedHomePage(selectedTankInfo.TankID, selectedTankInfo.ProductName));
                    }
                };

                // The list view stays hidden when the grid is in use.
                filterListView.IsVisible = false;
            }

        }
    }

}

/*
 * Lists a user's tank wildcard permissions and lets the operator add or remove them. OnAppearing
 * reloads the list each time the page shows, so a permission saved on AddNewTankAccess appears on
 * return. Tapping a row asks whether to delete that wildcard. A successful delete pops this page
 * instead of refreshing it.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using RendaNix.CustomRender;
namespace RendaNix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserTankAccess : ContentPage
    {   
        /// <summary>
        /// The user name taken from the constructor and used for both the load and the delete
        /// requests.
        /// </summary>
        string userNameGlobal;
        public UserTankAccess(UserList selectedUser)
        {
            InitializeComponent();
            userNameGlobal = selectedUser.UserName;
            gridRef.BindingContext = selectedUser;

            addAccessRef.Clicked += (sender, e) =>
            {
                Navigation.PushAsync(new Pages.AddNewTankAccess(selectedUser));
            };

            TWCardRef.ItemSelected += (sender, e) =>
            {
                // ItemSelected also fires with a null item when the selection is cleared; that
                // case is ignored.
                if (((ListView)sender).SelectedItem == null)
                    return;

                // The "as" cast yields null for an item that is not a TankWildCardModel.
                var TankWildCard = (e.SelectedItem as TankWildCardModel).TankWildCard;

                DeleteNotiButton(TankWildCard);

            };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetTankWildCard(userNameGlobal);
        }

        public async void DeleteNotiButton(string tankWildCard)
        {
            try
            {
                var Confirm = await DisplayAlert("Notification", "Do you want to delete this access permission?", "Yes", "Cancel");
                if (Confirm)
                {
                    HttpClient deleteClient = new HttpClient();

                    await deleteClient.GetStringAsync("http://portal.example/DeleteTWCardAPI.aspx?username=" + Uri.EscapeDataString(userNameGlobal) + "&tankwildcard=" + Uri.EscapeDataString(tankWildCard));

                    await DisplayAlert("Notification", "This permission is successfully deleted", "Ok");
                    // After deleting, the page returns to the previous page instead of reloading
                    // the list.
                    await Navigation.PopAsync();
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Warning", "Failed to delete this permission. Please try again.", "OK");
            }
        }

        public async void GetTankWildCard(String userName)
        {
            try
            {
                // activity indicator 
                activityIndicatorLayout.IsVisible = true;

                var client = new HttpClient();

                var response = await client.GetStringAsync("http://portal.example/GetTWCardAPI.aspx?username="+Uri.EscapeDataString(userName));
                List<TankWildCardModel> tankWildCards = JsonConvert.DeserializeObject<List<TankWildCardModel>>(response).ToList();
                // With no permissions, only a reminder is shown and ItemsSource is left as it was.
                if(!tankWildCards.Any())
                {
                    await DisplayAlert("REMINDER", "This user has no access permission. Please assign.", "OK");
                }
                else
                {
                    TWCardRef.ItemsSource = tankWildCards;
                }
                // The indicator is hidden on both the empty and non-empty paths.
                activityIndicatorLayout.IsVisible = false;
            }
            catch (Exception)
            {
                activityIndicatorLayout.IsVisible = false;
                await DisplayAlert("Warning", "Something went wrong. Please try again.", "OK");
            }
        }
    }

}

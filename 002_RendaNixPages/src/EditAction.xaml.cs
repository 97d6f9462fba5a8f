/*
 * Lets the user set an action's enabled flag from the picker and save it with one HTTP GET to the
 * action edit endpoint. The constructor stores the action ID and preselects the incoming value.
 * The save handler reads the picker and sends ActionID and Enabled as escaped query values. It
 * returns to the previous page only on a success status.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;

namespace RendaNix.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditAction : ContentPage
	{
        string actionid = "";
        string enabled = "";

        /// <summary>
        /// enabledref must match one of the picker's item texts to appear selected; otherwise the
        /// picker stays unselected and Save asks for a choice.
        /// </summary>
        public EditAction (String actionidref, string enabledref)
		{
            actionid = actionidref;
            InitializeComponent();
            this.Title = "Edit Action";

            //assign the value returned from last page to the picker
            enabledPicker.SelectedItem = enabledref;
		}

        #region Submit Button
        public async void ActionSaveButton(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is picked, which maps to an empty string and shows
            // the warning instead of sending a request.
            string enabledvalue = enabledPicker.SelectedIndex == -1 ? "" : enabledPicker.Items[enabledPicker.SelectedIndex];
            if (string.IsNullOrEmpty(enabledvalue))
            {
                await DisplayAlert("Warning", "Please select True or False before click Save button.", "OK");
            }
            else
            {
                var actionEditAPI = new HttpClient();
                try
                {
                    HttpResponseMessage response = await actionEditAPI.GetAsync("http://devices.example/ActionEditAPI.aspx?ActionID="
                        + Uri.EscapeDataString(actionid ?? "") + "&Enabled=" + Uri.EscapeDataString(enabledvalue));

                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Your change is successfully saved. ActionID is " + actionid, "OK");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Notification", "Error occured! Please try again!", "OK");
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert("Notification", "Error occured! Please try again!", "OK");
                }
            }
            
        }
        #endregion

        public async void ActionEditCancelButton(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}

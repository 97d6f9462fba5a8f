/*
 * Loads one recipient's details into an edit form and sends the edited values back through the
 * same query-string API. The constructor picks the text/email or voice form from actionType, shows
 * that panel, hides the other, and starts the matching loader. The loaders are async void, so they
 * finish after the constructor returns and fill the entries whenever the response arrives. Saving
 * reads the same actionType to choose which entries to send, and both save and cancel leave by
 * popping the navigation stack. One HttpClient field is shared by the loaders and the save
 * handler.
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
    public partial class RCEditDestination : ContentPage
    {
        /// <summary>
        /// Identifier of the recipient being edited; it goes into every request this page makes.
        /// </summary>
        string ActionEmailID = "";
        /// <summary>
        /// Only the exact value "textemail" selects the text/email form; any other value, such as
        /// "voice", selects the voice form, both here and when saving.
        /// </summary>
        string actionType = "";
        HttpClient client = new HttpClient();

        public RCEditDestination(string ActionEmailIDRef,string actionTypeRef)
        {
            ActionEmailID = ActionEmailIDRef;
            actionType = actionTypeRef;

            // Must run before the visibility changes below, because it creates the two panels and
            // the entries they refer to.
            InitializeComponent();
            Title = "Edit Recipient Info";

            if (actionType == "textemail")
            {
                textemailEDIT.IsVisible = true;
                voiceEDIT.IsVisible = false;
                getDestinationInfoForEdit();
            }
            else
            {
                textemailEDIT.IsVisible = false;
                voiceEDIT.IsVisible = true;
                getDestinationInfoForEditVoice();
            }
            
        }
        

        public async void getDestinationInfoForEdit()
        {
            try
            {
                var content = await client.GetStringAsync("http://api.example/MultipleAPIs.aspx?code=RCGetDestinationInfoForEdit&ActionEmailID=" + ActionEmailID + "&actiontype=textemail");
                List<RCDestinationInfoModel> destinationInfo = JsonConvert.DeserializeObject<List<RCDestinationInfoModel>>(content);

                // If the returned list is empty, FirstOrDefault yields null and TrimEnd throws, so
                // the method ends in the catch alert with the entries left blank.
                nameEntry.Text = destinationInfo.Select(x => x.DisplayName).FirstOrDefault().TrimEnd().TrimEnd();
                cellEntry.Text = destinationInfo.Select(x => x.Cell).FirstOrDefault().TrimEnd().TrimEnd();
                // The carrier is shown with a leading "@" so that saving can join cell and carrier
                // text directly; for cell "123" and carrier "x" the saved Address becomes "123@x".
                carrierEntry.Text = "@" + destinationInfo.Select(x => x.Carrier).FirstOrDefault();
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }

        public async void getDestinationInfoForEditVoice()
        {
            try
            {
                var content = await client.GetStringAsync("http://api.example/MultipleAPIs.aspx?code=RCGetDestinationInfoForEdit&ActionEmailID=" + ActionEmailID + "&actiontype=voice");
                List<RCDestinationInfoModel> destinationInfo = JsonConvert.DeserializeObject<List<RCDestinationInfoModel>>(content);

                nameEntryVoice.Text = destinationInfo.Select(x => x.DisplayName).FirstOrDefault().TrimEnd().TrimEnd();
                cellEntryVoice.Text = destinationInfo.Select(x => x.Cell).FirstOrDefault().TrimEnd().TrimEnd();
            }
            catch (Exception ex)
            {
                await DisplayAlert("OOPS", "Something went wrong. Please try again.", "OK");
            }
        }



        async void saveBtn_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (actionType == "textemail")
                {
                    // The Address is the trimmed cell text followed by the trimmed carrier text,
                    // which already carries the "@" added while loading.
                    var result = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCSaveChangeDestination&ActionEmailID=" + ActionEmailID + "&Name=" + Uri.EscapeDataString(nameEntry.Text.TrimEnd().TrimEnd()) + "&Address=" + Uri.EscapeDataString(cellEntry.Text.TrimEnd().TrimEnd() + carrierEntry.Text.TrimEnd().TrimEnd()) + "&actiontype=textemail"); 
                    if (result.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Change for this destination is sucessfully saved.", "OK");
                        // The page pops only after the success alert is dismissed; on a
                        // non-success status it stays open so the user can try again.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to save change. Please try again.", "OK");
                    }
                }
                else
                {
                    var result = await client.GetAsync("http://api.example/MultipleAPIs.aspx?code=RCSaveChangeDestination&ActionEmailID=" + ActionEmailID + "&Name=" + Uri.EscapeDataString(nameEntryVoice.Text.TrimEnd().TrimEnd()) + "&Address=" + Uri.EscapeDataString(cellEntryVoice.Text.TrimEnd().TrimEnd()) + "&actiontype=voice");
                    if (result.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Notification", "Change for this destination is sucessfully saved.", "OK");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Warning", "Failed to save change. Please try again.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Also reached when an entry's Text is null, because TrimEnd is then called on
                // null.
                await DisplayAlert("OOPS", "Failed to save change. Please try again.", "OK");
            }
        }


        async void cancelBtn_Clicked(object sender, EventArgs e)
        {


            // Discards any edits by leaving without sending a request.
            await Navigation.PopAsync();
          
        }



    }
}

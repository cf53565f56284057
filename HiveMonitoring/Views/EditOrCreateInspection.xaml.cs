/*
 * Edits an existing hive inspection, or creates one when no inspection is passed, and binds the
 * page to the DTO. A new inspection starts with the current date, and create mode removes the
 * delete button. Save does no checks of its own: it POSTs under the hive id or PUTs under the
 * inspection id, then refreshes ApiaryManager and closes the page. Delete asks for confirmation
 * first. A failed request is logged to the console and shown as a generic error, and the page
 * stays open.
 */
using System;
using System.Collections.Generic;
using HiveMonitoring.Extensions;
using HiveMonitoring.Managers;
using HiveServer.Client;
using HiveServer.Client.Dtos;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOrCreateInspection : ContentPage
    {
        private readonly ServerClient _client = ServerClientManager.Instance.Client;
        private readonly bool _creating;
        /// <summary>
        /// Appears only in the POST route, which puts a new inspection under this hive.
        /// </summary>
        private readonly long _hiveId;

        private readonly InspectionDto _inspection;

        public EditOrCreateInspection(InspectionDto inspection, long hiveId)
        {
            InitializeComponent();

            // A null inspection is the create-mode signal, used for the title, the delete button
            // and the POST or PUT choice.
            _creating = inspection == null;
            
            TitleLabel.Text = _creating ? "lblCreateInspection".Translate() : "lblEditInspection".Translate();

            // hide delete button when creating
            if (_creating) ToolbarGrid.Children.Remove(BtnDelete);

            // Only Date is preset for a new inspection, and other fields keep their DTO defaults.
            _inspection = inspection ?? new InspectionDto
            {
                Date = DateTime.Now
            };

            _hiveId = hiveId;

            BindingContext = _inspection;
        }

        /// <summary>
        /// No field is checked before the request, so a rejected DTO surfaces only through the
        /// catch below.
        /// </summary>
        private async void SaveClicked(object sender, EventArgs e)
        {
            // DTO is valid
            try
            {
                // update - POST or PUT based on Id of the Entity
                if (_creating)
                    await _client.PostAsync($"/api/inspection/{_hiveId}", _inspection);
                else
                    await _client.PutAsync($"/api/inspection/{_inspection.Id}", _inspection);

                // Runs only after a successful request, so the manager reloads and then the page
                // is popped.
                ApiaryManager.Instance.RefreshCommand.Execute(null);

                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during POST\\PUT in {GetType()}: {ex}");
                await DisplayAlert("lblError".Translate(), "msgError".Translate(), "OK");
            }
        }

        private async void DeleteClicked(object sender, EventArgs e)
        {
            // are you sure dialog
            var result = await DisplayAlert("lblDeleteInspection".Translate(), "msgSure".Translate(), "btnYes".Translate(), "btnNo".Translate());
            // If the user declines, no request is made.
            if (!result) return;

            try
            {
                // Deletes by the inspection's own Id, and only edit mode has the button for it.
                await _client.DeleteAsync($"/api/inspection/{_inspection.Id}");
                
                ApiaryManager.Instance.RefreshCommand.Execute(null);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during DELETE in {GetType()}: {ex}");
                await DisplayAlert("lblError".Translate(), "msgError".Translate(), "OK");
            }
        }
    }
}

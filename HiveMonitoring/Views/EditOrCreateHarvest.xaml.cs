/*
 * Edits an existing honey harvest of a hive, or creates one when no harvest is passed, and binds
 * the page to the DTO. A new harvest gets the current date, and the delete button is removed in
 * create mode. Save sends the DTO as it is, with no validation: a POST under the hive id or a PUT
 * under the harvest id. After success it refreshes ApiaryManager and closes the page. Delete asks
 * for confirmation. Errors are logged to the console and shown as a generic alert.
 */
using System;
using HiveMonitoring.Extensions;
using HiveMonitoring.Managers;
using HiveServer.Client;
using HiveServer.Client.Dtos;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOrCreateHarvest : ContentPage
    {
        private readonly ServerClient _client = ServerClientManager.Instance.Client;
        private readonly bool _creating;
        /// <summary>
        /// Used only in the POST route, to attach a new harvest to its hive.
        /// </summary>
        private readonly long _hiveId;

        private readonly HoneyHarvestDto _harvest;

        public EditOrCreateHarvest(HoneyHarvestDto harvest, long hiveId)
        {
            InitializeComponent();

            // A null harvest selects create mode for the title, the delete button and the choice
            // between POST and PUT.
            _creating = harvest == null;
            
            TitleLabel.Text = _creating ? "lblCreateHarvest".Translate() : "lblEditHarvest".Translate();

            // hide delete button when creating
            if (_creating) ToolbarGrid.Children.Remove(BtnDelete);

            // Only Date is preset for a new harvest, and every other field keeps its default until
            // the bindings set it.
            _harvest = harvest ?? new HoneyHarvestDto
            {
                Date = DateTime.Now,
            };

            _hiveId = hiveId;

            BindingContext = _harvest;
        }

        /// <summary>
        /// Nothing is checked before sending, so any field check happens on the server and shows up
        /// here only as a caught exception.
        /// </summary>
        private async void SaveClicked(object sender, EventArgs e)
        {
            // DTO is valid
            try
            {
                // update - POST or PUT based on Id of the Entity
                if (_creating)
                    await _client.PostAsync($"/api/honey-harvest/{_hiveId}", _harvest);
                else
                    await _client.PutAsync($"/api/honey-harvest/{_harvest.Id}", _harvest);

                // The refresh and the pop happen only after the request succeeds, so after an
                // error the page stays open with its edits.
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
            var result = await DisplayAlert("lblDeleteHarvest".Translate(), "msgSure".Translate(), "btnYes".Translate(), "btnNo".Translate());
            // Declining the dialog cancels the delete without any request.
            if (!result) return;

            try
            {
                // Deletes by the harvest's own Id, and only edit mode has the button for it.
                await _client.DeleteAsync($"/api/honey-harvest/{_harvest.Id}");
                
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

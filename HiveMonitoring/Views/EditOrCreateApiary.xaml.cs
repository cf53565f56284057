/*
 * Edits an existing apiary, or creates one when no view model is passed, with the view model as
 * BindingContext. Create mode wraps a new ApiaryDto and removes the delete button. The name is
 * read through ApiaryName, while ids and request bodies come from the wrapped ApiaryDto. Save
 * rejects a blank or duplicate name, then POSTs or PUTs, refreshes ApiaryManager and closes the
 * page. While the location picker is open, Save and Delete are disabled, and its Closed event
 * enables them again.
 */
using System;
using HiveMonitoring.Extensions;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOrCreateApiary : ContentPage
    {
        private readonly bool _creating;
        /// <summary>
        /// A view model rather than a bare DTO, so name-based checks use ApiaryName, and server
        /// calls send ApiaryDto.
        /// </summary>
        private readonly ApiaryViewModel _apiary;

        public EditOrCreateApiary(ApiaryViewModel apiary)
        {
            InitializeComponent();
            
            // A null view model means create mode, which sets the title, removes the delete button
            // and makes Save POST instead of PUT.
            _creating = apiary == null;

            TitleLabel.Text = _creating ? "lblCreateApiary".Translate() : "lblEditApiary".Translate();

            // hide delete button when creating
            if (_creating) ToolbarGrid.Children.Remove(BtnDelete);

            // If creating new entity, use new Dto instance, otherwise use existing one
            _apiary = apiary ?? new ApiaryViewModel(new HiveServer.Client.Dtos.ApiaryDto());
            
            BindingContext = _apiary;
        }

        private async void PickLocationClicked(object sender, EventArgs e)
        {
            // Both buttons stay disabled until LocationPicker_OnClosed runs, so the apiary cannot
            // be saved or deleted while a location is being picked.
            BtnDelete.IsEnabled = false;
            BtnSave.IsEnabled = false;
            // The picker is given the apiary's current name.
            await LocationPicker.Activate(_apiary.ApiaryName);
        }

        private async void SaveClicked(object sender, EventArgs e)
        {
            if(string.IsNullOrWhiteSpace(_apiary.ApiaryName))
            {
                // validation error dialog
                await DisplayAlert("lblWarning".Translate(), string.Format("msgFillOut".Translate(), "lblName".Translate()), "OK");
                // A blank name stops the save before the uniqueness check and before any request.
                return;
            }

            // now check uniqueness of the name
            if (ApiaryManager.Instance.ExistsApiaryWithName(_apiary.ApiaryName, _apiary.ApiaryDto.Id))
            {
                await DisplayAlert("lblWarning".Translate(), string.Format("msgIsUnique".Translate(), "lblName".Translate()), "OK");
                return;
            }

            // DTO is valid
            try
            {
                // A new apiary is posted to the collection route with no id, and an existing one
                // is put to a route with its DTO Id.
                if(_creating)
                    await ServerClientManager.Instance.Client.PostAsync($"/api/apiary/", _apiary.ApiaryDto);
                else
                    await ServerClientManager.Instance.Client.PutAsync($"/api/apiary/{_apiary.ApiaryDto.Id}", _apiary.ApiaryDto);

                // The manager is refreshed only after the server call succeeds, and then the page
                // closes.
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
            var result = await DisplayAlert("lblDeleteApiary".Translate(), "msgSure".Translate(), "btnYes".Translate(), "btnNo".Translate());
            // If the user declines, nothing is sent and the page stays open.
            if (!result) return;

            try
            {
                // The delete uses the wrapped DTO's Id, and the button for it exists only in edit
                // mode.
                await ServerClientManager.Instance.Client.DeleteAsync($"/api/apiary/{_apiary.ApiaryDto.Id}");
                
                ApiaryManager.Instance.RefreshCommand.Execute(null);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during DELETE in {GetType()}: {ex}");
                await DisplayAlert("lblError".Translate(), "msgError".Translate(), "OK");
            }
        }

        private void LocationPicker_OnClosed(object sender, EventArgs e)
        {
            // Turns the buttons back on that PickLocationClicked disabled.
            BtnDelete.IsEnabled = true;
            BtnSave.IsEnabled = true;
        }
    }
}

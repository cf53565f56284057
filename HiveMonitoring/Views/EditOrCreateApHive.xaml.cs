/*
 * Edits an existing apiary hive, or creates one when no hive is passed, and sends the result to
 * the server. In create mode the delete button is removed and a fresh DTO gets the current date as
 * queen date of birth and a generated unique id. Save checks that the name is not blank and is
 * unique according to ApiaryManager. It then POSTs under the apiary id or PUTs under the hive id,
 * refreshes the manager and closes the page. Delete asks for confirmation first. A failed request
 * is logged to the console and shown as a generic error, and the page stays open.
 */
using System;
using System.Collections.Generic;
using HiveMonitoring.Extensions;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using HiveServer.Client;
using HiveServer.Client.Dtos;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOrCreateApHive : ContentPage
    {
        /// <summary>
        /// The client is taken from the singleton manager once, when the page is constructed.
        /// </summary>
        private readonly ServerClient _client = ServerClientManager.Instance.Client;
        private readonly bool _creating;
        /// <summary>
        /// Used only in the POST route, because a new hive is created under its apiary.
        /// </summary>
        private readonly long _apiaryId;

        private readonly ApHiveDto _hive;

        public EditOrCreateApHive(ApHiveDto hive, long apiaryId)
        {
            InitializeComponent();

            // A null hive is the only signal for create mode, and it controls the title, the
            // delete button, the defaults and whether Save uses POST or PUT.
            _creating = hive == null;

            TitleLabel.Text = _creating ? "lblCreateHive".Translate() : "lblEditHive".Translate();

            // hide delete button when creating
            if (_creating) ToolbarGrid.Children.Remove(BtnDelete);

            _apiaryId = apiaryId;
            
            _hive = hive ?? new ApHiveDto
            {
                QueenDob = DateTime.Now,
                UniqueId = StringExtensions.CreateUniqueId()
            };

            // The bindings edit the caller's own DTO instance, not a copy, whenever one was passed
            // in.
            BindingContext = _hive;
        }

        private async void SaveClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_hive.Name))
            {
                // validation error dialog
                await DisplayAlert("lblWarning".Translate(), string.Format("msgFillOut".Translate(), "lblHiveName".Translate()), "OK");
                // Blank or whitespace-only names stop here, before the uniqueness check or any
                // server call.
                return;
            }

            // now check uniqueness of the name
            if (ApiaryManager.Instance.ExistsHiveWithName(_hive.Name, _hive.Id))
            {
                await DisplayAlert("lblWarning".Translate(), string.Format("msgIsUnique".Translate(), "lblHiveName".Translate()), "OK");
                return;
            }

            // DTO is valid
            try
            {
                // update - POST or PUT based on Id of the Entity
                if (_creating)
                    await _client.PostAsync($"/api/apiary-hive/{_apiaryId}", _hive);
                else
                    await _client.PutAsync($"/api/apiary-hive/{_hive.Id}", _hive);

                // Runs only after the request succeeds, so the manager's data is reloaded with the
                // change before the page closes.
                ApiaryManager.Instance.RefreshCommand.Execute(null);

                // The page is popped only on success, so after an error the user keeps the entered
                // values and can retry.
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
            var result = await DisplayAlert("lblDeleteHive".Translate(), "msgSure".Translate(), "btnYes".Translate(), "btnNo".Translate());
            // Answering No leaves the page and the server untouched.
            if (!result) return;

            try
            {
                // Delete uses the hive's own Id and is only reachable in edit mode, because create
                // mode removes the button.
                await _client.DeleteAsync($"/api/apiary-hive/{_hive.Id}");
                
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

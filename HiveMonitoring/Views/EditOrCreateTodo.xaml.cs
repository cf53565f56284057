/*
 * Shows a form for one hive's to-do: it edits an existing to-do, or creates a new one when none is
 * passed in. The constructor makes the page's binding context either the given to-do or a fresh
 * one dated now, and that same object is what the save handler sends. Save requires non-blank
 * notes, then posts to the hive's route or puts to the to-do's own id. Save and delete both
 * refresh apiary data and leave the page, but only after the request succeeds. A failure is logged
 * and shown as an alert, and the page stays open.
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
    public partial class EditOrCreateTodo
    {
        private readonly ServerClient _client = ServerClientManager.Instance.Client;
        private readonly bool _creating;
        private readonly long _hiveId;
        private readonly TodoDto _todo;

        public EditOrCreateTodo(TodoDto todo, long hiveId)
        {
            InitializeComponent();

            // A null to-do means create mode; this flag sets the title, hides the delete button
            // and chooses POST over PUT.
            _creating = todo == null;

            TitleLabel.Text = _creating ? "lblCreateTask".Translate() : "lblEditTask".Translate();

            if (_creating)
                ToolbarGrid.Children.Remove(BtnDelete);

            _todo = todo ?? new TodoDto {Date = DateTime.Now};

            _hiveId = hiveId;

            BindingContext = _todo;
        }

        private async void SaveClicked(object sender, EventArgs e)
        {
            // Blank or whitespace-only notes block the save, and nothing is sent.
            if (string.IsNullOrWhiteSpace(_todo.Notes))
            {
                await DisplayAlert("lblWarning".Translate(), string.Format("msgFillOut".Translate(), "lblNotes".Translate()), "OK");
                return;
            }

            try
            {
                // A new to-do is addressed through its hive's id, and an existing one through its
                // own id.
                if (_creating)
                    await _client.PostAsync($"/api/todo/{_hiveId}", _todo);
                else
                    await _client.PutAsync($"/api/todo/{_todo.Id}", _todo);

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
            // The alert returns true only for the yes button, so "no" or dismissing it leaves the
            // to-do untouched.
            if (!await DisplayAlert("lblDeleteTask".Translate(), "msgSure".Translate(), "btnYes".Translate(), "btnNo".Translate()))
                return;

            try
            {
                await _client.DeleteAsync($"/api/todo/{_todo.Id}");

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

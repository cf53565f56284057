/*
 * A single shared holder of the monitored hives, loaded from /api/hives, and of the hive the graph
 * pages show. It loads at construction when an API key exists, on every key change, and whenever
 * Refresh is called. RefreshEnded fires after every attempt, whether it succeeded or not. A status
 * change on any hive sends that hive's DTO back to the server with a PUT.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using HiveMonitoring.Extensions;
using HiveMonitoring.Models;
using HiveServer.Client.Dtos;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace HiveMonitoring.Managers
{
    /// <summary>
    /// The monitored hives and the one the graph pages show.
    /// </summary>
    public class HiveManager : INotifyPropertyChanged
    {
        public static HiveManager Instance { get; } = new HiveManager();

        private readonly ServerClientManager _serverClientManager = ServerClientManager.Instance;
        private HiveViewModel _selectedHive;

        private HiveManager()
        {
            _serverClientManager.ApiKeyChanged += (sender, e) => Refresh();
            if (_serverClientManager.IsApiKeyPresent)
                Refresh();
        }

        public ObservableCollection<HiveViewModel> Hives { get; } = new ObservableCollection<HiveViewModel>();

        public HiveViewModel SelectedHive
        {
            get => _selectedHive;
            set
            {
                // Assigning the hive that is already selected raises no PropertyChanged.
                if (Equals(_selectedHive, value))
                    return;

                _selectedHive = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<RefreshEventArgs> RefreshEnded;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reloads the hives and keeps the selected hive by id; a failure keeps the old list.
        /// </summary>
        public async Task Refresh(bool showError = true)
        {
            try
            {
                var dtos = await _serverClientManager.Client.GetAsync<HiveDto[]>("/api/hives");
                // The id is read before the list is rebuilt, so the new view model with the same
                // id can be selected again.
                var selectedId = SelectedHive?.Id;
                // The old view models are disposed only after the request succeeds. A failed
                // request leaves them listed and alive.
                foreach (var old in Hives)
                    old.Dispose();
                Hives.Clear();
                foreach (var dto in dtos)
                {
                    var hive = new HiveViewModel(dto);
                    // The lambda captures this iteration's dto, so each hive's status change saves
                    // its own DTO.
                    hive.HiveStatusPropertyChanged += (sender, e) => Save(dto);
                    Hives.Add(hive);
                }

                // Falls back to the first hive when the old one is gone or none was selected. With
                // no hives, SelectedHive becomes null.
                SelectedHive = Hives.FirstOrDefault(h => h.Id == selectedId) ?? Hives.FirstOrDefault();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // With showError false, background reloads fail without an alert. The error is
                // tracked either way.
                if (showError)
                    await Application.Current.MainPage.DisplayAlert("lblError".Translate(), "msgError".Translate(), "Ok");
            }

            // Placed outside the try, so listeners learn that the refresh ended after both success
            // and failure.
            RefreshEnded?.Invoke(this, new RefreshEventArgs(this));
        }

        /// <summary>
        /// Fire-and-forget. A failed PUT is only tracked, and the local state is not rolled back.
        /// </summary>
        private async void Save(HiveDto dto)
        {
            try
            {
                await _serverClientManager.Client.PutJsonAsync($"/api/hives/{dto.Id}", dto);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so SelectedHive's setter raises
        /// "SelectedHive".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

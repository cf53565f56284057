/*
 * A single shared holder of the user's apiaries, loaded from /api/apiary. It loads at construction
 * when an API key already exists, again on every API key change, and through RefreshCommand.
 * IsRefreshing blocks overlapping loads and is announced through PropertyChanged. ApiariesChanged
 * fires only after a load succeeds. The name checks read this list, so they reflect the last
 * successful load.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using HiveMonitoring.Models;
using HiveServer.Client.Dtos;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace HiveMonitoring.Managers
{
    /// <summary>
    /// The user's apiaries with their hives, inspections, harvests and to-dos.
    /// </summary>
    public class ApiaryManager : INotifyPropertyChanged
    {
        public static ApiaryManager Instance { get; } = new ApiaryManager();

        private readonly ServerClientManager _serverClientManager = ServerClientManager.Instance;
        private bool _isRefreshing;

        /// <summary>
        /// The constructor is private, so Instance is the only ApiaryManager.
        /// </summary>
        private ApiaryManager()
        {
            RefreshCommand = new Command(Refresh);
            _serverClientManager.ApiKeyChanged += (sender, e) => Refresh();
            if (_serverClientManager.IsApiKeyPresent)
                Refresh();
        }

        public ObservableCollection<ApiaryViewModel> Apiaries { get; } = new ObservableCollection<ApiaryViewModel>();

        public ICommand RefreshCommand { get; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                    return;

                _isRefreshing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRefreshing)));
            }
        }

        public event PropertyChangedEventHandler ApiariesChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The comparison ignores case and skips the item with the given id, so keeping an apiary's
        /// own name is not a clash. For example, "Home" against "home" on another apiary gives
        /// true.
        /// </summary>
        public bool ExistsApiaryWithName(string name, long id) =>
            Apiaries.Any(a => a.ApiaryDto.Id != id && string.Equals(a.ApiaryName, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Searches hives across all apiaries. An apiary whose ApiaryHives is null counts as having
        /// none.
        /// </summary>
        public bool ExistsHiveWithName(string name, long id) =>
            Apiaries.SelectMany(a => a.ApiaryHives ?? Array.Empty<ApiaryHiveDto>())
                .Any(h => h.ApHive.Id != id && string.Equals(h.ApHive.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// async void, so callers can neither await it nor see its errors. If the request fails,
        /// the list stays as it was and the error goes to App Center Crashes.
        /// </summary>
        private async void Refresh()
        {
            // A call made while a load is running returns at once instead of starting a second
            // load.
            if (IsRefreshing)
                return;
            IsRefreshing = true;
            try
            {
                var dtos = await _serverClientManager.Client.GetAsync<ApiaryDto[]>("/api/apiary");
                Apiaries.Clear();
                foreach (var dto in dtos)
                    Apiaries.Add(new ApiaryViewModel(dto));

                ApiariesChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Apiaries)));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            // Reached after both success and failure, because the catch does not rethrow, so the
            // flag never stays set.
            IsRefreshing = false;
        }
    }
}

using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using HiveMonitoring.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using WeatherPredictor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    public partial class ForecastPage : ContentPage
    {
        /// <summary>
        /// False while loading, so the notice never shows before forecasts arrive.
        /// </summary>
        public bool DisplayEmptyMessage => !ForecastModels.Any() && _initializedForecast;
        public bool DisplayActivityIndicator => !_initializedForecast;

        // The final list of forecast view models
        public ObservableCollection<HiveForecastViewModel> ForecastModels { get; } = new ObservableCollection<HiveForecastViewModel>();

        // The logic to forecast and build the models
        private bool _initializedForecast;
        /// <summary>
        /// Hives not yet processed; bindings refresh only when this reaches zero.
        /// </summary>
        private int _hivesLeft;
        private readonly IForecaster _predictor;

        public ForecastPage()
        {
            InitializeComponent();
            _predictor = DependencyService.Get<IForecaster>();

            // If we have a new API key or new units, recalculate the forecasts
            ServerClientManager.Instance.ApiKeyChanged += (sender, args) => { _initializedForecast = false; };
            Settings.Instance.PropertyChanged += (sender, args) => { _initializedForecast = false; };

            BindingContext = this;
        }

        private async void ForecastPage_OnAppearing(object sender, EventArgs e)
        {
            if (_initializedForecast)
                return;

            var hives = HiveManager.Instance.Hives;
            // An API key change resets _initializedForecast, so the next appearance rebuilds the
            // list.
            ForecastModels.Clear();
            // Set before the first await so appearing again mid-load does not start a second pass.
            // Bindings are not notified yet, so the indicator stays visible until the last hive
            // finishes.
            _initializedForecast = true;
            _hivesLeft = hives.Count;

            // Without hives no forecast call will update the indicator
            if (_hivesLeft == 0)
            {
                OnPropertyChanged(nameof(DisplayActivityIndicator));
                OnPropertyChanged(nameof(DisplayEmptyMessage));
            }

            // Recalculate forecasts over the hives as they are now; a hive refresh during the
            // awaits replaces the manager's list.
            foreach (HiveViewModel hive in hives.ToArray())
                await GetForecastAndCreateModelAsync(hive);
        }

        /// <summary>
        /// Hives without last-day weather data get no forecast.
        /// </summary>
        private async Task GetForecastAndCreateModelAsync(HiveViewModel hive)
        {
            // Get forecasts
            try
            {
                var dayWeather = await GraphDataStorageService.Instance.GetLastDayWeatherDataAsync(hive.Id, false);
                if (dayWeather != null)
                {
                    var forecast = _predictor.GetForecast(dayWeather, 5);
                    ForecastModels.Add(new HiveForecastViewModel(forecast, hive.Name));
                }
            }
            catch (Exception exception)
            {
                // A failing hive is left out of the list but still counted down below, so the
                // indicator still clears.
                Console.WriteLine(exception);
            }

            // Update activity indicator after the last call has finished
            if (--_hivesLeft == 0)
            {
                OnPropertyChanged(nameof(DisplayActivityIndicator));
                OnPropertyChanged(nameof(DisplayEmptyMessage));
            }
        }
    }
}

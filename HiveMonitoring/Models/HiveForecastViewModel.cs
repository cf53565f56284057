/*
 * Holds one hive's name and its daily forecasts, each wrapped once in a DayWeatherViewModel when
 * constructed, so formatting uses the settings in force at that moment.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WeatherPredictor.Models;

namespace HiveMonitoring.Models
{
    public class HiveForecastViewModel
    {
        public string HiveName { get; }
        public ObservableCollection<DayWeatherViewModel> Forecasts { get; }

        public HiveForecastViewModel(IEnumerable<DayWeather> forecasts, string hiveName)
        {
            HiveName = hiveName;
            Forecasts = new ObservableCollection<DayWeatherViewModel>(
                forecasts.Select(dw => new DayWeatherViewModel(dw)));
        }
    }
}

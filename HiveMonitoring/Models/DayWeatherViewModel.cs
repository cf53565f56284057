/*
 * Turns one day's weather record into display strings. Temperatures go through the converter and
 * unit text held by the shared settings, and humidity values are printed in the current culture.
 * All values are fixed when the constructor runs, so a later settings change only affects view
 * models built after it.
 */
using HiveMonitoring.Extensions;
using System;
using System.Globalization;
using WeatherPredictor.Models;

namespace HiveMonitoring.Models
{
    public class DayWeatherViewModel
    {
        /// <summary>
        /// Uses the DayOfWeek enum name, so the day comes out in English whatever the current
        /// culture is.
        /// </summary>
        public string Day => Date.DayOfWeek.ToString();
        public DateTime Date { get; }
        public string TemperatureMin { get; }
        public string TemperatureMax { get; }
        public string TemperatureMean { get; }
        public string HumidityMin { get; }
        public string HumidityMax { get; }
        public string HumidityMean { get; }

        public DayWeatherViewModel(DayWeather dayWeather)
        {
            var settings = Settings.Instance;

            Date = dayWeather.Date;
            TemperatureMin = dayWeather.TemperatureMin.GetFormattedString(settings.TemperatureConverter,
                settings.Temperature.Description);
            TemperatureMax = dayWeather.TemperatureMax.GetFormattedString(settings.TemperatureConverter,
                settings.Temperature.Description);
            TemperatureMean = dayWeather.TemperatureMean.GetFormattedString(settings.TemperatureConverter,
                settings.Temperature.Description);
            HumidityMin = dayWeather.HumidityMin.ToString(CultureInfo.CurrentCulture);
            HumidityMax = dayWeather.HumidityMax.ToString(CultureInfo.CurrentCulture);
            HumidityMean = dayWeather.HumidityMean.ToString(CultureInfo.CurrentCulture);
        }
    }
}

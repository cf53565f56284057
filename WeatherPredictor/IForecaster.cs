/*
 * Contract for forecasting a number of days from one starting day.
 */
using System.Collections.Generic;
using WeatherPredictor.Models;

namespace WeatherPredictor
{
    public interface IForecaster
    {
        IEnumerable<DayWeather> GetForecast(DayWeather firstDay, int days);
    }
}

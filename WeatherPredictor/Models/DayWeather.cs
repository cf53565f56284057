/*
 * One day's weather row: its date, the day's own temperature and humidity minimum, maximum and
 * mean, and three lagged copies of each. When the forecaster builds a day, suffix 1 holds the
 * previous day's values, suffix 2 the day before that, and suffix 3 three days back.
 */
using Microsoft.ML.Data;
using System;

namespace WeatherPredictor.Models
{
    public class DayWeather
    {
        public DateTime Date { get; set; }

        /// <summary>
        /// The unsuffixed values are where the forecaster writes a day's predictions before
        /// shifting them into the next day's lag fields.
        /// </summary>
        public float TemperatureMin { get; set; }

        public float TemperatureMax { get; set; }

        public float TemperatureMean { get; set; }

        public float HumidityMin { get; set; }

        public float HumidityMax { get; set; }

        public float HumidityMean { get; set; }

        public float TemperatureMin1 { get; set; }
        
        public float TemperatureMin2 { get; set; }
        
        public float TemperatureMin3 { get; set; }

        public float TemperatureMax1 { get; set; }

        public float TemperatureMax2 { get; set; }

        public float TemperatureMax3 { get; set; }

        public float TemperatureMean1 { get; set; }

        public float TemperatureMean2 { get; set; }

        public float TemperatureMean3 { get; set; }

        public float HumidityMin1 { get; set; }

        public float HumidityMin2 { get; set; }

        public float HumidityMin3 { get; set; }

        public float HumidityMax1 { get; set; }

        public float HumidityMax2 { get; set; }

        public float HumidityMax3 { get; set; }

        public float HumidityMean1 { get; set; }

        public float HumidityMean2 { get; set; }

        public float HumidityMean3 { get; set; }
    }
}

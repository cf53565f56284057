/*
 * Produces a multi-day forecast by asking the model manager for one day's values at a time and
 * feeding each predicted day back as history for the next. The constructor builds the manager
 * once. If that throws, the error goes to the console and every forecast whose arguments pass the
 * checks comes back empty. Each loop step fills the current day's values, adds it to the result,
 * then builds the next day by shifting the lag fields back by one. The caller's firstDay object is
 * itself filled in and returned as the first element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeatherPredictor.Models;

namespace WeatherPredictor.Android
{
    public class Forecaster : IForecaster
    {
        private readonly ModelManager _modelManager;

        /// <summary>
        /// Stays false unless the ModelManager constructor finished without throwing.
        /// </summary>
        private readonly bool _initialized;

        public Forecaster()
        {
            try
            {
                _modelManager = new ModelManager();
                _initialized = true;
            }
            catch(Exception e)
            {
                Console.WriteLine($"Temperature predictor error: {e}");
            }
        }

        public IEnumerable<DayWeather> GetForecast(DayWeather firstDay, int days)
        {
            if (firstDay == null)
                throw new ArgumentException("Parameter \"firstDay\" needs to be not null!");

            if (days <= 0)
                throw new ArgumentException("parameter \"days\" needs to be higher than 0!");

            // With no model manager nothing can be predicted, so an empty array is returned
            // instead of throwing.
            if(!_initialized)
            {
                return Array.Empty<DayWeather>();
            }
            List<DayWeather> result = new List<DayWeather>(days);

            DayWeather pred = firstDay; //We set first day as previous day

            for(int i = 0; i<days; i++)
            {
                var prediction = _modelManager.Predict(pred); //We get prediction

                pred.TemperatureMax = prediction.TemperatureMax; //We set the prediction values into the previous day values
                pred.TemperatureMean = prediction.TemperatureMean;
                pred.TemperatureMin = prediction.TemperatureMin;
                pred.HumidityMax = prediction.HumidityMax;
                pred.HumidityMean = prediction.HumidityMean;
                pred.HumidityMin = prediction.HumidityMin;

                // The same object is stored. The reassignment below creates a new instance, so
                // this entry is not changed afterwards.
                result.Add(pred);
                
                // The initializer reads the old pred before the reassignment. For example, if this
                // day got TemperatureMax 20 and had TemperatureMax1 18, the next day gets
                // TemperatureMax1 20 and TemperatureMax2 18. The old lag-3 values are dropped.
                pred = new DayWeather //We create a new day too predict from the previous day (pred- the prediction)
                {
                    Date = pred.Date.AddDays(1),
                    HumidityMax1 = pred.HumidityMax, //we create the 1 free
                    HumidityMean1 = pred.HumidityMean,
                    HumidityMin1 = pred.HumidityMin,
                    TemperatureMax1 = pred.TemperatureMax,
                    TemperatureMean1 = pred.TemperatureMean,
                    TemperatureMin1 = pred.TemperatureMin,
                    HumidityMax2 = pred.HumidityMax1, //and the 2 free
                    HumidityMean2 = pred.HumidityMean1,
                    HumidityMin2 = pred.HumidityMin1,
                    TemperatureMax2 = pred.TemperatureMax1,
                    TemperatureMean2 = pred.TemperatureMean1,
                    TemperatureMin2 = pred.TemperatureMin1,
                    HumidityMax3 = pred.HumidityMax2, //and the 3 free
                    HumidityMean3 = pred.HumidityMean2,
                    HumidityMin3 = pred.HumidityMin2,
                    TemperatureMax3 = pred.TemperatureMax2,
                    TemperatureMean3 = pred.TemperatureMean2,
                    TemperatureMin3 = pred.TemperatureMin2
                };
            }

            return result;
        }
    }
}

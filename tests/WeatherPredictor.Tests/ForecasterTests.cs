/*
 * Checks the forecaster's multi-day predictions. Reflection lists the predicted property names and
 * reads or writes their lagged counterparts on DayWeather, which carry the suffixes 1 to 3.
 * FirstDay fills in three identical days of history. The tests check dates, the ordering of
 * values, how each predicted day shifts into the next day's lags, the response to warmer and drier
 * input, and the argument checks.
 */
using System;
using System.Linq;
using WeatherPredictor.Android;
using WeatherPredictor.Models;
using Xunit;

namespace WeatherPredictor.Tests
{
    public class ForecasterTests
    {
        /// <summary>
        /// A single forecaster serves every test.
        /// </summary>
        private static readonly Forecaster Forecaster = new Forecaster();
        private static readonly DateTime Start = new DateTime(2021, 6, 1);
        private static readonly string[] Names = typeof(DayWeatherPrediction).GetProperties().Select(p => p.Name).ToArray();

        private static float[] Values(DayWeather day, int lag) =>
            Names.Select(n => (float)typeof(DayWeather).GetProperty(n + (lag == 0 ? "" : lag.ToString())).GetValue(day)).ToArray();

        // Three days of history in DayWeatherPrediction order: TemperatureMax, Min, Mean, HumidityMin, Max, Mean.
        private static DayWeather FirstDay(float t, float h)
        {
            var day = new DayWeather { Date = Start };
            // With t of 15 and h of 70, this gives temperatures of 20, 10 and 15 and humidities of
            // 60, 80 and 70.
            var v = new[] { t + 5, t - 5, t, h - 10, h + 10, h };
            for (var lag = 1; lag <= 3; lag++)
                for (var i = 0; i < Names.Length; i++)
                    typeof(DayWeather).GetProperty(Names[i] + lag).SetValue(day, v[i]);
            return day;
        }

        [Fact]
        public void ForecastFeedsEachPredictedDayIntoTheNextOnesLags()
        {
            var days = Forecaster.GetForecast(FirstDay(15, 70), 5).ToList();

            Assert.Equal(5, days.Count);
            for (var i = 0; i < days.Count; i++)
            {
                var d = days[i];
                // The first forecast day carries the input day's date, Start, and each following
                // day adds one.
                Assert.Equal(Start.AddDays(i), d.Date);
                Assert.True(d.TemperatureMin < d.TemperatureMean && d.TemperatureMean < d.TemperatureMax);
                Assert.True(d.HumidityMin < d.HumidityMean && d.HumidityMean < d.HumidityMax);
                if (i == 0)
                    continue;
                for (var lag = 1; lag <= 3; lag++)
                    Assert.Equal(Values(days[i - 1], lag - 1), Values(d, lag));
            }

            var warmer = Forecaster.GetForecast(FirstDay(25, 50), 5).ToList();
            // Input that is 10 degrees warmer and 20 points drier must move the first day's means
            // by more than 5 in each direction.
            Assert.True(warmer[0].TemperatureMean > days[0].TemperatureMean + 5);
            Assert.True(warmer[0].HumidityMean < days[0].HumidityMean - 5);
        }

        [Theory]
        [InlineData(false, 5)]
        [InlineData(true, 0)]
        [InlineData(true, -1)]
        public void InvalidArgumentsThrow(bool withDay, int days)
        {
            // A null day, or a day count of zero or less, throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Forecaster.GetForecast(withDay ? FirstDay(15, 70) : null, days));
        }
    }
}

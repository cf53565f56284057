/*
 * Six predicted values for one day, each set by the model named after its property.
 */
namespace WeatherPredictor.Models
{
    public class DayWeatherPrediction
    {
        public float TemperatureMax { get; set; }

        public float TemperatureMin { get; set; }

        public float TemperatureMean { get; set; }

        public float HumidityMin { get; set; }

        public float HumidityMax { get; set; }

        public float HumidityMean { get; set; }
    }
}

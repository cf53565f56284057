/*
 * Pairs a loaded transformer and its time-series prediction engine with the name of the property
 * it predicts.
 */
using Microsoft.ML;
using Microsoft.ML.Transforms.TimeSeries;

namespace WeatherPredictor.Models
{
    public class PredictorModel
    {
        public ITransformer Model { get; set; }

        public string Name { get; set; }

        public TimeSeriesPredictionEngine<DayWeather, Prediction> Engine { get; set; }
    }
}

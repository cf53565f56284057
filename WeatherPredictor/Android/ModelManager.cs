using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;
using Microsoft.ML.Transforms.TimeSeries;
using System.Collections.Generic;
using System.Reflection;
using WeatherPredictor.Models;

namespace WeatherPredictor.Android
{
    /// <summary>
    /// Loads one model per DayWeatherPrediction property and combines their scores into one
    /// prediction.
    /// </summary>
    public class ModelManager
    {
        private readonly MLContext _mlContext = new MLContext();

        private readonly List<PredictorModel> _models = new List<PredictorModel>();

        public ModelManager()
        {
            // Adding a property to DayWeatherPrediction requires a matching embedded model, or
            // loading fails here.
            var names = typeof(DayWeatherPrediction).GetProperties(); //We get all the properties from a DayWeatherPrediction

            foreach(var name in names)
            {
                // The resource name depends on the default namespace and the property name.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("WeatherPredictor.MlModels." + name.Name + "Model.zip"))
                {
                    var m = new PredictorModel()
                    {
                        Name = name.Name,
                        Model = _mlContext.Model.Load(stream, out var schema) //We read the DayWeatherPrediction trained file
                    };
                    m.Engine = m.Model.CreateTimeSeriesEngine<DayWeather, Prediction>(_mlContext);    

                    _models.Add(m); //We save the instance on the list to access it later
                }
            }
        }

        /// <summary>
        /// Every engine is advanced once for each call, even when the caller only needs one value.
        /// </summary>
        public DayWeatherPrediction Predict(DayWeather weather)
        {
            var result = new DayWeatherPrediction();

            foreach(var model in _models)
            {
                Prediction prediction = new Prediction();

                model.Engine.Predict(weather, ref prediction);

                // The model name is the property name, so this lookup always finds a property on
                // DayWeatherPrediction.
                typeof(DayWeatherPrediction).GetProperty(model.Name)
                    .SetValue(result, prediction.Score); //We set the score on the property this model was trained for
            }

            return result;
        }
    }
}

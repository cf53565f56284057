/*
 * Output of a single model; Score is bound to the column named Score.
 */
using Microsoft.ML.Data;

namespace WeatherPredictor.Models
{
    public class Prediction
    {
        [ColumnName("Score")]
        public float Score { get; set; }
    }
}

// Trains MlModels/<Property>Model.zip for each DayWeatherPrediction property on a small daily series
// it generates itself (a seeded yearly temperature cycle with noise, humidity falling as it warms).
// Run: dotnet run --project WeatherPredictor/MlModels/Train -- WeatherPredictor/MlModels
using System;
using System.IO;
using System.Linq;
using Microsoft.ML;
using WeatherPredictor.Models;

// Builds rows that pair each generated day with its three previous days, then fits and saves one
// regression per property, predicting that day's value from the lagged ones. The first argument is
// the output folder.
var dir = args.Length > 0 ? args[0] : ".";
var rnd = new Random(1);
float Noise(double size) => (float)((rnd.NextDouble() - 0.5) * size);
var names = typeof(DayWeatherPrediction).GetProperties().Select(p => p.Name).ToArray();
var days = Enumerable.Range(0, 3 * 365).Select(d =>
{
    var t = 10 + 10 * (float)Math.Sin(2 * Math.PI * d / 365) + Noise(4);
    var h = 75 - 1.5f * (t - 10) + Noise(8);
    // The values sit in the same positions as the entries of names, so index i fills the i-th
    // property.
    return new[] { t + 4 + Noise(2), t - 4 + Noise(2), t, h - 10 + Noise(4), h + 10 + Noise(4), h };
}).ToArray();
// Starting at day 3 keeps d - 3 in range; for example, day 3 reads days 3, 2, 1 and 0.
var rows = Enumerable.Range(3, days.Length - 3).Select(d =>
{
    var w = new DayWeather { Date = new DateTime(2020, 1, 1).AddDays(d) };
    for (var i = 0; i < names.Length; i++)
        for (var lag = 0; lag <= 3; lag++)
            typeof(DayWeather).GetProperty(names[i] + (lag == 0 ? "" : lag.ToString())).SetValue(w, days[d - lag][i]);
    return w;
}).ToList();

var ml = new MLContext(seed: 1);
var data = ml.Data.LoadFromEnumerable(rows);
foreach (var name in names)
{
    var model = ml.Transforms.Concatenate("Features", name + "1", name + "2", name + "3")
        .Append(ml.Transforms.NormalizeMeanVariance("Features"))
        .Append(ml.Regression.Trainers.Sdca(labelColumnName: name))
        .Fit(data);
    ml.Model.Save(model, data.Schema, Path.Combine(dir, name + "Model.zip"));
    // R2 is measured on the same rows the model was fitted on.
    Console.WriteLine($"{name}: R2 {ml.Regression.Evaluate(model.Transform(data), name).RSquared:F3}");
}

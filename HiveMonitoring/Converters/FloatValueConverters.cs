using HiveMonitoring.Enums;
using HiveMonitoring.Models;

namespace HiveMonitoring.Converters
{
    /// <summary>
    /// Turns a raw reading into its percentage of the given range.
    /// </summary>
    public class PercentageConverter : IFloatValueConverter
    {
        public float? Convert(float? value, Range range) => value.HasValue ? range.ToPercentage(value.Value) : (float?)null;
    }

    /// <summary>
    /// Converts kilograms into the chosen weight unit.
    /// </summary>
    public class WeightConverter : IFloatValueConverter
    {
        public WeightUnit Unit { get; set; }

        public float? Convert(float? value, Range range) => Unit == WeightUnit.Pound ? value * 2.2046226f : value;
    }

    /// <summary>
    /// Converts degrees Celsius into the chosen temperature unit.
    /// </summary>
    public class TemperatureConverter : IFloatValueConverter
    {
        public TemperatureUnit Unit { get; set; }

        public float? Convert(float? value, Range range) => Unit == TemperatureUnit.Fahrenheit ? value * 1.8f + 32f : value;
    }
}

/*
 * Maps an optional reading to a display value. The reading's range is passed for conversions that
 * need it.
 */
using HiveMonitoring.Models;

namespace HiveMonitoring.Converters
{
    public interface IFloatValueConverter
    {
        float? Convert(float? value, Range range);
    }
}

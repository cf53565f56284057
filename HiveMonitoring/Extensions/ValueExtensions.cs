/*
 * Turns times, numbers and graph intervals into the forms the UI and server use: Unix
 * milliseconds, clamped doubles, unit-labelled strings and interval lengths. Each
 * GetFormattedString overload casts to float? and calls the float? version, so conversion and
 * formatting happen in one place.
 */
using System;
using System.Globalization;
using HiveMonitoring.Converters;
using HiveMonitoring.Enums;
using HiveMonitoring.Models;

namespace HiveMonitoring.Extensions
{
    public static class ValueExtensions
    {
        /// <summary>
        /// new DateTimeOffset honours Kind. Local and Unspecified dates take the local offset, and
        /// Utc dates take offset zero.
        /// </summary>
        public static long ToUnixTime(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();

        /// <summary>
        /// If min exceeds max, the result is min. For example, Clamp(5, 10, 3) gives Max(10, Min(3,
        /// 5)) = 10.
        /// </summary>
        public static double Clamp(this double value, double min, double max) => Math.Max(min, Math.Min(max, value));

        /// <summary>
        /// Converts the value and appends the unit, e.g. "12.5 kg"; a missing value gives "-".
        /// </summary>
        public static string GetFormattedString(this float? value, IFloatValueConverter converter, string unit, Range range = null)
        {
            var converted = converter.Convert(value, range);
            // The format "0.#" keeps at most one decimal and drops a zero one. For example, 12.0
            // gives "12 kg" and 12.46 gives "12.5 kg".
            return converted.HasValue ? $"{converted.Value.ToString("0.#", CultureInfo.CurrentCulture)} {unit}" : "-";
        }

        public static string GetFormattedString(this double? value, IFloatValueConverter converter, string unit, Range range = null) =>
            ((float?)value).GetFormattedString(converter, unit, range);

        public static string GetFormattedString(this long? value, IFloatValueConverter converter, string unit, Range range = null) =>
            ((float?)value).GetFormattedString(converter, unit, range);

        public static string GetFormattedString(this float value, IFloatValueConverter converter, string unit, Range range = null) =>
            ((float?)value).GetFormattedString(converter, unit, range);

        public static TimeSpan IntervalToTimeSpan(this GraphInterval interval)
        {
            switch (interval)
            {
                case GraphInterval.Day: return TimeSpan.FromDays(1);
                case GraphInterval.Week: return TimeSpan.FromDays(7);
                case GraphInterval.Month: return TimeSpan.FromDays(30);
                case GraphInterval.Year: return TimeSpan.FromDays(365);
                // FiveYears, and any int outside the enum, fall through to 1825 days. Month and
                // year are fixed at 30 and 365 days, whatever the calendar.
                default: return TimeSpan.FromDays(5 * 365);
            }
        }
    }
}

/*
 * Formats Unix-millisecond timestamps as local short time, short date or four-digit year, using
 * the current culture.
 */
using System;

namespace HivePlots
{
    public static class FormatTimeFunctions
    {
        public static string GetTime(long milliseconds) => ToLocal(milliseconds).ToString("t");
        public static string GetDate(long milliseconds) => ToLocal(milliseconds).ToString("d");
        public static string GetYear(long milliseconds) => ToLocal(milliseconds).ToString("yyyy");

        /// <summary>
        /// Converts from UTC to the device's time zone, so the same timestamp shows different text
        /// in different zones.
        /// </summary>
        private static DateTime ToLocal(long milliseconds) => DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
    }
}

using System;
using Newtonsoft.Json;

namespace HiveServer.Client.Converters
{
    /// <summary>
    /// Reads and writes a DateTime as milliseconds since the Unix epoch; reads give local time, so a written local date reads back unchanged.
    /// </summary>
    public class MillisecondEpochConverter : JsonConverter<DateTime>
    {
        public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer)
        {
            writer.WriteRawValue(ToUnixTimeString(value));
        }

        public override DateTime ReadJson(JsonReader reader, Type objectType, DateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
            {
                return default;
            }

            return DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(reader.Value)).LocalDateTime;
        }

        public static string ToUnixTimeString(DateTime value)
        {
            return new DateTimeOffset(value.ToUniversalTime()).ToUnixTimeMilliseconds().ToString();
        }
    }
}

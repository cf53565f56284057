/*
 * Json.NET string converter that reads null, "", "null" and "undefined" as a null string and
 * passes any other string through. Writing emits the value as a plain JSON string.
 */
using System;
using Xamarin.Forms.Internals;
using JsonConverter = Newtonsoft.Json.JsonConverter;
using JsonReader = Newtonsoft.Json.JsonReader;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using JsonWriter = Newtonsoft.Json.JsonWriter;

namespace HiveServer.Client.Converters
{
	/// <summary>
	/// Preserve with AllMembers keeps the constructor and overrides through Xamarin linking.
	/// </summary>
	[Preserve(AllMembers = true)]
	class StringValueConverter : Newtonsoft.Json.JsonConverter<string>
	{
		public StringValueConverter()
		{
		}

		public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
		{
			// Writes the string as a quoted, escaped JSON string, as ReadJson reads it back.
			writer.WriteValue(value);
		}

		public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue,
		                               JsonSerializer serializer)
		{
			string s = (string) reader.Value;

			// The checks are exact and case-sensitive, so "NULL" or " null" come back as ordinary
			// strings.
			if (reader.Value == null || s == "" || s == "null" || s == "undefined")
			{
				return null;
			}

			return s;
		}
	}
}

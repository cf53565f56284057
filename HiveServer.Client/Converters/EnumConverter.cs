/*
 * Converts the enum properties that name it in a JsonConverter attribute to and from their numeric
 * values, and lends that same numeric text to the form data built by DtoExtensions. Writing emits
 * the bare number, and reading parses the token as an int and casts it to one of three enum types,
 * chosen by the target type's name.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace HiveServer.Client.Converters
{
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    class EnumConverter : JsonConverter<Enum>
    {
        public EnumConverter()
        {
        }

        public override void WriteJson(JsonWriter writer, Enum value, JsonSerializer serializer)
        {
            // Written raw, so a member whose underlying value is 2 goes out as the unquoted token
            // 2.
            writer.WriteRawValue(GetStringValue(value));
        }

        public override Enum ReadJson(JsonReader reader, Type objectType, Enum existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // System.Enum is a reference type, so default here is null.
            if (reader.Value == null)
            {
                return default;
            }
            
            // Only the token's text is checked, so a quoted "3" also parses, while a name such as
            // "Good" yields null.
            if (!int.TryParse(reader.Value.ToString(), out var intValue))
            {
                return default;
            }

            // Matching is by simple type name only, so any enum type not listed throws.
            switch (objectType.Name)
            {
                case "Temperament":
                    return (Enums.Temperament)intValue;
                case "ColonyCondition":
                    return (Enums.ColonyCondition)intValue;
                case "QueenColor":
                    return (Enums.QueenColor)intValue;
                default:
                    throw new ArgumentException(objectType.Name + " is not implemented in this converter");
            }
        }

        public static string GetStringValue(Enum value)
        {
            return value.ToString("D");
        }
    }
}

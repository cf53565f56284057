/*
 * Turns a DTO into multipart form data by reading its public properties through reflection, adding
 * one part per non-null value. Each part is named after the C# property name, not its JSON name.
 * Scalars become text parts, a byte array becomes a file part, and other arrays are left out.
 * ServerClient's PostAsync and PutAsync send the result.
 */
using System;
using System.IO;
using System.Net.Http;

namespace HiveServer.Client
{
    public static class DtoExtensions
    {
        public static MultipartFormDataContent ToFormData(this object dtoObject)
        {
            var formData = new MultipartFormDataContent();
            foreach (var property in dtoObject.GetType().GetProperties())
            {
                var value = property.GetValue(dtoObject);
                // A null value, such as an empty nullable Weight, adds no part at all.
                if (value != null)
                {
                    HttpContent content;
                    switch (value)
                    {
                        case bool o:
                            content = new StringContent(o.ToString());
                            break;
                        case string o:
                            content = new StringContent(o);
                            break;
                        case int o:
                            content = new StringContent(o.ToString());
                            break;
                        case long o:
                            content = new StringContent(o.ToString());
                            break;
                        case double o:
                            // Invariant culture keeps 1.5 as "1.5" on devices whose culture would
                            // write "1,5".
                            content = new StringContent(o.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        case DateTime o:
                            content = new StringContent(Converters.MillisecondEpochConverter.ToUnixTimeString(o));
                            break;
                        case Enum _:
                            // Same numeric form that EnumConverter writes to JSON.
                            content = new StringContent(Converters.EnumConverter.GetStringValue((Enum)value));
                            break;
                        // This case must stay above the Array case, since a byte[] also matches
                        // Array. The file name is fixed whatever the bytes hold.
                        case byte[] data:
                            content = new StreamContent(new MemoryStream(data), data.Length);
                            formData.Add(content, property.Name, "image_file.jpg");
                            continue;
                        case Array _:
                            continue;
                        // Any other type, such as float or a nested DTO, stops the whole
                        // conversion.
                        default:
                            throw new NotSupportedException($"Type {value.GetType()} is not supported!");
                    }

                    formData.Add(content, property.Name);
                }
            }

            return formData;
        }
    }
}

/*
 * Turns a JSON array of graph point objects into GraphPointsDto values, and only in that
 * direction. ReadJson loads the whole array and hands each object element to GetPointsFromObject.
 * GetPointsFromObject takes "time" as the timestamp and maps every other property name to a
 * GraphAttribute through a fixed string switch. Most values become a float. The inCounts,
 * outCounts and fft values become int arrays. A property name the switch does not know makes the
 * whole read fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HiveServer.Client.Dtos;
using HiveServer.Client.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HiveServer.Client.Converters
{
	/// <summary>
	/// Reading only: serializing a GraphPointsDto[] through this converter throws.
	/// </summary>
	public class GraphPointArrayConverter : JsonConverter<GraphPointsDto[]>
	{
		public override void WriteJson(JsonWriter writer, GraphPointsDto[] value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Ignores existingValue and always builds a new array in input order. An empty JSON array
		/// gives an empty result, and array elements that are not objects (numbers, null) are
		/// skipped by Children&lt;JObject&gt;().
		/// </summary>
		public override GraphPointsDto[] ReadJson(JsonReader reader, Type objectType, GraphPointsDto[] existingValue, bool hasExistingValue,
		                                          JsonSerializer serializer)
		{
			return JArray.Load(reader).Children<JObject>()
			       .Select(GetPointsFromObject)
			       .ToArray();
		}

		/// <summary>
		/// Builds one point from one JSON object, which is expected to carry an integer "time". All
		/// remaining properties go into AttributeValues. Keys cannot collide in ToDictionary,
		/// because JObject property names are unique and each case maps to its own enum member.
		/// </summary>
		private GraphPointsDto GetPointsFromObject(JObject token)
		{
			return new GraphPointsDto
			{
				Time = token["time"].Value<long>(),
				AttributeValues = token.Properties()
				                       .Where(prop => prop.Name != "time")
				                       .Select(prop =>
				                       {
					                       // Unknown is only a starting value and never reaches
					                       // the dictionary, since every case either assigns,
					                       // returns early or throws.
					                       var attr = GraphAttribute.Unknown;
					                       // The case strings repeat the Description texts on
					                       // GraphAttribute, but they are matched here by hand. A
					                       // new enum member needs a case added here too, or its
					                       // data hits the default branch. Matching is
					                       // case-sensitive.
					                       switch (prop.Name)
					                       {
						                       case "vbatIn":
							                       attr = GraphAttribute.VoltageBatteryIn;
							                       break;
						                       case "vbatOut":
							                       attr = GraphAttribute.VoltageBatteryOut;
							                       break;
						                       case "vbatEnv":
							                       attr = GraphAttribute.VoltageBatteryEnv;
							                       break;
						                       case "vbatGw":
							                       attr = GraphAttribute.VoltageBatteryGw;
							                       break;
						                       case "tempIn":
							                       attr = GraphAttribute.TemperatureIn;
							                       break;
						                       case "tempOut":
							                       attr = GraphAttribute.TemperatureOut;
							                       break;
						                       case "tempC":
							                       attr = GraphAttribute.TemperatureCounter;
							                       break;
						                       case "tempEnv":
							                       attr = GraphAttribute.TemperatureEnvironment;
							                       break;
						                       case "inTotal":
							                       attr = GraphAttribute.CountInTotal;
							                       break;
						                       case "outTotal":
							                       attr = GraphAttribute.CountOutTotal;
							                       break;
						                       case "inCounts":
							                       // Array-valued series return right away so they skip
							                       // the float read at the end. For example
							                       // "inCounts":[3,0,5] gives CountsInAll with
							                       // int[]{3,0,5}.
							                       return new KeyValuePair<GraphAttribute, object>(GraphAttribute.CountsInAll, prop.Value.ToObject<int[]>());
						                       case "outCounts":
							                       return new KeyValuePair<GraphAttribute, object>(GraphAttribute.CountsOutAll, prop.Value.ToObject<int[]>());
						                       case "humidityIn":
							                       attr = GraphAttribute.HumidityIn;
							                       break;
						                       case "humidityOut":
							                       attr = GraphAttribute.HumidityOut;
							                       break;
						                       case "humidityC":
							                       attr = GraphAttribute.HumidityCounter;
							                       break;
						                       case "humidityEnv":
							                       attr = GraphAttribute.HumidityEnvironment;
							                       break;
						                       case "weight":
							                       attr = GraphAttribute.Weight;
							                       break;
						                       case "pressure":
							                       attr = GraphAttribute.Pressure;
							                       break;
						                       case "pressureC":
							                       attr = GraphAttribute.PressureCounter;
							                       break;
						                       case "pressureGw":
							                       attr = GraphAttribute.PressureGateway;
							                       break;
						                       case "pressureEnv":
							                       attr = GraphAttribute.PressureEnvironment;
							                       break;
						                       case "frequency":
							                       attr = GraphAttribute.Frequency;
							                       break;
						                       case "amplitude":
							                       attr = GraphAttribute.Amplitude;
							                       break;
						                       case "rssiIn":
							                       attr = GraphAttribute.RssiIn;
							                       break;
						                       case "rssiOut":
							                       attr = GraphAttribute.RssiOut;
							                       break;
						                       case "rssiGw":
							                       attr = GraphAttribute.RssiGw;
							                       break;
						                       case "rssiEnv":
							                       attr = GraphAttribute.RssiEnv;
							                       break;
						                       case "co2":
							                       attr = GraphAttribute.CO2;
							                       break;
						                       case "tvoc":
							                       attr = GraphAttribute.Tvoc;
							                       break;
						                       case "ccs811i":
							                       attr = GraphAttribute.CCS811I;
							                       break;
						                       case "ccs811v":
							                       attr = GraphAttribute.CCS811V;
							                       break;
						                       case "magX":
							                       attr = GraphAttribute.MagX;
							                       break;
						                       case "magY":
							                       attr = GraphAttribute.MagY;
							                       break;
						                       case "magZ":
							                       attr = GraphAttribute.MagZ;
							                       break;
						                       case "accX":
							                       attr = GraphAttribute.AccX;
							                       break;
						                       case "accY":
							                       attr = GraphAttribute.AccY;
							                       break;
						                       case "accZ":
							                       attr = GraphAttribute.AccZ;
							                       break;
						                       case "fft":
							                       // Like the counts, fft is kept as an int array
							                       // rather than a single float.
							                       return new KeyValuePair<GraphAttribute, object>(GraphAttribute.FFT, prop.Value.ToObject<int[]>());
						                       case "fftPeak":
							                       attr = GraphAttribute.FFTPeak;
							                       break;
						                       default:
							                       // One unrecognized name aborts the read of the
							                       // entire array, not just this point.
							                       throw new InvalidOperationException($"Unknown attribute name \"{prop.Name}\"");
					                       }

					                       // Scalar series are boxed floats: "tempIn":21.5 gives
					                       // TemperatureIn with 21.5f, and "weight":17 gives 17f.
					                       // Readers of AttributeValues must cast by attribute, to
					                       // float here or to int[] for the three array series.
					                       return new KeyValuePair<GraphAttribute, object>(attr, prop.Value.Value<float>());
				                       })
				                       .ToDictionary(kv => kv.Key, kv => kv.Value)
			};
		}
	}
}

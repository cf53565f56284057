/*
 * Data shapes the client reads from and writes to the server with Newtonsoft.Json: graph points, a
 * hive's latest readings and status flags, and the honey harvest, inspection and to-do records
 * that the link types in EditDataDtos nest. JSON keys come from the JsonProperty names. Dates,
 * free text and enums go through the converters named on each property. The same objects can be
 * turned into form data by DtoExtensions.ToFormData, which keys parts by property name and skips
 * arrays other than byte arrays.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using HiveServer.Client.Enums;
using HiveServer.Client.Converters;

namespace HiveServer.Client.Dtos
{
    /// <summary>
    /// Carries no Preserve attribute and no JsonProperty names, so Json.NET binds keys such as
    /// "time" to these properties by its usual case-insensitive name match.
    /// </summary>
    public class GraphPointsDto
    {
        public long Time { get; set; }
        /// <summary>
        /// Dictionary keys are parsed from JSON property names into GraphAttribute members. Values
        /// stay untyped, so a number arrives as whatever Json.NET picks for it, such as long or
        /// double.
        /// </summary>
        public Dictionary<GraphAttribute, object> AttributeValues { get; set; }
    }

    /// <summary>
    /// Preserve with AllMembers keeps every member through the Xamarin linker, since the properties
    /// are reached only by reflection during serialization.
    /// </summary>
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class HiveDto
    {
        [JsonProperty("text")]
        public string[] Text { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore skips a JSON null on read, leaving the property null, and
        /// leaves the key out on write when the value is null.
        /// </summary>
        [JsonProperty("weightToday", NullValueHandling = NullValueHandling.Ignore)]
        public double? WeightToday { get; set; }

        [JsonProperty("weightWeek", NullValueHandling = NullValueHandling.Ignore)]
        public double? WeightWeek { get; set; }

        [JsonProperty("weightMonth", NullValueHandling = NullValueHandling.Ignore)]
        public double? WeightMonth { get; set; }

        [JsonProperty("activeBees")]
        public long ActiveBees { get; set; }

        [JsonProperty("bees")]
        public long Bees { get; set; }

        [JsonProperty("motherStatus")]
        public long MotherStatus { get; set; }

        [JsonProperty("swarming")]
        public long Swarming { get; set; }

        [JsonProperty("status")]
        public long Status { get; set; }

        /// <summary>
        /// Non-nullable with no Ignore, so a JSON null here is a conversion error. When read
        /// through ServerClient.GetAsync that error is marked handled and HumidityIn stays 0, as
        /// with the other plain numbers here.
        /// </summary>
        [JsonProperty("humidityIn")]
        public double HumidityIn { get; set; }

        /// <summary>
        /// Nullable but without Ignore, so a null is read as null and written back as an explicit
        /// null key.
        /// </summary>
        [JsonProperty("tempIn")]
        public double? TempIn { get; set; }

        [JsonProperty("pressure", NullValueHandling = NullValueHandling.Ignore)]
        public double? Pressure { get; set; }

        [JsonProperty("frequency")]
        public string Frequency { get; set; }

        [JsonProperty("amplitude")]
        public double Amplitude { get; set; }

        [JsonProperty("fftPeak")]
        public long FftPeak { get; set; }

        [JsonProperty("fftShape")]
        public string FftShape { get; set; }

        [JsonProperty("vbatOut", NullValueHandling = NullValueHandling.Ignore)]
        public double? VbatOut { get; set; }

        [JsonProperty("tempOut", NullValueHandling = NullValueHandling.Ignore)]
        public double? TempOut { get; set; }

        [JsonProperty("humidityOut", NullValueHandling = NullValueHandling.Ignore)]
        public double? HumidityOut { get; set; }

        [JsonProperty("weight", NullValueHandling = NullValueHandling.Ignore)]
        public double? Weight { get; set; }

        [JsonProperty("rssiOut", NullValueHandling = NullValueHandling.Ignore)]
        public long? RssiOut { get; set; }

        [JsonProperty("vbatGw")]
        public double? VbatGw { get; set; }

        [JsonProperty("rssiGw")]
        public long? RssiGw { get; set; }

        [JsonProperty("gsmSignal")]
        public long GsmSignal { get; set; }

        [JsonProperty("vbatIn")]
        public double? VbatIn { get; set; }

        /// <summary>
        /// ToFormData skips arrays, so Text and Fft travel only as JSON.
        /// </summary>
        [JsonProperty("fft")]
        public long[] Fft { get; set; }

        [JsonProperty("rssiIn")]
        public long? RssiIn { get; set; }

        /// <summary>
        /// On these bool flags, Ignore means a JSON null leaves false in place instead of failing
        /// to convert null to bool.
        /// </summary>
        [JsonProperty("pollen", NullValueHandling = NullValueHandling.Ignore)]
        public bool Pollen { get; set; }

        [JsonProperty("closed", NullValueHandling = NullValueHandling.Ignore)]
        public bool Closed { get; set; }

        [JsonProperty("open", NullValueHandling = NullValueHandling.Ignore)]
        public bool Open { get; set; }

        [JsonProperty("eggs", NullValueHandling = NullValueHandling.Ignore)]
        public bool Eggs { get; set; }

        [JsonProperty("mother", NullValueHandling = NullValueHandling.Ignore)]
        public bool Mother { get; set; }

        [JsonProperty("fetusOpened", NullValueHandling = NullValueHandling.Ignore)]
        public bool FetusOpened { get; set; }

        [JsonProperty("fetusClosed", NullValueHandling = NullValueHandling.Ignore)]
        public bool FetusClosed { get; set; }

        [JsonProperty("toCheck", NullValueHandling = NullValueHandling.Ignore)]
        public bool ToCheck { get; set; }

        [JsonProperty("projectName")]
        public string ProjectName { get; set; }

        [JsonProperty("upFreq")]
        public long UpFreq { get; set; }

        [JsonProperty("co2")]
        public long Co2 { get; set; }

        [JsonProperty("tvoc")]
        public long TVOC { get; set; }

        [JsonProperty("ccs811i")]
        public long CCS811I { get; set; }

        [JsonProperty("ccs811v")]
        public long CCS881V { get; set; }

        [JsonProperty("accX")]
        public float AccX { get; set; }

        [JsonProperty("accY")]
        public float AccY { get; set; }

        [JsonProperty("accZ")]
        public float AccZ { get; set; }

        [JsonProperty("magX")]
        public float MagX { get; set; }

        [JsonProperty("magY")]
        public float MagY { get; set; }

        [JsonProperty("magZ")]
        public float MagZ { get; set; }
    }

    /// <summary>
    /// Harvest record nested by HiveHoneyHarvestDto. Its Weight is optional.
    /// </summary>
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class HoneyHarvestDto
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Dates pass through MillisecondEpochConverter here, and ToFormData uses its
        /// ToUnixTimeString for the same property.
        /// </summary>
        [JsonProperty("date")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime Date { get; set; }

        [JsonProperty("weight")]
        public long? Weight { get; set; }

        /// <summary>
        /// Read from JSON as a base64 string, which Json.NET maps to byte[]. In form data it
        /// becomes the image_file.jpg file part.
        /// </summary>
        [JsonProperty("image")]
        public byte[] Image { get; set; }

        [JsonProperty("notes")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Notes { get; set; }
    }

    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class InspectionDto
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("date")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime Date { get; set; }

        [JsonProperty("isQueen")]
        public bool IsQueen { get; set; }

        [JsonProperty("isEggs")]
        public bool IsEggs { get; set; }

        [JsonProperty("isLarva")]
        public bool IsLarva { get; set; }

        [JsonProperty("isBrood")]
        public bool IsBrood { get; set; }

        [JsonProperty("queenCels")]
        public long? QueenCels { get; set; }

        [JsonProperty("image")]
        public byte[] Image { get; set; }

        [JsonProperty("honey")]
        public long? Honey { get; set; }

        [JsonProperty("brood")]
        public long? Brood { get; set; }

        [JsonProperty("openComb")]
        public long? OpenComb { get; set; }

        [JsonProperty("foundation")]
        public long? Foundation { get; set; }

        [JsonProperty("treatment")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Treatment { get; set; }

        [JsonProperty("problems")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Problems { get; set; }

        [JsonProperty("feed")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Feed { get; set; }

        [JsonProperty("notes")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Notes { get; set; }

        /// <summary>
        /// The initializers run before Json.NET fills the object, so an inspection without a
        /// colonyCondition or temperament key keeps Good and Neutral. Values that are present go
        /// through EnumConverter as numbers.
        /// </summary>
        [JsonProperty("colonyCondition")]
        [JsonConverter(typeof(EnumConverter))]
        public ColonyCondition ColonyCondition { get; set; } = ColonyCondition.Good;

        [JsonProperty("temperament")]
        [JsonConverter(typeof(EnumConverter))]
        public Temperament Temperament { get; set; } = Temperament.Neutral;
    }

    /// <summary>
    /// To-do record nested by HiveTodo, with the same date and notes handling as the harvest.
    /// </summary>
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class TodoDto
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("date")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime Date { get; set; }

        [JsonProperty("notes")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Notes { get; set; }
    }
}

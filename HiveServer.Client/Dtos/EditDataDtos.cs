/*
 * Shapes for editing apiaries and hives. An apiary lists ApiaryHiveDto links, and each link
 * carries its hive as an ApHiveDto. A hive in turn lists link objects that pair its id with an
 * inspection, honey harvest or to-do from DataDtos. Each link holds both ids beside the nested
 * record, like a join row. Strings go through StringValueConverter and dates through
 * MillisecondEpochConverter when read or written as JSON.
 */
using Newtonsoft.Json;
using HiveServer.Client.Converters;
using System;

namespace HiveServer.Client.Dtos
{
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class ApHiveDto
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Name { get; set; }

        [JsonProperty("uniqueId")]
        [JsonConverter(typeof(StringValueConverter))]
        public string UniqueId { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Type { get; set; }

        [JsonProperty("queenName")]
        [JsonConverter(typeof(StringValueConverter))]
        public string QueenName { get; set; }

        [JsonProperty("queenDob")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime QueenDob { get; set; }

        [JsonProperty("notes")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Notes { get; set; }

        /// <summary>
        /// ToFormData sends this as the image file part but skips the link arrays below, so those
        /// travel only as JSON.
        /// </summary>
        [JsonProperty("image")]
        public byte[] Image { get; set; }

        [JsonProperty("hiveInspections")]
        public HiveInspectionDto[] HiveInspections { get; set; }

        [JsonProperty("hiveHoneyHarvests")]
        public HiveHoneyHarvestDto[] HiveHoneyHarvests { get; set; }

        [JsonProperty("hiveToDos")]
        public HiveTodo[] HiveToDos { get; set; }

        /// <summary>
        /// Starts at 1 unless the JSON sets it. A JSON null makes it null, which ToFormData then
        /// leaves out.
        /// </summary>
        [JsonProperty("supers")]
        public int? Supers { get; set; } = 1;

        /// <summary>
        /// WhiteOrGray is kept when the key is absent. Otherwise EnumConverter reads the number,
        /// and ToFormData sends the same numeric form.
        /// </summary>
        [JsonProperty("queenColor")]
        [JsonConverter(typeof(EnumConverter))]
        public Enums.QueenColor QueenColor { get; set; } = Enums.QueenColor.WhiteOrGray;
    }

    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class ApiaryDto
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("apiaryName")]
        [JsonConverter(typeof(StringValueConverter))]
        public string ApiaryName { get; set; }

        [JsonProperty("uniqueId")]
        [JsonConverter(typeof(StringValueConverter))]
        public string UniqueId { get; set; }

        [JsonProperty("address")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Address { get; set; }

        /// <summary>
        /// Lat and Lng have no Ignore setting, so null coordinates are written as null in JSON but
        /// omitted from form data.
        /// </summary>
        [JsonProperty("lat")]
        public double? Lat { get; set; }

        [JsonProperty("lng")]
        public double? Lng { get; set; }

        [JsonProperty("image")]
        public byte[] Image { get; set; }

        [JsonProperty("notes")]
        [JsonConverter(typeof(StringValueConverter))]
        public string Notes { get; set; }

        [JsonProperty("apiaryHives")]
        public ApiaryHiveDto[] ApiaryHives { get; set; }
    }

    /// <summary>
    /// If this object is passed to ToFormData directly, a non-null ApHive hits the unsupported-type
    /// case and throws. Inside ApiaryDto the whole array is skipped.
    /// </summary>
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class ApiaryHiveDto
    {
        [JsonProperty("apiaryID")]
        public long ApiaryId { get; set; }

        [JsonProperty("hiveID")]
        public long HiveId { get; set; }

        [JsonProperty("apHive")]
        public ApHiveDto ApHive { get; set; }
    }

    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class HiveHoneyHarvestDto
    {
        [JsonProperty("hiveID")]
        public long HiveId { get; set; }

        [JsonProperty("honeyHarvestID")]
        public long HoneyHarvestId { get; set; }

        [JsonProperty("honeyHarvest")]
        public HoneyHarvestDto HoneyHarvest { get; set; }
    }

    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class HiveInspectionDto
    {
        [JsonProperty("hiveID")]
        public long HiveId { get; set; }

        [JsonProperty("inspectionID")]
        public long InspectionId { get; set; }

        [JsonProperty("inspection")]
        public InspectionDto Inspection { get; set; }
    }

    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class HiveTodo
    {
        [JsonProperty("hiveID")]
        public long HiveId { get; set; }

        [JsonProperty("toDoID")]
        public long TodoId { get; set; }

        [JsonProperty("toDo")]
        public TodoDto Todo { get; set; }
    }
}

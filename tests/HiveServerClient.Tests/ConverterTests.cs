/*
 * Checks the server client's JSON converters against hand-written JSON. GraphPointArrayConverter
 * reads graph points by matching property names to GraphAttribute descriptions. The DTO tests
 * cover null-like strings, strings that need escaping, and enums given as numbers or numeric
 * strings. MillisecondEpochConverter writes a DateTime as Unix milliseconds and reads it back.
 */
using System;
using System.Linq;
using HiveServer.Client;
using HiveServer.Client.Converters;
using HiveServer.Client.Dtos;
using HiveServer.Client.Enums;
using Newtonsoft.Json;
using Xunit;

public class ConverterTests
{
    /// <summary>
    /// These attributes take integer arrays as JSON values; every other attribute takes a single
    /// number.
    /// </summary>
    static readonly GraphAttribute[] Arrays = { GraphAttribute.CountsInAll, GraphAttribute.CountsOutAll, GraphAttribute.FFT };

    [Fact]
    public void GraphPointsMapEveryDescriptionScalarsAsFloatArraysAsIntArrays()
    {
        var all = ((GraphAttribute[])Enum.GetValues(typeof(GraphAttribute))).Where(a => a != GraphAttribute.Unknown).ToArray();
        // Builds one object with time 5 and a key for each attribute description, giving [1,2] to
        // the array attributes and 1.5 to the rest. A bare 7 follows; it is not an object and, as
        // Single asserts, yields no point.
        var json = "[{\"time\":5," + string.Join(",", all.Select(a => $"\"{a.GetDescription()}\":" + (Arrays.Contains(a) ? "[1,2]" : "1.5"))) + "},7]";
        var point = JsonConvert.DeserializeObject<GraphPointsDto[]>(json, new GraphPointArrayConverter()).Single();
        Assert.Equal(5, point.Time);
        // The sorted keys equal the full attribute list, so every description maps back to its
        // attribute.
        Assert.Equal(all, point.AttributeValues.Keys.OrderBy(a => a));
        foreach (var a in all)
            Assert.Equal(Arrays.Contains(a) ? new[] { 1, 2 } : (object)1.5f, point.AttributeValues[a]);
    }

    [Fact]
    public void GraphPointWithUnknownNameFails()
    {
        // A property name that matches no included attribute description throws instead of being
        // skipped.
        Assert.Throws<InvalidOperationException>(() =>
            JsonConvert.DeserializeObject<GraphPointsDto[]>("[{\"time\":1,\"Unknown\":2}]", new GraphPointArrayConverter()));
    }

    [Theory]
    [InlineData("\"\"", null)]
    [InlineData("\"null\"", null)]
    [InlineData("\"undefined\"", null)]
    [InlineData("null", null)]
    [InlineData("\"Home\"", "Home")]
    public void StringValuesMeaningNothingReadAsNull(string json, string expected)
    {
        // The empty string, the words null and undefined, and JSON null all read as null; any
        // other text passes through unchanged.
        Assert.Equal(expected, JsonConvert.DeserializeObject<ApiaryDto>("{\"notes\":" + json + "}").Notes);
    }

    [Fact]
    public void StringValuesWriteAsQuotedJsonThatReadsBack()
    {
        // The quotes, braces and backslash must be escaped on writing to survive the round trip.
        var text = "Hive \"A\", {north} \\ row";
        var json = JsonConvert.SerializeObject(new ApiaryDto { Notes = text });
        Assert.Equal(text, JsonConvert.DeserializeObject<ApiaryDto>(json).Notes);
    }

    [Fact]
    public void EnumsReadFromNumbersAndNumericStrings()
    {
        // colonyCondition arrives as the number 1 and temperament as the string "3", and both read
        // as enum members.
        var inspection = JsonConvert.DeserializeObject<InspectionDto>("{\"colonyCondition\":1,\"temperament\":\"3\"}");
        Assert.Equal(ColonyCondition.Weak, inspection.ColonyCondition);
        Assert.Equal(Temperament.Aggressive, inspection.Temperament);
        Assert.Equal(QueenColor.Blue, JsonConvert.DeserializeObject<ApHiveDto>("{\"queenColor\":5}").QueenColor);
    }

    [Fact]
    public void MillisecondEpochRoundTripKeepsLocalTime()
    {
        var local = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
        var json = JsonConvert.SerializeObject(local, new MillisecondEpochConverter());
        // The written JSON is a bare number, the Unix milliseconds of that local instant. Reading
        // it back gives the same value with Kind Local.
        Assert.Equal(new DateTimeOffset(local).ToUnixTimeMilliseconds().ToString(), json);
        var back = JsonConvert.DeserializeObject<DateTime>(json, new MillisecondEpochConverter());
        Assert.Equal(local, back);
        Assert.Equal(DateTimeKind.Local, back.Kind);
    }
}

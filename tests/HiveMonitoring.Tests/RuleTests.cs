/*
 * Tests the rules behind the screens: range percentages, unit formatting of hive values, the
 * history cache of GraphDataStorageService, the three-day weather summary and the sample window of
 * PlotData series. The fixture is used only to post data to the server.
 * GraphDataStorageService.Instance is shared, so each test uses its own hive ids to keep cached
 * history apart.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using HiveMonitoring;
using HiveMonitoring.Extensions;
using HiveMonitoring.Models;
using HiveMonitoring.Services;
using HiveServer.Client.Dtos;
using HiveServer.Client.Enums;
using Xunit;
using Range = HiveMonitoring.Models.Range;

[Collection("App")]
public class RuleTests
{
    readonly AppFixture _fixture;
    readonly GraphDataStorageService _storage = GraphDataStorageService.Instance;

    public RuleTests(AppFixture fixture) => _fixture = fixture;

    [Theory]
    [InlineData(10, 20, 15, 50)]
    [InlineData(10, 20, 5, 0)]
    [InlineData(10, 20, 25, 100)]
    [InlineData(-120, -40, -100, 25)]
    public void RangeGivesClampedPercentage(float min, float max, double value, float expected)
    {
        // 15 in 10–20 gives 50, 5 clamps to 0 and 25 to 100; -100 in -120 to -40 gives (-100 +
        // 120) / 80 = 25 percent.
        Assert.Equal(expected, new Range { Min = min, Max = max }.ToPercentage(value));
    }

    [Theory]
    [InlineData(0, 0, "10 kg", "20 °C", "60 %")]
    [InlineData(1, 1, "22 lb", "68 °F", "60 %")]
    public void HiveTextsFollowUnitSettings(int weightUnit, int temperatureUnit, string weight, string temperature, string battery)
    {
        var settings = Settings.Instance;
        var hive = new HiveViewModel(new HiveDto { Weight = 10, TempIn = 20, VbatIn = 3.84, Text = new string[0] });
        try
        {
            settings.Weight = settings.WeightUnits[weightUnit];
            settings.Temperature = settings.TemperatureUnits[temperatureUnit];
            // The settings change after the view model exists, so its texts are formatted when
            // read. 10 kg becomes 22 lb and 20 °C becomes 68 °F, while the battery text stays 60 %
            // in both cases.
            Assert.Equal((weight, temperature, battery), (hive.Weight, hive.TempIn, hive.VbatIn));
        }
        finally
        {
            settings.Weight = settings.WeightUnits[0];
            settings.Temperature = settings.TemperatureUnits[0];
        }
    }

    [Fact]
    public async Task HistoryIsCachedUntilForced()
    {
        var now = DateTime.Now;
        await _fixture.Device("/api/hives", new { id = 910, name = "Cache" });
        await Sample(910, now.AddHours(-3), 1f);
        await Sample(910, now.AddHours(-2), 2f);
        // Samples at -3 h, -2 h and -10 h; the last lies outside the first windows below.
        await Sample(910, now.AddHours(-10), 0f);

        // The window from -4 h to now holds only the -3 h and -2 h samples.
        Assert.Equal(new float?[] { 1, 2 }, await Temperatures(now.AddHours(-4), now, false));
        await Sample(910, now.AddHours(-1), 3f);
        // Without force, a window ending a minute later is served from the cache, so the new -1 h
        // sample is missing.
        Assert.Equal(new float?[] { 1, 2 }, await Temperatures(now.AddHours(-4), now.AddMinutes(1), false));
        // Forcing reloads from the server and picks up the -1 h sample.
        Assert.Equal(new float?[] { 1, 2, 3 }, await Temperatures(now.AddHours(-4), now.AddMinutes(1), true));
        // A window reaching 12 hours back loads the uncached older part, adding the -10 h sample
        // without force.
        Assert.Equal(new float?[] { 0, 1, 2, 3 }, await Temperatures(now.AddHours(-12), now.AddMinutes(1), false));
    }

    [Fact]
    public async Task FailedHistoryLoadThrowsAndEndsLoading()
    {
        // Hive 919 was never posted, so the load fails; WaitAsync limits the wait to ten seconds.
        var load = _storage.GetPlotDataAsync(919, new[] { GraphAttribute.TemperatureIn }, 0, DateTime.Now.ToUnixTime(), true);
        await Assert.ThrowsAsync<HttpRequestException>(() => load.WaitAsync(TimeSpan.FromSeconds(10)));
        // The failure must still end the storage's Loading state.
        Assert.False(_storage.Loading);
    }

    [Theory]
    [InlineData(920, new[] { 0, 1, 2 })]
    [InlineData(921, new[] { 0, 2 })]
    public async Task LastThreeDaysAreSummarisedNewestFirst(int hiveId, int[] days)
    {
        // The three days end with the last one whose ten samples, 01:00 to 10:00, are all in the
        // past.
        var start = DateTime.Now.Hour < 12 ? DateTime.Today.AddDays(-3) : DateTime.Today.AddDays(-2);
        await _fixture.Device("/api/hives", new { id = hiveId, name = "Weather" });
        // Ten hourly samples per listed day d, with tempOut 10 + d and humidityOut 50 + d, so each
        // day's max, mean and min are equal.
        await _fixture.Device($"/api/hives/{hiveId}/history", days.SelectMany(d => Enumerable.Range(1, 10).Select(h =>
            new { time = start.AddDays(d).AddHours(h).ToUnixTime(), tempOut = 10f + d, humidityOut = 50f + d })).ToArray());

        var day = await _storage.GetLastDayWeatherDataAsync(hiveId, false);

        // Hive 921 lacks a middle day and gets no summary. For 920, 1 is the newest day (d = 2,
        // values 12 and 52), 2 the middle and 3 the oldest.
        if (days.Length < 3)
            Assert.Null(day);
        else
            Assert.Equal((12f, 11f, 10f, 52f, 51f, 50f), (day.TemperatureMax1, day.TemperatureMean2, day.TemperatureMin3,
                day.HumidityMax1, day.HumidityMean2, day.HumidityMin3));
    }

    [Theory]
    [InlineData(5, 12, 0, 20, new[] { 7, 8, 9, 10, 11 })]
    [InlineData(5, 3, 0, 2, new[] { 0, 1, 2 })]
    [InlineData(5, 12, 8.7f, 9.2f, new[] { 8, 9 })]
    [InlineData(5, 0, 0, -1, new int[0])]
    public void SeriesPointsCoverRetainedSamplesInWindow(int capacity, int added, float xMin, float xMax, int[] expected)
    {
        // With capacity 5 and 12 samples added, only samples 7 to 11 remain.
        var data = new PlotData<int>(capacity);
        for (var i = 0; i < added; i++)
            data.AddSample(i);

        // Sample s becomes the point (s, 10s). The 8.7–9.2 case shows that a fractional window
        // start still includes the sample at 8, and the empty case yields no points.
        var points = data.GetSeries(s => (s, s * 10f), "n", System.Drawing.Color.Red).GetPoints(xMin, xMax);

        Assert.Equal(expected.Select(i => ((float)i, (float?)i * 10)), points.Select(p => (p.X, p.Y)));
    }

    /// <summary>
    /// Posts one inside-temperature sample for the hive at the given time.
    /// </summary>
    Task Sample(int hive, DateTime time, float temperature) =>
        _fixture.Device($"/api/hives/{hive}/history", new { time = time.ToUnixTime(), tempIn = temperature });

    /// <summary>
    /// The first DateTime is the window start and the second its end, as the calls pass them.
    /// Points are read from MinIndex to MaxIndex and only their Y values returned.
    /// </summary>
    async Task<float?[]> Temperatures(DateTime to, DateTime from, bool force)
    {
        var plot = await _storage.GetPlotDataAsync(910, new[] { GraphAttribute.TemperatureIn }, to.ToUnixTime(), from.ToUnixTime(), force);
        return plot.GetSeries(v => (v.Time, (float?)v.Values[GraphAttribute.TemperatureIn]), "t", System.Drawing.Color.Red)
            .GetPoints(plot.MinIndex, plot.MaxIndex).Select(p => p.Y).ToArray();
    }
}

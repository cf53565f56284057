/*
 * Runs the server client against the in-process stub server over HTTP. Each test instance starts
 * the shared host first, so the server URL is set before the ServerClient is made. Each instance
 * also uses a fresh token, so every test starts from an empty store. One test creates an apiary
 * with a hive and an inspection, then updates and deletes it; another checks that a request
 * without a token is refused. The last test posts hive history as a device would and pages through
 * it newest first.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using HiveServer;
using HiveServer.Client;
using HiveServer.Client.Converters;
using HiveServer.Client.Dtos;
using HiveServer.Client.Enums;
using Newtonsoft.Json;
using Xunit;

public class ServerClientTests
{
    /// <summary>
    /// A new GUID for each test instance keeps this test's data apart from every other test on the
    /// shared server.
    /// </summary>
    readonly string _token = Guid.NewGuid().ToString();
    readonly ServerClient _client;

    public ServerClientTests()
    {
        HiveServerHost.Start();
        _client = new ServerClient(_token, true);
    }

    [Fact]
    public async Task ApiaryIsCreatedChangedAndDeleted()
    {
        await _client.PostAsync("/api/apiary/", new ApiaryDto { ApiaryName = "Home", Lat = 51.25, Notes = "n", Image = new byte[] { 1, 2, 3 } });
        var apiary = (await _client.GetAsync<ApiaryDto[]>("/api/apiary")).Single();
        // Lng was never sent, so it reads back as null.
        Assert.Equal(("Home", 51.25, "n", (double?)null), (apiary.ApiaryName, apiary.Lat, apiary.Notes, apiary.Lng));
        Assert.Equal(new byte[] { 1, 2, 3 }, apiary.Image);

        var dob = new DateTime(2023, 4, 5, 6, 7, 8, DateTimeKind.Local);
        await _client.PostAsync($"/api/apiary-hive/{apiary.Id}", new ApHiveDto { Name = "A1", QueenDob = dob, QueenColor = QueenColor.Red });
        var hive = (await _client.GetAsync<ApiaryDto[]>("/api/apiary")).Single().ApiaryHives.Single();
        await _client.PostAsync($"/api/inspection/{hive.HiveId}", new InspectionDto { IsQueen = true, Temperament = Temperament.Calm });
        // The update sends only the id and a new name.
        await _client.PutAsync($"/api/apiary/{apiary.Id}", new ApiaryDto { Id = apiary.Id, ApiaryName = "Field" });

        apiary = (await _client.GetAsync<ApiaryDto[]>("/api/apiary")).Single();
        var apHive = apiary.ApiaryHives.Single().ApHive;
        var inspection = apHive.HiveInspections.Single();
        // Notes is still "n" after the update, so fields left out of the PUT are kept.
        Assert.Equal(("Field", "n", apiary.Id), (apiary.ApiaryName, apiary.Notes, hive.ApiaryId));
        // Supers was never sent but reads back as 1; the local queen date of birth round-trips
        // unchanged.
        Assert.Equal(("A1", dob, QueenColor.Red, 1), (apHive.Name, apHive.QueenDob, apHive.QueenColor, apHive.Supers));
        Assert.Equal((apHive.Id, true, Temperament.Calm), (inspection.HiveId, inspection.Inspection.IsQueen, inspection.Inspection.Temperament));

        await _client.DeleteAsync($"/api/apiary/{apiary.Id}");
        Assert.Empty(await _client.GetAsync<ApiaryDto[]>("/api/apiary"));
        await Assert.ThrowsAsync<HttpRequestException>(() => _client.DeleteAsync($"/api/apiary/{apiary.Id}"));
        await Assert.ThrowsAsync<HttpRequestException>(() => _client.PostAsync($"/api/todo/{apHive.Id}", new TodoDto()));
    }

    [Fact]
    public async Task RequestWithoutTokenIsRefused()
    {
        await Assert.ThrowsAsync<HttpRequestException>(() => new ServerClient(null, true).GetAsync<ApiaryDto[]>("/api/apiary"));
    }

    [Fact]
    public async Task HistoryPagesNewestFirstBelowFromAndHiveShowsNewestSample()
    {
        // The device side posts through a plain HttpClient with the same token header, not through
        // ServerClient.
        var device = new HttpClient { BaseAddress = new Uri(HiveServerHost.Start()) };
        device.DefaultRequestHeaders.Add("X-Auth-Token", _token);
        (await device.PostAsJsonAsync("/api/hives", new { id = 7, name = "H7" })).EnsureSuccessStatusCode();
        var day = 86400000L;
        (await device.PostAsJsonAsync("/api/hives/7/history", Enumerable.Range(0, 5).Select(i => new { time = 100 * day + i * day / 4, weight = 10.0 + i, tempIn = 30 }))).EnsureSuccessStatusCode();

        const string url = "/api/hives/7/history?reverse=true&from={0}&attributes=weight;Unknown&limit=2";
        var converter = new JsonConverter[] { new GraphPointArrayConverter() };
        // With from set to day 101, the sample at exactly day 101 is left out, so the newest two
        // are at 100.75 and 100.5 days and the first has weight 13. Listing Unknown among the
        // attributes does not make the request fail.
        var page = await _client.GetAsync<GraphPointsDto[]>(string.Format(url, 100 * day + day), converter);
        Assert.Equal(new[] { 100 * day + 3 * day / 4, 100 * day + day / 2 }, page.Select(p => p.Time));
        Assert.Equal(13f, page[0].AttributeValues.Single(a => a.Key == GraphAttribute.Weight).Value);
        // Passing the last time as the next from continues without overlap, giving 100.25 and 100
        // days.
        page = await _client.GetAsync<GraphPointsDto[]>(string.Format(url, page[1].Time), converter);
        Assert.Equal(new[] { 100 * day + day / 4, 100 * day }, page.Select(p => p.Time));

        await _client.PutJsonAsync("/api/hives/7", new HiveDto { Id = 7, Pollen = true, ToCheck = true });
        var hive = (await _client.GetAsync<HiveDto[]>("/api/hives")).Single();
        // The hive shows the newest sample: weight 14 and tempIn 30. WeightToday is 4, which is 14
        // minus the first weight of 10. The name stays H7 even though the PUT left it out.
        Assert.Equal(("H7", 14.0, 30.0, 4.0, true, true), (hive.Name, hive.Weight, hive.TempIn, hive.WeightToday, hive.Pollen, hive.ToCheck));
        Assert.Empty(hive.Text);
    }
}

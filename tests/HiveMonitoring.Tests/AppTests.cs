/*
 * Tests the app as a whole on the one App shared by the "App" collection. They cover the shell and
 * its resources, the culture taken from the OS culture double, how network state changes drive
 * hive refreshes and alerts, where the API key and device token are stored, and how a new key
 * rebuilds the server client. The managers are singletons shared by every test in the collection.
 * So each test that changes global state (culture, account, alert subscriptions) puts it back in a
 * finally block, and key switches wait for the hive reload so no refresh runs into the next test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using HiveMonitoring;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using HiveServer.Client.Dtos;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Range = HiveMonitoring.Models.Range;
using Xunit;

[Collection("App")]
public class AppTests
{
    readonly AppFixture _fixture;

    public AppTests(AppFixture fixture) => _fixture = fixture;

    [Fact]
    public void AppShowsShellWithAppResources()
    {
        Assert.IsType<AppShell>(_fixture.App.MainPage);
        Assert.Equal(4.2f, ((Range)_fixture.App.Resources["InternalVoltageRange"]).Max);
        Assert.IsType<Style>(_fixture.App.Resources["IntervalButton"]);
        // Location is a path such as "//main/…"; trimming the slashes and taking the first segment
        // gives the top route, so the check holds whatever page is pushed under it.
        Assert.Equal("main", Shell.Current.CurrentState.Location.ToString().Trim('/').Split('/')[0]);
    }

    [Theory]
    [InlineData("sk-SK", "sk-SK")]
    [InlineData("no such culture!", null)]
    public void CultureComesFromOsOrFallsBack(string osCulture, string expected)
    {
        var current = CultureInfo.CurrentCulture;
        // CultureName is static and is what the fixture's double returns from GetCultureName, so
        // it must be set before the App constructor asks for it.
        AppFixture.CultureName = osCulture;
        try
        {
            new App();
            // For an unparseable name the default culture keeps the value captured before, which
            // is why a null expectation maps to current.Name.
            Assert.Equal(expected ?? current.Name, CultureInfo.DefaultThreadCurrentCulture.Name);
        }
        finally
        {
            AppFixture.CultureName = "en-US";
            // Constructing an App also makes it Application.Current, so the shared App and the
            // previous cultures are restored for later tests.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = current;
            Application.Current = _fixture.App;
        }
    }

    [Fact]
    public async Task InternetRefreshesHivesOtherStatesWarn()
    {
        var alerts = new List<string>();
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => alerts.Add(a.Message));
        try
        {
            // Refreshing first means hive 901, posted next, can only appear through the refresh
            // that reconnecting triggers.
            await HiveManager.Instance.Refresh();
            await _fixture.Device("/api/hives", new { id = 901, name = "Linden" });

            // A connection other than full Internet only raises the warning; no reload happens, so
            // 901 must still be missing.
            Connectivity.NetworkAccess = NetworkAccess.ConstrainedInternet;
            Assert.Contains("The network connection was lost.", alerts);
            Assert.DoesNotContain(HiveManager.Instance.Hives, h => h.Id == 901);

            // The RefreshEnded handler is attached before access returns to Internet so the event
            // cannot be missed.
            var refreshed = AppFixture.Refreshed();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            await refreshed;
            // Polled because a later pass of the refresh may update the list after RefreshEnded
            // fires.
            await AppFixture.Until(() => HiveManager.Instance.Hives.Any(h => h.Name == "Linden"));
            Assert.NotNull(HiveManager.Instance.SelectedHive);
        }
        finally
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }
    }

    [Fact]
    public async Task ApiKeyAndDeviceTokenAreKeptInDatabaseAndTokenChangesReRegister()
    {
        var manager = ServerClientManager.Instance;
        // token-1 is registered directly; token-2 arrives through the token-change message, whose
        // handler runs asynchronously, hence the wait.
        await manager.RegisterForNotifications("token-1");
        MessagingCenter.Send<object, string>(this, "NotificationTokenChanged", "token-2");
        await AppFixture.Until(() => manager.ServerDeviceToken == "token-2");

        // The app's database file is opened directly in LocalApplicationData, which the fixture
        // placed in a temp folder through XDG_DATA_HOME.
        var db = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HiveMonitoring.db3"));
        // Ordered by key, the rows are key 1 then key 2, which must hold the API key and the
        // latest device token in that order.
        var rows = db.Query<KeyValueModel>("select * from catalystLocalStorage where key in (?, ?) order by key", 1, 2);
        Assert.Equal(new[] { _fixture.ApiKey, "token-2" }, rows.Select(r => r.Value));
        Assert.True(manager.IsApiKeyPresent);

        using var http = new HttpClient { BaseAddress = _fixture.Server };
        http.DefaultRequestHeaders.Add("X-Auth-Token", _fixture.ApiKey);
        var registered = await http.GetFromJsonAsync<Registration[]>("/api/notifications");
        // Both tokens stay registered on the server; the strings are sorted so the server's order
        // does not matter.
        Assert.Equal(new[] { "token-1:android", "token-2:android" }, registered.Select(r => $"{r.token}:{r.type}").OrderBy(s => s));
    }

    [Fact]
    public async Task ChangedApiKeyRebuildsClientAndManagersReload()
    {
        var manager = ServerClientManager.Instance;
        var key = Guid.NewGuid().ToString();
        // The new key's account gets only hive 902, so after the switch the hive list must hold
        // exactly that hive.
        await _fixture.Device("/api/hives", new { id = 902, name = "Acacia" }, key);
        var oldClient = manager.Client;
        await HiveManager.Instance.Refresh();
        // The apiary is created under the fixture's key; its absence after the switch shows
        // ApiaryManager reloads for the new account too.
        await manager.Client.PostAsync("/api/apiary/", new ApiaryDto { ApiaryName = "Key test" });
        ApiaryManager.Instance.RefreshCommand.Execute(null);
        await AppFixture.Until(() => ApiaryManager.Instance.Apiaries.Any(a => a.ApiaryName == "Key test"));
        var changed = 0;
        // Counts ApiKeyChanged raised by the single ChangeApiKey call below; exactly one event is
        // expected.
        manager.ApiKeyChanged += (s, e) => changed++;
        try
        {
            await manager.ChangeApiKey(key, true);
            // Waits on both managers at once: the new account's hive present and the old account's
            // apiaries gone.
            await AppFixture.Until(() => HiveManager.Instance.Hives.Any(h => h.Name == "Acacia") && !ApiaryManager.Instance.Apiaries.Any());

            Assert.Equal(1, changed);
            Assert.NotSame(oldClient, manager.Client);
            Assert.Single(HiveManager.Instance.Hives);
        }
        finally
        {
            // SwitchAccount waits for the hive reload, so the next test starts on the fixture's
            // key with a settled list.
            await AppFixture.SwitchAccount(_fixture.ApiKey);
        }
    }

    /// <summary>
    /// Entries of /api/notifications; GetFromJsonAsync uses web JSON defaults, which match property
    /// names without regard to case.
    /// </summary>
    record Registration(string token, string type);
}

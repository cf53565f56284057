/*
 * Exercises the pages as a user would: it toggles switches, clicks buttons, taps gestures, pulls
 * to refresh and picks from pickers. It then reads back label texts, graph data or server state,
 * and hive data is seeded on the server through the fixture's Device. The helpers at the end walk
 * the element tree. All finds descendants of a type, Texts reads every label, Card waits for a
 * hive's frame, and Pull performs one full pull-to-refresh and waits for the hive list's refresh
 * to end. Tests that change the account, unit settings or alert subscriptions restore them in
 * finally blocks, since settings and managers are shared across the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using HiveMonitoring;
using HiveMonitoring.Controls;
using HiveMonitoring.Enums;
using HiveMonitoring.Extensions;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using HiveMonitoring.Views;
using HivePlots;
using WeatherPredictor;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[Collection("App")]
public class PageTests
{
    readonly AppFixture _fixture;

    public PageTests(AppFixture fixture) => _fixture = fixture;

    [Fact]
    public async Task StatusListsHivesInUnitsAndPercentagesAndSavesFlags()
    {
        await _fixture.Device("/api/hives", new { id = 701, name = "Status" });
        // The card texts expected below are these values after unit and percentage formatting.
        await _fixture.Device("/api/hives/701/history", new { time = DateTime.Now.AddMinutes(-5).ToUnixTime(), weight = 12.5f, tempIn = 30f, vbatIn = 3.75f, rssiIn = -80f });
        var page = new StatusPage();

        // The pull reloads the hive list, so hive 701 gets a card on the page.
        await Pull(page);

        var card = await Card(page, "Status");
        // Except leaves only the expected texts the card lacks; empty means all are present,
        // whatever other labels the card has.
        Assert.Empty(new[] { "Weight: 12.5 kg", "Inside: 30 °C", "Battery in: 50 %", "Signal in: 50 %" }.Except(Texts(card)));
        // Toggling the card's first switch should save the pollen flag on the server; polling
        // Pollen 100 times at 50 ms allows about five seconds.
        All<Switch>(card).First().IsToggled = true;
        for (var i = 0; i < 100 && !await Pollen(701); i++)
            await Task.Delay(50);
        Assert.True(await Pollen(701));
    }

    [Fact]
    public async Task GraphsLoadChosenHiveForIntervalAndFocusEnlarges()
    {
        var now = DateTime.Now;
        var gates = Enumerable.Range(1, 12).ToArray();
        await _fixture.Device("/api/hives", new { id = 704, name = "Graphs" });
        // The samples are three days and 30 hours old: a Week interval holds both, a Day interval
        // neither.
        await _fixture.Device("/api/hives/704/history", new[]
        {
            new { time = now.AddDays(-3).ToUnixTime(), tempIn = 30f, vbatIn = 3.75f, inCounts = gates, outCounts = gates, fft = new[] { 2, 4 }, amplitude = 1.5f },
            new { time = now.AddHours(-30).ToUnixTime(), tempIn = 31f, vbatIn = 4.2f, inCounts = gates, outCounts = gates, fft = new[] { 4, 0 }, amplitude = 0.5f },
        });
        // Hive 703 has no history and is picked later to show the graphs emptying.
        await _fixture.Device("/api/hives", new { id = 703, name = "Empty" });
        await HiveManager.Instance.Refresh();
        HiveManager.Instance.SelectedHive = HiveManager.Instance.Hives.Single(h => h.Id == 704);
        await Shell.Current.GoToAsync("//graphs");
        var page = (GraphsPage)Shell.Current.CurrentPage;
        // The carousel's items are the graph pages; indices 0, 2, 4 and 7 are the temperature,
        // battery, counter and frequency pages used below.
        var views = ((IEnumerable<ContentView>)page.FindByName<CarouselView>("Graphs").ItemsSource).ToArray();
        var temperature = (TemperaturePage)views[0];
        var counter = (CounterPage)views[4];
        var frequency = (FrequencyBarPage)views[7];
        var graph = temperature.FindByName<MultiGraphView>("GraphTemperature");
        var battery = views[2].FindByName<MultiGraphView>("GraphBattery");
        var title = (Label)Shell.GetTitleView(page);
        var picker = page.FindByName<HivePicker>("HivePicker");

        // Each page loads on its own, so this waits until all have both samples; MaxIndex 1 means
        // two points, at indices 0 and 1.
        await AppFixture.Until(() => graph.PlotData.MaxIndex == 1 && battery.PlotData.MaxIndex == 1 && frequency.Plot?.Bars.Count == 2 && counter.TotalCount > 0);
        // The two vbatIn values, 3.75 and 4.2, are expected as 50 and 100 percent.
        Assert.Equal(new float?[] { 50, 100 }, battery.Plot.Series[0].GetPoints(0, 1).Select(p => p.Y));
        // Per gate, the two samples' counts add up, giving twice each gate value.
        Assert.Equal(gates.Select(g => 2 * g), counter.InCounts);
        // The expected heights equal the per-bin mean of fft times amplitude: (2·1.5 + 4·0.5)/2 =
        // 2.5 and (4·1.5 + 0·0.5)/2 = 3.
        Assert.Equal(new[] { 2.5f, 3f }, frequency.Plot.Bars.Select(b => b.Height));
        var start = frequency.FindByName<RoundedDatePicker>("PickerStart");
        // A start two days back drops the three-day-old sample; the remaining one gives 4·0.5 = 2
        // and 0·0.5 = 0.
        start.DatePickerElement.Date = now.AddDays(-2).Date;
        await AppFixture.Until(() => frequency.Plot.Bars.Select(b => b.Height).SequenceEqual(new[] { 2f, 0f }));

        // No sample is within the last day, so the temperature graph empties to MaxIndex -1, while
        // the weight graph keeps Week, so intervals are per graph.
        All<Button>(temperature).Single(b => GraphInterval.Day.Equals(b.CommandParameter)).SendClicked();
        await AppFixture.Until(() => graph.PlotData.MaxIndex == -1);
        Assert.Equal((GraphInterval.Day, GraphInterval.Week), (graph.Interval, views[1].FindByName<MultiGraphView>("GraphWeight").Interval));
        // A sample one hour old falls inside the Day window; it shows only after the pull reloads,
        // as MaxIndex 0.
        await _fixture.Device("/api/hives/704/history", new { time = now.AddHours(-1).ToUnixTime(), tempIn = 32f });
        await Pull(temperature);
        await AppFixture.Until(() => graph.PlotData.MaxIndex == 0);

        // The graph's only button enlarges it: a copy sharing the same Lines is put into the
        // page's placeholder under a visible overlay.
        All<Button>(graph).Single().SendClicked();
        var placeholder = page.FindByName<StackLayout>("GraphPlaceholder");
        var overlay = page.FindByName<Grid>("FocusedGraphGrid");
        var copy = (MultiGraphView)placeholder.Children.Single();
        Assert.Same(graph.Lines, copy.Lines);
        Assert.True(overlay.IsVisible && placeholder.IsVisible);
        await AppFixture.Until(() => copy.PlotData.MaxIndex == 0);
        ((TapGestureRecognizer)overlay.GestureRecognizers[0]).SendTapped(overlay);
        // The overlay tap sent just above closes the enlarged copy and empties the placeholder.
        await AppFixture.Until(() => placeholder.Children.Count == 0 && !overlay.IsVisible);

        ((TapGestureRecognizer)title.GestureRecognizers[0]).SendTapped(title);
        // The title tap sent just above opens the hive picker.
        Assert.True(picker.IsVisible);
        var list = (ListView)picker.Content;
        // The row index comes from HiveManager's list, so the picker's rows are expected in the
        // same order as Hives.
        list.NotifyRowTapped(HiveManager.Instance.Hives.IndexOf(HiveManager.Instance.Hives.Single(h => h.Id == 703)));

        // Picking a row closes the picker and selects that hive, and the open graphs reload to
        // empty for it.
        Assert.False(picker.IsVisible);
        Assert.Equal("Empty", HiveManager.Instance.SelectedHive.Name);
        await AppFixture.Until(() => graph.PlotData.MaxIndex == -1 && frequency.Plot.Bars.Count == 0);
        // The closed copy is no longer updated and keeps its one point.
        Assert.Equal(0, copy.PlotData.MaxIndex);
        await Shell.Current.GoToAsync("//main");
    }

    [Fact]
    public async Task FailedGraphLoadShowsErrorAlert()
    {
        await _fixture.Device("/api/hives", new { id = 705, name = "Lost" });
        await HiveManager.Instance.Refresh();
        HiveManager.Instance.SelectedHive = HiveManager.Instance.Hives.Single(h => h.Id == 705);
        // Both pages are built while hive 705 is selected and the fixture's key is active.
        var page = new TemperaturePage();
        var frequency = new FrequencyBarPage();
        var alerts = new List<string>();
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => alerts.Add(a.Message));
        // Under a fresh key the server knows no hive 705, so every history load for it fails.
        await ServerClientManager.Instance.ChangeApiKey(Guid.NewGuid().ToString(), false);
        try
        {
            // A start older than anything loaded makes the frequency page load; the hive is unknown under this key.
            frequency.FindByName<RoundedDatePicker>("PickerStart").DatePickerElement.Date = DateTime.Today.AddYears(-10);
            await AppFixture.Until(() => alerts.Contains("msgError".Translate()));
            // Cleared so the next wait passes only on a new alert, raised by the pull.
            alerts.Clear();
            await Pull(page);
            await AppFixture.Until(() => alerts.Contains("msgError".Translate()));
        }
        finally
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            // Restores the fixture's key and waits for the reload so later tests see its hives.
            await AppFixture.SwitchAccount(_fixture.ApiKey);
        }
    }

    [Fact]
    public async Task ForecastShowsFiveDaysPerHiveWithWeatherAndFollowsUnits()
    {
        // Registers the Android forecaster that the forecast page resolves through
        // DependencyService.
        DependencyService.RegisterSingleton<IForecaster>(new WeatherPredictor.Android.Forecaster());
        // The samples run from start+1h to start+59h, ending at 11:00 two days after start. With
        // the hour check they are all in the past: before noon the last one is yesterday,
        // otherwise it is today at 11:00.
        var start = DateTime.Now.Hour < 12 ? DateTime.Today.AddDays(-3) : DateTime.Today.AddDays(-2);
        await _fixture.Device("/api/hives", new { id = 706, name = "Forecast" });
        await _fixture.Device("/api/hives/706/history", Enumerable.Range(0, 30).Select(h =>
            new { time = start.AddHours(h * 2 + 1).ToUnixTime(), tempOut = 15f + h % 12, humidityOut = 60f, weight = 20f }).ToArray());
        await HiveManager.Instance.Refresh();
        // Keeps the view model from the first refresh; the second refresh replaces the list, and
        // this discarded one is later shown to keep kg.
        var discarded = HiveManager.Instance.Hives.Single(h => h.Id == 706);
        await HiveManager.Instance.Refresh();
        HiveManager.Instance.SelectedHive = HiveManager.Instance.Hives.Single(h => h.Id == 706);
        var temperature = new TemperaturePage();
        var graph = temperature.FindByName<MultiGraphView>("GraphTemperature");
        // Reads point 29 of series 1, the last outside temperature; for h = 29, tempOut is 15 + 29
        // % 12 = 20.
        float? LastOutside() => ((IPlotLinearSource)All<PlotView>(graph).Single().Source).Series[1].GetPoints(29, 29).Single().Y;
        // Week fits all 60 hours of samples, so MaxIndex reaches 29, i.e. all 30 samples.
        All<Button>(temperature).Single(b => GraphInterval.Week.Equals(b.CommandParameter)).SendClicked();
        await AppFixture.Until(() => graph.PlotData.MaxIndex == 29);
        Assert.Equal(20f, LastOutside());
        var forecast = new ForecastPage();
        var status = new StatusPage();
        var settings = new SettingsPage();

        // Appearing starts loading the forecasts.
        forecast.SendAppearing();
        await AppFixture.Until(() => forecast.ForecastModels.Any(m => m.HiveName == "Forecast"));
        var days = forecast.ForecastModels.Single(m => m.HiveName == "Forecast").Forecasts;
        Assert.Equal(5, days.Count);
        await AppFixture.Until(() => Texts(forecast).Any(t => t.Contains(days[0].TemperatureMax)));
        Assert.EndsWith(" °C", days[0].TemperatureMax);
        try
        {
            // Index 1 of each picker selects the second unit. The card then shows 20 kg as 44.1 lb
            // and the outside temperature 20 °C as 68 °F.
            settings.FindByName<Picker>("WeightPicker").SelectedIndex = 1;
            settings.FindByName<Picker>("TemperaturePicker").SelectedIndex = 1;
            Assert.Contains("Weight: 44.1 lb", Texts(await Card(status, "Forecast")));
            // The discarded view model no longer follows settings changes.
            Assert.EndsWith(" kg", discarded.Weight);
            await AppFixture.Until(() => Math.Abs(LastOutside().Value - 68f) < 0.01f);
            // Forecasts are loaded on appearing, so hiding and showing the page again brings them
            // in °F.
            forecast.SendDisappearing();
            forecast.SendAppearing();
            await AppFixture.Until(() => forecast.ForecastModels.Any(m => m.HiveName == "Forecast"));
            Assert.EndsWith(" °F", forecast.ForecastModels.Single(m => m.HiveName == "Forecast").Forecasts[0].TemperatureMax);
            // Fresh SettingsPage and Settings instances read back index 1, so the choices are
            // stored, not only held in memory.
            Assert.Equal((1, 1), (new SettingsPage().FindByName<Picker>("WeightPicker").SelectedIndex, Convert.ToInt32(new Settings().Temperature.Value)));
        }
        finally
        {
            // Settings.Instance is shared, so the first units are put back for later tests.
            Settings.Instance.Weight = Settings.Instance.WeightUnits[0];
            Settings.Instance.Temperature = Settings.Instance.TemperatureUnits[0];
        }
    }

    [Fact]
    public async Task ForecastWithoutHivesShowsEmptyMessage()
    {
        var key = Guid.NewGuid().ToString();
        // The new account has one hive but no history, so there is no weather to forecast.
        await _fixture.Device("/api/hives", new { id = 708, name = "No weather" }, key);
        // The page exists before the switch; the message must follow from loading on appearing
        // under the new account.
        var page = new ForecastPage();
        await AppFixture.SwitchAccount(key);
        try
        {
            page.SendAppearing();
            await AppFixture.Until(() => All<Label>(page).Single(l => l.Text?.StartsWith("No forecast") == true).IsVisible);
        }
        finally
        {
            await AppFixture.SwitchAccount(_fixture.ApiKey);
        }
    }

    [Fact]
    public void AboutShowsVersionAndOpensLinksHelpBuilds()
    {
        var page = new AboutPage();
        var version = typeof(AboutPage).Assembly.GetName().Version;
        // Opening a link writes a Launcher.OpenAsync line to the console, so output is captured to
        // check which link was opened.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            All<Button>(page).First().SendClicked();
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains($"Version {version.ToString(3)} ({version.Revision})", Texts(page));
        Assert.Contains("Launcher.OpenAsync: https://github.com/xamarin/Xamarin.Forms", output.ToString());
        // HelpPage only has to build and show some label text.
        Assert.NotEmpty(Texts(new HelpPage()));
    }

    [Theory]
    [InlineData("https://app.apiaryvendor.example/install/{0}", true)]
    [InlineData("https://apiaryvendor.example.net/install/{0}", false)]
    [InlineData("https://pollinatorcause.example/other/{0}", false)]
    public async Task ScannedInstallLinkSwitchesAccount(string link, bool accepted)
    {
        // A fresh key whose account holds only hive 707, so an accepted scan must leave exactly
        // that hive listed.
        var key = Guid.NewGuid().ToString();
        await _fixture.Device("/api/hives", new { id = 707, name = "Scanned" }, key);
        // The scanner double returns the link with the key filled in by string.Format.
        DependencyService.RegisterSingleton<IQrCodeScanner>(new Scanner(string.Format(link, key)));
        var alerts = new List<string>();
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => alerts.Add(a.Message));
        // Only an accepted link reloads hives; the handler is attached before navigation so the
        // event cannot be missed.
        var refreshed = accepted ? AppFixture.Refreshed() : null;
        // The subscription ends right after this, so a rejected link's alert must arrive while
        // GoToAsync runs.
        await Shell.Current.GoToAsync("//qr");
        MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        if (!accepted)
        {
            // A rejected link gives exactly one msgBadApiKey alert and leaves the account as it
            // was.
            Assert.Equal(new[] { "msgBadApiKey".Translate() }, alerts);
            return;
        }
        await refreshed;
        Assert.Equal("Scanned", HiveManager.Instance.Hives.Single().Name);
        // Restores the fixture's key, waiting for the reload.
        await AppFixture.SwitchAccount(_fixture.ApiKey);
    }

    /// <summary>
    /// Pull first waits for any running refresh to finish, since setting IsRefreshing to true while
    /// it is already true starts nothing. It then starts one and waits for both the view and the
    /// hive list's refresh to finish.
    /// </summary>
    static async Task Pull(Element page)
    {
        var refresh = All<RefreshView>(page).Single();
        await AppFixture.Until(() => !refresh.IsRefreshing);
        var refreshed = AppFixture.Refreshed();
        refresh.IsRefreshing = true;
        await AppFixture.Until(() => !refresh.IsRefreshing);
        await refreshed;
    }

    /// <summary>
    /// The card is the Frame bound to a HiveViewModel of that name; Single fails if two cards share
    /// the name.
    /// </summary>
    static async Task<Frame> Card(Element page, string hive)
    {
        await AppFixture.Until(() => All<Frame>(page).Any(f => (f.BindingContext as HiveViewModel)?.Name == hive));
        return All<Frame>(page).Single(f => (f.BindingContext as HiveViewModel)?.Name == hive);
    }

    /// <summary>
    /// Descendants yields every element below root, at any depth; OfType filters by type.
    /// </summary>
    static IEnumerable<T> All<T>(Element root) => ((IElementController)root).Descendants().OfType<T>();

    /// <summary>
    /// FormattedText is used when set, as such labels carry their text in spans; otherwise Text is
    /// used.
    /// </summary>
    static IEnumerable<string> Texts(Element root) =>
        All<Label>(root).Select(l => l.FormattedText?.ToString() ?? l.Text);

    /// <summary>
    /// Asks the server under the fixture's key; a hive without a pollen property counts as false.
    /// </summary>
    async Task<bool> Pollen(int id)
    {
        using var http = new HttpClient { BaseAddress = _fixture.Server };
        http.DefaultRequestHeaders.Add("X-Auth-Token", _fixture.ApiKey);
        var hive = (await http.GetFromJsonAsync<JsonElement[]>("/api/hives")).Single(h => h.GetProperty("id").GetInt32() == id);
        return hive.TryGetProperty("pollen", out var pollen) && pollen.GetBoolean();
    }

    /// <summary>
    /// Returns the fixed text at once, as if a code had been scanned.
    /// </summary>
    class Scanner : IQrCodeScanner
    {
        readonly string _text;
        public Scanner(string text) => _text = text;
        public Task<string> ScanAsync() => Task.FromResult(_text);
    }
}

using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using HiveMonitoring;
using HiveMonitoring.Managers;
using HiveServer;
using Xamarin.Forms;
using Xunit;

/// <summary>
/// One app for the whole test run: Forms started by the Android stand-in, local data in a temp folder,
/// the stand-in server on 127.0.0.1 and an API key of its own. Test classes join with [Collection("App")].
/// </summary>
public sealed class AppFixture
{
    public static string CultureName = "en-US";

    public AppFixture()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        Server = new Uri(HiveServerHost.Start());
        Xamarin.Forms.Platform.Android.Forms.Init(null, null);
        DependencyService.RegisterSingleton<IOsCulture>(new Doubles());
        DependencyService.RegisterSingleton<IVersionManager>(new Doubles());
        DependencyService.RegisterSingleton<INotificationTokenManager>(new Doubles());
        ServerClientManager.Instance.ChangeApiKey(ApiKey, false).Wait();
        App = new App();
    }

    public string ApiKey { get; } = Guid.NewGuid().ToString();
    public Uri Server { get; }
    public App App { get; }

    /// <summary>
    /// Posts JSON as a hive gateway does, e.g. Device("/api/hives", new { id = 5, name = "A" }).
    /// </summary>
    public async Task Device(string path, object json, string apiKey = null)
    {
        using var http = new HttpClient { BaseAddress = Server };
        http.DefaultRequestHeaders.Add("X-Auth-Token", apiKey ?? ApiKey);
        (await http.PostAsJsonAsync(path, json)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Signs in with another key and waits for the hive list's reload, so no refresh outlives the test.
    /// </summary>
    public static async Task SwitchAccount(string key)
    {
        var refreshed = Refreshed();
        await ServerClientManager.Instance.ChangeApiKey(key, true);
        await refreshed;
    }

    // Completes when the hive list's next refresh ends.
    public static Task Refreshed()
    {
        var done = new TaskCompletionSource();
        EventHandler<System.ComponentModel.RefreshEventArgs> ended = null;
        ended = (s, e) => { HiveManager.Instance.RefreshEnded -= ended; done.TrySetResult(); };
        HiveManager.Instance.RefreshEnded += ended;
        return done.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    // Passes once the condition has been seen to hold; a later pass of a refresh may change it again.
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200; i++)
        {
            if (condition())
                return;
            await Task.Delay(50);
        }
        Assert.True(condition());
    }

    class Doubles : IOsCulture, IVersionManager, INotificationTokenManager
    {
        public string GetCultureName() => CultureName;
        public bool IsSslWorking() => true;
        public Task<string> GetCurrentToken() => Task.FromResult("device-token");
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture> { }

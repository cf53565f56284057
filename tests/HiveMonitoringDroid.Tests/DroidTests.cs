/*
 * Runs the app's MainActivity through Instrumentation lifecycle calls. It then checks notification
 * token registration, QR sign-in from a camera picture, gallery image picking, push notifications,
 * the SSL check by SDK level and pinch zoom on a graph. DroidFixture prepares the data folder and
 * server once and creates the first activity without starting it, and tests launch again as
 * needed. Sign-in state lives in ServerClientManager and the local database, so tests sign in with
 * a fresh key and read registrations per key over HTTP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Firebase.Messaging;
using HiveMonitoring;
using HiveMonitoring.Controls;
using HiveMonitoring.Droid;
using HiveMonitoring.Extensions;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using HiveMonitoring.Views;
using HivePlots;
using HiveServer;
using HiveServer.Client.Dtos;
using PinchableScrollView.Android;
using SkiaSharp;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZXing;

/// <summary>
/// One device for the class: local data in a temp folder, the stand-in server on 127.0.0.1 and the app's MainActivity
/// created through the OS's calls.
/// </summary>
public sealed class DroidFixture
{
    public DroidFixture()
    {
        // XDG_DATA_HOME is set before the app runs, so its local data lands in a temp folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        Server = new Uri(HiveServerHost.Start());
        // The first activity is only created, not started, once the data folder and server exist.
        DroidTests.Launch(false);
    }

    public Uri Server { get; }
}

public class DroidTests : IClassFixture<DroidFixture>
{
    /// <summary>
    /// One Instrumentation drives the lifecycle calls for every launch.
    /// </summary>
    static readonly Instrumentation Os = new Instrumentation();
    static readonly string LocalData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    readonly Uri _server;

    public DroidTests(DroidFixture fixture) => _server = fixture.Server;

    // A launch from the home screen: a new activity, and with it a new App.
    public static MainActivity Launch(bool start = true)
    {
        var activity = new MainActivity();
        Os.CallActivityOnCreate(activity, null);
        // With start, onStart and onResume follow onCreate, as when the OS brings the activity to
        // the front.
        if (start)
        {
            Os.CallActivityOnStart(activity);
            Os.CallActivityOnResume(activity);
        }
        return activity;
    }

    static async Task<string> SignIn()
    {
        var key = Guid.NewGuid().ToString();
        // Returns the key so the caller can query the server for that account.
        await ServerClientManager.Instance.ChangeApiKey(key, false);
        return key;
    }

    HttpClient Http(string key)
    {
        // The caller owns the client and disposes it.
        var http = new HttpClient { BaseAddress = _server };
        http.DefaultRequestHeaders.Add("X-Auth-Token", key);
        return http;
    }

    async Task<string[]> Registrations(string key)
    {
        using var http = Http(key);
        return (await http.GetFromJsonAsync<Registration[]>("/api/notifications")).Select(r => r.token).ToArray();
    }

    static async Task Until(Func<Task<bool>> condition)
    {
        var deadline = DateTime.Now.AddSeconds(10);
        // The condition is checked before the deadline each round, and the final Assert checks it
        // once more.
        while (!await condition() && DateTime.Now < deadline)
            await Task.Delay(50);
        Assert.True(await condition());
    }

    [Fact]
    public async Task StartRegistersInstallTokenOnceAndAgainUnderANewKey()
    {
        var key = await SignIn();
        // Deleting the stored install token makes the next launch behave like a first install.
        var installToken = new FileInfo(Path.Combine(LocalData, "HiveMonitoring", "firebase-token"));
        if (installToken.Exists) installToken.Delete();
        Launch();
        await Until(async () => (await Registrations(key)).Any());
        // Reads the token the launch obtained, for comparing with what the server holds.
        var token = await new NotificationTokenManager().GetCurrentToken();

        Launch();
        // A second launch under the same key gets half a second to register; the server must still
        // hold the token only once.
        await Task.Delay(500);

        Assert.Equal(new[] { token }, await Registrations(key));
        Assert.Equal(token, ServerClientManager.Instance.ServerDeviceToken);

        var second = await SignIn();
        Launch();
        // Under a new key, a launch registers the same token again.
        await Until(async () => (await Registrations(second)).Contains(token));
    }

    [Fact]
    public async Task NewTokenIsRegisteredAgain()
    {
        var key = await SignIn();
        // Called directly, as the messaging service does when the token rotates.
        new NotificationService().OnNewToken("rotated-token");
        await Until(async () => (await Registrations(key)).Contains("rotated-token"));
    }

    [Theory]
    [InlineData("https://scan.apiaryvendor.example/install/", true)]
    [InlineData("https://apiaryvendor.example.other.example/install/", false)]
    public async Task ScannedQrCodeSignsInOnlyForKnownDomains(string url, bool signsIn)
    {
        var before = await SignIn();
        // Format "N" gives 32 hex digits without dashes.
        var key = Guid.NewGuid().ToString("N");
        var qr = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = { Width = 300, Height = 300 } }.Write(url + key);
        var picture = Path.GetTempFileName();
        // The QR pixels, 300 by 300, are wrapped as Bgra8888 and saved as PNG; the test passes the
        // file's path through HIVE_CAMERA_PICTURE.
        using (var image = SKImage.FromPixelCopy(new SKImageInfo(qr.Width, qr.Height, SKColorType.Bgra8888), qr.Pixels))
            File.WriteAllBytes(picture, image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        Environment.SetEnvironmentVariable("HIVE_CAMERA_PICTURE", picture);
        var alerts = new List<string>();
        // Row 1 of the local store holds the API key, checked to see whether the scan signed in.
        using var db = new SQLiteConnection(Path.Combine(LocalData, "HiveMonitoring.db3"));
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => alerts.Add(a.Message));
        try
        {
            Launch();
            await Shell.Current.GoToAsync("//qr");
            // Back on the status page once the scan is handled: signed in, or told the code is bad.
            await Until(async () => Shell.Current.CurrentPage is StatusPage && (signsIn ? db.Find<KeyValueModel>(1).Value == key : alerts.Any()));
        }
        finally
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }

        // Only an accepted domain replaces the key; otherwise the key from before remains.
        Assert.Equal(signsIn ? key : before, db.Find<KeyValueModel>(1).Value);
        Assert.Equal(signsIn ? new string[0] : new[] { "msgBadApiKey".Translate() }, alerts);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task PickedPhotoFillsApiaryImageCancelledPickKeepsIt(bool picked)
    {
        var photo = Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", "Icon.png");
        // A null path stands for a cancelled pick.
        Environment.SetEnvironmentVariable("HIVE_GALLERY_PICTURE", picked ? photo : null);
        var apiary = new ApiaryViewModel(new ApiaryDto { ApiaryName = "Meadow" });
        // The ImagePickerButton inside the apiary editor, and the ImageButton it contains.
        var button = ((IElementController)new EditOrCreateApiary(apiary)).Descendants().OfType<ImagePickerButton>().Single();
        var image = (ImageButton)((IElementController)button).Descendants().Single(e => e is ImageButton);

        image.SendClicked();
        // The button is disabled while picking and enabled again when the pick ends, picked or
        // not.
        Assert.False(image.IsEnabled);
        await Until(async () => image.IsEnabled);

        // A cancelled pick leaves the image as it was, null for this new apiary.
        Assert.Equal(picked ? File.ReadAllBytes(photo) : null, apiary.Image);
    }

    [Fact]
    public void PushMessagePostsNotificationWithItsData()
    {
        // Notifications and pending intents report to the console, so output is captured.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        var service = new NotificationService();
        try
        {
            // One message carries weight data and one only a hive name; both are posted.
            service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["hive"] = "Linden", ["weight"] = "+1.5 kg" }));
            service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["hive"] = "Acacia" }));
            // Each of the stacked notifications opens the app when tapped.
            var shade = (NotificationManager)service.GetSystemService(Android.Content.Context.NotificationService);
            foreach (var shown in shade.GetActiveNotifications().OrderBy(n => n.Id).TakeLast(2))
                shown.Notification.ContentIntent.Send();
        }
        finally
        {
            Console.SetOut(console);
        }
        // The first message's notification shows the hive in its title and the weight text below.
        Assert.Matches(@"\[Notification \d+\] Hive Weight Update: Linden\n\+1\.5 kg", output.ToString());
        // Splitting and subtracting one counts occurrences: each of the two sent intents must
        // start MainActivity.
        Assert.Equal(2, output.ToString().Split("[PendingIntent] starts MainActivity").Length - 1);
    }

    [Theory]
    [InlineData("24", false)]
    [InlineData("25", true)]
    public void CertificatesAreCheckedOnlyAboveAndroid7(string sdk, bool sslWorking)
    {
        // HIVE_ANDROID_SDK sets the SDK level the version check sees; 24 must report no working
        // SSL and 25 working SSL.
        Environment.SetEnvironmentVariable("HIVE_ANDROID_SDK", sdk);
        try
        {
            Assert.Equal(sslWorking, DependencyService.Get<IVersionManager>().IsSslWorking());
        }
        finally
        {
            Environment.SetEnvironmentVariable("HIVE_ANDROID_SDK", null);
        }
    }

    [Fact]
    public async Task PinchOnGraphOverlayZoomsGraph()
    {
        var key = await SignIn();
        // Milliseconds since the epoch; 24 hourly samples go back a day, with tempIn cycling 30,
        // 31, 32.
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        using (var http = Http(key))
        {
            (await http.PostAsJsonAsync("/api/hives", new { id = 7, name = "Clover" })).EnsureSuccessStatusCode();
            (await http.PostAsJsonAsync("/api/hives/7/history", Enumerable.Range(1, 24).Select(i => new { time = now - i * 3600_000L, tempIn = 30 + i % 3 }))).EnsureSuccessStatusCode();
        }
        Launch();
        await Shell.Current.GoToAsync("//graphs");
        var carousel = ((IElementController)Shell.Current.CurrentPage).Descendants().OfType<CarouselView>().Single();
        var overlay = ((IElementController)carousel.ItemsSource.OfType<TemperaturePage>().Single()).Descendants().OfType<ScrollOverlayView>().First();
        await HiveManager.Instance.Refresh();
        // Waits until the overlay has a laid-out virtual width, so zoom changes can be measured.
        await Until(async () => overlay.VirtualBounds.Width > 0);

        // The renderer registered for the overlay's type is created and attached to it.
        var renderer = Registrar.Registered.GetHandlerForObject<ScrollViewRenderer>(overlay, MainActivity.Instance);
        renderer.SetElement(overlay);
        // Two fingers start 200 px apart, spread to 220 then 330 px, and lift, which is a zoom in.
        var pinch = new (MotionEventActions, int, (float, float)[])[]
        {
            (MotionEventActions.Down, 0, new[] { (100f, 100f) }),
            (MotionEventActions.PointerDown, 1, new[] { (100f, 100f), (300f, 100f) }),
            (MotionEventActions.Move, 0, new[] { (90f, 100f), (310f, 100f) }),
            (MotionEventActions.Move, 0, new[] { (35f, 100f), (365f, 100f) }),
            (MotionEventActions.PointerUp, 1, new[] { (35f, 100f), (365f, 100f) }),
            (MotionEventActions.Up, 0, new[] { (35f, 100f) }),
        };
        foreach (var (action, index, pointers) in pinch)
            renderer.DispatchTouchEvent(MotionEvent.Obtain(action, index, pointers));

        Assert.IsType<PinchableScrollViewRenderer>(renderer);
        // After zooming, only part of the virtual width is visible.
        Assert.True(overlay.VisibleBounds.Width < overlay.VirtualBounds.Width);
    }

    record Registration(string token, string type);
}

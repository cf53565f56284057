// Stand-in for Xamarin.Forms.Platform.Android (and Xamarin.Essentials' Android Platform.Init): the Android platform's part
// of Xamarin.Forms, run off-device on a 360x640 phone screen.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        /// <summary>
        /// This only records the activity, whereas Xamarin.Essentials also registers activity
        /// lifecycle callbacks, so its CurrentActivity follows later activities.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        internal static readonly Size Screen = new Size(360, 640);
        static readonly HttpClient Http = new HttpClient();

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized) return;
            IsInitialized = true;
            LoadAppAssemblies();
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportFontAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(Device.PlatformServices, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[Alert] {alert.Title}: {alert.Message} [{alert.Accept}] [{alert.Cancel}]");
                // The alert is answered at once with no user: true whenever an accept button is
                // given, whereas Android shows a dialog and waits for a tap.
                alert.SetResult(alert.Accept != null);
            });
        }

        // Loads every assembly the app ships (those beside it), as Xamarin.Android does at start, so Registrar and
        // DependencyService find their attributes, also in assemblies no code refers to (such as renderers).
        static void LoadAppAssemblies()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch (BadImageFormatException) { }
        }

        // Shows a page as the screen does: gives its elements (and those added later) a native side, lays it out at screen
        // size and sends it appearing; in a Shell, the page of the current item is made and shown after each navigation.
        internal static void Show(Page page)
        {
            if (page == null) return;
            page.DescendantAdded += (_, e) => Enable(e.Element);
            Enable(page);
            page.SendAppearing();
            if (page is Shell shell)
            {
                ShowCurrent(shell);
                shell.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Shell.CurrentState)) ShowCurrent(shell); };
            }
        }

        static void ShowCurrent(Shell shell)
        {
            var page = shell.CurrentPage ?? (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
            if (page == null) return;
            Enable(page);
            page.SendAppearing();
        }

        static void Enable(Element element)
        {
            foreach (var visual in ((IElementController)element).Descendants().Concat(new[] { element }).OfType<VisualElement>())
                visual.IsPlatformEnabled = true;
            if (element is Page page) page.Layout(new Rectangle(Point.Zero, Screen));
        }

        internal static void Watch(Application app) => app.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Application.MainPage)) Show(app.MainPage);
        };

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// The theme is always Light here, whereas on Android it follows the device's
            /// night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// The action runs at once on the calling thread, whereas Android posts it to the main
            /// looper to run later on the UI thread.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new StepTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// This throws, whereas Xamarin.Forms on Android returns a store backed by isolated
            /// storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// This only prints the URI, whereas Android starts an ACTION_VIEW activity for it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("Open " + uri);
            public void QuitApplication() => Console.WriteLine("Quit");

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24,
                NamedSize.Subtitle => 16, _ => 14,
            };

            /// <summary>
            /// The callback runs on a thread-pool thread, whereas Android runs each call on the UI
            /// thread.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) =>
                Task.Run(async () => { do await Task.Delay(interval); while (callback()); });

            // Text is measured at about 0.55 em a character, wrapping within the width; other native views take 40 dp.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView)?.Text;
                var font = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? 14;
                if (text == null && !(view is Label || view is Button || view is InputView)) return new SizeRequest(new Size(40, 40));
                var width = Math.Max(1, (text?.Length ?? 0) * font * 0.55);
                var lines = double.IsInfinity(widthConstraint) ? 1 : Math.Max(1, Math.Ceiling(width / widthConstraint));
                var padding = view is Label ? 0 : 12;
                var size = new Size(Math.Min(width, widthConstraint) + 2 * padding, lines * font * 1.2 + 2 * padding);
                return new SizeRequest(size, new Size(Math.Min(size.Width, 2 * padding + font), size.Height));
            }
        }

        // Steps animations in 16 ms frames until they finish, so they complete at once and in order.
        class StepTicker : Ticker
        {
            bool _enabled;

            protected override void EnableTimer()
            {
                _enabled = true;
                while (_enabled) SendSignals(16);
            }

            protected override void DisableTimer() => _enabled = false;
        }

        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => Screen;
            public override Size ScaledScreenSize => Screen;
            public override double ScalingFactor => 1;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            // Called by each new Application: the platform starts watching which page it shows.
            public IResourceDictionary GetSystemResources()
            {
                if (Application.Current != null) Watch(Application.Current);
                var resources = new ResourceDictionary();
                foreach (var (key, size) in new[] { (Device.Styles.TitleStyleKey, 24.0), (Device.Styles.SubtitleStyleKey, 16.0),
                    (Device.Styles.BodyStyleKey, 14.0), (Device.Styles.CaptionStyleKey, 12.0),
                    (Device.Styles.ListItemTextStyleKey, 16.0), (Device.Styles.ListItemDetailTextStyleKey, 14.0) })
                    resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
                return resources;
            }
        }
    }
}

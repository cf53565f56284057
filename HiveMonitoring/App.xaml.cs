/*
 * Sets up the application when it is created and started. The constructor applies the OS culture,
 * installs the shell as the main page and subscribes to connectivity changes and to unhandled and
 * unobserved task exceptions, which are reported to App Center Crashes and the console. OnStart
 * starts App Center, then registers a fresh notification token with the server when an API key is
 * stored and the token differs from the saved one. Regaining internet access and resuming the app
 * both trigger a HiveManager refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using HiveMonitoring.Extensions;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace HiveMonitoring
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Xamarin.Forms.Application
	{

		public App ()
		{
            // Use the OS culture so numbers and list separators are formatted the same way on different platforms
            var culture = SafeGetCulture(DependencyService.Get<IOsCulture>().GetCultureName());
            // The default thread cultures apply to threads that haven't set their own culture;
            // both are set before the shell and its pages are built.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            InitializeComponent();

            MainPage = new AppShell();

            Connectivity.ConnectivityChanged += ConnectivityOnConnectivityChanged;

            // Both handlers below only log and report to Crashes; they don't stop the process from
            // terminating.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
        }

        private void TaskSchedulerOnUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            Crashes.TrackError(e.Exception);
            Console.WriteLine($"Unobserved task: {e.Exception}");
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Crashes.TrackError((Exception)e.ExceptionObject);
            Console.WriteLine($"Unhandled exception: {e.ExceptionObject}");
        }

        private async void ConnectivityOnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only full Internet access refreshes; every other state, including Local and
            // ConstrainedInternet, shows the lost-connection warning.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                await HiveManager.Instance.Refresh();
            }
            else
            {
                await MainPage.DisplayAlert("lblWarning".Translate(), "msgLostNetworkConnection".Translate(), "Ok");
            }
        }

        protected override async void OnStart ()
        {
            AppCenter.Start("android={android-app-secret};" +
                            "ios={ios-app-secret}",
                            typeof(Analytics), typeof(Crashes));
            var serverClientManager = ServerClientManager.Instance;
            // Without a stored API key there is no server account to attach the token to, so
            // notification registration is skipped entirely.
            if (serverClientManager.IsApiKeyPresent)
            {
                string token = null;
                try
                {
                    token = await DependencyService.Get<INotificationTokenManager>().GetCurrentToken();
                }
                catch (Exception e)
                {
                    // The lowercased platform name tags the crash report so token failures can be
                    // split by platform.
                    var type = Device.RuntimePlatform.ToLower();
                    Crashes.TrackError(e, new Dictionary<string, string>
                    {
                        {"token", token},
                        {"type", type}
                    });
                }

                // A failed fetch leaves token null and an unchanged token matches
                // ServerDeviceToken, so only a new, non-empty token reaches the server.
                if (!string.IsNullOrEmpty(token) && token != serverClientManager.ServerDeviceToken)
                {
                    await serverClientManager.RegisterForNotifications(token);
                }
            }
        }

        protected override void OnSleep ()
		{
		}

		protected override void OnResume ()
		{
			//no need to wait for result as better to return early in order to start rendering quickly
			HiveManager.Instance.Refresh();
        }

        private static CultureInfo SafeGetCulture(string name)
        {
            // Any failure, such as a null or unknown culture name, is swallowed and falls back to
            // the current culture.
            try { return CultureInfo.GetCultureInfo(name); } catch { }
            return CultureInfo.CurrentCulture;
        }

    }
}

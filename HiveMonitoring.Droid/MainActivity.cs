/*
 * Android entry activity. On creation it stores itself as Instance, initialises Xamarin.Essentials
 * and Xamarin.Forms, registers the Android forecaster, creates the notification channel and only
 * then loads the Forms app, so all of these are ready once App starts. It also finishes image
 * picks: a pick started with request code PickImageId is completed through
 * PickImageTaskCompletionSource.
 */
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using WeatherPredictor;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace HiveMonitoring.Droid
{
    public class MainActivity : FormsAppCompatActivity
    {
        public static readonly int PickImageId = 1000;

        public static MainActivity Instance { get; private set; }

        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set before LoadApplication, so code that runs while the app loads can already reach
            // the activity.
            Instance = this;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Platform.Android.Forms.Init(this, savedInstanceState);
            // Registered before LoadApplication, so a DependencyService lookup of IForecaster made
            // during startup finds it.
            DependencyService.Register<IForecaster, WeatherPredictor.Android.Forecaster>();
            CreateNotificationChannel();
            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A fresh, uncompleted PickImageTaskCompletionSource must be set before the pick
            // starts, because SetResult throws on null or on an already completed source. A
            // cancelled pick or missing data gives a null stream, not an exception.
            if (requestCode == PickImageId)
                PickImageTaskCompletionSource.SetResult(resultCode == Result.Ok && data != null ? ContentResolver.OpenInputStream(data.Data) : null);
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist only from Android 8.0 (API 26). Older versions need
            // none.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;
            // The id is shared with NotificationService, so its notifications post to this
            // channel.
            var channel = new NotificationChannel(Droid.NotificationService.NotificationChannelId, "Hive notifications", NotificationImportance.Default);
            ((NotificationManager)GetSystemService(NotificationService)).CreateNotificationChannel(channel);
        }
    }
}

/*
 * Receives Firebase push messages and shows each one as a notification that opens MainActivity
 * when tapped. It also passes every new registration token to the shared Xamarin.Forms code
 * through MessagingCenter. The static NOTIFICATION_ID counter is shared by all messages in the
 * process and serves as both the notification id and the pending-intent request code.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using AndroidX.Core.App;
using AndroidX.Core.Content.Resources;
using Firebase.Messaging;
using System.Linq;

namespace HiveMonitoring.Droid
{
    [Service(Name = "sk.fenvavex.beehivemonitoring.NotificationService")]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class NotificationService : FirebaseMessagingService
    {
        public static readonly string NotificationChannelId = "HiveNotifications";
        public static readonly long[] VibrationPattern = new long[] { 1000, 1000, 1000 };
        // Goes up by one after each post, so later notifications don't replace earlier ones. It
        // also restarts at 0 once it passes the limit checked below.
        public static int NOTIFICATION_ID = 1;

        public override void OnNewToken(string p0)
        {
            base.OnNewToken(p0);
            // Subscribers get the new token as the string argument, and the service itself as the
            // sender.
            Xamarin.Forms.MessagingCenter.Send<object, string>(this, "NotificationTokenChanged", p0);
        }

        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            var iconDrawable = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.Icon, null);
            // The cast needs Icon to be a bitmap drawable. Any other drawable type throws
            // InvalidCastException.
            Bitmap iconBitmap = ((BitmapDrawable)iconDrawable).Bitmap;

            Intent intent = new Intent(this, typeof(MainActivity));
            // If MainActivity is already on top, that instance is reused instead of stacking a new
            // one.
            intent.AddFlags(ActivityFlags.SingleTop);

            // The notification's id as request code gives each notification its own one-shot intent,
            // so a tap on one doesn't use up the others'.
            var pendingIntent = PendingIntent.GetActivity(this, NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);
            var notificationBuilder = new NotificationCompat.Builder(this, NotificationChannelId)
                .SetSmallIcon(Resource.Mipmap.ic_logo)
                .SetLargeIcon(iconBitmap)
                .SetContentTitle("Hive Weight Update")
                .SetContentText(string.Join("\n", remoteMessage.Data.Values))
                .SetAutoCancel(false)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                .SetContentIntent(pendingIntent)
                .SetCategory("msg")
                .SetVibrate(VibrationPattern)
                .SetLights(Color.Green.ToArgb(), 500, 500)
                .SetPriority(1);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);

            // This reset happens after the pending intent already took the old value. If the
            // counter passes the limit, it becomes 0, this notification is posted with id 0, and
            // the counter is left at 1.
            if (NOTIFICATION_ID > 1073741824)
                NOTIFICATION_ID = 0;

            notificationBuilder.Build();
            // If there is no notification manager, nothing is posted and the counter stays the
            // same.
            notificationManager?.Notify(NOTIFICATION_ID++, notificationBuilder.Build());
        }
    }
}

// Stand-in for Mono.Android's Android.App, Android.Content, Android.Net and Android.Service.Notification: activities and their lifecycle, intents,
// the gallery (a chooser), app resources, pending intents and the notification shade.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Net
{
    public class Uri
    {
        private readonly System.Uri _uri;

        private Uri(System.Uri uri) => _uri = uri;

        public string Path => _uri.LocalPath;

        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString));

        public override string ToString() => _uri.AbsoluteUri;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { SingleTop = 0x20000000 }

    public partial class Context
    {
        public const string NotificationService = "notification";
        private static readonly NotificationManager Shade = new NotificationManager();

        public Resources Resources => new Resources(GetType().Assembly);

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Only the notification service is known here, and every other name gives null, whereas
        /// Android returns the matching system service for names such as "alarm" or "location".
        /// </summary>
        public object GetSystemService(string name) => name == NotificationService ? Shade : null;
    }

    public class ContentResolver
    {
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }

    public class Intent
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";

        public Intent()
        {
        }

        public Intent(Context context, System.Type type) => Component = type;

        public System.Type Component { get; }
        public string Action { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Android.Net.Uri Data { get; set; }
        public Intent Target { get; private set; }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// The title is dropped here, whereas Android stores it in the chooser intent's extras
        /// under EXTRA_TITLE.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent { Action = ActionChooser, Target = target };
    }
}

namespace Android.Content.Res
{
    // The app's resources: an id of the app's Resource class (Resource.<Type>.<Name>) is the file Resources/<type>/<Name>.png beside it.
    public class Resources
    {
        private readonly Assembly _app;

        internal Resources(Assembly app) => _app = app;

        public Drawable GetDrawable(int id, Theme theme)
        {
            var field = _app.GetTypes().Where(t => t.DeclaringType?.Name == "Resource").SelectMany(t => t.GetFields())
                .FirstOrDefault(f => f.IsLiteral && f.GetRawConstantValue() is int value && value == id);
            var file = field == null ? null
                : System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", field.DeclaringType.Name.ToLowerInvariant(), field.Name + ".png");
            if (!File.Exists(file))
                throw new NotFoundException($"Resource ID #0x{id:x}");
            // The theme is ignored, and the drawable holds a bitmap with only the width and height
            // read from the PNG header, whereas Android decodes the pixels and applies the theme.
            var png = File.ReadAllBytes(file);
            return new BitmapDrawable(new Bitmap(BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
        }

        public class Theme
        {
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public partial class Activity
    {
        /// <summary>
        /// OnCreate, OnStart, OnResume and OnStop have empty bodies here, so an override that never
        /// calls base goes unnoticed, whereas Android throws SuperNotCalledException.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        // A chooser plays the gallery: the user picks the picture file HIVE_GALLERY_PICTURE names (none: backs out);
        // the result comes back later, once the caller has returned, as on a device.
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            var picture = Environment.GetEnvironmentVariable("HIVE_GALLERY_PICTURE");
            var picked = intent.Action == Intent.ActionChooser && File.Exists(picture)
                ? new Intent { Data = Android.Net.Uri.Parse(new System.Uri(System.IO.Path.GetFullPath(picture)).AbsoluteUri) } : null;
            Console.WriteLine($"[Gallery] {intent.Target?.Type}: {(picked == null ? "cancelled" : picture)}");
            // The result arrives on a thread-pool thread after about 100 ms, whereas Android calls
            // OnActivityResult on the activity's main thread.
            Task.Delay(100).ContinueWith(_ => OnActivityResult(requestCode, picked == null ? Result.Canceled : Result.Ok, picked));
        }
    }

    // The OS's calls into an activity's lifecycle.
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);
        public void CallActivityOnStart(Activity activity) => activity.OnStart();
        public void CallActivityOnResume(Activity activity) => activity.OnResume();
        public void CallActivityOnStop(Activity activity) => activity.OnStop();
    }

    public class Service : Context
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000 }

    // The system keeps one token per request code and intent: asking again for the same pair hands back the same
    // token, and a one-shot token is used up by its first send.
    public class PendingIntent
    {
        private static readonly List<PendingIntent> Tokens = new List<PendingIntent>();
        private readonly int _requestCode;
        private bool _canceled;

        private PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags)
        {
            _requestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Tokens)
            {
                // Tokens match on request code, component and action only, whereas Android also
                // compares the intent's data, type and categories.
                var token = Tokens.FirstOrDefault(t => t._requestCode == requestCode && t.Intent.Component == intent.Component && t.Intent.Action == intent.Action);
                if (token == null)
                    Tokens.Add(token = new PendingIntent(requestCode, intent, flags));
                return token;
            }
        }

        // What a tap on a notification does: starts the intent's activity, unless the token is used up.
        public void Send()
        {
            lock (Tokens)
            {
                if (_canceled)
                    throw new CanceledException();
                _canceled = Flags.HasFlag(PendingIntentFlags.OneShot);
                if (_canceled)
                    Tokens.Remove(this);
            }
            // Nothing is started here, and the line is only printed, whereas Android launches the
            // intent's activity.
            Console.WriteLine($"[PendingIntent] starts {Intent.Component?.Name}");
        }

        public class CanceledException : Exception
        {
        }
    }

    public enum NotificationImportance { Default = 3, High = 4 }

    public class NotificationChannel
    {
        /// <summary>
        /// The importance argument is dropped here, whereas Android's channel keeps it and reports
        /// it back.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public class Notification
    {
        internal string ChannelId, Title, Text;

        public PendingIntent ContentIntent { get; internal set; }
    }

    // The notification shade prints what it shows; from Android 8 (API 26) a post to a channel never created is dropped.
    public class NotificationManager
    {
        private readonly HashSet<string> _channels = new HashSet<string>();
        private readonly Dictionary<int, Notification> _shown = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels) _channels.Add(channel.Id);
        }

        public void Notify(int id, Notification notification)
        {
            bool shown;
            lock (_channels)
            {
                shown = Build.VERSION.SdkInt < BuildVersionCodes.O || _channels.Contains(notification.ChannelId);
                if (shown)
                    _shown[id] = notification;
            }
            Console.WriteLine(shown ? $"[Notification {id}] {notification.Title}: {notification.Text}"
                : $"[Notification {id}] dropped: no channel {notification.ChannelId}");
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (_channels)
                return _shown.Select(n => new Android.Service.Notification.StatusBarNotification(n.Key, n.Value)).ToArray();
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification
    {
        internal StatusBarNotification(int id, Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }
        public Android.App.Notification Notification { get; }
    }
}

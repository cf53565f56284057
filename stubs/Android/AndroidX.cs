// Stand-in for AndroidX.Core: NotificationCompat.Builder and ResourcesCompat.
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        // Builds what the shade shows (channel, title, text) and what a tap sends; icons, sound, lights and the rest have no shade here.
        public class Builder
        {
            private readonly string _channelId;
            private string _title, _text;
            private PendingIntent _contentIntent;

            public Builder(Context context, string channelId) => _channelId = channelId;

            public Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Bitmap icon) => this;
            /// <summary>
            /// Auto-cancel is ignored here. In AndroidX, it sets the flag that removes the
            /// notification from the shade when the user taps it.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetContentIntent(PendingIntent intent)
            {
                _contentIntent = intent;
                return this;
            }

            public Builder SetCategory(string category) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetLights(int argb, int onMs, int offMs) => this;
            public Builder SetPriority(int priority) => this;

            public Notification Build() => new Notification { ChannelId = _channelId, Title = _title, Text = _text, ContentIntent = _contentIntent };
        }
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetDrawable(id, theme);
    }
}

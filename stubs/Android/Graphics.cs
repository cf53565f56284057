// Stand-in for Mono.Android's Android.Graphics, Android.Graphics.Drawables, Android.Media and Android.OS.Build.
using System;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        private Color(uint argb) => _argb = unchecked((int)argb);

        public static Color Green => new Color(0xFF00FF00);

        public int ToArgb() => _argb;
    }

    /// <summary>
    /// This bitmap carries only a width and height and holds no pixel data, unlike Android's
    /// Bitmap.
    /// </summary>
    public class Bitmap
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable
    {
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) => Bitmap = bitmap;

        public Bitmap Bitmap { get; }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : type == RingtoneType.Alarm ? "alarm_alert" : "ringtone"));
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { N = 24, NMr1 = 25, O = 26 }

    public static class Build
    {
        public static class VERSION
        {
            // The device's API level: HIVE_ANDROID_SDK, else 33 (Android 13).
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(Environment.GetEnvironmentVariable("HIVE_ANDROID_SDK") ?? "33");
        }
    }
}

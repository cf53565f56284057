// Stand-in for the Xamarin.Essentials package (device APIs) off-device: connectivity, location, app info, launcher, preferences.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static NetworkAccess _access = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // The device's network state; setting a new one raises ConnectivityChanged as the OS would.
        public static NetworkAccess NetworkAccess
        {
            get => _access;
            set
            {
                if (_access == value) return;
                _access = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        // The last fix comes from HIVE_LOCATION="lat,lng"; without it the device has no fix.
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var parts = Environment.GetEnvironmentVariable("HIVE_LOCATION")?.Split(',');
            return Task.FromResult(parts?.Length == 2
                ? new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture))
                : null);
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// Reads the version of the assembly that calls the getter, as major.minor.build, where the
        /// real property reads the installed app package; NoInlining keeps that caller visible to
        /// GetCallingAssembly.
        /// </summary>
        public static string VersionString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => AppVersion(Assembly.GetCallingAssembly()).ToString(3);
        }

        public static string BuildString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => AppVersion(Assembly.GetCallingAssembly()).Revision.ToString(CultureInfo.InvariantCulture);
        }

        private static Version AppVersion(Assembly app) => app.GetName().Version;
    }

    public static class Launcher
    {
        /// <summary>
        /// Only prints the URI and completes, where the real launcher opens it in another app.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("Launcher.OpenAsync: " + uri);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Keeps int values in a key=value text file under local application data, with keys
    /// URI-escaped so an '=' in a key cannot split a line; the real store is the platform's
    /// preferences.
    /// </summary>
    public static class Preferences
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "HiveMonitoring", "preferences.txt");
        private static readonly object Lock = new object();

        public static int Get(string key, int defaultValue)
        {
            lock (Lock)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, int value)
        {
            lock (Lock)
            {
                var all = Load();
                all[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, all.Select(p => Uri.EscapeDataString(p.Key) + "=" + p.Value));
            }
        }

        private static Dictionary<string, int> Load() => !File.Exists(FilePath)
            ? new Dictionary<string, int>()
            : File.ReadAllLines(FilePath).Select(l => l.Split('='))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => int.Parse(p[1], CultureInfo.InvariantCulture));
    }
}

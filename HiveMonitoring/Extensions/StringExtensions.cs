using System;
using System.Globalization;
using System.Resources;

namespace HiveMonitoring.Extensions
{
    public static class StringExtensions
    {
        private static readonly ResourceManager Resources =
            new ResourceManager("HiveMonitoring.Resources.AppResources", typeof(StringExtensions).Assembly);

        /// <summary>
        /// Looks the key up in AppResources for the current UI culture; an unknown key is returned as it is.
        /// </summary>
        public static string Translate(this string key) =>
            Resources.GetString(key, CultureInfo.CurrentUICulture) ?? key;

        public static string CreateUniqueId() => Guid.NewGuid().ToString("N");
    }
}

/*
 * Gives the Android default locale as a culture name, turning Java's underscore form, such as
 * en_US, into en-US.
 */
using HiveMonitoring.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(OsCulture))]
namespace HiveMonitoring.Droid
{
    public class OsCulture : IOsCulture
    {
        public string GetCultureName() => Java.Util.Locale.Default.ToString().Replace("_", "-");
    }
}

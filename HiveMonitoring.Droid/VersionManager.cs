/*
 * Reports SSL as working only on API levels above BuildVersionCodes.N. N itself returns false.
 */
using Android.OS;
using HiveMonitoring.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(VersionManager))]
namespace HiveMonitoring.Droid
{
    public class VersionManager : IVersionManager
    {
        public bool IsSslWorking()
            => (int)Build.VERSION.SdkInt > (int)BuildVersionCodes.N;
    }
}

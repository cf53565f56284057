/*
 * Android implementation of INotificationTokenManager, registered with the DependencyService. It
 * awaits the current Firebase messaging token and casts it to string.
 */
using Android.Gms.Extensions;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(HiveMonitoring.Droid.NotificationTokenManager))]
namespace HiveMonitoring.Droid
{
    public class NotificationTokenManager : INotificationTokenManager
    {
        public async Task<string> GetCurrentToken()
            => (string)await Firebase.Messaging.FirebaseMessaging.Instance.GetToken();
    }
}

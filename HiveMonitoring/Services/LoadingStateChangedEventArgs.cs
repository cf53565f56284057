/*
 * Carries the new Loading value when GraphDataStorageService raises LoadingStatusChanged.
 */
namespace HiveMonitoring.Services
{
    public class LoadingStateChangedEventArgs : System.EventArgs
    {
        public bool Loading { get; }

        public LoadingStateChangedEventArgs(bool loading)
        {
            Loading = loading;
        }
    }
}

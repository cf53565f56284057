/*
 * Delegate type for events that report a loading-state change with LoadingStateChangedEventArgs.
 */
namespace HiveMonitoring.Services
{
    public delegate void LoadingStateChangedEventHandler(object sender, LoadingStateChangedEventArgs e);
}

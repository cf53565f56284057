/*
 * Delegate type for events that report an interval change with IntervalChangedEventArgs.
 */
namespace HiveMonitoring.Controls
{
    public delegate void IntervalChangedEventHandler(object sender, IntervalChangedEventArgs e);
}

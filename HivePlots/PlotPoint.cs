/*
 * An immutable point: a drawing X plus a sample's timestamp and value, with Y null when the value
 * is null.
 */
namespace HivePlots
{
    public readonly struct PlotPoint
    {
        public PlotPoint(float x, (long timestamp, float? value) sample)
        {
            X = x;
            Timestamp = sample.timestamp;
            Y = sample.value;
        }

        public float X { get; }
        public float? Y { get; }
        public long? Timestamp { get; }
    }
}

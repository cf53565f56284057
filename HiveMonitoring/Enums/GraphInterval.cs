/*
 * The spans a graph can show. IntervalToTimeSpan gives the length of each.
 */
namespace HiveMonitoring.Enums
{
    public enum GraphInterval
    {
        Day,
        Week,
        Month,
        Year,
        FiveYears
    }
}

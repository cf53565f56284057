/*
 * The first member of each enum has value 0, which Settings uses as the default unit.
 */
namespace HiveMonitoring.Enums
{
    public enum WeightUnit
    {
        Kilogram,
        Pound
    }

    public enum TemperatureUnit
    {
        Celsius,
        Fahrenheit
    }
}

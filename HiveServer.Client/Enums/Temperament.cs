/*
 * Colony temperament on a scale from 1 (Calm) to 3 (Aggressive), with 0 unnamed.
 */
namespace HiveServer.Client.Enums
{
    public enum Temperament
    {
        Calm = 1,
        Neutral = 2,
        Aggressive = 3
    }
}

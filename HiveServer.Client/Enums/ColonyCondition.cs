/*
 * Colony strength rating whose members are numbered from 1, so the default 0 is not a named value.
 */
namespace HiveServer.Client.Enums
{
    public enum ColonyCondition
    {
        Weak = 1,
        Average = 2,
        Good = 3
    }
}

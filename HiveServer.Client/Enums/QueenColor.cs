/*
 * Queen marking colours, numbered from 1, so 0 is not a named member.
 */
namespace HiveServer.Client.Enums
{
    public enum QueenColor
    {
        WhiteOrGray = 1,
        Yellow = 2,
        Red = 3,
        Green = 4,
        Blue = 5
    }
}

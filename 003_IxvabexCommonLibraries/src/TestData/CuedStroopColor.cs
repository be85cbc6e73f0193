/*
 * Six stimulus colours numbered 0 to 5, with Blue as the zero default.
 */
namespace Ixvabex.Common.Libraries.TestData
{
    public enum CuedStroopColor
    {
        Blue = 0,
        Green = 1,
        Red = 2,
        Yellow = 3,
        Black = 4,
        White = 5
    }
}

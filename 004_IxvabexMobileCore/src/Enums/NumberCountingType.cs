/*
 * Counting lengths take 1 to 3, with Length aliases, and directions take 4 to 6 in the same range,
 * so any one value is either a length or a direction.
 */
namespace Ixvabex.Mobile.Core.Enums
{
    public enum NumberCountingType
    {
        NumberCounting15 = 1,
        NumberCounting20 = 2,
        NumberCounting24 = 3,
        Length15 = NumberCounting15,
        Length20 = NumberCounting20,
        Length24 = NumberCounting24,
        // Counting direction, as ProtocolService names it.
        Forward = 4,
        Backward = 5,
        SkipCountBy3 = 6
    }
}

/*
 * Three one-letter members numbered 0 to 2. The first is the zero default.
 */
namespace Ixvabex.Common.Libraries.TestData
{
    public enum Gender
    {
        M = 0,
        F = 1,
        I = 2
    }
}

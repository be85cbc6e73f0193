/*
 * Set labels from 1 to 5. Default is 4, not the zero default value, which has no name.
 */
namespace Ixvabex.Common.Libraries.TestData
{
    public enum CuedStroopSetNumber
    {
        First = 1,
        Second = 2,
        Third = 3,
        Default = 4,
        Practice = 5
    }
}

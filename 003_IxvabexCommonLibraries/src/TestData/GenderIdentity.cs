/*
 * Four identity choices numbered 1 to 4. The default value 0 has no name.
 */
namespace Ixvabex.Common.Libraries.TestData
{
    public enum GenderIdentity
    {
        Male = 1,
        Female = 2,
        NonBinary = 3,
        PreferNotToDisclose = 4
    }
}

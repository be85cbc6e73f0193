/*
 * A three-way answer numbered 1 to 3. The default value 0 has no name.
 */
namespace Ixvabex.Common.Libraries.TestData
{
    public enum YesNoUnsure
    {
        Yes = 1,
        No = 2,
        Unsure = 3
    }
}

/*
 * Three variability grades numbered 1 to 3. The default value 0 has no name.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum VariabilityType
    {
        Consistent = 1,
        Moderate = 2,
        High = 3
    }
}

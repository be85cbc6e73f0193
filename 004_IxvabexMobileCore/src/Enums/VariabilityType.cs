/*
 * Three variability levels numbered 1 to 3; 0 is unnamed.
 */
namespace Ixvabex.Mobile.Core.Enums
{
    public enum VariabilityType
    {
        Consistent = 1,
        Moderate = 2,
        High = 3
    }
}

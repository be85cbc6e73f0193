/*
 * Race choices numbered 1 to 5. Other is 0, so an unset field reads as Other.
 */
namespace Ixvabex.Common.Libraries.TestData
{
    public enum ProfileRace
    {
        Other = 0,
        AmericanIndianOrAlaskaNative = 1,
        Asian = 2,
        BlackOrAfricanAmerican = 3,
        NativeHawaiianOrOtherPacificIslander = 4,
        White = 5
    }
}

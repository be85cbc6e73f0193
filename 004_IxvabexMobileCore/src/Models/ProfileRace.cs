/*
 * Race choices; Other is 0, so an unset value reads as Other.
 */
namespace Ixvabex.Mobile.Core.Models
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

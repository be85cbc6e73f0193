/*
 * Two system types; no member is 0, so default(SystemType) is unnamed.
 */
namespace Ixvabex.Mobile.Core.Enums
{
    public enum SystemType
    {
        Sports = 1,
        Impairment = 2
    }
}

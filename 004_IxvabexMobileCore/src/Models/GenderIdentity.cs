/*
 * Gender identity choices numbered from 1; 0 is unnamed.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public enum GenderIdentity
    {
        Male = 1,
        Female = 2,
        NonBinary = 3,
        PreferNotToDisclose = 4
    }
}

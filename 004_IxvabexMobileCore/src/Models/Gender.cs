/*
 * Three single-letter codes numbered from 0; M is the default.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public enum Gender
    {
        M = 0,
        F = 1,
        I = 2
    }
}

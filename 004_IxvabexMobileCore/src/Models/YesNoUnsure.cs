/*
 * Three-way answer numbered from 1; 0 is unnamed.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public enum YesNoUnsure
    {
        Yes = 1,
        No = 2,
        Unsure = 3
    }
}

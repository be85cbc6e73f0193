/*
 * Profile language codes; Other is 0, so an unset value reads as Other rather than English.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public enum ProfileLanguage
    {
        Other = 0,
        English = 1,
        Spanish = 2,
        Chinese = 3,
        Tagalog = 4,
        Vietnamese = 5,
        Arabic = 6,
        French = 7,
        Korean = 8,
        Russian = 9,
        Haitian = 10,
        German = 11
    }
}

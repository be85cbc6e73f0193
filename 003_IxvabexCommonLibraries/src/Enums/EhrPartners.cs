/*
 * Names eight partners, and because Other is 0 it is this enum's default value.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum EhrPartners
    {
        Other = 0,
        ATS = 1,
        PyraMed = 2,
        CustomApiKey = 3,
        HealthyRoster = 4,
        Privit = 5,
        Telegra = 6,
        SportsWareOnline = 7
    }
}

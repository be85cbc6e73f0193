/*
 * Four demand statuses numbered 1 to 4. The default value 0 has no name.
 */
namespace Ixvabex.Common.Libraries.WebViews
{
    public enum DemandStatusImage
    {
        Failed = 1,
        Missed = 2,
        Scheduled = 3,
        Passed = 4
    }
}

/*
 * Demand statuses; Deleted is 0, so it is also the enum's default value.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum DemandStatus
    {
        Deleted = 0,
        Scheduled = 1,
        Passed = 2,
        FailedInProgress = 3,
        Failed = 4,
        Dismissed = 5
    }
}

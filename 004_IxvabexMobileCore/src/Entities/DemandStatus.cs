namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// Deleted is 0, so a default, unset value reads as Deleted.
    /// </summary>
    public enum DemandStatus
    {
        Deleted = 0,
        Scheduled = 1,
        Passed = 2,
        FailedInProgress = 3,
        Failed = 4,
        Dismissed = 5,

        // Names used for locally created demands.
        Active = Scheduled,
        Pending = Scheduled
    }
}

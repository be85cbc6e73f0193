namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// Statuses a ProfileTestResult's PassFailStatusId may hold beyond PassFailStatus; Skipped
    /// shares its value.
    /// </summary>
    public enum PassFailStatuses
    {
        Skipped = 5,
        FailTimedOut = 6,
        Incomplete = 7,
        NotAttempted = 8
    }
}

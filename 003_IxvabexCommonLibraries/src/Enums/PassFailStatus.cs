namespace Ixvabex.Common.Libraries.Enums
{
    /// <summary>
    /// Stored as ProfileTestResult.PassFailStatusId. Skipped results are scored with penalty
    /// values.
    /// </summary>
    public enum PassFailStatus
    {
        InconsistentBaseline = 1,
        Passed = 2,
        Failed_TooLow = 3,
        Failed_TooHigh = 4,
        Skipped = 5,
        // Names some callers use for the two failing statuses.
        Failed = Failed_TooLow,
        Abnormal = Failed_TooHigh
    }
}

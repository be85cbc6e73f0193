namespace Ixvabex.Common.Libraries.TestData
{
    /// <summary>
    /// Ascending order, so numeric comparison ranks accuracy. An uninitialised value reads as
    /// Uncalibrated.
    /// </summary>
    public enum SensorAccuracy
    {
        Uncalibrated = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        // The platforms' name for a reading of unknown accuracy.
        Unreliable = Uncalibrated
    }
}

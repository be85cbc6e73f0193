namespace Ixvabex.Common.Libraries.Enums
{
    /// <summary>
    /// Holder for enums that callers bring in with <c>using static</c>.
    /// </summary>
    public static class Enumerations
    {
        /// <summary>
        /// Regulation measure ids of the fall-risk measures; they are not in RegulationMeasures,
        /// so they take the next free ids.
        /// </summary>
        public enum Measures
        {
            FallRiskTest = 109,
            NumberCountingSuperSimple = 110,
            ChairStand = 111
        }

        /// <summary>
        /// PassFailStatusId values; a failed (skipped) result is the one scored with a penalty.
        /// </summary>
        public enum ResultStatus
        {
            Fail = PassFailStatus.Skipped
        }
    }
}

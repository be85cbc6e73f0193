/*
 * Six invalid-reason kinds numbered 1 to 6. No member stands for zero, the default of an unset
 * field.
 */
namespace Ixvabex.Common.Libraries.TestData
{
    public enum InvalidReasonType
    {
        PrematureReaction = 1,
        MotionDataGapTooHigh = 2,
        MovementOnRedCurrentTest = 3,
        MovementOnRedLaterTest = 4,
        TestCancelled = 5,
        NotRecorded = 6
    }
}

/*
 * Pass or fail outcomes numbered from 1; no member is 0, so a default value is unnamed.
 */
namespace Ixvabex.Mobile.Core.Entities
{
    public enum PassFailStatus
    {
        InconsistentBaseline = 1,
        Passed = 2,
        Failed_TooLow = 3,
        Failed_TooHigh = 4,
        Skipped = 5
    }
}

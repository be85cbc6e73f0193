/*
 * Names eleven intent states numbered 1 to 11, covering ready, working, completed, failed,
 * abandoned, expired, delayed, profile-match outcomes and manual upload.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum IntentStatus
    {
        Ready = 1,
        Working = 2,
        Completed = 3,
        Failed = 4,
        FailedAbandoned = 5,
        ManualAbandoned = 6,
        Expired = 7,
        NoProfileMatch = 8,
        Delayed = 9,
        MultipleProfileMatch = 10,
        ManualUpload = 11
    }
}

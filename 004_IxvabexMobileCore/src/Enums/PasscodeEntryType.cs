/*
 * Passcode entry steps; Unlocking is 0 and therefore the default.
 */
namespace Ixvabex.Mobile.Core.Enums
{
    public enum PasscodeEntryType
    {
        Unlocking = 0,
        OldCode = 1,
        NewCode = 2,
        ReEnterCode = 3
    }
}

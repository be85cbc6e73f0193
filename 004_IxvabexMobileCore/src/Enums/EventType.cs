/*
 * Event codes numbered from 1, with Empty as 1, so 0 has no name.
 */
namespace Ixvabex.Mobile.Core.Enums
{
    public enum EventType
    {
        Empty = 1,
        SuspectedConcussion = 2,
        ClinicallyDiagnosedConcussion = 3,
        Fall = 4,
        LowerExtremityInjury = 5,
        HipInjury = 6,
        BackInjury = 7,
        Other = 8
    }
}

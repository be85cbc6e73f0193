/*
 * Event kinds numbered from 1 to 8; 0, the default value, has no name.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum EventType
    {
        NotSpecified = 1,
        SuspectedConcussion = 2,
        ClinicallyDiagnosedConcussion = 3,
        Fall = 4,
        LowerExtremityInjury = 5,
        HipInjury = 6,
        BackInjury = 7,
        Other = 8
    }
}

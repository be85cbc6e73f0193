/*
 * Names twelve baseline session kinds with explicit values 1 to 12. Because each number is written
 * out, members can be reordered without changing the integer that any name maps to.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum BaselineSessionTypes
    {
        OldMassBaselineSession = 1,
        OldSymptomSession = 2,
        ExistingProfileSingleTest = 3,
        OldSymptomSessionNewProfile = 4,
        NewProfileSingleTest = 5,
        Covid19SurveySession = 6,
        ReadyCheck3TestSession = 7,
        GroupSession = 8,
        ExistingProfileSession = 9,
        FakeExpeditedBaseline = 10,
        NewProfileSession = 11,
        GroupSingleTest = 12
    }
}

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// Values are compared against Organization.WorkforceLevel, so renumbering changes
    /// HasWorkforceAssessment.
    /// </summary>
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
        FakeCodeAssessment = 10,
        NewProfileSession = 11,
        GroupSingleTest = 12,
        FakeCodeScreening = 13,
        FootballMultiMetric = 14,
        SoccerMultiMetric = 15,
        PlyometricsInfared = 16,

        // Names used when building codes: a team code is a group session, a code without a
        // profile makes a new (dependent) profile; assessments run the whole protocol, screenings
        // a single test.
        TeamBaselineAssessment = GroupSession,
        TeamBaselineScreening = GroupSingleTest,
        DependentBaselineAssessment = NewProfileSession,
        DependentBaselineScreen = NewProfileSingleTest,
        BaselineAssessment = ExistingProfileSession,
        BaselineScreen = ExistingProfileSingleTest
    }
}

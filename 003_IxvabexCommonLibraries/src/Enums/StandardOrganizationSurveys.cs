/*
 * Names twenty-one standard surveys with explicit integers, so reordering members leaves each
 * name's value unchanged.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum StandardOrganizationSurveys
    {
        RedFlags = 1,
        ObservableSigns = 2,
        MemoryMaddocksQuestions = 3,
        GlasgowComa = 4,
        CervicalSpineAssessment = 5,
        Covid19 = 6,
        /// <summary>
        /// Numbering jumps from 6 to 8, so 7 has no name here, and casting 7 to this enum gives an
        /// unnamed value.
        /// </summary>
        Phq9 = 8,
        Gad7 = 9,
        TestSurveyForPetti = 10,
        SurfsideMemoryQuestions = 11,
        VomsSymptoms = 12,
        VomsConvergenceNearPoint = 13,
        MobilityAndBalance = 14,
        Strength = 15,
        Cognition = 16,
        ActivitiesOfDailyLiving = 17,
        Pain = 18,
        Endurance = 19,
        Recommendations = 20,
        SleepSurvey = 21,
        CoordinationAndOculomotorScreen = 22
    }
}

/*
 * Protocol ids with fixed explicit numbers that are not contiguous: values such as 3, 8, 9, 17, 18
 * and 21 to 25 have no name. Casting one of those ints still yields a valid but unnamed enum
 * value, so the numbers must not be renumbered.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum LegacyProtocols
    {
        MBESS = 1,
        CDC4 = 2,
        MotionReaction = 4,
        PPME = 5,
        FourStage = 6,
        MCTSIB = 7,
        SportsWithReaction = 10,
        MctsibSlsEo = 11,
        MctsibSlsEoWithReaction = 12,
        FallRisk = 13,
        BWellBasic = 14,
        BWellAdvanced = 15,
        SportsPlus = 16,
        Workforce = 19,
        WorkforceBasic = 20,
        Cognitive = 26,
        OnFieldAssessment = 27,
        Covid19 = 28,
        WorkforceStability = 29,
        SymptomsOnly = 30,
        CognitiveWellness = 31,
        SeniorWellness = 32,
        FallRiskPlusSts = 33,
    }
}

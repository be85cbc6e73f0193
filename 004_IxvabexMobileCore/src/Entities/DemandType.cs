using System.ComponentModel;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// The Description attributes hold the labels shown for each demand type.
    /// </summary>
    public enum DemandType
    {
        [Description("Covid-19 Screening")]
        CovidScreening = 1,

        [Description("Cognitive Check")]
        CognitiveTest = 2,

        [Description("Fall Risk Check")]
        FallRiskTest = 3,

        // Names used for the scheduled test demand; they carry its label too, since any of the
        // names may be the one an enum value's name lookup returns.
        [Description("Cognitive Check")]
        ProfileTest = CognitiveTest,
        [Description("Cognitive Check")]
        TestDemandType = CognitiveTest,
        [Description("Cognitive Check")]
        Reminder = CognitiveTest,
        [Description("Cognitive Check")]
        ClinicSportsTest = CognitiveTest
    }
}

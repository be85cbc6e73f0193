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
        FallRiskTest = 3
    }
}

/*
 * Demand types whose Description attributes give display text; numbering starts at 1, so
 * default(DemandType) has no name.
 */
using System.ComponentModel;

namespace Ixvabex.Common.Libraries.Enums
{
    public enum DemandType
    {
        [Description("Covid-19 Screening")]
        CovidScreening = 1,

        [Description("Cognitive Check")]
        CognitiveTest = 2,

        [Description("Fall Risk Check")]
        FallRiskTest = 3,
    }
}

/*
 * Two-state fall risk result; NoRisk is 0 and therefore the default.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum FallRiskType
    {
        NoRisk = 0,
        AtRisk = 1,
    }
}

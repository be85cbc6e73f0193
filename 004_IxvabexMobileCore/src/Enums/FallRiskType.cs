/*
 * Two-state fall risk flag; 0, the default, is NoRisk.
 */
namespace Ixvabex.Mobile.Core.Enums
{
    public enum FallRiskType
    {
        NoRisk = 0,
        AtRisk = 1
    }
}

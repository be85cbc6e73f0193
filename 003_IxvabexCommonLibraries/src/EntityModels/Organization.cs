/*
 * Holds two per-organization switches; FlagTestOnCovidTemperatureSkip is explicitly false by
 * default.
 */
namespace Ixvabex.Common.Libraries.EntityModels
{
    public class Organization
    {
        public bool FlagTestOnCovidTemperatureSkip { get; set; } = false;

        public bool FallRiskStampEnabled { get; set; }
    }
}

/*
 * Carries an optional error count and completion time shown for a number counting result.
 */
using Newtonsoft.Json;

namespace Ixvabex.Mobile.Core.Models.TestData
{
    public class NumberCountingTestDisplayData
    {
        [JsonProperty]
        public int? ErrorCount { get; set; }

        [JsonProperty]
        public double? MillisecondsToComplete { get; set; }
    }
}

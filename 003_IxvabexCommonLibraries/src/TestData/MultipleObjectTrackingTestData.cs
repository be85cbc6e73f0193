/*
 * Wraps a list of TrialDataModel trials under the JSON key "trials".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ixvabex.Common.Libraries.TestData
{
    public class MultipleObjectTrackingTestData
    {
        [JsonProperty("trials")]
        public List <TrialDataModel> Trials { get; set; }
    }
}

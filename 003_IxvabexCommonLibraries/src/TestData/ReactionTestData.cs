/*
 * Wraps a list of TrialDataModel entries stored under the JSON key "trials".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.TestData
{
    public class ReactionTestData
    {
        [JsonProperty(PropertyName = "trials")]
        public List<TrialDataModel> Trials { get; set; }
    }
}

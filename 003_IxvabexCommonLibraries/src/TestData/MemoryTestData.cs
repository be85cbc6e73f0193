/*
 * Holds delayed recall and working memory results. Every value is nullable, so an unset field
 * serializes as JSON null rather than false or 0.
 */
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.TestData
{
    public class MemoryTestData
    {
        [JsonProperty("delayed_recall_success")]
        public bool? DelayedRecallSuccess { get; set; }

        [JsonProperty("correct_delayed_recall_count")]
        public int? CorrectDelayedRecallCount { get; set; }

        [JsonProperty("working_memory_count")]
        public int? WorkingMemoryCount { get; set; }

        [JsonProperty("delayed_recall_string")]
        public string DelayedRecallString { get; set; }

        [JsonProperty("delayed_recall_user_input")]
        public string DelayedRecallUserInput { get; set; }
    }
}

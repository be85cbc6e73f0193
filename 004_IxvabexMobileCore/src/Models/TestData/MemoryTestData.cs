namespace Ixvabex.Mobile.Core.Models.TestData
{
    using Newtonsoft.Json;
    /// <summary>
    /// Memory test result data; nulls mean the step was not reached.
    /// </summary>
    public class MemoryTestData
    {
        [JsonProperty]
        public bool? DelayedRecallSuccess { get; set; }

        [JsonProperty]
        public int? CorrectDelayedRecallCount { get; set; }

        [JsonProperty]
        public int? WorkingMemoryCount { get; set; }

        [JsonProperty]
        public string DelayedRecallString { get; set; }

        [JsonProperty]
        public string DelayedRecallUserInput { get; set; } // this is what the user entered during the challenge delayed recall

    }
}

/*
 * Records one counting test run: error count, duration, expected and entered sequences, start and
 * end times, and a log of each selection. JsonProperty without a name keeps each property's own
 * name as its key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.Models.TestData
{
    public class NumberCountingTestData
    {
        [JsonProperty]
        public int? ErrorCount { get; set; }

        [JsonProperty]
        public double? MillisecondsToComplete { get; set; }

        [JsonProperty]
        public string Sequence { get; set; }

        [JsonProperty]
        public string UserSequence { get; set; }

        [JsonProperty]
        public DateTime? StartedOn { get; set; }

        [JsonProperty]
        public DateTime? CompletedOn { get; set; }

        [JsonProperty]
        public List<NumberCountingSelectionModel> SelectionList { get; set; }
    }

    /// <summary>
    /// One selection, pairing the chosen number and location with the correct ones, plus a UTC
    /// timestamp and a correctness flag.
    /// </summary>
    public class NumberCountingSelectionModel
    {
        [JsonProperty]
        public int SelectedNumber { get; set; }
        [JsonProperty]
        public int CorrectNumber { get; set; }
        [JsonProperty]
        public int SelectedLocation { get; set; }
        [JsonProperty]
        public int CorrectLocation { get; set; }
        [JsonProperty]
        public DateTime SelectedDateTimeUtc { get; set; }
        [JsonProperty]
        public bool IsCorrect { get; set; }
    }
}

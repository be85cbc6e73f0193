/*
 * Plain Json.NET models for a number-counting test: a full record with the shown and entered
 * sequences, timing and per-pick selections; a two-value summary for display; and one entry per
 * selection. No logic lives here, and each JsonProperty maps a member to a snake_case key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.TestData
{
    public class NumberCountingTestData
    {
        /// <summary>
        /// Nullable, so a payload without the key deserializes to null rather than 0 and an absent
        /// count stays distinct from zero errors.
        /// </summary>
        [JsonProperty(PropertyName = "error_count")]
        public int? ErrorCount { get; set; }
        [JsonProperty(PropertyName = "milliseconds_to_complete")]
        public double? MillisecondsToComplete { get; set; }
        [JsonProperty(PropertyName = "sequence")]
        public string Sequence { get; set; }
        [JsonProperty(PropertyName = "user_sequence")]
        public string UserSequence { get; set; }
        [JsonProperty(PropertyName = "started_on")]
        public DateTime? StartedOn { get; set; }
        [JsonProperty(PropertyName = "completed_on")]
        public DateTime? CompletedOn { get; set; }
        [JsonProperty(PropertyName = "selection_list")]
        public List<NumberCountingSelectionModel> SelectionList { get; set; }
    }

    /// <summary>
    /// Reuses the error_count and milliseconds_to_complete keys of NumberCountingTestData, so the
    /// same summary JSON reads into either type.
    /// </summary>
    public class NumberCountingTestDisplayData
    {
        [JsonProperty(PropertyName = "error_count")]
        public int? ErrorCount { get; set; }
        [JsonProperty(PropertyName = "milliseconds_to_complete")]
        public double? MillisecondsToComplete { get; set; }
    }

    public class NumberCountingSelectionModel
    {
        [JsonProperty(PropertyName = "selected_number")]
        public int SelectedNumber { get; set; }
        [JsonProperty(PropertyName = "correct_number")]
        public int CorrectNumber { get; set; }
        [JsonProperty(PropertyName = "selected_location")]
        public int SelectedLocation { get; set; }
        [JsonProperty(PropertyName = "correct_location")]
        public int CorrectLocation { get; set; }
        /// <summary>
        /// Non-nullable, so a selection without this key deserializes to DateTime.MinValue rather
        /// than failing.
        /// </summary>
        [JsonProperty(PropertyName = "selected_date_time_utc")]
        public DateTime SelectedDateTimeUtc { get; set; }
        [JsonProperty(PropertyName = "is_correct")]
        public bool IsCorrect { get; set; }
    }
}

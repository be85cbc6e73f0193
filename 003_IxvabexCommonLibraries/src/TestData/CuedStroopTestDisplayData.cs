/*
 * Holds summary statistics of one cued Stroop test for display, serialized under snake_case names.
 * Error counts and average times are split by word or color task and by congruent, incongruent or
 * neutral stimulus, with a total count, a total time, per-trial scores and the set number beside
 * them. Nothing is computed here, so every value is only what was assigned.
 */
using Newtonsoft.Json;
using System;

namespace Ixvabex.Common.Libraries.TestData
{
    public class CuedStroopTestDisplayData
    {
        [JsonProperty("errors")]
        public int Errors { get; set; }
        [JsonProperty("errors_word_congruent")]
        public int ErrorsWordCongruent { get; set; }
        [JsonProperty("errors_word_incongruent")]
        public int ErrorsWordIncongruent { get; set; }
        [JsonProperty("errors_word_neutral")]
        public int ErrorsWordNeutral { get; set; }
        [JsonProperty("errors_color_congruent")]
        public int ErrorsColorCongruent { get; set; }
        [JsonProperty("errors_color_incongruent")]
        public int ErrorsColorIncongruent { get; set; }
        [JsonProperty("errors_color_neutral")]
        public int ErrorsColorNeutral { get; set; }
        /// <summary>
        /// These three counts, and the three matching averages below, are nullable and serialize as
        /// JSON null when unset, while the other counts default to 0.
        /// </summary>
        [JsonProperty("errors_fatigue_neutral")]
        public int? ErrorsFatigueNeutral { get; set; }
        [JsonProperty("errors_drug_neutral")]
        public int? ErrorsDrugNeutral { get; set; }
        [JsonProperty("errors_alcohol_neutral")]
        public int? ErrorsAlcoholNeutral { get; set; }
        /// <summary>
        /// Newtonsoft.Json writes a TimeSpan as a string, so ninety seconds appears as "00:01:30".
        /// </summary>
        [JsonProperty("time_to_complete")]
        public TimeSpan TimeToComplete { get; set; }
        /// <summary>
        /// This is null unless assigned and serializes as null, while an empty array serializes as
        /// [].
        /// </summary>
        [JsonProperty("non_fatigue_etc_included_trial_scores")]
        public double[] NonFatigueEtcIncludedTrialScores { get; set; }
        [JsonProperty("average_reaction_time")]
        public double AverageReactionTime { get; set; }
        [JsonProperty("average_word_congruent_time")]
        public double AverageWordCongruentTime { get; set; } 
        [JsonProperty("average_word_incongruent_time")]
        public double AverageWordIncongruentTime { get; set; }
        [JsonProperty("average_word_neutral_time")]
        public double AverageWordNeutralTime { get; set; }
        [JsonProperty("average_color_congruent_time")]
        public double AverageColorCongruentTime { get; set; }
        [JsonProperty("average_color_incongruent_time")]
        public double AverageColorIncongruentTime { get; set; }
        [JsonProperty("average_color_neutral_time")]
        public double AverageColorNeutralTime { get; set; }
        [JsonProperty("average_fatigue_neutral")]
        public double? AverageFatigueNeutral { get; set; }
        [JsonProperty("average_drug_neutral")]
        public double? AverageDrugNeutral { get; set; }
        [JsonProperty("average_alcohol_neutral")]
        public double? AverageAlcoholNeutral { get; set; }
        [JsonProperty("cued_stroop_set_number")]
        public int CuedStroopSetNumber { get; set; }
    }
}

/*
 * Holds the scores from one sit-to-stand test as a plain data object. Newtonsoft's JsonProperty
 * maps each value to a snake_case JSON key, and the Description attribute gives it a readable
 * label. Every value is nullable, so a key missing from the JSON stays null instead of becoming 0.
 * The class has no logic; callers fill and read it through its auto-properties.
 */
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Ixvabex.Common.Libraries.TestData
{
    public class SitToStandScoreBreakdown2
    {
        #region Whole test

        /// <summary>
        /// Only the rep count is an integer; every score below is a double.
        /// </summary>
        [Description("Number of Reps")]
        [JsonProperty("rep_count")]
        public int? RepCount { get; set; }

        [Description("Rising Speed Shape Score")]
        [JsonProperty("rising_trend_score")]
        public double? RisingTrendScore { get; set; }

        [Description("Rising Speed Smoothness Score")]
        [JsonProperty("rising_smooth_score")]
        public double? RisingSmoothScore { get; set; }

        /// <summary>
        /// The JSON key comes from the attribute, not the property name. Renaming the property
        /// leaves the key "momentum_speed_score" unchanged, so stored or incoming JSON still binds.
        /// </summary>
        [Description("Rising Start Momentum Score")]
        [JsonProperty("momentum_speed_score")]
        public double? MomentumSpeedScore { get; set; }

        [Description("Rising Strength Score")]
        [JsonProperty("rising_strength_score")]
        public double? RisingStrengthScore { get; set; }

        [Description("Falling Speed Shape Score")]
        [JsonProperty("falling_trend_score")]
        public double? FallingTrendScore { get; set; }

        [Description("Falling Speed Smoothness Score")]
        [JsonProperty("falling_smooth_score")]
        public double? FallingSmoothScore { get; set; }

        [Description("Falling Control Score (Landing Jerk)")]
        [JsonProperty("falling_control_score")]
        public double? FallingControlScore { get; set; }

        [Description("Falling Strength Score")]
        [JsonProperty("falling_strength_score")]
        public double? FallingStrengthScore { get; set; }

        [Description("Rep Count Score")]
        [JsonProperty("rep_score")]
        public double? RepScore { get; set; }

        [Description("Rest Time Score")]
        [JsonProperty("rest_score")]
        public double? RestScore { get; set; }

        [Description("Change Score (from begin to end)")]
        [JsonProperty("change_score")]
        public double? ChangeScore { get; set; }

        [Description("Rep Time Consistency Score")]
        [JsonProperty("rep_time_consistency_score")]
        public double? RepTimeConsistencyScore { get; set; }

        [Description("Endurance Score")]
        [JsonProperty("endurance_score")]
        public double? EnduranceScore { get; set; }

        /// <summary>
        /// The four lean scores follow a naming rule: rising labels go with "con" keys and falling
        /// labels with "ecc" keys. Keep that pairing when adding or renaming sides.
        /// </summary>
        [Description("Rising Left Lean Score")]
        [JsonProperty("left_con_score")]
        public double? LeftConScore { get; set; }

        [Description("Rising Right Lean Score")]
        [JsonProperty("right_con_score")]
        public double? RightConScore { get; set; }

        [Description("Falling Left Lean Score")]
        [JsonProperty("left_ecc_score")]
        public double? LeftEccScore { get; set; }

        [Description("Falling Right Lean Score")]
        [JsonProperty("right_ecc_score")]
        public double? RightEccScore { get; set; }

        [Description("Lateral Score")]
        [JsonProperty("lateral_score")]
        public double? LateralScore { get; set; }

        /// <summary>
        /// The overall score is stored as its own value; nothing here derives it from the scores
        /// above.
        /// </summary>
        [Description("STS Overall Score")]
        [JsonProperty("sts_overall_score")]
        public double? StsOverallScore { get; set; }

        #endregion
    }
}

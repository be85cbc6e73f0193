/*
 * Maps a normative statistics JSON document to objects with Newtonsoft.Json, whose snake_case keys
 * are bound to properties by JsonProperty. NormativeDataHelper reads measure-level lines for
 * standardising and range-clamping, and age-gender lines for percentile coefficients, norm values,
 * variability thresholds and two-test limits. Missing JSON values leave non-nullable numbers at 0
 * and nullable ones at null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ixvabex.Common.Libraries.Helpers
{
    /// <summary>
    /// Root object; any of the three lists is null if its key is absent.
    /// </summary>
    public class NormativeStatsModel
    {
        [JsonProperty(PropertyName = "measure_lines")]
        public List<MeasureNormStats> MeasureLines { get; set; }

        [JsonProperty(PropertyName = "gender_lines")]
        public List<GenderNormStats> GenderLines { get; set; }

        [JsonProperty(PropertyName = "age_gender_lines")]
        public List<AgeGenderNormStats> AgeGenderLines { get; set; }
    }
    /// <summary>
    /// Per-measure statistics keyed by measure id. NormativeDataHelper uses the mean and std dev to
    /// turn a score into a z value, and min/max to pin out-of-range scores to percentile 1 or 99.
    /// </summary>
    public class MeasureNormStats
    {
        [JsonProperty(PropertyName = "regulation_measure_id")]
        public int RegulationMeasureId { get; set; }

        [JsonProperty(PropertyName = "mean_score")]
        public double MeanScore { get; set; }

        [JsonProperty(PropertyName = "min_score")]
        public double MinScore { get; set; }

        [JsonProperty(PropertyName = "max_score")]
        public double MaxScore { get; set; }

        [JsonProperty(PropertyName = "std_dev")]
        public double StdDev { get; set; }

        /// <summary>
        /// True where a lower score is better; NormativeDataHelper reverses percentiles and swaps
        /// threshold directions for these measures.
        /// </summary>
        [JsonProperty(PropertyName = "is_inverse")]
        public bool IsInverse { get; set; }
    }
    public class GenderNormStats
    {
        [JsonProperty(PropertyName = "regulation_measure_id")]
        public int RegulationMeasureId { get; set; }

        [JsonProperty(PropertyName = "gender")]
        public string Gender { get; set; }

        [JsonProperty(PropertyName = "minimum_variability_percent")]
        public double? MinimumVariabilityPercent { get; set; }
    }
    /// <summary>
    /// Statistics for one measure, gender and age, matched exactly on all three.
    /// </summary>
    public class AgeGenderNormStats
    {
        /// <summary>
        /// The value 2 makes NormativeDataHelper take the score itself as z instead of
        /// standardising it.
        /// </summary>
        [JsonProperty(PropertyName = "calculation_method")]
        public int CalculationMethod { get; set; }

        [JsonProperty(PropertyName = "regulation_measure_id")]
        public int RegulationMeasureId { get; set; }

        [JsonProperty(PropertyName = "gender")]
        public string Gender { get; set; }

        [JsonProperty(PropertyName = "age")]
        public int Age { get; set; }

        /// <summary>
        /// Polynomial coefficients in z, highest power first.
        /// </summary>
        [JsonProperty(PropertyName = "parameters")]
        public List<double> Parameters { get; set; }

        [JsonProperty(PropertyName = "norm10")]
        public double? Norm10 { get; set; }

        [JsonProperty(PropertyName = "norm25")]
        public double? Norm25 { get; set; }

        [JsonProperty(PropertyName = "norm50")]
        public double? Norm50 { get; set; }

        [JsonProperty(PropertyName = "norm75")]
        public double? Norm75 { get; set; }

        [JsonProperty(PropertyName = "norm90")]
        public double? Norm90 { get; set; }

        [JsonProperty(PropertyName = "std_dev_variability_green")]
        public double? StdDevVariabilityGreen { get; set; }

        [JsonProperty(PropertyName = "std_dev_variability_yellow")]
        public double? StdDevVariabilityYellow { get; set; }

        /// <summary>
        /// NormativeDataHelper checks only whether this is null, to choose sd-based rating over the
        /// confidence-interval rating.
        /// </summary>
        [JsonProperty(PropertyName = "std_dev_variability_minimum")]
        public double? StdDevVariabilityMinimum { get; set; }

        [JsonProperty(PropertyName = "two_test_score_too_bad")]
        public double? TwoTestScoreTooBad { get; set; }

        [JsonProperty(PropertyName = "two_test_difference_too_bad")]
        public double? TwoTestDifferenceTooBad { get; set; }

        [JsonProperty(PropertyName = "two_test_difference_too_good")]
        public double? TwoTestDifferenceTooGood { get; set; }

        /// <summary>
        /// Halved by NormativeDataHelper to give the minimum half-width of the score band.
        /// </summary>
        [JsonProperty(PropertyName = "minimum_baseline_range")]
        public double? MinimumBaselineRange { get; set; }
    }
}

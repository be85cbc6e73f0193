using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ixvabex.Common.Libraries.TestData
{
    /// <summary>
    /// Display scores for the arms extended test as sent to clients; the total is derived, not
    /// stored separately.
    /// </summary>
    public class CobaltArmsExtendedTestDisplayData
    {
        [JsonProperty("wobbleScore")]
        public double WobbleScore { get; set; }
        [JsonProperty("sweepScore")]
        public double SweepScore { get; set; }
        /// <summary>
        /// Negative component scores count as zero before averaging, so wobble 80 and sweep -10
        /// give a total of 40, not 35. The getter-only property is still written to JSON, and an
        /// incoming value for it is ignored.
        /// </summary>
        [JsonProperty("totalScore")]
        public double TotalScore { get => (Math.Max(WobbleScore, 0) + Math.Max(SweepScore, 0)) / 2.0; }

        /// <summary>
        /// May be null when absent from the JSON; nothing here fills it in.
        /// </summary>
        [JsonProperty("wobbleComponents")]
        public List<double> WobbleComponents { get; set; }
    }

    /// <summary>
    /// Raw sensor capture for one arms extended run; gyroscope samples reuse the MotionData shape.
    /// </summary>
    public class CobaltArmsExtendedTestData
    {
        [JsonProperty("gyroData")]
        public List <MotionData> GyroData { get; set; }

        [JsonProperty("motionData")]
        public List <MotionData> MotionData { get; set; }

        [JsonProperty("quaternionData")]
        public List <QuaternionData> QuaternionData { get; set; }

        /// <summary>
        /// Times at which beeps were played, used to line up the sample streams.
        /// </summary>
        [JsonProperty("beepTimeStamps")]
        public List <DateTime> BeepTimeStamps { get; set; }

        /// <summary>
        /// Both start fields are nullable, so a missing start is null rather than the minimum
        /// DateTime.
        /// </summary>
        [JsonProperty("testStartedDate")]
        public DateTime? TestStartedDate { get; set; }

        [JsonProperty("testStartedTimestamp")]
        public double? TestStartedTimestamp { get; set; }
    }

    /// <summary>
    /// JSON names contain spaces and capitals, so renaming a property is safe but changing an
    /// attribute breaks existing stored breakdowns.
    /// </summary>
    public class CobaltArmsExtendedScoreBreakdown
    {
        /// <summary>
        /// Overall percent change of the measured data from 0
        /// </summary>
        [JsonProperty("Percent Data Change")]
        public double PercentDataChange { get; set; }

        /// <summary>
        /// Overall mean change of the measured data from 0
        /// </summary>
        [JsonProperty("Percent Mean Data Change")]
        public double PercentMeanDataChange { get; set; }

        /// <summary>
        /// Percent change of the center (midline) of the movement
        /// </summary>
        [JsonProperty("Percent Center Change")]
        public double PercentCenterChange { get; set; }

        /// <summary>
        /// Percent change of the angle through the full movement
        /// </summary>
        [JsonProperty("Percent Angle Change")]
        public double PercentAngleChange { get; set; }

        /// <summary>
        /// Percent change of the length of the movement
        /// </summary>
        [JsonProperty("Percent Curve Length Change")]
        public double PercentCurveLengthChange { get; set; }

        /// <summary>
        /// Percent change of the angle range that the leftmost of the movements are within
        /// </summary>
        [JsonProperty("Percent Angle Left Change")]
        public double PercentAngleLeftChange { get; set; }

        /// <summary>
        /// Percent change of the angle range that the rightmost of the movements are within
        /// </summary>
        [JsonProperty("Percent Angle Right Change")]
        public double PercentAngleRightChange { get; set; }

        /// <summary>
        /// Percent change of the time it takes to complete the movement
        /// </summary>
        [JsonProperty("Percent Period Change")]
        public double PercentPeriodChange { get; set; }

        /// <summary>
        /// Percent change of the time it takes to complete the movement from the mean
        /// </summary>
        [JsonProperty("Percent Period Change From Mean")]
        public double PercentPeriodChangeFromMean { get; set; }

        /// <summary>
        /// Percent change of the angle range from the mean
        /// </summary>
        [JsonProperty("Percent Angle Range Change From Mean")]
        public double PercentAngleRangeChangeFromMean { get; set; }

        /// <summary>
        /// Percent change of the length of the movement from the mean
        /// </summary>
        [JsonProperty("Percent Curve Length Change From Mean")]
        public double PercentCurveLengthChangeFromMean { get; set; }

        /// <summary>
        /// The overall consistency scoring of arms extended.  This is a weighted average of the above
        /// consistency scores.
        /// </summary>
        [JsonProperty("Overall Consistency Score")]
        public double OverallConsistencyScore { get; set; }
    }
}

/*
 * Json.NET models for reaction-test payloads in other shapes. ReactionTestData_Old and
 * ReactionTrialData_Old hold trials whose timestamps are plain doubles. ReactionTrialDataData is a
 * DateTime-based trial with accelerometer and gyroscope lists, and ReactionTrialDataData_Old is a
 * double-timestamp trial without score or test id. ReactionTimeDisplayData and
 * ReactionTimeDisplayTrialData match the _New display types key for key. Nothing here converts
 * between the shapes; each type only serves as a serialization target.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.TestData
{
    public class ReactionTestData_Old
    {
        [JsonProperty(PropertyName = "trials")]
        public List<ReactionTrialData_Old> Trials { get; set; }
    }

    public class ReactionTrialData_Old
    {
        /// <summary>
        /// Timestamps in this record are doubles, not DateTime, and this type defines no unit or
        /// epoch for them, so any conversion has to take both from the data's producer.
        /// </summary>
        [JsonProperty(PropertyName = "completedOn")]
        public double CompletedOn { get; set; }
        [JsonProperty(PropertyName = "reactionTime")]
        public double ReactionTime { get; set; }
        [JsonProperty(PropertyName = "numFrames")]
        public int NumFrames { get; set; }
        [JsonProperty(PropertyName = "startedOn")]
        public double StartedOn { get; set; }
        [JsonProperty(PropertyName = "appearedOn")]
        public double AppearedOn { get; set; }
        [JsonProperty(PropertyName = "randomNum")]
        public double RandomNum { get; set; }
        [JsonProperty(PropertyName = "score")]
        public double Score { get; set; }
        /// <summary>
        /// test_id is the only snake_case key in this class; every other key is camelCase.
        /// </summary>
        [JsonProperty(PropertyName = "test_id")]
        public int TestId { get; set; }
        [JsonProperty(PropertyName = "isGo")]
        public bool? IsGo { get; set; }
    }

    /// <summary>
    /// Like ReactionTrialData_New but without the quaternion count and list and the accelerometer
    /// and gyroscope summary fields, and with IsLeft and IsFailure added. StartedOn and AppearedOn
    /// fall back to DateTime.MinValue when absent.
    /// </summary>
    public class ReactionTrialDataData
    {
        [JsonProperty(PropertyName = "startedOn")]
        public System.DateTime StartedOn { get; set; }
        [JsonProperty(PropertyName = "appearedOn")]
        public System.DateTime AppearedOn { get; set; }
        [JsonProperty(PropertyName = "completedOn")]
        public System.DateTime? CompletedOn { get; set; }
        [JsonProperty(PropertyName = "randomNum")]
        public double RandomNumber { get; set; }
        [JsonProperty(PropertyName = "reactionTime")]
        public double ReactionTime { get; set; }
        [JsonProperty(PropertyName = "numMotionData")]
        public int NumberOfAccelData { get; set; }
        [JsonProperty(PropertyName = "numGyroData")]
        public int NumberOfGyroData { get; set; }
        [JsonProperty(PropertyName = "motionThreshold")]
        public double AccelThreshold { get; set; }
        [JsonProperty(PropertyName = "passedThreshold")]
        public bool DidPassThreshold { get; set; }
        [JsonProperty(PropertyName = "refreshRateAdjustmentMs")]
        public double CurrentTrialRefreshAdjustmentMs { get; set; }
        [JsonProperty(PropertyName = "invalidReasonId")]
        public int? InvalidReasonId { get; set; }
        [JsonProperty(PropertyName = "motionData")]
        public List<MotionData> AccelData { get; set; }
        [JsonProperty(PropertyName = "gyroData")]
        public List<MotionData> GyroData { get; set; }
        [JsonProperty(PropertyName = "isGo")]
        public bool? IsGo { get; set; }
        [JsonProperty(PropertyName = "isLeft")]
        public bool? IsLeft { get; set; }
        [JsonProperty(PropertyName = "isFailure")]
        public bool? IsFailure { get; set; }
    }

    /// <summary>
    /// Has the same keys as ReactionTrialData_Old except score and test_id. Json.NET skips unknown
    /// keys by default, so reading an old trial into this type drops those two values silently.
    /// </summary>
    public class ReactionTrialDataData_Old
    {
        [JsonProperty(PropertyName = "completedOn")]
        public double CompletedOn { get; set; }
        [JsonProperty(PropertyName = "reactionTime")]
        public double ReactionTime { get; set; }
        [JsonProperty(PropertyName = "numFrames")]
        public int NumFrames { get; set; }
        [JsonProperty(PropertyName = "startedOn")]
        public double StartedOn { get; set; }
        [JsonProperty(PropertyName = "appearedOn")]
        public double AppearedOn { get; set; }
        [JsonProperty(PropertyName = "randomNum")]
        public double RandomNum { get; set; }
        [JsonProperty(PropertyName = "isGo")]
        public bool? IsGo { get; set; }
    }

    public class ReactionTimeDisplayData
    {
        [JsonProperty(PropertyName = "trials")]
        public List<ReactionTimeDisplayTrialData> Trials { get; set; }

        /// <summary>
        /// Omitted from the written JSON when null, the same as totalTrials below.
        /// </summary>
        [JsonProperty(PropertyName = "totalErrors", NullValueHandling = NullValueHandling.Ignore)]
        public int? TotalErrors { get; set; }

        [JsonProperty(PropertyName = "totalTrials", NullValueHandling = NullValueHandling.Ignore)]
        public int? TotalTrials { get; set; }
    }

    public class ReactionTimeDisplayTrialData
    {
        [JsonProperty(PropertyName = "completedOn", NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? CompletedOn { get; set; }
        /// <summary>
        /// As a non-nullable double, ReactionTime is always written, as 0 when unset, despite
        /// NullValueHandling.Ignore.
        /// </summary>
        [JsonProperty(PropertyName = "reactionTime", NullValueHandling = NullValueHandling.Ignore)]
        public double ReactionTime { get; set; }
        [JsonProperty(PropertyName = "passedAccel", NullValueHandling = NullValueHandling.Ignore)]
        public bool? DidPassAccelThreshold { get; set; }
        [JsonProperty(PropertyName = "passedGyro", NullValueHandling = NullValueHandling.Ignore)]
        public bool? DidPassGyroThreshold { get; set; }
        [JsonProperty(PropertyName = "invalidReasonId", NullValueHandling = NullValueHandling.Ignore)]
        public int? InvalidReasonId { get; set; }
        [JsonProperty(PropertyName = "isGo", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsGo { get; set; }
        [JsonProperty(PropertyName = "isLeft", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsLeft { get; set; }
        [JsonProperty(PropertyName = "isFailure", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsFailure { get; set; }
        [JsonProperty(PropertyName = "score", NullValueHandling = NullValueHandling.Ignore)]
        public double? Score { get; set; }
    }
}

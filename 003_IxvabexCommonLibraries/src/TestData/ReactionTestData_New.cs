/*
 * Json.NET models for reaction-test trials that carry raw motion samples. There is a trials
 * wrapper, a per-trial record with timestamps, sensor summaries, threshold results and
 * accelerometer, gyroscope and quaternion sample lists, and a lighter display model with totals
 * and per-trial outcomes. The raw and display records are separate types, and nothing here
 * converts one into the other. Every member maps to a camelCase key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.TestData
{
    public class ReactionTestData_New
    {
        [JsonProperty(PropertyName = "trials")]
        public List<ReactionTrialData_New> Trials { get; set; }
    }

    /// <summary>
    /// The eight summary values are public fields rather than properties; Json.NET still reads and
    /// writes them, and the 0.0 initializers mean a payload without these keys yields zeros, not an
    /// error.
    /// </summary>
    public class ReactionTrialData_New
    {
        [JsonProperty(PropertyName = "accelSignificantMs")]
        public double AccelSignificantMs = 0.0;
        [JsonProperty(PropertyName = "accelSubstantialMs")]
        public double AccelSubstantialMs = 0.0;
        [JsonProperty(PropertyName = "accelWobble")]
        public double AccelWobble = 0.0;
        [JsonProperty(PropertyName = "accelMax")]
        public double AccelMax = 0.0;

        [JsonProperty(PropertyName = "gyroSignificantMs")]
        public double GyroSignificantMs = 0.0;
        [JsonProperty(PropertyName = "gyroSubstantialMs")]
        public double GyroSubstantialMs = 0.0;
        [JsonProperty(PropertyName = "gyroWobble")]
        public double GyroWobble = 0.0;
        [JsonProperty(PropertyName = "gyroMax")]
        public double GyroMax = 0.0;

        /// <summary>
        /// StartedOn and AppearedOn are non-nullable, so missing keys give DateTime.MinValue; only
        /// CompletedOn can come back null.
        /// </summary>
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
        /// <summary>
        /// Member names and keys differ here: numMotionData fills NumberOfAccelData and
        /// motionThreshold fills AccelThreshold, so trace payload fields by key, not by property
        /// name.
        /// </summary>
        [JsonProperty(PropertyName = "numMotionData")]
        public int NumberOfAccelData { get; set; }
        [JsonProperty(PropertyName = "numGyroData")]
        public int NumberOfGyroData { get; set; }
        [JsonProperty(PropertyName = "numQuatData")]
        public int NumberOfQuaternionData { get; set; }
        [JsonProperty(PropertyName = "motionThreshold")]
        public double AccelThreshold { get; set; }
        [JsonProperty(PropertyName = "passedThreshold")]
        public bool DidPassThreshold { get; set; }
        [JsonProperty(PropertyName = "refreshRateAdjustmentMs")]
        public double CurrentTrialRefreshAdjustmentMs { get; set; }
        [JsonProperty(PropertyName = "invalidReasonId")]
        public int? InvalidReasonId { get; set; }
        [JsonProperty(PropertyName = "isGo")]
        public bool? IsGo { get; set; }
        /// <summary>
        /// The motionData key fills AccelData. All three sample lists stay null when their key is
        /// absent, so callers must null-check before iterating.
        /// </summary>
        [JsonProperty(PropertyName = "motionData")]
        public List<MotionData> AccelData { get; set; }
        [JsonProperty(PropertyName = "gyroData")]
        public List<MotionData> GyroData { get; set; }
        [JsonProperty(PropertyName = "quatData")]
        public List<QuaternionData> QuaternionData { get; set; }
    }

    /// <summary>
    /// TotalErrors and TotalTrials are left out of the written JSON when null instead of being
    /// emitted as null.
    /// </summary>
    public class ReactionTimeDisplayData_New
    {
        [JsonProperty(PropertyName = "trials")]
        public List<ReactionTimeDisplayTrialData_New> Trials { get; set; }

        [JsonProperty(PropertyName = "totalErrors", NullValueHandling = NullValueHandling.Ignore)]
        public int? TotalErrors { get; set; }

        [JsonProperty(PropertyName = "totalTrials", NullValueHandling = NullValueHandling.Ignore)]
        public int? TotalTrials { get; set; }
    }

    /// <summary>
    /// Every nullable member is dropped from the output when null, so a consumer must read a
    /// missing key as "not set".
    /// </summary>
    public class ReactionTimeDisplayTrialData_New
    {
        [JsonProperty(PropertyName = "completedOn", NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? CompletedOn { get; set; }
        /// <summary>
        /// ReactionTime is a non-nullable double, so NullValueHandling.Ignore never applies to it:
        /// the key is always written, as 0 when unset.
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

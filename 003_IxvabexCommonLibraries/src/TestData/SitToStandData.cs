/*
 * Json.NET models for a sit-to-stand test: the raw capture, with a start time and accelerometer,
 * gyroscope and quaternion sample lists, and the display result, with counts, body measures and
 * derived velocity, force and power values. The two types are independent, and no code here
 * derives the display values from the raw samples.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.TestData
{
    public class SitToStandData
    {
        /// <summary>
        /// The start is kept both as a DateTime and as a numeric timestamp, and either one is null
        /// when the payload omits it.
        /// </summary>
        [JsonProperty(PropertyName = "testStartedTime")]
        public DateTime? TestStartedTime { get; set; }

        [JsonProperty(PropertyName = "testStartedTimestamp")]
        public double? TestStartedTimestamp { get; set; }

        /// <summary>
        /// motionData and gyroData share the MotionData element type, so only the JSON key tells
        /// the two sample lists apart.
        /// </summary>
        [JsonProperty(PropertyName = "motionData")]
        public List<MotionData> MotionData { get; set; }
        [JsonProperty(PropertyName = "gyroData")]
        public List<MotionData> GyroData { get; set; }
        [JsonProperty(PropertyName = "quaternionData")]
        public List<QuaternionData> QuaternionData { get; set; }
    }

    public class SitToStandDisplayData
    {
        /// <summary>
        /// The three counts are non-nullable ints, so a missing key reads as 0; the body measures
        /// and results below are nullable and stay null when absent.
        /// </summary>
        [JsonProperty(PropertyName = "sit_count")]
        public int SitCount { get; set; }
        [JsonProperty(PropertyName = "stand_count")]
        public int StandCount { get; set; }
        [JsonProperty(PropertyName = "sit_to_stand_count")]
        public int SitToStandCount { get; set; }
        [JsonProperty(PropertyName = "height_meters")]
        public double? HeightMeters { get; set; }
        [JsonProperty(PropertyName = "weight_kilos")]
        public double? WeightKilos { get; set; }
        [JsonProperty(PropertyName = "profile_bmi")]
        public double? ProfileBmi { get; set; }
        [JsonProperty(PropertyName = "sts_mean_velocity")]
        public double? StsMeanVelocity { get; set; }
        [JsonProperty(PropertyName = "sts_mean_force")]
        public double? StsMeanForce { get; set; }
        [JsonProperty(PropertyName = "sts_mean_power")]
        public double? StsMeanPower { get; set; }
        [JsonProperty(PropertyName = "allometric_sts_power")]
        public double? AllometricStsPower { get; set; }
        [JsonProperty(PropertyName = "relative_sts_power")]
        public double? RelativeStsPower { get; set; }
    }
}

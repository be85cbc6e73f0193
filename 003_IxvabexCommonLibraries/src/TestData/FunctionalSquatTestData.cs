/*
 * Carries the raw sensor streams of one functional squat test: a start time, an optional start
 * timestamp, and lists of MotionData and QuaternionData samples.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.TestData
{
    public class FunctionalSquatTestData
    {
        /// <summary>
        /// This is non-nullable, so a missing value deserializes to DateTime.MinValue.
        /// </summary>
        [JsonProperty("testStartedTime")]
        public DateTime TestStartedTime { get; set; }

        [JsonProperty("testStartedTimestamp")]
        public double? TestStartedTimestamp { get; set; }

        [JsonProperty("motionData")]
        public List <MotionData> MotionData { get; set; }

        [JsonProperty("gyroData")]
        public List <MotionData> GyroData { get; set; }

        [JsonProperty("quaternionData")]
        public List <QuaternionData> QuaternionData { get; set; }
    }
}

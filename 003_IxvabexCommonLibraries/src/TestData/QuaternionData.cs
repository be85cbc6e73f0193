using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ixvabex.Common.Libraries.TestData
{
    // This data structure is as close as possible to what comes over from the device.
    public class QuaternionData
    {
        /// <summary>
        /// All four components are rounded to 8 places on every set, including deserialization, for
        /// example 0.707106781 becomes 0.70710678.
        /// </summary>
        private const int DecimalPoints = 8;

        // 'qw' JSON/DB name
        private double _qw;
        /// <summary>
        /// Non-nullable, so a missing component deserializes as 0 and is always written to JSON.
        /// </summary>
        [JsonProperty("qw")]
        public double QW
        {
            get => _qw;
            set => _qw = Math.Round(value, DecimalPoints);
        }

        // 'qx' JSON/DB name
        private double _qx;
        [JsonProperty("qx")]
        public double QX
        {
            get => _qx;
            set => _qx = Math.Round(value, DecimalPoints);
        }

        // 'qy' JSON/DB name
        private double _qy;
        [JsonProperty("qy")]
        public double QY
        {
            get => _qy;
            set => _qy = Math.Round(value, DecimalPoints);
        }

        // 'qz' JSON/DB name
        private double _qz;
        [JsonProperty("qz")]
        public double QZ
        {
            get => _qz;
            set => _qz = Math.Round(value, DecimalPoints);
        }

        // 'ts' JSON/DB name
        [JsonProperty("ts")]
        public DateTime OccurredOn { get; set; }

        [JsonIgnore]
        public long TimeTicks
        {
            get => OccurredOn.Ticks;
            // Setting ticks produces DateTimeKind.Unspecified, so the Kind of the original
            // OccurredOn is not kept.
            set => OccurredOn = new DateTime(value);
        }

        // 'sts' JSON/DB name
        private double _sensorTimestampMs;
        [JsonProperty("sts")]
        public double SensorTimestampMs
        {
            get => _sensorTimestampMs;
            // Rounded to 4 places, matching MotionData.SensorTimestampMs.
            set => _sensorTimestampMs = Math.Round(value, DecimalPoints / 2);
        }

        // 'acc' JSON/DB name
        [JsonProperty("acc")]
        public SensorAccuracy Accuracy { get; set; }
    }
}

/*
 * Represents one device motion sample: acceleration, rotation and optional linear acceleration on
 * three axes, a wall-clock time and a sensor timestamp, all under short JSON names. For
 * acceleration and rotation, the nullable Json-prefixed property is what Newtonsoft.Json reads and
 * writes, and it is omitted when null. The non-nullable wrapper beside it is for code: it reads 0
 * when the value is absent and rounds what it stores. The linear acceleration and sensor timestamp
 * setters also round, and they run during deserialization as well.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ixvabex.Common.Libraries.TestData
{
    // This data structure is as close as possible to what comes over from the device.
    public class MotionData
    {
        /// <summary>
        /// This is the rounding precision for every measured value, and SensorTimestampMs uses half
        /// of it, 8 / 2 = 4 places.
        /// </summary>
        private const int DecimalPoints = 8;

        // 'x' JSON/DB name
        [JsonProperty("x", NullValueHandling = NullValueHandling.Ignore)]
        public double? JsonAccelerationX { get; set; }

        // 'x' JSON/DB name
        [JsonIgnore]
        public double AccelerationX
        {
            // This reads 0 when no x value was received, so through this property a missing value
            // and a true zero look the same.
            get => JsonAccelerationX.GetValueOrDefault();
            // Rounding happens only through this setter, so a value deserialized straight into
            // JsonAccelerationX keeps full precision; setting 0.123456789 here stores 0.12345679.
            set => JsonAccelerationX = Math.Round(value, DecimalPoints);
        }

        // 'y' JSON/DB name
        [JsonProperty("y", NullValueHandling = NullValueHandling.Ignore)]
        public double? JsonAccelerationY { get; set; }

        // 'y' JSON/DB name
        [JsonIgnore]
        public double AccelerationY
        {
            get => JsonAccelerationY.GetValueOrDefault();
            set => JsonAccelerationY = Math.Round(value, DecimalPoints);
        }

        // 'z' JSON/DB name
        [JsonProperty("z", NullValueHandling = NullValueHandling.Ignore)]
        public double? JsonAccelerationZ { get; set; }

        // 'z' JSON/DB name
        [JsonIgnore]
        public double AccelerationZ
        {
            get => JsonAccelerationZ.GetValueOrDefault();
            set => JsonAccelerationZ = Math.Round(value, DecimalPoints);
        }

        // 'rx' JSON/DB name
        [JsonProperty("rx", NullValueHandling = NullValueHandling.Ignore)]
        public double? JsonRotationX { get; set; }

        // 'rx' JSON/DB name
        [JsonIgnore]
        public double RotationX
        {
            get => JsonRotationX.GetValueOrDefault();
            set => JsonRotationX = Math.Round(value, DecimalPoints);
        }

        // 'ry' JSON/DB name
        [JsonProperty("ry", NullValueHandling = NullValueHandling.Ignore)]
        public double? JsonRotationY { get; set; }

        // 'ry' JSON/DB name
        [JsonIgnore]
        public double RotationY
        {
            get => JsonRotationY.GetValueOrDefault();
            set => JsonRotationY = Math.Round(value, DecimalPoints);
        }

        // 'rz' JSON/DB name
        [JsonProperty("rz", NullValueHandling = NullValueHandling.Ignore)]
        public double? JsonRotationZ { get; set; }

        // 'rz' JSON/DB name
        [JsonIgnore]
        public double RotationZ
        {
            get => JsonRotationZ.GetValueOrDefault();
            set => JsonRotationZ = Math.Round(value, DecimalPoints);
        }

        private double? _linearAccelerationX;

        // 'lx' JSON/DB name
        [JsonProperty("lx", NullValueHandling = NullValueHandling.Ignore)]
        public double? LinearAccelerationX
        {
            get => _linearAccelerationX;
            // A null value stays null and is left out of the JSON; a value such as 1.000000004 is
            // stored as 1.0, whether it is set in code or by deserialization.
            set => _linearAccelerationX = value == null ? (double?)null : Math.Round(value.Value, DecimalPoints);
        }

        private double? _linearAccelerationY;

        // 'ly' JSON/DB name
        [JsonProperty("ly", NullValueHandling = NullValueHandling.Ignore)]
        public double? LinearAccelerationY
        {
            get => _linearAccelerationY;
            set => _linearAccelerationY = value == null ? (double?)null : Math.Round(value.Value, DecimalPoints);
        }

        private double? _linearAccelerationZ;

        // 'lz' JSON/DB name
        [JsonProperty("lz", NullValueHandling = NullValueHandling.Ignore)]
        public double? LinearAccelerationZ
        {
            get => _linearAccelerationZ;
            set => _linearAccelerationZ = value == null ? (double?)null : Math.Round(value.Value, DecimalPoints);
        }

        // 'ts' JSON/DB name
        [JsonProperty("ts")]
        public DateTime OccurredOn { get; set; }

        /// <summary>
        /// This converts through DateTime ticks, and the setter builds a DateTime of Kind
        /// Unspecified, so the UTC or local kind of the previous OccurredOn is not kept.
        /// </summary>
        [JsonIgnore]
        public long TimeTicks
        {
            get => OccurredOn.Ticks;
            set => OccurredOn = new DateTime(value);
        }

        private double _sensorTimestampMs;

        // 'sts' JSON/DB name
        [JsonProperty("sts")]
        public double SensorTimestampMs
        {
            get => _sensorTimestampMs;
            // This rounds to four decimal places, so 1234.567891 becomes 1234.5679.
            set => _sensorTimestampMs = Math.Round(value, DecimalPoints / 2);
        }

        /// <summary>
        /// Only the three acceleration values are printed, and absent ones show as 0.
        /// </summary>
        public override string ToString() => string.Format("{0}, {1}, {2}", AccelerationX, AccelerationY, AccelerationZ);
    }
}

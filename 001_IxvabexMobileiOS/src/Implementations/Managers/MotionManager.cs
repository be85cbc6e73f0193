/*
 * Turns CoreMotion accelerometer, gyroscope and device-motion callbacks into MotionData and
 * QuaternionData events at rates the caller chooses. The hardware always samples every 0.01 s, and
 * each handler drops frames that arrive before the next-due sensor timestamp, so the rate is
 * reduced by sensor time in ms measured from initTimestamp. The first Start call sets
 * initTimestamp from system uptime, and StopMotionUpdates clears it along with both capture flags.
 * Linear acceleration and quaternion output share one device-motion stream and one throttle, set
 * up by whichever of their Start methods runs first.
 */
using System;

using CoreMotion;
using Foundation;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Mobile.iOS.Implementations.Managers
{
    public class MotionManager : IMotionManager
    {
        private readonly CMMotionManager CmMotionManager = new CMMotionManager();
        /// <summary>
        /// Uptime in ms, set by the first Start call after a stop; while it is set, emitted
        /// timestamps and GetSystemClockElapsedMs are measured from it.
        /// </summary>
        private double? initTimestamp = null;
        private const double MsPerSecond = 1000;

        bool isLinearCapturing = false;
        bool isYprCapturing = false;

        double AccelerometerUpdateIntervalInSeconds { get; set; }

        double GyroUpdateIntervalInSeconds { get; set; }

        double LinearUpdateIntervalInSeconds { get; set; }

        /// <summary>
        /// Next-due frame times in ms on the initTimestamp scale; 0 means no frame has been emitted
        /// since the stream started, so the next frame always passes.
        /// </summary>
        private double NextAccelTimestampMs { get; set; }
        private double NextGyroTimestampMs { get; set; }
        private double NextLinearTimestampMs { get; set; }

        public event EventHandler<MotionData> AccelDataChanged;
        public event EventHandler<MotionData> GyroDataChanged;
        public event EventHandler<MotionData> LinearAccelChanged;
        public event EventHandler<QuaternionData> QuaternionChanged;

        public void StartAccelMotionUpdates(double accelUpdateIntervalInSeconds)
        {
            // Only the first Start after a stop sets the origin, so all running streams share the
            // same zero.
            if (!initTimestamp.HasValue)
                initTimestamp = GetSystemClockTimestampMs();

            NextAccelTimestampMs = 0;
            AccelerometerUpdateIntervalInSeconds = accelUpdateIntervalInSeconds;
            // Samples at 100 Hz; the handler, not CoreMotion, enforces the requested interval.
            CmMotionManager.AccelerometerUpdateInterval = 0.01;
            CmMotionManager.StartAccelerometerUpdates(NSOperationQueue.CurrentQueue, AccelerometerUpdateHandler);
        }

        public void StartGyroMotionUpdates(double gyroUpdateIntervalInSeconds)
        {
            if (!initTimestamp.HasValue)
                initTimestamp = GetSystemClockTimestampMs();

            NextGyroTimestampMs = 0;
            GyroUpdateIntervalInSeconds = gyroUpdateIntervalInSeconds;
            CmMotionManager.GyroUpdateInterval = 0.01;
            CmMotionManager.StartGyroUpdates(NSOperationQueue.CurrentQueue, GyroUpdateHandler);
        }

        public void StartLinearMotionUpdates(double linearUpdateIntervalInSeconds)
        {
            // The flag is set even on the early return, so an already running quaternion stream
            // also starts emitting linear data, at the quaternion interval; this call's interval
            // is ignored.
            isLinearCapturing = true;

            if (isYprCapturing)
                return;

            if (!initTimestamp.HasValue)
                initTimestamp = GetSystemClockTimestampMs();

            NextLinearTimestampMs = 0;
            LinearUpdateIntervalInSeconds = linearUpdateIntervalInSeconds;
            CmMotionManager.DeviceMotionUpdateInterval = 0.01;
            // This reference frame ties attitude to magnetic north with Z vertical, which draws on
            // the magnetometer whose calibration is reported as Accuracy.
            CmMotionManager.StartDeviceMotionUpdates(CMAttitudeReferenceFrame.XMagneticNorthZVertical, NSOperationQueue.CurrentQueue, DeviceMotionUpdateHandler);
        }

        public void StartQuaternionUpdates(double yprUpdateIntervalInSeconds)
        {
            isYprCapturing = true;

            // If linear capture is already running, only the flag is set and the existing stream
            // and its interval are reused.
            if (isLinearCapturing)
                return;

            if (!initTimestamp.HasValue)
                initTimestamp = GetSystemClockTimestampMs();

            // Uses the linear due time and interval because both outputs read the same
            // device-motion stream.
            NextLinearTimestampMs = 0;
            LinearUpdateIntervalInSeconds = yprUpdateIntervalInSeconds;

            CmMotionManager.DeviceMotionUpdateInterval = 0.01;
            CmMotionManager.StartDeviceMotionUpdates(CMAttitudeReferenceFrame.XMagneticNorthZVertical, NSOperationQueue.CurrentQueue, DeviceMotionUpdateHandler);
        }

        /// <summary>
        /// Returns ms since the first Start call, or raw uptime in ms if no stream has started
        /// since the last stop.
        /// </summary>
        public double GetSystemClockElapsedMs()
        {
            var systemClockTimestampMs = GetSystemClockTimestampMs();

            if (initTimestamp.HasValue)
                return systemClockTimestampMs - initTimestamp.Value;

            return systemClockTimestampMs;
        }

        private double GetSystemClockTimestampMs()
        {
            // SystemUptime is in seconds, so 12.345 s becomes 12345 ms; it shares the uptime base
            // of CMLogItem.Timestamp, so the two can be subtracted.
            return NSProcessInfo.ProcessInfo.SystemUptime * MsPerSecond;
        }

        /// <summary>
        /// Example: a sample at 12.500 s with initTimestamp 12000 ms gives 500 ms.
        /// </summary>
        private double GetFrameTimestamp(CMLogItem data)
        {
            // Using CMLogItem time stamp as the frame time stamp (which is essentially the same as sensor time stamp).
            // Converting from seconds to milliseconds.
            if (initTimestamp.HasValue)
                return data.Timestamp * MsPerSecond - initTimestamp.Value;

            return data.Timestamp * MsPerSecond;
        }

        /// <summary>
        /// Each stop has its own try, so one failure does not skip the others. The due timestamps
        /// are reset only by the Start methods.
        /// </summary>
        public void StopMotionUpdates()
        {
            try
            {
                CmMotionManager.StopAccelerometerUpdates();
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                CmMotionManager.StopGyroUpdates();
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                CmMotionManager.StopDeviceMotionUpdates();
            }
            catch (Exception)
            {
                // ignored
            }

            isLinearCapturing = false;
            isYprCapturing = false;
            initTimestamp = null;
        }

        void AccelerometerUpdateHandler(CMAccelerometerData data, NSError error)
        {
            // Wall-clock time, reported as OccurredOn; the throttle uses sensor time instead.
            var now = DateTime.UtcNow;

            if (data == null)
                return;

            var newTimestamp = GetFrameTimestamp(data);

            // A 1.5 ms tolerance lets frames that arrive a little early pass: with a 0.02 s
            // interval and a frame at 100 ms, the next is due at 120 ms, so 118.6 ms passes and
            // 110 ms is dropped.
            if (NextAccelTimestampMs != 0 && newTimestamp < (NextAccelTimestampMs - 1.5))
                return;

            var motionData = new MotionData
            {
                AccelerationX = data.Acceleration.X,
                AccelerationY = data.Acceleration.Y,
                AccelerationZ = data.Acceleration.Z,
                OccurredOn = now,
                SensorTimestampMs = newTimestamp
            };

            // The next due time counts from the accepted frame, not from the previous due time, so
            // early frames move the schedule earlier.
            NextAccelTimestampMs = newTimestamp + AccelerometerUpdateIntervalInSeconds * MsPerSecond;
            AccelDataChanged?.Invoke(this, motionData);
        }

        void GyroUpdateHandler(CMGyroData motion, NSError error)
        {
            var now = DateTime.UtcNow;

            if (motion == null)
                return;

            var newTimestamp = GetFrameTimestamp(motion);

            // The gyroscope allows a 2 ms tolerance.
            if (NextGyroTimestampMs != 0 && newTimestamp < (NextGyroTimestampMs - 2))
                return;

            var motionData = new MotionData
            {
                RotationX = motion.RotationRate.x,
                RotationY = motion.RotationRate.y,
                RotationZ = motion.RotationRate.z,
                OccurredOn = now,
                SensorTimestampMs = newTimestamp
            };

            NextGyroTimestampMs = newTimestamp + GyroUpdateIntervalInSeconds * MsPerSecond;
            GyroDataChanged?.Invoke(this, motionData);
        }

        void DeviceMotionUpdateHandler(CMDeviceMotion motion, NSError error)
        {
            var now = DateTime.UtcNow;

            if (motion == null)
                return;

            var newTimestamp = GetFrameTimestamp(motion);

            if (NextLinearTimestampMs != 0 && newTimestamp < (NextLinearTimestampMs - 1.5))
                return;

            // The due time moves forward before the flag checks, so one accepted frame serves both
            // linear and quaternion output.
            NextLinearTimestampMs = newTimestamp + LinearUpdateIntervalInSeconds * MsPerSecond;

            if (isLinearCapturing)
            {
                var motionData = new MotionData
                {
                    LinearAccelerationX = motion.UserAcceleration.X,
                    LinearAccelerationY = motion.UserAcceleration.Y,
                    LinearAccelerationZ = motion.UserAcceleration.Z,
                    OccurredOn = now,
                    SensorTimestampMs = newTimestamp
                };

                LinearAccelChanged?.Invoke(this, motionData);
            }

            if (isYprCapturing)
            {
                // Maps magnetometer calibration to SensorAccuracy; Uncalibrated and any other
                // value become Unreliable.
                var deviceSensorAccuracyCurrentValue = motion.MagneticField.Accuracy == CMMagneticFieldCalibrationAccuracy.High
                    ? SensorAccuracy.High
                    : motion.MagneticField.Accuracy == CMMagneticFieldCalibrationAccuracy.Medium
                        ? SensorAccuracy.Medium
                        : motion.MagneticField.Accuracy == CMMagneticFieldCalibrationAccuracy.Low
                            ? SensorAccuracy.Low
                            : SensorAccuracy.Unreliable;

                var quaternionData = new QuaternionData
                {
                    QW = motion.Attitude.Quaternion.w,
                    QX = motion.Attitude.Quaternion.x,
                    QY = motion.Attitude.Quaternion.y,
                    QZ = motion.Attitude.Quaternion.z,
                    OccurredOn = now,
                    SensorTimestampMs = newTimestamp,
                    Accuracy = deviceSensorAccuracyCurrentValue
                };

                QuaternionChanged?.Invoke(this, quaternionData);
            }
        }
    }
}

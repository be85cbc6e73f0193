/*
 * Turns CoreMotion accelerometer, gyroscope and device-motion callbacks into MotionData and
 * QuaternionData events at rates the caller chooses. CoreMotion samples every 0.01 s, and each
 * handler drops frames whose wall-clock arrival time, DateTime.UtcNow, comes before the next-due
 * time. The reported SensorTimestampMs is still sensor time in ms measured from initTimestamp. The
 * first Start call sets initTimestamp, and StopMotionUpdates clears it along with both capture
 * flags. Linear acceleration and quaternions share one device-motion stream, one due time and one
 * interval, set up by whichever of their Start methods runs first.
 */
using System;

using CoreMotion;
using Foundation;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Mobile.iOS.Implementations.Managers
{
    public class MotionManager_Original : IMotionManager_Original
    {
        readonly CMMotionManager CmMotionManager = new CMMotionManager();
        /// <summary>
        /// Uptime in ms, set by the first Start call after a stop; emitted sensor timestamps and
        /// GetSystemClockElapsedMs are measured from it while it is set.
        /// </summary>
        double? initTimestamp = null;
        const double MsPerSecond = 1000;

        bool isLinearCapturing = false;
        bool isYprCapturing = false;

        double AccelerometerUpdateIntervalInSeconds { get; set; }

        double GyroUpdateIntervalInSeconds { get; set; }

        double LinearUpdateIntervalInSeconds { get; set; }

        /// <summary>
        /// Wall-clock due times; DateTime.MinValue means no frame has been emitted since the stream
        /// started, so the next frame always passes.
        /// </summary>
        private DateTime NextAccelFrame { get; set; } = DateTime.MinValue;
        private DateTime NextGyroFrame { get; set; } = DateTime.MinValue;
        private DateTime NextLinearFrame { get; set; } = DateTime.MinValue;

        public event EventHandler<MotionData> AccelDataChanged;
        public event EventHandler<MotionData> GyroDataChanged;
        public event EventHandler<MotionData> LinearAccelChanged;
        public event EventHandler<QuaternionData> QuaternionChanged;

        public void StartAccelMotionUpdates(double accelUpdateIntervalInSeconds)
        {
            // Only the first Start after a stop sets the origin, so all running streams share it.
            if (!initTimestamp.HasValue)
                initTimestamp = GetSystemClockTimestampMs();

            NextAccelFrame = DateTime.MinValue;
            AccelerometerUpdateIntervalInSeconds = accelUpdateIntervalInSeconds;
            // Samples at 100 Hz; the handler enforces the requested interval.
            CmMotionManager.AccelerometerUpdateInterval = 0.01;
            CmMotionManager.StartAccelerometerUpdates(NSOperationQueue.CurrentQueue, AccelerometerUpdateHandler);
        }

        public void StartGyroMotionUpdates(double gyroUpdateIntervalInSeconds)
        {
            if (!initTimestamp.HasValue)
                initTimestamp = GetSystemClockTimestampMs();

            NextGyroFrame = DateTime.MinValue;
            GyroUpdateIntervalInSeconds = gyroUpdateIntervalInSeconds;
            CmMotionManager.GyroUpdateInterval = 0.01;
            CmMotionManager.StartGyroUpdates(NSOperationQueue.CurrentQueue, GyroUpdateHandler);
        }

        public void StartLinearMotionUpdates(double linearUpdateIntervalInSeconds)
        {
            // The flag is set even on the early return, so a running quaternion stream also emits
            // linear data at the quaternion interval, and this call's interval is ignored.
            isLinearCapturing = true;

            if (isYprCapturing)
                return;

            if (!initTimestamp.HasValue)
                initTimestamp = GetSystemClockTimestampMs();

            NextLinearFrame = DateTime.MinValue;
            LinearUpdateIntervalInSeconds = linearUpdateIntervalInSeconds;
            CmMotionManager.DeviceMotionUpdateInterval = 0.01;
            CmMotionManager.StartDeviceMotionUpdates(CMAttitudeReferenceFrame.XMagneticNorthZVertical,
                                                     NSOperationQueue.CurrentQueue, DeviceMotionUpdateHandler);
        }

        public void StartQuaternionUpdates(double yprUpdateIntervalInSeconds)
        {
            isYprCapturing = true;

            // If linear capture is already running, only the flag is set and the existing stream,
            // due time and interval are reused.
            if (isLinearCapturing)
                return;

            if (!initTimestamp.HasValue)
                initTimestamp = GetSystemClockTimestampMs();

            // Shares the linear due time and interval because both outputs read the same
            // device-motion stream.
            NextLinearFrame = DateTime.MinValue;
            LinearUpdateIntervalInSeconds = yprUpdateIntervalInSeconds;

            CmMotionManager.DeviceMotionUpdateInterval = 0.01;
            CmMotionManager.StartDeviceMotionUpdates(CMAttitudeReferenceFrame.XMagneticNorthZVertical,
                                                     NSOperationQueue.CurrentQueue, DeviceMotionUpdateHandler);
        }

        /// <summary>
        /// Returns ms since the first Start call, or raw uptime in ms when no stream has started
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
            // Seconds are converted to milliseconds, the same unit as MotionManager's timestamps.
            return NSProcessInfo.ProcessInfo.SystemUptime * MsPerSecond;
        }

        /// <summary>
        /// Example: a sample at 12.500 s with initTimestamp 12000 ms gives 500 ms.
        /// </summary>
        private double GetFrameTimestamp(CMLogItem data)
        {
            // Using CMLogItem time stamp as the frame time stamp (which is essentially the same as sensor time stamp).
            if (initTimestamp.HasValue)
                return data.Timestamp * MsPerSecond - initTimestamp.Value;

            return data.Timestamp * MsPerSecond;
        }

        /// <summary>
        /// Each stop has its own try, so one failure does not skip the others. The due times are
        /// reset only by the Start methods.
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
            // Arrival time drives both OccurredOn and the throttle, so delays in delivery on the
            // queue change which frames pass.
            var now = DateTime.UtcNow;

            if (data == null)
                return;

            var newTimestamp = GetFrameTimestamp(data);

            // A 1.5 ms tolerance: with a 0.02 s interval and a frame accepted at t = 100 ms, the
            // next is due at 120 ms, so arrivals from 118.5 ms on pass and earlier ones are
            // dropped.
            if (NextAccelFrame != DateTime.MinValue && now < NextAccelFrame.AddMilliseconds(-1.5))
                return;

            var motionData = new MotionData
            {
                AccelerationX = data.Acceleration.X,
                AccelerationY = data.Acceleration.Y,
                AccelerationZ = data.Acceleration.Z,
                OccurredOn = now,
                SensorTimestampMs = newTimestamp
            };

            // Counted from the arrival time of the accepted frame, not from the previous due time.
            NextAccelFrame = now.AddSeconds(AccelerometerUpdateIntervalInSeconds);

            AccelDataChanged?.Invoke(this, motionData);
        }

        void GyroUpdateHandler(CMGyroData motion, NSError error)
        {
            var now = DateTime.UtcNow;

            if (motion == null)
                return;

            var newTimestamp = GetFrameTimestamp(motion);

            // The gyroscope allows a 2 ms tolerance.
            if (NextGyroFrame != DateTime.MinValue && now < NextGyroFrame.AddMilliseconds(-2))
                return;

            var motionData = new MotionData
            {
                RotationX = motion.RotationRate.x,
                RotationY = motion.RotationRate.y,
                RotationZ = motion.RotationRate.z,
                OccurredOn = now,
                SensorTimestampMs = newTimestamp
            };

            NextGyroFrame = now.AddSeconds(GyroUpdateIntervalInSeconds);

            GyroDataChanged?.Invoke(this, motionData);
        }

        void DeviceMotionUpdateHandler(CMDeviceMotion motion, NSError error)
        {
            var now = DateTime.UtcNow;

            if (motion == null)
                return;

            var newTimestamp = GetFrameTimestamp(motion);

            if (NextLinearFrame != DateTime.MinValue && now < NextLinearFrame.AddMilliseconds(-1.5))
                return;

            // Moves forward before the flag checks, so one accepted frame serves both linear and
            // quaternion output.
            NextLinearFrame = now.AddSeconds(LinearUpdateIntervalInSeconds);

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
                var quaternionData = new QuaternionData
                {
                    QW = motion.Attitude.Quaternion.w,
                    QX = motion.Attitude.Quaternion.x,
                    QY = motion.Attitude.Quaternion.y,
                    QZ = motion.Attitude.Quaternion.z,
                    OccurredOn = now,
                    SensorTimestampMs = newTimestamp
                };

                QuaternionChanged?.Invoke(this, quaternionData);
            }
        }
    }
}

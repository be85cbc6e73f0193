using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Android.OS;
using Microsoft.AppCenter.Crashes;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Mobile.Droid.Implementations.Managers
{
    /// <summary>
    /// iOS Version Reference
    /// https://developer.apple.com/library/archive/documentation/Miscellaneous/Conceptual/iPhoneOSTechOverview/MediaLayer/MediaLayer.html#//apple_ref/doc/uid/TP40007898-CH9-SW17
    /// 
    /// From CMMotionManager.GyroData.RotationRate Documentation
    /// https://developer.apple.com/documentation/coremotion/getting_processed_device-motion_data/integrating_attitude_changes
    /// The device-motion service returns data at fixed intervals. Most apps integrate core motion 
    /// samples using the time difference between successive samples. To get successive samples, 
    /// your app must ask for updates. Because updates are generated at regular intervals, use the interval value stored with each sample to compute rotation.
    /// 
    /// From Apple Site (Same pages as MotionManager Above):
    /// Examine how Device Changes Position
    /// Gyroscope
    /// Paraphrased: Measures the rate of rotation around device’s three physical axes: x, y, and z. 
    /// The earth’s gravity limits the accelerometer’s ability to measure on the Z axis (faceup vs facedown)
    /// The gyroscope can calculate changes in the Z axis
    /// 
    /// Android Version References
    /// https://developer.android.com/reference/android/hardware/SensorEvent#values
    /// https://developer.android.com/guide/topics/sensors/sensors_motion#java
    /// 
    /// Android Sensor Event Remarks:
    /// The length and contents of the values array vary depending on which sensor is being used.
    /// As a best practice, you should generally not perform heavy computation in onSensorChanged() 
    /// and you should avoid allocating memory there as onSensorChanged() might get called frequently.
    ///
    /// According to the Android Documentation, the accelerometer and gyroscope updates may be triggered by events and not take place at 
    /// consistent intervals. Therefore, the updates must be regulated in our code. To ensure we don't execute large chunks of operations 
    /// when updates are not expected, each sensor has a timestamp that is updated when a valid sensor event is triggered. 
    /// 
    /// We also avoid heavy computation in the onSensorChanged() override by confining all transformations to the handler class. 
    /// 
    /// Intervals wound up to be a little longer than the intended interval. This is mentioned in the iOS documentation.
    /// 
    /// For this reason, we have also added a small tolerance that causes updates to execute early if they are close to the interval. 
    /// 
    /// Intervals are not precise according to the values they are provided and may only provide one significant digit beyond the minutes place.
    /// We convert the hertz into timestamp data (seconds->ms) to reduce confusion and convert out of that when passing interval values to Android OS. Documentation referencing
    /// timestamps for accelerometer / gyroscope:
    /// https://developer.android.com/guide/topics/sensors/sensors_overview.html
    /// https://stackoverflow.com/questions/5500765/accelerometer-sensors-timestamp
    /// 
    /// We record the timestamps in order to calculate a more accurate sampling rate in the future.
    ///
    /// Update Interval and Timestamps:
    /// To represent accelerometer update rate in hertz, divide decial of time by 1 (example 10hz would be 1/10 which is 0.10 and we want the timestamp to record every 0.1 seconds)
    /// To represent the next expected timestamp, we multiply each update interval provided to us by the 
    /// number of milliseconds (1000ms / sec) to get an update hertz in milliseconds. Convert the hertz to ms by multiplying by 1000
    /// </summary>
    public class MotionManager : Java.Lang.Object, ISensorEventListener, IMotionManager
    {
        /// <summary>
        /// A sensor can be null if the device lacks it, for example a rotation vector sensor.
        /// </summary>
        private Sensor AccelerometerSensor { get; set; }
        private Sensor GyroscopeSensor { get; set; }
        private Sensor LinearAccelSensor { get; set; }
        private Sensor RotationSensor { get; set; }
        private SensorManager SensorManager { get; set; }

        double AccelMotionUpdateIntervalInSeconds { get; set; }
        double GyroMotionUpdateIntervalInSeconds { get; set; }
        double LinearMotionUpdateIntervalInSeconds { get; set; }
        double RotationUpdateIntervalInSeconds { get; set; }
        double NextAccelTimestampMs { get; set; }
        double NextGyroTimestampMs { get; set; }
        double NextLinearTimestampMs { get; set; }
        double NextRotationTimestampMs { get; set; }

        /// <summary>
        /// The clock origin in ms that all event timestamps are made relative to. The first Start
        /// call sets it, and StopMotionUpdates clears it.
        /// </summary>
        double? initTimestamp;

        const double MsPerSecond = 1000;

        public MotionManager()
        {
            SensorManager = (SensorManager)Application.Context.GetSystemService(Context.SensorService);
            AccelerometerSensor = SensorManager.GetDefaultSensor(SensorType.Accelerometer);
            GyroscopeSensor = SensorManager.GetDefaultSensor(SensorType.Gyroscope);
            LinearAccelSensor = SensorManager.GetDefaultSensor(SensorType.LinearAcceleration);
            RotationSensor = SensorManager.GetDefaultSensor(SensorType.RotationVector);
        }

        /// <summary>
        /// Initializes and starts the AccelerometerSensor Listener. Requires valid sampling
        /// https://developer.android.com/guide/topics/sensors/sensors_motion#java
        /// </summary>
        /// <param name="accelUpdateIntervalInSeconds"></param>
        public void StartAccelMotionUpdates(double accelUpdateIntervalInSeconds)
        {
            if (!initTimestamp.HasValue)
            {
                // Only the first Start call sets the origin, so streams started later share the
                // same time base.
                initTimestamp = GetSystemClockTimestampMs();
            }

            // Zero means no sample has been accepted yet, so the next event always passes the rate
            // filter.
            NextAccelTimestampMs = 0;
            // The interval is clamped to at least 10 ms (100 Hz). The sensor runs at its fastest
            // rate, and the handler thins events down to this interval.
            AccelMotionUpdateIntervalInSeconds = Math.Max(0.01, accelUpdateIntervalInSeconds);
            SensorManager.RegisterListener(this, AccelerometerSensor, SensorDelay.Fastest);
        }

        /// <summary>
        /// Initializes and starts the GyroscopeSensor Listener. Requires valid sampling
        /// https://developer.android.com/guide/topics/sensors/sensors_motion#java
        /// </summary>
        /// <param name="gyroUpdateIntervalInSeconds"></param>
        public void StartGyroMotionUpdates(double gyroUpdateIntervalInSeconds)
        {
            if (!initTimestamp.HasValue)
            {
                initTimestamp = GetSystemClockTimestampMs();
            }

            // Same pattern as the accelerometer: reset the filter, clamp to 10 ms or more, and
            // register at the fastest rate.
            NextGyroTimestampMs = 0;
            GyroMotionUpdateIntervalInSeconds = Math.Max(0.01, gyroUpdateIntervalInSeconds);
            SensorManager.RegisterListener(this, GyroscopeSensor, SensorDelay.Fastest);
        }

        public void StartLinearMotionUpdates(double linearUpdateIntervalInSeconds)
        {
            if (!initTimestamp.HasValue)
            {
                initTimestamp = GetSystemClockTimestampMs();
            }

            // Same reset, clamp and fastest-rate registration as the other streams.
            NextLinearTimestampMs = 0;
            LinearMotionUpdateIntervalInSeconds = Math.Max(0.01, linearUpdateIntervalInSeconds);
            SensorManager.RegisterListener(this, LinearAccelSensor, SensorDelay.Fastest);
        }

        public void StartQuaternionUpdates(double quaternionUpdateIntervalInSeconds)
        {
            if (!initTimestamp.HasValue)
            {
                initTimestamp = GetSystemClockTimestampMs();
            }

            // Same reset, clamp and fastest-rate registration as the other streams.
            NextRotationTimestampMs = 0;
            RotationUpdateIntervalInSeconds = Math.Max(0.01, quaternionUpdateIntervalInSeconds);
            SensorManager.RegisterListener(this, RotationSensor, SensorDelay.Fastest);
        }

        /// <summary>
        /// Gets the total elapsed time since the last call to startAccelerometer()
        /// Mostly used for tests that use cues.
        /// </summary>
        /// <returns>The elapsted time.</returns>
        public double GetSystemClockElapsedMs()
        {
            // Measured from the shared origin once any stream has started, otherwise from boot.
            double systemClockTimestamp = GetSystemClockTimestampMs();
            if (initTimestamp.HasValue)
            {
                return systemClockTimestamp - initTimestamp.Value;
            }

            return systemClockTimestamp;
        }

        #region Helper Methods

        /// <summary>
        /// Converts the nanosecond timestamp of the system to milliseconds.
        /// </summary>
        /// <returns>Timestamp of system in milliseconds</returns>
        private double GetSystemClockTimestampMs()
        {
            // ElapsedRealtimeNanos counts since boot, including deep sleep, and is not affected by
            // wall-clock changes.
            return SystemClock.ElapsedRealtimeNanos() / 1e6;
        }

        /// <summary>
        /// Converts the nanoseconds of the event sensor time to milliseconds.
        /// </summary>
        /// <param name="e"></param>
        /// <returns>Total elapsed time in milliseconds</returns>
        private double GetFrameTimestampMs(SensorEvent e)
        {
            // SensorEvent.Timestamp is in nanoseconds and is assumed to share the
            // ElapsedRealtimeNanos base, so the subtraction lines the two clocks up.
            if (initTimestamp.HasValue)
            {
                return (e.Timestamp / 1e6) - initTimestamp.Value;
            }
            else
            {
                return (e.Timestamp / 1e6);
            }
        }

        public void StopMotionUpdates()
        {
            // Each unregister is wrapped on its own so a failure on one sensor does not leave the
            // others registered.
            try
            {
                SensorManager.UnregisterListener(this, AccelerometerSensor);
            }
            catch (Exception)
            {
            }

            try
            {
                SensorManager.UnregisterListener(this, GyroscopeSensor);
            }
            catch (Exception)
            {
            }

            try
            {
                SensorManager.UnregisterListener(this, LinearAccelSensor);
            }
            catch (Exception)
            {
            }
            try
            {
                SensorManager.UnregisterListener(this, RotationSensor);
            }
            catch (Exception)
            {
            }

            // Clearing the origin lets the next Start call set a new time base.
            initTimestamp = null;
        }

        public event EventHandler<MotionData> AccelDataChanged;
        public event EventHandler<MotionData> GyroDataChanged;
        public event EventHandler<MotionData> LinearAccelChanged;
        public event EventHandler<QuaternionData> QuaternionChanged;

        /// <summary>
        /// Occurs when accuracy changed.
        /// NOTE: This is unused.
        /// https://forums.xamarin.com/discussion/26353/using-sensoreventlistener-to-get-accelerometer-information
        /// </summary>
        /// <param name="sensor">Sensor.</param>
        /// <param name="accuracy">Accuracy.</param>
        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {
        }

        /// <summary>
        /// Determines which sensor event to use based on the SensorEvent value we recieve from OnSensorChanged
        /// </summary>
        /// <param name="e"></param>
        public void OnSensorChanged(SensorEvent e)
        {
            // One listener receives all four sensors, so events are routed by sensor type.
            switch (e.Sensor.Type)
            {
                case SensorType.Accelerometer:
                    AccelerometerUpdateHandler(e);
                    break;
                case SensorType.Gyroscope:
                    GyroUpdateHandler(e);
                    break;
                case SensorType.LinearAcceleration:
                    LinearUpdateHandler(e);
                    break;
                case SensorType.RotationVector:
                    RotationUpdateHandler(e);
                    break;
            }
        }

        /// <summary>
        /// Handles creating and invoking the MotionDataEventArgs for accelerometer
        /// 
        /// Uses motionManager's AccelerometerDataHandler to invoke AccelDataChanged if the update is valid
        /// based on sample rate and other conditions.
        /// </summary>
        /// <param name="e"></param>
        private void AccelerometerUpdateHandler(SensorEvent e)
        {
            DateTime occurredAt = DateTime.UtcNow;
            double sensorTimestampMs = GetFrameTimestampMs(e);

            // Tolerance of 1.5ms necessary as intervals are sometimes slightly off, and
            if (NextAccelTimestampMs != 0 && sensorTimestampMs < (NextAccelTimestampMs - 1.5))
            {
                return;
            }

            MotionData accelData = new MotionData
            {
                AccelerationX = (e.Values[0]/-9.80665),
                AccelerationY = (e.Values[1]/-9.80665),
                AccelerationZ = (e.Values[2]/-9.80665),
                OccurredOn = occurredAt,
                SensorTimestampMs = sensorTimestampMs
            };

            // The next due time is counted from the accepted sample, not the ideal grid, so small
            // delays add up instead of being caught up.
            NextAccelTimestampMs = sensorTimestampMs + (AccelMotionUpdateIntervalInSeconds * MsPerSecond);
            AccelDataChanged?.Invoke(this, accelData);
        }

        /// <summary>
        /// Handles creating and invoking the MotionDataEventArgs for gyroscope
        /// 
        /// Uses motionManager's GyroDataHandler to invoke GyroDataChanged if the update is valid
        /// based on sample rate and other conditions.
        /// </summary>
        /// <param name="e"></param>
        private void GyroUpdateHandler(SensorEvent e)
        {
            DateTime occurredAt = DateTime.UtcNow;
            double sensorTimestampMs = GetFrameTimestampMs(e);

            // Tolerance of 2.0ms is used for rounding issues as we may receive an update in between the hertz it is set to, 
            // and we wish to catch that and avoid unnecessary wait times.
            if (NextGyroTimestampMs != 0 && sensorTimestampMs < (NextGyroTimestampMs - 2))
            {
                return;
            }

            MotionData gyroData = new MotionData
            {
                RotationX = e.Values[0],
                RotationY = e.Values[1],
                RotationZ = e.Values[2],
                OccurredOn = occurredAt,
                SensorTimestampMs = sensorTimestampMs
            };

            NextGyroTimestampMs = sensorTimestampMs + (GyroMotionUpdateIntervalInSeconds * MsPerSecond);
            GyroDataChanged?.Invoke(this, gyroData);
        }

        /// <summary>
        /// Handles creating and invoking the MotionDataEventArgs for linear accel
        /// 
        /// Uses motionManager's LinearDataHandler to invoke LinearAccelChanged if the update is valid
        /// based on sample rate and other conditions.
        /// </summary>
        /// <param name="e"></param>
        private void LinearUpdateHandler(SensorEvent e)
        {
            DateTime occurredAt = DateTime.UtcNow;
            double sensorTimestampMs = GetFrameTimestampMs(e);

            // Tolerance of 1.5ms necessary as intervals are sometimes slightly off, and
            if (NextLinearTimestampMs != 0 && sensorTimestampMs < (NextLinearTimestampMs - 1.5))
            {
                return;
            }

            MotionData gyroData = new MotionData
            {
                LinearAccelerationX = (e.Values[0]/-9.80665),
                LinearAccelerationY = (e.Values[1]/-9.80665),
                LinearAccelerationZ = (e.Values[2]/-9.80665),
                OccurredOn = occurredAt,
                SensorTimestampMs = sensorTimestampMs
            };

            NextLinearTimestampMs = sensorTimestampMs + (LinearMotionUpdateIntervalInSeconds * MsPerSecond);
            LinearAccelChanged?.Invoke(this, gyroData);
        }

        private void RotationUpdateHandler(SensorEvent e)
        {
            DateTime occurredAt = DateTime.UtcNow;
            double sensorTimestampMs = GetFrameTimestampMs(e);

            // Tolerance of 1.5ms necessary as intervals are sometimes slightly off, and
            if (NextRotationTimestampMs != 0 && sensorTimestampMs < (NextRotationTimestampMs - 1.5))
            {
                return;
            }

            float[] quat = new float[4];
            // The output order is w, x, y, z, which the QW..QZ assignments below rely on.
            SensorManager.GetQuaternionFromVector(quat, e.Values.ToArray());

            // Any status other than high, medium or low, including NoContact, is reported as
            // Unreliable.
            SensorAccuracy accuracyCat =
            (e.Accuracy == SensorStatus.AccuracyHigh) ? SensorAccuracy.High :
            (e.Accuracy == SensorStatus.AccuracyMedium) ? SensorAccuracy.Medium :
            (e.Accuracy == SensorStatus.AccuracyLow) ? SensorAccuracy.Low :
            SensorAccuracy.Unreliable;

            QuaternionData quatData = new QuaternionData
            {
                QW = quat[0],
                QX = quat[1],
                QY = quat[2],
                QZ = quat[3],
                OccurredOn = occurredAt,
                SensorTimestampMs = sensorTimestampMs,
                Accuracy = accuracyCat
            };

            NextRotationTimestampMs = sensorTimestampMs + (RotationUpdateIntervalInSeconds * MsPerSecond);
            QuaternionChanged?.Invoke(this, quatData);
        }

        #endregion
    }
}

// Stands in for the phone's platform layer: the motion sensors, replaying readings from the CSV file
// that the IXVABEX_MOTION_FILE setting names. Each line is "time_ms,x,y,z" or
// "time_ms,x,y,z,qw,qx,qy,qz[,accuracy]" (accuracy 0-3, SensorAccuracy; unset without it); lines
// that do not start with a number are skipped. x, y, z feed
// every started stream (acceleration, rotation rate, linear acceleration); the quaternion stream
// gets the lines that carry one. Each reading is raised at its time after the first start.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Host
{
    public class HostMotionManager : IMotionManager
    {
        private readonly object _lock = new object();
        private readonly Stopwatch _clock = new Stopwatch();
        private bool _accel, _gyro, _linear, _quaternion;
        private CancellationTokenSource _replay;

        public event EventHandler<MotionData> AccelDataChanged;
        public event EventHandler<MotionData> GyroDataChanged;
        public event EventHandler<MotionData> LinearAccelChanged;
        public event EventHandler<QuaternionData> QuaternionChanged;

        public void StartAccelMotionUpdates(double accelUpdateIntervalInSeconds = 0.01) => Start(() => _accel = true);

        public void StartGyroMotionUpdates(double gyroUpdateIntervalInSeconds = 0.01) => Start(() => _gyro = true);

        public void StartLinearMotionUpdates(double linearUpdateIntervalInSeconds = 0.01) => Start(() => _linear = true);

        public void StartQuaternionUpdates(double yprUpdateIntervalInSeconds = 0.01) => Start(() => _quaternion = true);

        /// <summary>
        /// Milliseconds since the first start; before any start, since the machine started.
        /// </summary>
        public double GetSystemClockElapsedMs() => _clock.IsRunning ? _clock.Elapsed.TotalMilliseconds : Environment.TickCount64;

        public void StopMotionUpdates()
        {
            lock (_lock)
            {
                _replay?.Cancel();
                _replay = null;
                _accel = _gyro = _linear = _quaternion = false;
                _clock.Reset();
            }
        }

        private void Start(Action setStream)
        {
            lock (_lock)
            {
                setStream();
                if (_replay != null)
                {
                    return;
                }
                _replay = new CancellationTokenSource();
                _clock.Restart();
                var token = _replay.Token;
                Task.Run(() => Replay(token));
            }
        }

        private async Task Replay(CancellationToken token)
        {
            var file = Environment.GetEnvironmentVariable("IXVABEX_MOTION_FILE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                Console.WriteLine($"[motion] no readings: IXVABEX_MOTION_FILE is {(string.IsNullOrEmpty(file) ? "not set" : "missing: " + file)}");
                return;
            }
            foreach (var line in File.ReadLines(file))
            {
                var values = new List<double>();
                foreach (var field in line.Split(','))
                {
                    if (!double.TryParse(field.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    {
                        break;
                    }
                    values.Add(value);
                }
                if (values.Count < 4)
                {
                    continue;
                }
                var wait = values[0] - _clock.Elapsed.TotalMilliseconds;
                if (wait > 0)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(wait));
                }
                if (token.IsCancellationRequested)
                {
                    return;
                }
                Raise(values);
            }
        }

        private void Raise(List<double> v)
        {
            var now = DateTime.UtcNow;
            if (_accel)
            {
                AccelDataChanged?.Invoke(this, new MotionData { AccelerationX = v[1], AccelerationY = v[2], AccelerationZ = v[3], OccurredOn = now, SensorTimestampMs = v[0] });
            }
            if (_gyro)
            {
                GyroDataChanged?.Invoke(this, new MotionData { RotationX = v[1], RotationY = v[2], RotationZ = v[3], OccurredOn = now, SensorTimestampMs = v[0] });
            }
            if (_linear)
            {
                LinearAccelChanged?.Invoke(this, new MotionData { LinearAccelerationX = v[1], LinearAccelerationY = v[2], LinearAccelerationZ = v[3], OccurredOn = now, SensorTimestampMs = v[0] });
            }
            if (_quaternion && v.Count >= 8)
            {
                QuaternionChanged?.Invoke(this, new QuaternionData { QW = v[4], QX = v[5], QY = v[6], QZ = v[7], Accuracy = v.Count >= 9 ? (SensorAccuracy)(int)v[8] : default, OccurredOn = now, SensorTimestampMs = v[0] });
            }
        }
    }

    /// <summary>
    /// The older motion interface, served by the same replay.
    /// </summary>
    public class HostMotionManager_Original : HostMotionManager, IMotionManager_Original
    {
    }
}

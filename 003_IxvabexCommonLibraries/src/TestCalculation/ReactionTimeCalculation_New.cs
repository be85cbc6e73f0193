/*
 * Detects the onset of a sharp movement from accelerometer, gyroscope and quaternion samples.
 * Samples arrive one at a time, either replayed by RunAsIncrements over lists given to the
 * constructor or pushed live through the AddTo methods after the parameterless constructor. Once
 * two earlier samples exist, each AddTo call resamples the newest three-sample window onto an even
 * grid and appends it to a private series. On every tenth sample, the quaternion path runs
 * CalcAccelIteration (gravity-removed acceleration magnitude) and the gyro path runs
 * CalcGyroIteration (rotation-rate magnitude), each comparing new magnitudes with sliding-window
 * statistics 300 samples back. A hit on either sensor, or a live timing gap, sets the shared
 * ShouldTerminateStream flag, which halts all further resampling and analysis; a hit also records
 * the peak and walks back to where the movement began.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;

namespace Ixvabex.Common.Libraries.TestCalculation {
    public class ReactionTimeCalculation_New : MatlabAbstractions {
        #region Properties
        /// <summary>
        /// True only after the parameterless constructor; the AddTo methods then take the two
        /// neighbours from the stored lists and append the new sample to them.
        /// </summary>
        public bool IsStreamingData { get; set; } = false;
        /// <summary>
        /// Once true, no AddTo call resamples and no iteration runs, so one sensor's hit also stops
        /// the other sensor's analysis.
        /// </summary>
        public bool ShouldTerminateStream { get; set; } = false;
        /// <summary>
        /// Set together with ShouldTerminateStream in live mode, when a stream already holds over
        /// 100 samples and a new timestamp is more than 50 past the previous one.
        /// </summary>
        public bool IsMoreThanFiftyMsError { get; set; } = false;

        /// <summary>
        /// One-based positions in AccelMagnitude: Substantial is the first threshold hit,
        /// Significant is where the walk-back found the start; both stay 0 until found.
        /// </summary>
        public int AccelSignificantMs;
        public int AccelSubstantialMs;
        public double AccelWobble;
        public double AccelMax;

        public int GyroSignificantMs;
        public int GyroSubstantialMs;
        public double GyroWobble;
        public double GyroMax;

        private const double acc_threshold1 = 15;
        private const double acc_threshold2 = 4;
        private const double acc_threshold3 = 0.1;
        private const double gyro_threshold1 = 5;
        private const double gyro_threshold2 = 0.5;
        #endregion
        #region Data

        /// <summary>
        /// The later of the two first resampled times, where both series have data; First() throws
        /// while either series is empty.
        /// </summary>
        public DateTime AccelStartDate => EvenAccelData.First().OccurredOn > EvenQuaternionData.First().OccurredOn ? EvenAccelData.First().OccurredOn : EvenQuaternionData.First().OccurredOn;
        public DateTime GyroStartDate => EvenGyroData.First().OccurredOn;

        /// <summary>
        /// CalcAccelIteration pairs EvenAccelData and EvenQuaternionData by position, reading both
        /// from the same index.
        /// </summary>
        private List<MotionData> EvenAccelData { get; set; } = new List<MotionData>();
        private List<MotionData> EvenGyroData { get; set; } = new List<MotionData>();
        private List<QuaternionData> EvenQuaternionData { get; set; } = new List<QuaternionData>();
        /// <summary>
        /// Count of magnitudes already tested. It is the one-based index of the latest tested
        /// sample and the start offset into the even series for the next iteration.
        /// </summary>
        private int AccelLastProcessedIndex { get; set; }
        private double TestStarted { get; set; }

        private SlidingWindowStatistics AccelMovingStats { get; set; }
        private int GyroLastProcessedIndex { get; set; }
        /// <summary>
        /// Counts every AddToGyro call, so the every-tenth test also works in replay mode, where
        /// GyroData does not grow.
        /// </summary>
        private int GyroSamplesSeen;
        private int QuatSamplesSeen;
        private SlidingWindowStatistics GyroMovingStats { get; set; }

        private readonly double fiftyMsInTicks = TimeSpan.FromMilliseconds(50).Ticks;
        /// <summary>
        /// Heading offset, fixed once from the first usable batch and subtracted from every later
        /// psi.
        /// </summary>
        private double? Rotation_angle;

        // Data Output
        private MatlabArray LinearACCx = new MatlabArray();
        private MatlabArray LinearACCy = new MatlabArray();
        private MatlabArray LinearACCz = new MatlabArray();

        private MatlabArray GyroX = new MatlabArray();
        private MatlabArray GyroY = new MatlabArray();
        private MatlabArray GyroZ = new MatlabArray();

        /// <summary>
        /// Every magnitude computed so far, indexed one-based by the LastProcessedIndex counters;
        /// the max and the walk-back read these.
        /// </summary>
        private MatlabArray AccelMagnitude = new MatlabArray();
        private MatlabArray GyroMagnitude = new MatlabArray();

        private MatlabArray Phi = new MatlabArray();
        private MatlabArray Psi = new MatlabArray();
        private MatlabArray Theta = new MatlabArray();

        public List<MotionData> AccelData { get; set; }
        public List<MotionData> GyroData { get; set; }
        public List<QuaternionData> QuaternionData { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// Replay mode: the lists are held by reference and only read. A null testStarted becomes
        /// 0.
        /// </summary>
        public ReactionTimeCalculation_New(List<MotionData> accelDataInGs, List<MotionData> gyroData, List<QuaternionData> quaternionData, double? testStarted) {
            AccelData = accelDataInGs;
            GyroData = gyroData;
            QuaternionData = quaternionData;
            TestStarted = testStarted ?? 0;
            IsStreamingData = false;
            AccelMovingStats = new SlidingWindowStatistics();
            GyroMovingStats = new SlidingWindowStatistics();
        }
        /// <summary>
        /// Live mode: starts with empty lists that the AddTo methods fill.
        /// </summary>
        public ReactionTimeCalculation_New() {
            AccelData = new List<MotionData>();
            GyroData = new List<MotionData>();
            QuaternionData = new List<QuaternionData>();
            TestStarted = 0;
            IsStreamingData = true;
            AccelMovingStats = new SlidingWindowStatistics();
            GyroMovingStats = new SlidingWindowStatistics();
        }
        #endregion
        #region Incremental Adding
        /// <summary>
        /// Replays the stored lists as if they arrived live, trimmed to a common start and fed with
        /// each stream's two previous samples.
        /// </summary>
        public void RunAsIncrements() {
                // Each list needs at least one sample, because index 0 throws otherwise; maxStart
                // is the latest of the three first timestamps.
                double maxStart = new[]{
                    AccelData[0].SensorTimestampMs,
                    GyroData[0].SensorTimestampMs,
                    QuaternionData[0].SensorTimestampMs
                }.Max();

                // First index at or after maxStart; if no sample qualifies, the index stays 0 and
                // the whole list is fed.
                int accelStart = 0;
                for (int i = 0; i < AccelData.Count; i++) {
                    if (AccelData[i].SensorTimestampMs >= maxStart) {
                        accelStart = i;
                        break;
                    }
                }

                int gyroStart = 0;
                for (int i = 0; i < GyroData.Count; i++) {
                    if (GyroData[i].SensorTimestampMs >= maxStart) {
                        gyroStart = i;
                        break;
                    }
                }

                int quatStart = 0;
                for (int i = 0; i < QuaternionData.Count; i++) {
                    if (QuaternionData[i].SensorTimestampMs >= maxStart) {
                        quatStart = i;
                        break;
                    }
                }


                int max = new[] { AccelData.Count, GyroData.Count, QuaternionData.Count }.Max();
                // Null for each stream's first two calls, so those calls only prime the window and
                // produce no resampled output.
                MotionData accelTm1 = null, accelTm0 = null, gyroTm1 = null, gyroTm0 = null;
                QuaternionData quatTm1 = null, quatTm0 = null;
                for (int i = 0; i < max; i++) {
                    try {
                        if (i + accelStart < AccelData.Count) {
                            // Accel is fed before quaternion, so accel up to this step is already
                            // resampled when AddToQuat may trigger CalcAccelIteration.
                            AddToAccel(AccelData[i + accelStart], accelTm0, accelTm1);
                            accelTm1 = accelTm0; accelTm0 = AccelData[i + accelStart];
                        }
                        if (i + quatStart < QuaternionData.Count) {
                            AddToQuat(QuaternionData[i + quatStart], quatTm0, quatTm1);
                            quatTm1 = quatTm0; quatTm0 = QuaternionData[i + quatStart];
                        }
                        if (i + gyroStart < GyroData.Count) {
                            AddToGyro(GyroData[i + gyroStart], gyroTm0, gyroTm1);
                            gyroTm1 = gyroTm0; gyroTm0 = GyroData[i + gyroStart];
                        }
                    } catch (Exception) {
                        throw;
                    }
                }
            }


        public void AddToAccel(MotionData data, MotionData prevData = null, MotionData prevPrevData = null) {
            if (IsStreamingData) {
                // The first two live samples are only stored, because a resampling window needs
                // two predecessors.
                if (AccelData.Count >= 2) {
                    lock (AccelData) {
                        prevPrevData = AccelData[AccelData.Count - 2];
                        prevData = AccelData[AccelData.Count - 1];
                        AccelData.Add(data);
                    }

                    // prevData is the sample stored just before this one, so the difference is the
                    // gap between consecutive arrivals.
                    if (AccelData.Count > 100 && data.SensorTimestampMs - prevData.SensorTimestampMs > 50) {
                        ShouldTerminateStream = true;
                        IsMoreThanFiftyMsError = true;
                    }
                }
                else {
                    AccelData.Add(data);
                }
            }
            if (!ShouldTerminateStream && prevData != null && prevPrevData != null) {
                // Resumes the grid at the last resampled time, or at the window's first sample on
                // the first pass, so windows continue rather than restart.
                double STARTTIMER = EvenAccelData.LastOrDefault()?.SensorTimestampMs ?? prevPrevData.SensorTimestampMs; 
                List<MotionData> motionDataLocal = new List<MotionData>() { prevPrevData, prevData, data };
                List<MotionData> evenlySpacedAccel = MathExtensions.GetEvenlySpacedData(motionDataLocal, startTicks: STARTTIMER, endTimeStamp: data.SensorTimestampMs);
                EvenAccelData.AddRange(evenlySpacedAccel);
            }
        }

        public void AddToGyro(MotionData data, MotionData prevData = null, MotionData prevPrevData = null) {
            GyroSamplesSeen++;
            if (IsStreamingData) {
                if (GyroData.Count >= 2) {
                    lock (GyroData) {
                        prevPrevData = GyroData[GyroData.Count - 2];
                        prevData = GyroData[GyroData.Count - 1];
                        GyroData.Add(data);
                    }

                    if (GyroData.Count > 100 && data.SensorTimestampMs - prevData.SensorTimestampMs > 50) {
                        ShouldTerminateStream = true;
                        IsMoreThanFiftyMsError = true;
                    }
                }
                else {
                    GyroData.Add(data);
                }
            }
            if (!ShouldTerminateStream && prevData != null && prevPrevData != null) {
                double STARTTIMER = EvenGyroData.LastOrDefault()?.SensorTimestampMs ?? prevPrevData.SensorTimestampMs;
                List<MotionData> motionDataLocal = new List<MotionData>() { prevPrevData, prevData, data };
                List<MotionData> evenlySpacedGyro = MathExtensions.GetEvenlySpacedData(motionDataLocal, startTicks: STARTTIMER, endTimeStamp: data.SensorTimestampMs, isAccel: false);
                EvenGyroData.AddRange(evenlySpacedGyro);
                // Gyro analysis needs over 50 resampled samples and then runs on every tenth
                // sample. Example: live GyroData reaching 60 triggers a run, while 61 to 69 do
                // not.
                if (!ShouldTerminateStream && EvenGyroData.Count > 50) {
                    if ((IsStreamingData ? GyroData.Count : GyroSamplesSeen) % 10 == 0) {
                        CalcGyroIteration();
                    }
                }
            }
        }

        public void AddToQuat(QuaternionData data, QuaternionData prevData = null, QuaternionData prevPrevData = null) {
            QuatSamplesSeen++;
            if (IsStreamingData) {
                if (QuaternionData.Count >= 2) {
                    lock (QuaternionData) {
                        prevPrevData = QuaternionData[QuaternionData.Count - 2];
                        prevData = QuaternionData[QuaternionData.Count - 1];
                        QuaternionData.Add(data);
                    }

                    if (QuaternionData.Count > 100 && data.SensorTimestampMs - prevData.SensorTimestampMs > 50) {
                        ShouldTerminateStream = true;
                        IsMoreThanFiftyMsError = true;
                    }
                }
                else {
                    QuaternionData.Add(data);
                }
            }
            if (!ShouldTerminateStream && prevData != null && prevPrevData != null) {
                double STARTTIMER = EvenQuaternionData.LastOrDefault()?.SensorTimestampMs ?? prevPrevData.SensorTimestampMs;
                List<QuaternionData> motionDataLocal = new List<QuaternionData>() { prevPrevData, prevData, data };
                List<QuaternionData> evenlySpacedAccel = MathExtensions.GetEvenlySpacedData(motionDataLocal, startTicks: STARTTIMER, endTimeStamp: data.SensorTimestampMs);
                EvenQuaternionData.AddRange(evenlySpacedAccel);
                // The accel analysis is triggered here, not in AddToAccel, because it needs both
                // resampled accel and quaternion data.
                if (!ShouldTerminateStream && EvenAccelData.Count > 50 && EvenQuaternionData.Count > 50) {
                    if ((IsStreamingData ? QuaternionData.Count : QuatSamplesSeen) % 10 == 0) {
                        CalcAccelIteration();
                    }
                }
            }
        }

        /// <summary>
        /// Handles only the resampled pairs added since the last call. It converts quaternions to
        /// angles, removes the gravity component from the acceleration and tests each new magnitude
        /// against the moving statistics.
        /// </summary>
        public void CalcAccelIteration() {
            int DIRECTION = -1;
            int idx1 = AccelLastProcessedIndex;
            // Only positions present in both series are used; the rest waits for a later call.
            int minLength = Math.Min(EvenAccelData.Count, EvenQuaternionData.Count);
            if (minLength <= idx1) {
                return;
            }
            List<MotionData> accelSubset = EvenAccelData.GetRange(idx1, minLength - idx1);
            List<QuaternionData> quatSubset = EvenQuaternionData.GetRange(idx1, minLength - idx1);

            int STARTIDX = 1;

            MatlabArray AccelerationX = new MatlabArray(accelSubset.Select(i => i.AccelerationX));
            MatlabArray AccelerationY = new MatlabArray(accelSubset.Select(i => i.AccelerationY));
            MatlabArray AccelerationZ = new MatlabArray(accelSubset.Select(i => i.AccelerationZ));

            List<double> quatW = quatSubset.Select(i => i.QW).ToList();
            List<double> quatX = quatSubset.Select(i => i.QX).ToList();
            List<double> quatY = quatSubset.Select(i => i.QY).ToList();
            List<double> quatZ = quatSubset.Select(i => i.QZ).ToList();

            var taitBryanAngles = MathExtensions.GetTaitBryanAngles(quatW, quatX, quatY, quatZ);

            MatlabArray theta = new MatlabArray(taitBryanAngles.Select(x => x.theta));
            MatlabArray phi = new MatlabArray(taitBryanAngles.Select(x => x.phi));
            MatlabArray psi = new MatlabArray(taitBryanAngles.Select(x => x.psi));

            // offset psi by the start data
            if (!Rotation_angle.HasValue) {
                // Returns without advancing AccelLastProcessedIndex, so the next call starts again
                // from the same index with more data, until 50 angles exist.
                if (psi.Count < 50) { return; }
                Rotation_angle = mean(psi.MRange(1, 50));
            }
            // Only the stored Psi is offset; the gravity terms below use theta and phi alone.
            psi = psi - Rotation_angle.Value;
            Theta.AddRange(theta);
            Phi.AddRange(phi);
            Psi.AddRange(psi);

            // With DIRECTION at -1, these are the expected gravity readings in g: sin(theta),
            // -cos(theta)sin(phi), -cos(theta)cos(phi).
            MatlabArray R13 = -DIRECTION * sin(theta);
            MatlabArray R22 = DIRECTION * cos(theta) * sin(phi);
            MatlabArray R23 = DIRECTION * cos(theta) * cos(phi);


            // Subtracts gravity and converts g to m/s² with the sign flipped. Example: both angles
            // 0 and Z reading -1 gives (-1 - (-1)) × -9.81 = 0.
            MatlabArray accx = (AccelerationX - R13) * -9.81;
            MatlabArray accy = (AccelerationY - R22) * -9.81;
            MatlabArray accz = (AccelerationZ - R23) * -9.81;
            LinearACCx.AddRange(accx);
            LinearACCy.AddRange(accy);
            LinearACCz.AddRange(accz);

            STARTIDX = 1;
            int Eloop = accz.Count;
            // Takes STARTIDX to Eloop, where Eloop is this batch's length.
            MatlabArray magnitude_accel_m1 = sqrt((accx * accx) + (accy * accy) + (accz * accz)).MRange(STARTIDX, Eloop);
            AccelMagnitude.AddRange(magnitude_accel_m1);


            int RollingWindow = 300, StdThreshold = RollingWindow + 1;
            bool hitSubstantialAccel = false;
            // The whole batch enters the statistics before testing, and AccelMagnitude already
            // holds it, so AccelMax also covers samples after a hit.
            AccelMovingStats.AddRecords(magnitude_accel_m1);

            for (int i = 1; i <= magnitude_accel_m1.Count; i++) {
                AccelLastProcessedIndex++;
                // Testing starts at global index 302 and compares against the stats entry 300
                // earlier. Example: index 302 reads entry 2.
                if (AccelLastProcessedIndex > StdThreshold) {
                    var stat = AccelMovingStats.Stats.MVal(AccelLastProcessedIndex - RollingWindow);
                    // A hit breaks the loop, leaving AccelLastProcessedIndex at the hit sample.
                    if (magnitude_accel_m1.MVal(i) > stat.StdDev + 15) {
                        hitSubstantialAccel = true;
                        break;
                    }
                }
            }

            if (hitSubstantialAccel) {
                ShouldTerminateStream = true;
                AccelMax = MatlabAbstractions.max(AccelMagnitude);
                AccelSubstantialMs = AccelLastProcessedIndex;
                FindAccelSignificantPosition();
            }
        }

        /// <summary>
        /// Walks back from the hit to index 301 and takes the first sample whose magnitude is below
        /// that position's StdDev plus 0.1. If none qualifies, the fields keep their previous
        /// values.
        /// </summary>
        public void FindAccelSignificantPosition() {
            int RollingWindow = 300;
            for (int i = AccelLastProcessedIndex; i >= 1 + RollingWindow; i--) {
                var stat = AccelMovingStats.Stats.MVal(i - RollingWindow);
                if (abs(AccelMagnitude.MVal(i)) < stat.StdDev + 0.1) {
                    AccelWobble = stat.StdDev;
                    AccelSignificantMs = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Gyro counterpart of CalcAccelIteration, with no orientation step and no second series to
        /// align. It processes every resampled gyro sample added since the last call.
        /// </summary>
        public void CalcGyroIteration() {
            int idx1 = GyroLastProcessedIndex;
            // If nothing new has arrived, the range is empty and the loop below does nothing.
            List<MotionData> gyroSubset = EvenGyroData.GetRange(idx1, EvenGyroData.Count - idx1);

            int STARTIDX = 1;

            MatlabArray rotationX = new MatlabArray(gyroSubset.Select(i => i.RotationX));
            MatlabArray rotationY = new MatlabArray(gyroSubset.Select(i => i.RotationY));
            MatlabArray rotationZ = new MatlabArray(gyroSubset.Select(i => i.RotationZ));

            GyroX.AddRange(rotationX);
            GyroY.AddRange(rotationY);
            GyroZ.AddRange(rotationZ);

            STARTIDX = 1;
            int Eloop = rotationX.Count;
            MatlabArray magnitude_gyro_m1 = sqrt((rotationX * rotationX) + (rotationY * rotationY) + (rotationZ * rotationZ)).MRange(STARTIDX, Eloop);
            GyroMagnitude.AddRange(magnitude_gyro_m1);


            int RollingWindow = 300, StdThreshold = RollingWindow + 1;
            bool hitSubstantialAccel = false;
            GyroMovingStats.AddRecords(magnitude_gyro_m1);

            for (int i = 1; i <= magnitude_gyro_m1.Count; i++) {
                GyroLastProcessedIndex++;
                if (GyroLastProcessedIndex > StdThreshold) {
                    var stat = GyroMovingStats.Stats.MVal(GyroLastProcessedIndex - RollingWindow);
                    // Unlike the accel test, the baseline here also includes the absolute mean:
                    // |mean| + StdDev + 5.
                    if (abs(magnitude_gyro_m1.MVal(i)) > abs(stat.Mean) + stat.StdDev + 5) {
                        hitSubstantialAccel = true;
                        break;
                    }
                }
            }

            // This sets the same stop flag as the accel path, so any later accel iteration is also
            // suppressed.
            if (hitSubstantialAccel) {
                ShouldTerminateStream = true;
                GyroMax = MatlabAbstractions.max(GyroMagnitude);
                GyroSubstantialMs = GyroLastProcessedIndex;
                FindGyroSignificantPosition();
            }
        }

        /// <summary>
        /// Same walk-back as the accel version, stopping below |mean| + StdDev + 0.5; the wobble
        /// recorded is |mean| + StdDev at that position.
        /// </summary>
        public void FindGyroSignificantPosition() {
            int RollingWindow = 300;
            for (int i = GyroLastProcessedIndex; i >= 1 + RollingWindow; i--) {
                var stat = GyroMovingStats.Stats.MVal(i - RollingWindow);
                if (abs(GyroMagnitude.MVal(i)) < abs(stat.Mean) + stat.StdDev + 0.5) {
                    GyroWobble = abs(stat.Mean) + stat.StdDev;
                    GyroSignificantMs = i;
                    break;
                }
            }
        }

        #endregion
        #region Calculation Sections

        #endregion
        #region Helpers

        #endregion
    }
}

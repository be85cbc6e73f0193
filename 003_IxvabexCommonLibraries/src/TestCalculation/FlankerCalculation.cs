/*
 * Finds when a device starts to move during a reaction trial, using accelerometer, gyroscope and
 * orientation quaternion samples. CalcReactionNew first calls GetEvenlySpacedData, which keeps
 * only samples after TestStarted, resamples each stream and cuts all three to one common length.
 * It then removes gravity using Tait-Bryan angles and scans each gyro and linear-acceleration axis
 * for the first burst above a rolling mean and standard deviation, walking back from that burst to
 * its onset. AssessReactionTime works separately on each trial's JSON data: it scans samples in
 * time order and, at the first sample that passes a threshold, calls a backtracking method that
 * walks earlier samples back to where the change began, bounded by the stimulus time. The
 * constructor's lists are read only through GetEvenlySpacedData; the trial methods use only their
 * arguments and the constants.
 */
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    /// <summary>
    /// The MatlabAbstractions helpers are called through the class name. The loops index
    /// MatlabArray values with MVal from 1 up to and including the length, so positions here count
    /// from 1.
    /// </summary>
    public class FlankerCalculation : MatlabAbstractions
    {

        /// <summary>
        /// Gravity-free acceleration per device axis in m/s² with inverted sign, filled by
        /// CalcReactionNew.
        /// </summary>
        MatlabArray linearACCx;
        MatlabArray linearACCy;
        MatlabArray linearACCz;

        /// <summary>
        /// Orientation angles taken from the quaternion stream, filled by CalcReactionNew; psi is
        /// re-zeroed against its opening average.
        /// </summary>
        MatlabArray phi;
        MatlabArray psi;
        MatlabArray theta;

        /// <summary>
        /// Minimum change between two consecutive acceleration samples that marks a response,
        /// tested per axis in GetAccelCompletedOn and as the length of the change vector in
        /// GetAccelCompletedOn_New.
        /// </summary>
        private const double AccelThreshold = 0.1;
        /// <summary>
        /// Minimum absolute rotation reading on a gyro axis; unlike the acceleration test, this
        /// compares raw readings and not changes.
        /// </summary>
        private const double GyroThreshold = 1;

        /// <summary>
        /// Smallest step-to-step change that lets a backward walk go on; a smaller change ends the
        /// walk and returns the later of the two samples compared.
        /// </summary>
        private const double BacktrackAccelThreshold = 0.01;
        /// <summary>
        /// Walk threshold for gyro readings, used on every path of GetGyroCompletedOn that reaches
        /// its walk.
        /// </summary>
        private const double BacktrackGyroThreshold = 0.03;

        private List<MotionData> AccelData { get; set; }
        private List<MotionData> GyroData { get; set; }
        private List<QuaternionData> QuaternionData { get; set; }
        /// <summary>
        /// Resampled copies produced by GetEvenlySpacedData, all cut to the same length so they can
        /// be indexed by a shared position.
        /// </summary>
        private List<MotionData> EvenAccelData { get; set; }
        private List<MotionData> EvenGyroData { get; set; }
        private List<QuaternionData> EvenQuaternionData { get; set; }
        private string OsType { get; set; }
        /// <summary>
        /// Samples with timestamps at or below this value are discarded before resampling; a null
        /// constructor argument becomes 0.
        /// </summary>
        private double TestStarted { get; set; } = 0;

        /// <summary>
        /// Stores references to the caller's lists without copying or checking them, so an empty
        /// stream only fails later in GetEvenlySpacedData.
        /// </summary>
        public FlankerCalculation(List<MotionData> accelDataInGs, List<MotionData> gyroData, List<QuaternionData> quaternionData, string osType, double? testStarted)
        {
            AccelData = accelDataInGs;
            GyroData = gyroData;
            QuaternionData = quaternionData;
            OsType = osType;
            TestStarted = testStarted.GetValueOrDefault();
        }

        private void GetEvenlySpacedData()
        {
            // The filter is strict, so a sample stamped exactly at TestStarted is dropped.
            List<MotionData> ad = AccelData.Where(x => x.SensorTimestampMs > TestStarted).ToList();
            List<MotionData> gd = GyroData.Where(x => x.SensorTimestampMs > TestStarted).ToList();
            List<QuaternionData> qd = QuaternionData.Where(x => x.SensorTimestampMs > TestStarted).ToList();

            // First and Last throw InvalidOperationException when no sample of a stream falls
            // after TestStarted. Each stream is resampled at a step of 1 between its own first and
            // last timestamps, so the three results can differ in length.
            List<MotionData> newAccelData = ad.GetEvenlySpacedData(1, ad.First().SensorTimestampMs, ad.Last().SensorTimestampMs, true);
            List<MotionData> newGyroData = gd.GetEvenlySpacedData(1, gd.First().SensorTimestampMs, gd.Last().SensorTimestampMs, false);
            List<QuaternionData> newQuaternionData = qd.GetEvenlySpacedData(1, qd.First().SensorTimestampMs, qd.Last().SensorTimestampMs);

            // The shortest resampled stream sets the common length; e.g. 1000 accel, 998 gyro and
            // 1001 quaternion samples all become 998.
            int idealCount = Math.Min(Math.Min(newAccelData.Count, newQuaternionData.Count), newGyroData.Count);

            // Take keeps the earliest samples, so the trimmed streams still start at the same
            // relative position.
            if (newAccelData.Count > idealCount)
                newAccelData = newAccelData.Take(idealCount).ToList();

            if (newGyroData.Count > idealCount)
                newGyroData = newGyroData.Take(idealCount).ToList();

            if (newQuaternionData.Count > idealCount)
                newQuaternionData = newQuaternionData.Take(idealCount).ToList();

            this.EvenAccelData = newAccelData;
            this.EvenGyroData = newGyroData;
            this.EvenQuaternionData = newQuaternionData;
        }

        /// <summary>
        /// Needs at least one sample after TestStarted in every stream and, for the onset scans to
        /// run, more than winsize (300) resampled samples; with 300 or fewer every scan body is
        /// skipped and all start positions stay at 1. It is declared async but contains no await,
        /// so it runs synchronously and returns a completed task.
        /// </summary>
        public async Task CalcReactionNew()
        {
            GetEvenlySpacedData();

            int start = 1;
            double dt = 0.001;
            // g = -1 sets the sign of the gravity vector built below.
            int g = -1;

            var accInterp = EvenAccelData;
            var quatInterp = EvenQuaternionData;
            int smoothingwin = 1;
            var accX = new MatlabArray(accInterp.Select(i => i.AccelerationX).ToList());
            var accY = new MatlabArray(accInterp.Select(i => i.AccelerationY).ToList());
            var accZ = new MatlabArray(accInterp.Select(i => i.AccelerationZ).ToList());

            var gyroX = EvenGyroData.Select(i => i.RotationX).ToList();
            var gyroY = EvenGyroData.Select(i => i.RotationY).ToList();
            var gyroZ = EvenGyroData.Select(i => i.RotationZ).ToList();

            var quatW = quatInterp.Select(i => i.QW).ToList();
            var quatX = quatInterp.Select(i => i.QX).ToList();
            var quatY = quatInterp.Select(i => i.QY).ToList();
            var quatZ = quatInterp.Select(i => i.QZ).ToList();

            var ACCX = new MatlabArray(accX);
            var ACCY = new MatlabArray(accY);
            var ACCZ = new MatlabArray(accZ);

            var GYROX = new MatlabArray(gyroX);
            var GYROY = new MatlabArray(gyroY);
            var GYROZ = new MatlabArray(gyroZ);

            var QUATW = new MatlabArray(quatW);
            var QUATX = new MatlabArray(quatX);
            var QUATY = new MatlabArray(quatY);
            var QUATZ = new MatlabArray(quatZ);


            // One angle triple per quaternion sample; theta, phi and psi are split into separate
            // arrays so the element-wise MatlabAbstractions functions can use them.
            var taitBryan = MathExtensions.GetTaitBryanAngles(quatW, quatX, quatY, quatZ);
            theta = new MatlabArray(taitBryan.Select(x => x.theta));
            phi = new MatlabArray(taitBryan.Select(x => x.phi));
            psi = new MatlabArray(taitBryan.Select(x => x.psi));


            // The average of the first 50 heading values is subtracted from every psi, so heading
            // is measured from the starting direction; e.g. an opening mean of 0.3 turns a later
            // 0.5 into 0.2.
            double Rotation_angle = MatlabAbstractions.mean(psi.MRange(1, 50));
            psi -= Rotation_angle;


            // Gravity direction in device axes, in g: with g = -1 this is (sin θ, -cos θ sin φ,
            // -cos θ cos φ), so a level device (θ = φ = 0) gets (0, 0, -1).
            MatlabArray GX = -1 * g * MatlabAbstractions.sin(theta);
            MatlabArray GY = 1 * g * MatlabAbstractions.cos(theta) * MatlabAbstractions.sin(phi);
            MatlabArray GZ = 1 * g * MatlabAbstractions.cos(theta) * MatlabAbstractions.cos(phi);


            // Subtracting that gravity from the raw readings in g leaves motion only; 9.81
            // converts to m/s² and -1 flips the sign. E.g. a level device reading ACCZ = -1.5
            // gives (-1.5 + 1) × 9.81 × -1 ≈ 4.9.
            this.linearACCx = -1 * (ACCX - GX) * 9.81;
            this.linearACCy = -1 * (ACCY - GY) * 9.81;
            this.linearACCz = -1 * (ACCZ - GZ) * 9.81;


            MatlabArray AccXonZ = -1 * linearACCx * MatlabAbstractions.sin(theta);
            MatlabArray AccYonZ = linearACCy * MatlabAbstractions.sin(phi) * MatlabAbstractions.cos(theta);
            MatlabArray AccZonZ = linearACCz * MatlabAbstractions.cos(phi) * MatlabAbstractions.cos(theta);

            MatlabArray VerticalACC = AccXonZ + AccYonZ + AccZonZ;

            MatlabArray AccXonX = linearACCx * MatlabAbstractions.cos(psi) * MatlabAbstractions.cos(theta);
            MatlabArray AccYonX = linearACCy * (-1 * MatlabAbstractions.cos(phi) * MatlabAbstractions.sin(psi) + MatlabAbstractions.cos(psi) * MatlabAbstractions.sin(phi) * MatlabAbstractions.sin(theta));
            MatlabArray AccZonX = linearACCz * (MatlabAbstractions.sin(phi) * MatlabAbstractions.sin(psi) + MatlabAbstractions.cos(psi) * MatlabAbstractions.cos(phi) * MatlabAbstractions.sin(theta));

            MatlabArray ForwardACC = AccXonX + AccYonX + AccZonX;

            MatlabArray AccXonY = linearACCx * MatlabAbstractions.cos(theta) * MatlabAbstractions.sin(psi);
            MatlabArray AccYonY = linearACCy * (MatlabAbstractions.cos(phi) * MatlabAbstractions.cos(psi) + MatlabAbstractions.sin(psi) * MatlabAbstractions.sin(phi) * MatlabAbstractions.sin(theta));
            MatlabArray AccZonY = linearACCz * (-1 * MatlabAbstractions.sin(phi) * MatlabAbstractions.cos(psi) + MatlabAbstractions.sin(psi) * MatlabAbstractions.cos(phi) * MatlabAbstractions.sin(theta));

            MatlabArray LeftRightACC = AccXonY + AccYonY + AccZonY;


            start = 1;
            // endpoint is the full length, so the ranges below cover each whole series.
            int endpoint = MatlabAbstractions.length<double>(this.linearACCz);

            var accx = linearACCx.MRange(start, endpoint);
            var accy = linearACCy.MRange(start, endpoint);
            var accz = linearACCz.MRange(start, endpoint);
            var gyrox = GYROX.MRange(start, endpoint);
            var gyroy = GYROY.MRange(start, endpoint);
            var gyroz = GYROZ.MRange(start, endpoint);

            // winsize is the offset between a sample and the statistics entry it is judged
            // against; gyro_threshold1 is the margin a burst must clear, and gyro_threshold2 the
            // margin under which a sample counts as quiet.
            int winsize = 300;
            int j = 0;
            int gyro_threshold1 = 5;
            double gyro_threshold2 = 0.5;
            // Scans start at sample 301 so that i - winsize is at least 1.
            int flag = winsize + 1;
            bool check_lateral = false;
            int lateral_rotation_start_point = 1;

            // The statistics are built over the whole series; each scan reads the entry at i -
            // winsize, so sample 301 is judged against entry 1.
            SlidingWindowStatistics movStats = new SlidingWindowStatistics(gyrox, 0, gyrox.Count);

            for (int i = flag; i <= (MatlabAbstractions.length<double>(gyrox)); i++)
            {
                var iStats = movStats.Stats.MVal(i - winsize);
                // Burst test: |gyrox(i)| must exceed |mean| + std + 5; e.g. mean -0.4 and std 1.2
                // give a bar of 6.6. Only the first such sample counts, because the loop breaks
                // after handling it.
                if ((MatlabAbstractions.abs(gyrox.MVal(i)) > (MatlabAbstractions.abs(iStats.Mean) + iStats.StdDev + gyro_threshold1)))
                {
                    check_lateral = true;
                    j = i;

                    // Walks back from the burst, still using the statistics taken at i, to the
                    // latest sample whose magnitude is under |mean| + 0.5 (0.9 in the example);
                    // that sample is the onset. If none is met, the start point stays 1.
                    while (j >= 1)
                    {
                        if ((MatlabAbstractions.abs(gyrox.MVal(j)) < (MatlabAbstractions.abs(iStats.Mean) + gyro_threshold2)))
                        {
                            lateral_rotation_start_point = j;
                            break;
                        }

                        j -= 1;
                    }

                    break;
                }
            }


            bool check_forward_tilt = false;
            int forward_tilt_start_point = 1;

            // Same burst-and-walk-back search on the y gyro axis, with its own statistics.
            movStats = new SlidingWindowStatistics(gyroy, 0, gyroy.Count);
            for (int i = flag; i <= (MatlabAbstractions.length<double>(gyroy)); i++)
            {
                var iStats = movStats.Stats.MVal(i - winsize);

                if ((MatlabAbstractions.abs(gyroy.MVal(i)) > MatlabAbstractions.abs(iStats.Mean) + iStats.StdDev + gyro_threshold1))
                {
                    check_forward_tilt = true;
                    j = i;

                    while (j >= 1)
                    {
                        if ((MatlabAbstractions.abs(gyroy.MVal(j)) < MatlabAbstractions.abs(iStats.Mean) + gyro_threshold2))
                        {
                            forward_tilt_start_point = j;
                            break;
                        }

                        j -= 1;
                    }

                    break;
                }
            }
            bool check_right_upward_tilt = false;
            int right_upward_tilt_start_point = 1;
            bool check_left_upward_tilt = false;
            int left_upward_tilt_start_point = 1;

            // The z gyro axis is split by sign: a positive burst is a right upward tilt, a
            // negative one a left upward tilt.
            movStats = new SlidingWindowStatistics(gyroz, 0, gyroz.Count);
            for (int i = flag; i <= MatlabAbstractions.length<double>(gyroz); i++)
            {
                var iStats = movStats.Stats.MVal(i - winsize);

                // Signed test. The walk below also compares signed values, so it stops at the
                // first sample under the bar, including any negative one.
                if ((gyroz.MVal(i) > (MatlabAbstractions.abs(iStats.Mean) + iStats.StdDev + gyro_threshold1)))
                {
                    check_right_upward_tilt = true;
                    j = i;

                    while (j >= 1)
                    {
                        if ((gyroz.MVal(j) < (MatlabAbstractions.abs(iStats.Mean) + gyro_threshold2)))
                        {
                            right_upward_tilt_start_point = j;
                            break;
                        }
                        j -= 1;
                    }

                    break;
                }
                else if (gyroz.MVal(i) < 0 && ((MatlabAbstractions.abs(gyroz.MVal(i)) > MatlabAbstractions.abs(iStats.Mean) + iStats.StdDev + gyro_threshold1)))
                {
                    // Reached only when the positive test failed: a negative sample whose
                    // magnitude exceeds the bar marks a left upward tilt, and this walk compares
                    // magnitudes.
                    check_left_upward_tilt = true;
                    j = i;

                    while (j >= 1)
                    {
                        if (((MatlabAbstractions.abs(gyroz.MVal(j))) < MatlabAbstractions.abs(iStats.Mean) + gyro_threshold2))
                        {
                            left_upward_tilt_start_point = j;
                            break;
                        }

                        j -= 1;
                    }

                    break;
                }
            }
            // note_rotation takes a start point only when exactly one of the four rotation checks
            // fired; with none or several it stays 1. The z scan can set only one of its two flags
            // because it breaks on the first hit.
            int note_rotation = 1;

            if (check_forward_tilt && !check_lateral && !check_right_upward_tilt && !check_left_upward_tilt)
            {
                note_rotation = forward_tilt_start_point;
            }
            else if (!check_forward_tilt && check_lateral && !check_right_upward_tilt && !check_left_upward_tilt)
            {
                note_rotation = lateral_rotation_start_point;
            }
            else if (!check_forward_tilt && !check_lateral && check_right_upward_tilt && !check_left_upward_tilt)
            {
                note_rotation = right_upward_tilt_start_point;
            }
            else if (!check_forward_tilt && !check_lateral && !check_right_upward_tilt && check_left_upward_tilt)
            {
                note_rotation = left_upward_tilt_start_point;
            }

            MatlabArray rotation_start = MatlabAbstractions.zeros(1, MatlabAbstractions.length<double>(gyrox));
            rotation_start.SetMVal(note_rotation, 1);

            double max_gyro = new double[] { MatlabAbstractions.max(MatlabAbstractions.abs(gyrox)), MatlabAbstractions.max(MatlabAbstractions.abs(gyroy)), MatlabAbstractions.max(MatlabAbstractions.abs(gyroz)) }.Max();

            flag = winsize + 1;
            bool check_left = false;
            bool check_small_left = false;
            bool check_right = false;
            bool check_small_right = false;
            // acc_threshold1 is the margin above the rolling standard deviation that a burst
            // needs, acc_threshold2 the margin for a smaller opposite swing before it, and
            // acc_threshold3 the margin under which the walk back treats a sample as quiet. The
            // series are linear accelerations, so these are in m/s².
            int acc_threshold1 = 15;
            int acc_threshold2 = 4;
            double acc_threshold3 = 0.1;
            int left_start_pos = 1;
            int right_start_pos = 1;

            // Left-right scan on the y linear acceleration.
            movStats = new SlidingWindowStatistics(accy, 0, accy.Count);
            for (int i = flag; i <= MatlabAbstractions.length<double>(accy); i++)
            {
                var iStats = movStats.Stats.MVal(i - winsize);

                // A positive burst above std + 15 counts as left (e.g. std 2 gives 17); unlike the
                // gyro tests, the mean is not part of the bar.
                if (accy.MVal(i) > iStats.StdDev + acc_threshold1)
                {
                    check_left = true;
                    // Takes the most negative value from flag to i. If it is below zero and its
                    // size exceeds std + 4 (6 in the example), an opposite swing came first and
                    // the onset is searched back from that swing.
                    var minVal = MatlabAbstractions.min(accy.MRange(flag, i));
                    var minIndex = accy.MRange(flag, i).MIndex(minVal);

                    if (minVal < 0
                        && MatlabAbstractions.abs(minVal) > (iStats.StdDev + acc_threshold2))
                    {
                        check_small_right = true;
                        // The sub-range starts at flag, so position minIndex in it, counted from
                        // 1, is sample flag + minIndex - 1; e.g. flag 301 and minIndex 5 give
                        // sample 305.
                        j = flag + minIndex - 1;

                        // This walk compares each sample with its own statistics entry at j -
                        // winsize and stops at flag, so that index never drops below 1.
                        while (j >= flag)
                        {
                            var jStats = movStats.Stats.MVal(j - winsize);
                            if ((MatlabAbstractions.abs(accy.MVal(j)) < jStats.StdDev + acc_threshold3))
                            {
                                left_start_pos = j;
                                break;
                            }
                            j -= 1;
                        }
                    }

                    // When the opposite swing was found, the scan ends with left_start_pos from
                    // that walk, which is still 1 if no quiet sample was met; otherwise the onset
                    // is searched back from the burst itself.
                    if (check_small_right)
                        break;

                    j = i;

                    while (j >= flag)
                    {
                        var jStats = movStats.Stats.MVal(j - winsize);
                        // A signed comparison, so any negative sample also ends this walk.
                        if (accy.MVal(j) < jStats.StdDev + acc_threshold3)
                        {
                            left_start_pos = j;
                            break;
                        }
                        j -= 1;
                    }

                    break;
                }
                else
                {
                    // Mirror case: a negative burst whose size exceeds std + 15 counts as right,
                    // and a preceding positive swing is searched for instead.
                    if (accy.MVal(i) < 0)
                    {
                        if (MatlabAbstractions.abs(accy.MVal(i)) > iStats.StdDev + acc_threshold1)
                        {
                            check_right = true;
                            var maxVal = MatlabAbstractions.max(accy.MRange(flag, i));
                            int maxIndex = accy.MRange(flag, i).MIndex(maxVal);

                            // No sign check is needed here: std is not negative, so a maximum
                            // above std + 4 is always positive.
                            if (maxVal > (iStats.StdDev + acc_threshold2))
                            {
                                check_small_left = true;
                                j = flag + maxIndex - 1;

                                while (j >= flag)
                                {
                                    var jStats = movStats.Stats.MVal(j - winsize);

                                    // Signed comparison, so a negative sample stops the walk back
                                    // from the swing.
                                    if (accy.MVal(j) < jStats.StdDev + acc_threshold3)
                                    {
                                        right_start_pos = j;
                                        break;
                                    }

                                    j -= 1;
                                }
                            }

                            if (check_small_left)
                                break;

                            j = i;

                            while (j >= flag)
                            {
                                var jStats = movStats.Stats.MVal(j - winsize);

                                if (MatlabAbstractions.abs(accy.MVal(j)) < jStats.StdDev + acc_threshold3)
                                {
                                    right_start_pos = j;
                                    break;
                                }

                                j -= 1;
                            }

                            break;
                        }
                    }
                }
            }

            // The four branches reduce to: left_start_pos if a left burst was found, else
            // right_start_pos if a right burst was found, else 1. The y scan stops at its first
            // burst, so check_left and check_right are never both true.
            int note_motion = 1;
            if (check_left && !check_small_right)
            {
                note_motion = left_start_pos;
            }
            else if (check_left & check_small_right)
            {
                note_motion = left_start_pos;
            }
            else if (!check_small_left && check_right)
            {
                note_motion = right_start_pos;
            }
            else if (check_small_left && check_right)
            {
                note_motion = right_start_pos;
            }


            flag = winsize + 1;
            bool check_up = false;
            bool check_down = false;
            bool check_small_up = false;
            bool check_small_down = false;
            int up_start_pos = 1;
            int down_start_pos = 1;

            // Up-down scan on the x linear acceleration: positive bursts are up, negative bursts
            // down. Unlike the y scan, every walk here reuses the statistics entry at i - winsize
            // for each step and may go down to sample 1, so an onset can land before flag.
            movStats = new SlidingWindowStatistics(accx, 0, accx.Count);
            for (int i = flag; i <= MatlabAbstractions.length<double>(accx); i++)
            {
                var iStats = movStats.Stats.MVal(i - winsize);

                if (accx.MVal(i) > iStats.StdDev + acc_threshold1)
                {
                    check_up = true;
                    double minVal = MatlabAbstractions.min(accx.MRange(flag, i));
                    int minIndex = accx.MRange(flag, i).MIndex(minVal);

                    if (minVal < 0
                        && (MatlabAbstractions.abs(minVal) > iStats.StdDev + acc_threshold2))
                    {
                        check_small_down = true;
                        // Same sub-range-to-sample conversion as in the y scan.
                        j = flag + minIndex - 1;

                        while (j >= 1)
                        {
                            var jStats = movStats.Stats.MVal(i - winsize);

                            if ((MatlabAbstractions.abs(accx.MVal(j)) < jStats.StdDev + acc_threshold3))
                            {
                                up_start_pos = j;
                                break;
                            }

                            j -= 1;
                        }
                    }

                    if (check_small_down)
                        break;

                    j = i;

                    while (j >= 1)
                    {
                        var jStats = movStats.Stats.MVal(i - winsize);

                        // Signed comparison, so a negative sample also ends the walk.
                        if (accx.MVal(j) < jStats.StdDev + acc_threshold3)
                        {
                            up_start_pos = j;
                            break;
                        }

                        j -= 1;
                    }

                    break;
                }
                else
                {
                    // Mirror case for a negative burst, with a preceding positive swing taking
                    // priority for the onset.
                    if (accx.MVal(i) < 0)
                    {
                        if ((MatlabAbstractions.abs(accx.MVal(i)) > iStats.StdDev + acc_threshold1))
                        {
                            check_down = true;

                            double maxVal = MatlabAbstractions.max(accx.MRange(flag, i));
                            int maxIndex = accx.MRange(flag, i).MIndex(maxVal);

                            if (maxVal > (iStats.StdDev + acc_threshold2))
                            {
                                check_small_up = true;
                                j = flag + maxIndex - 1;
                                while (j >= 1)
                                {
                                    var jStats = movStats.Stats.MVal(i - winsize);

                                    if (accx.MVal(j) < jStats.StdDev + acc_threshold3)
                                    {
                                        down_start_pos = j;
                                        break;
                                    }

                                    j -= 1;
                                }
                            }

                            if (check_small_up)
                                break;

                            j = i;

                            while (j >= 1)
                            {
                                var jStats = movStats.Stats.MVal(i - winsize);

                                if (MatlabAbstractions.abs(accx.MVal(j)) < jStats.StdDev + acc_threshold3)
                                {
                                    down_start_pos = j;
                                    break;
                                }

                                j -= 1;
                            }

                            break;
                        }
                    }
                }
            }

            // An up or down result replaces the left-right value in note_motion; if neither was
            // found, the y-axis value is kept.
            if (check_up && !check_small_down)
            {
                note_motion = up_start_pos;
            }
            else if (check_up & check_small_down)
            {
                note_motion = up_start_pos;
            }

            else if (!check_small_up && check_down)
            {
                note_motion = down_start_pos;
            }
            else if (check_small_up && check_down)
            {
                note_motion = down_start_pos;
            }


            flag = winsize + 1;
            bool check_forward = false;
            bool check_backward = false;
            bool check_small_for = false;
            bool check_small_back = false;
            int forward_start_pos = 1;
            int backward_start_pos = 1;

            // Front-back scan on the z linear acceleration: a positive burst is treated as
            // backward and a negative burst as forward, with the same walk pattern as the x scan.
            movStats = new SlidingWindowStatistics(accz, 0, accz.Count);
            for (int i = flag; i <= MatlabAbstractions.length<double>(accz); i++)
            {
                var iStats = movStats.Stats.MVal(i - winsize);

                if (accz.MVal(i) > iStats.StdDev + acc_threshold1)
                {
                    check_backward = true;

                    double minVal = MatlabAbstractions.min(accz.MRange(flag, i));
                    int minIndex = accz.MRange(flag, i).MIndex(minVal);

                    if (minVal < 0
                        && (MatlabAbstractions.abs(minVal) > iStats.StdDev + acc_threshold2))
                    {
                        // When an opposite swing precedes a positive burst, the onset found from
                        // that swing is still stored as backward_start_pos.
                        check_small_for = true;
                        j = flag + minIndex - 1;

                        while (j >= 1)
                        {
                            var jStats = movStats.Stats.MVal(i - winsize);

                            if ((MatlabAbstractions.abs(accz.MVal(j)) < (jStats.StdDev + acc_threshold3)))
                            {
                                backward_start_pos = j;
                                break;
                            }

                            j -= 1;
                        }
                    }

                    if (check_small_for)
                        break;

                    j = i;
                    while (j >= 1)
                    {
                        var jStats = movStats.Stats.MVal(i - winsize);

                        if (accz.MVal(j) < jStats.StdDev + acc_threshold3)
                        {
                            backward_start_pos = j;
                            break;
                        }

                        j -= 1;
                    }

                    break;
                }
                else
                {
                    if (accz.MVal(i) < 0)
                    {
                        if (MatlabAbstractions.abs(accz.MVal(i)) > iStats.StdDev + acc_threshold1)
                        {
                            check_forward = true;

                            double maxVal = MatlabAbstractions.max(accz.MRange(flag, i));
                            int maxIndex = accz.MRange(flag, i).MIndex(maxVal);

                            if (maxVal > iStats.StdDev + acc_threshold2)
                            {
                                // Likewise a swing before a negative burst fills
                                // forward_start_pos.
                                check_small_back = true;
                                j = flag + maxIndex - 1;

                                while (j >= 1)
                                {
                                    var jStats = movStats.Stats.MVal(i - winsize);

                                    if (accz.MVal(j) < jStats.StdDev + acc_threshold3)
                                    {
                                        forward_start_pos = j;
                                        break;
                                    }

                                    j -= 1;
                                }
                            }

                            if (check_small_back)
                                break;

                            j = i;
                            while (j >= 1)
                            {
                                var jStats = movStats.Stats.MVal(i - winsize);

                                if (MatlabAbstractions.abs(accz.MVal(j)) < jStats.StdDev + acc_threshold3)
                                {
                                    forward_start_pos = j;
                                    break;
                                }

                                j -= 1;
                            }

                            break;
                        }
                    }
                }
            }


            // Forward takes priority over backward, and a z result replaces anything from the x
            // and y scans; note_motion thus follows the first axis, in the order z, x, y, that
            // found a burst.
            if (check_forward && !check_small_back)
            {
                note_motion = forward_start_pos;
            }
            else if (check_forward & check_small_back)
            {
                note_motion = forward_start_pos;
            }
            else if (!check_small_for & check_backward)
            {
                note_motion = backward_start_pos;
            }
            else if (check_small_for & check_backward)
            {
                note_motion = backward_start_pos;
            }

            MatlabArray motion_start = MatlabAbstractions.zeros(1, MatlabAbstractions.length<double>(accx));
            motion_start.SetMVal(note_motion, 1);

            // Undetected movements keep their starting value of 1, so firstMove is 1 unless all
            // ten were detected, and lastMove is the latest onset found.
            var allMoves = new int[]{up_start_pos, down_start_pos, forward_start_pos, backward_start_pos, right_start_pos, left_start_pos,
                    left_upward_tilt_start_point, right_upward_tilt_start_point, forward_tilt_start_point, lateral_rotation_start_point };

            var firstMove = allMoves.Min();
            var lastMove = allMoves.Max();
            
            var maxAcc = new double[]{MatlabAbstractions.max(MatlabAbstractions.abs(accx)),
                MatlabAbstractions.max(MatlabAbstractions.abs(accy)),
                MatlabAbstractions.max(MatlabAbstractions.abs(accz))
            }.Max();

            var arrMax = Math.Max(max_gyro, maxAcc);
        }

        /// <summary>
        /// Runs three separate scans over each trial's samples and prints the times found; nothing
        /// is returned or stored. It is declared async without an await, so it completes
        /// synchronously. result.Data and each trial.Data are parsed with Newtonsoft.Json, and a
        /// malformed string throws.
        /// </summary>
        public async Task AssessReactionTime(ProfileTestResult result)
        {
            ReactionTestData data = JsonConvert.DeserializeObject<ReactionTestData>(result.Data);
            foreach (TrialDataModel trial in data.Trials)
            {
                ReactionTrialDataData trialData = JsonConvert.DeserializeObject<ReactionTrialDataData>(trial.Data);

                // get accel time
                DateTime accelTime = DateTime.MinValue;
                // The first sample only becomes the previous value; checks start with the second,
                // so each call compares a sample with the one before it.
                MotionData accelPrevious = null;
                for (int i = 0; i < trialData.AccelData.Count; i++)
                {
                    MotionData item = trialData.AccelData[i];
                    if (accelPrevious == null)
                    {
                        accelPrevious = item;
                        continue;
                    }
                    // Take(i) gives samples 0 to i - 1, ending with accelPrevious, so the backward
                    // walk starts just before the trigger. A new list is built each step, so a
                    // trial of n samples with no trigger copies n(n-1)/2 entries.
                    List<MotionData> pastTests = trialData.AccelData.Take(i).ToList();
                    DateTime? endTest = this.GetAccelCompletedOn(item, accelPrevious, pastTests, trialData.AppearedOn);
                    // The scan stops at the first sample that yields a time; if none does,
                    // accelTime stays DateTime.MinValue. On the second sample the list has one
                    // entry, and every helper returns null for that.
                    if (endTest != null)
                    {
                        accelTime = endTest.Value;
                        break;
                    }

                    accelPrevious = item;
                }

                // get accel2 time
                DateTime accelTime2 = DateTime.MinValue;
                MotionData accelPrevious2 = null;
                for (int i = 0; i < trialData.AccelData.Count; i++)
                {
                    MotionData item = trialData.AccelData[i];
                    if (accelPrevious2 == null)
                    {
                        accelPrevious2 = item;
                        continue;
                    }
                    List<MotionData> pastTests = trialData.AccelData.Take(i).ToList();
                    // Same scan using the vector-length test of GetAccelCompletedOn_New instead of
                    // per-axis checks.
                    DateTime? endTest = this.GetAccelCompletedOn_New(item, accelPrevious2, pastTests, trialData.AppearedOn);
                    if (endTest != null)
                    {
                        accelTime2 = endTest.Value;
                        break;
                    }

                    accelPrevious2 = item;
                }

                // get gyro time
                DateTime gyroTime = DateTime.MinValue;
                MotionData gyroPrevious = null;
                for (int i = 0; i < trialData.GyroData.Count; i++)
                {
                    MotionData item = trialData.GyroData[i];
                    if (gyroPrevious == null)
                    {
                        gyroPrevious = item;
                        continue;
                    }
                    List<MotionData> pastTests = trialData.GyroData.Take(i).ToList();
                    // Gyro scan; here the trigger depends on the current reading alone.
                    DateTime? endTest = this.GetGyroCompletedOn(item, gyroPrevious, pastTests, trialData.AppearedOn);
                    if (endTest != null)
                    {
                        gyroTime = endTest.Value;
                        break;
                    }

                    gyroPrevious = item;
                }
                // hh is the 12-hour clock, so morning and afternoon times print with the same
                // hour. A trial with no detection prints 12:00:00.0000000 for DateTime.MinValue.
                Console.WriteLine(accelTime.ToString("hh:mm:ss.fffffff") + " " + gyroTime.ToString("hh:mm:ss.fffffff") + " " + accelTime2.ToString("hh:mm:ss.fffffff"));
                accelPrevious = null;
                accelPrevious2 = null;
                gyroPrevious = null;
            }
        }

        /// <summary>
        /// Returns null unless the step from previous to current exceeds AccelThreshold on some
        /// axis. Otherwise it walks motion from its last entry backwards and returns the time of
        /// the earliest sample in an unbroken run of changes of at least BacktrackAccelThreshold in
        /// the trigger's direction. A null previous makes every difference 0, so the result is
        /// null.
        /// </summary>
        public DateTime? GetAccelCompletedOn(MotionData current, MotionData previous, List<MotionData> motion, DateTimeOffset appearedOn)
        {

            double aX = current.AccelerationX;
            double aY = current.AccelerationY;
            double aZ = current.AccelerationZ;

            // E.g. previous X 0.02 and current X 0.25 give 0.23, which is above 0.1, so X is high
            // and the rise counts as increasing.
            double accelX = aX - (previous?.AccelerationX ?? aX);
            double accelY = aY - (previous?.AccelerationY ?? aY);
            double accelZ = aZ - (previous?.AccelerationZ ?? aZ);


            bool accelXHigh = Math.Abs(accelX) > AccelThreshold;
            bool accelYHigh = Math.Abs(accelY) > AccelThreshold;
            bool accelZHigh = Math.Abs(accelZ) > AccelThreshold;

            if (!accelXHigh && !accelYHigh && !accelZHigh)
                return null;

            bool accelIncreasing = true;
            bool accelInitialIncrease = true;
            double? lastAccel = null;
            DateTime lastAccelDt = DateTime.MinValue;
            double lastAccelAmt = 0.0;
            // When several axes exceed the threshold, later checks overwrite earlier ones. This
            // means Z takes precedence over Y, and Y over X, for the backtracked axis and for the
            // direction flag.
            if (accelXHigh)
            {
                accelInitialIncrease = accelX >= 0;

                lastAccelAmt = accelX;
            }

            if (accelYHigh)
            {
                accelInitialIncrease = accelY >= 0;

                lastAccelAmt = accelY;
            }

            if (accelZHigh)
            {
                accelInitialIncrease = accelZ >= 0;

                lastAccelAmt = accelZ;
            }

            // The walk runs from newest to oldest; with fewer than two entries it never compares
            // anything and falls through to null.
            for (int j = motion.Count - 1; j >= 0; j--)
            {
                MotionData iData = motion[j];
                var ts = iData.OccurredOn;

                double curAccel = 0.0;
                double curThreshold = BacktrackAccelThreshold;
                string label = "none";
                // The axis is chosen in the same X, Y, Z order as above, so the walk follows the
                // axis whose sign set accelInitialIncrease; curThreshold is 0.01 on every path.
                if (accelXHigh)
                {
                    curAccel = iData.AccelerationX;
                    curThreshold = BacktrackAccelThreshold;
                    label = "x";
                }

                if (accelYHigh)
                {
                    curAccel = iData.AccelerationY;
                    curThreshold = BacktrackAccelThreshold;
                    label = "y";
                }

                if (accelZHigh)
                {
                    curAccel = iData.AccelerationZ;
                    curThreshold = BacktrackAccelThreshold;
                    label = "z";
                }

                // The newest sample only seeds the comparison; its own time is not checked against
                // appearedOn.
                if (lastAccel == null)
                {
                    lastAccel = curAccel;
                    lastAccelDt = ts;
                    continue;
                }

                // While rising, each step back must be at least 0.01 lower than the newer sample.
                // E.g. newest to oldest 0.30, 0.20, 0.195 stops at 0.195 (drop 0.005) and returns
                // the time of the 0.20 sample.
                if (accelInitialIncrease)
                {
                    double accelDiff = lastAccel.Value - curAccel;
                    // Reaching a sample at or before appearedOn also ends the walk with the newer
                    // sample's time. OccurredOn is a DateTime, so it is converted implicitly to
                    // DateTimeOffset for this comparison.
                    if (accelDiff < curThreshold || ts <= appearedOn)
                    {
                        return lastAccelDt;
                    }
                }
                else
                {
                    // While falling, the older sample must be at least 0.01 higher than the newer
                    // one.
                    double accelDiff = curAccel - lastAccel.Value;

                    if (accelDiff < curThreshold || ts <= appearedOn)
                    {
                        return lastAccelDt;
                    }
                }

                lastAccel = curAccel;
                lastAccelDt = ts;
            }

            // The run reached the oldest sample without a stop, so no onset time is given.
            return null;
        }

        /// <summary>
        /// Triggers on current's raw rotation readings above GyroThreshold, then walks motion
        /// backwards like the acceleration version, with BacktrackGyroThreshold as the minimum
        /// step.
        /// </summary>
        private DateTime? GetGyroCompletedOn(MotionData current, MotionData previous, List<MotionData> motion, DateTimeOffset appearedOn)
        {
            double gyroX = current.RotationX;
            double gyroY = current.RotationY;
            double gyroZ = current.RotationZ;

            bool gyroXhigh = Math.Abs(gyroX) > GyroThreshold;
            bool gyroYhigh = Math.Abs(gyroY) > GyroThreshold;
            bool gyroZhigh = Math.Abs(gyroZ) > GyroThreshold;

            if (!gyroXhigh && !gyroYhigh && !gyroZhigh)
                return null;

            bool gyroIncreasing = true;
            bool gyroInitialIncrease = true;
            double? lastGyro = null;
            DateTime lastGyroDt = DateTime.MinValue;
            double lastGyroAmt = 0.0;

            // Axes are checked in the order X, Z, Y, so Y's sign wins over Z's and Z's over X's;
            // the walk picks its axis in the same order.
            if (gyroXhigh)
            {
                gyroInitialIncrease = gyroX >= 0;

                lastGyroAmt = gyroX;
            }

            if (gyroZhigh)
            {
                gyroInitialIncrease = gyroZ >= 0;

                lastGyroAmt = gyroZ;
            }

            if (gyroYhigh)
            {
                gyroInitialIncrease = gyroY >= 0;

                lastGyroAmt = gyroY;
            }

            for (int j = motion.Count - 1; j >= 0; j--)
            {
                MotionData iData = motion[j];
                var ts = iData.OccurredOn;

                double curGyro = 0.0;

                // Every path past the early return has a high axis, so this starting value is
                // always replaced by BacktrackGyroThreshold.
                double curThreshold = BacktrackAccelThreshold;
                string label = "none";
                if (gyroXhigh)
                {
                    curGyro = iData.RotationX;
                    curThreshold = BacktrackGyroThreshold;
                    label = "rotx";
                }
                if (gyroZhigh)
                {
                    curGyro = iData.RotationZ;
                    curThreshold = BacktrackGyroThreshold;
                    label = "rotz";
                }

                if (gyroYhigh)
                {
                    curGyro = iData.RotationY;
                    curThreshold = BacktrackGyroThreshold;
                    label = "roty";
                }

                if (lastGyro == null)
                {
                    lastGyro = curGyro;
                    lastGyroDt = ts;
                    continue;
                }

                // E.g. rising, newest to oldest 1.50, 1.40, 1.39: the step of 0.10 continues, the
                // step of 0.01 is below 0.03, and the time of the 1.40 sample is returned.
                if (gyroInitialIncrease)
                {
                    var gyroDiff = lastGyro.Value - curGyro;
                    if (gyroDiff < 0.0 || gyroDiff < curThreshold || ts <= appearedOn)
                    {
                        return lastGyroDt;
                    }
                }
                else
                {

                    // When falling, the older reading must exceed the newer one by at least 0.03.
                    var gyroDiff = curGyro - lastGyro.Value;
                    if (gyroDiff < 0.0 || gyroDiff < curThreshold || ts <= appearedOn)
                    {
                        return lastGyroDt;
                    }
                }

                lastGyro = curGyro;
                lastGyroDt = ts;
            }

            return null;
        }




        /// <summary>
        /// Vector form: it triggers when the length of the change from previous to current exceeds
        /// AccelThreshold, then walks back comparing consecutive samples by the length of their
        /// difference, so direction and axis play no part.
        /// </summary>
        public DateTime? GetAccelCompletedOn_New(MotionData current, MotionData previous, List<MotionData> motion, DateTimeOffset appearedOn)
        {
            double aX = current.AccelerationX;
            double aY = current.AccelerationY;
            double aZ = current.AccelerationZ;

            double accelX = aX - (previous?.AccelerationX ?? aX);
            double accelY = aY - (previous?.AccelerationY ?? aY);
            double accelZ = aZ - (previous?.AccelerationZ ?? aZ);

            // E.g. changes of (0.3, 0.4, 0) give a length of 0.5, which triggers; a null previous
            // gives 0 and returns null.
            double tr = Math.Sqrt(accelX * accelX + accelY * accelY + accelZ * accelZ);

            bool accelThreshold = tr > AccelThreshold;

            if (!accelThreshold)
                return null;

            bool accelIncreasing = true;
            bool accelInitialIncrease = true;
            double? lastAccel = null;
            DateTime lastAccelDt = DateTime.MinValue;
            double lastAccelAmt = 0.0;
            MotionData prev = null;

            for (int j = motion.Count - 1; j >= 0; j--)
            {
                MotionData iData = motion[j];
                var ts = iData.OccurredOn;
                // The newest earlier sample seeds the walk; each step is differenced against the
                // sample one step later.
                if (prev == null)
                {
                    prev = iData;
                    lastAccelDt = ts;
                    continue;
                }

                double curAccel = 0.0;
                double curThreshold = BacktrackAccelThreshold;
                string label = "none";
                double iaccelX = iData.AccelerationX - prev.AccelerationX;
                double iaccelY = iData.AccelerationY - prev.AccelerationY;
                double iaccelZ = iData.AccelerationZ - prev.AccelerationZ;
                // E.g. differences of (0.003, 0.004, 0) give a length of 0.005, below 0.01, so the
                // walk stops there.
                double itr = Math.Sqrt(iaccelX * iaccelX + iaccelY * iaccelY + iaccelZ * iaccelZ);

                // If the very first comparison stops the walk, the time of the reference sample
                // is returned.
                if (itr < curThreshold || ts <= appearedOn)
                {
                    return lastAccelDt;
                }

                // The older sample becomes the reference for the next step back.
                lastAccelDt = ts;
                prev = iData;
            }

            // The whole list showed steady change without reaching appearedOn, so no onset is
            // reported.
            return null;
        }
    }
}

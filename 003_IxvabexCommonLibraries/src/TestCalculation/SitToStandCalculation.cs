/*
 * Counts sit-to-stand repetitions from accelerometer samples in g and orientation quaternions,
 * then estimates power values from the profile height and weight. The constructor only stores the
 * samples and converts height from inches and weight from pounds. GetSitToStandScore requires more
 * than 2000 samples of each kind, resamples both streams onto a shared 1 ms grid starting at
 * either the countdown time or the test start date, and then runs CalculateSitToStandScore. That
 * method removes gravity using angles taken from the quaternions, projects what remains onto the
 * vertical and integrates it to velocity, finds still periods to cancel velocity drift, integrates
 * again to displacement, and counts rises and falls of the detrended displacement. The
 * intermediate series stay in private fields so GetSitToStandScoreAndReport can return them row by
 * row, and SetPowerData runs last because it needs the count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.Helpers;
using Ixvabex.Common.Libraries.Extensions;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    /// <summary>
    /// Results are read from the public properties after GetSitToStandScore or
    /// GetSitToStandScoreAndReport has run; until then the counts stay 0 and the power values stay
    /// null.
    /// </summary>
    public class SitToStandCalculation
    {
        //calculations
        public int StandCount { get; set; } = 0;
        public int SitCount { get; set; } = 0;
        /// <summary>
        /// Set equal to the stand count; SetPowerData treats this value as the number of
        /// repetitions.
        /// </summary>
        public int SitToStandCount { get; set; } = 0;

        /// <summary>
        /// Raw vertical velocity, built by trapezoidal integration of A starting from 0, so it has
        /// the same length as A.
        /// </summary>
        List<double> vz; //meters per second
        /// <summary>
        /// One flag per velocity sample: 1 where the vertical velocity was judged stable, 0
        /// elsewhere.
        /// </summary>
        List<int> still;
        List<double> AccProjectiononz;
        List<double> A;
        /// <summary>
        /// Copy of vz with the drift between still periods subtracted; d2z is integrated from this
        /// series.
        /// </summary>
        List<double> Vz; //meters per second
        /// <summary>
        /// dz integrates the uncorrected vz and only appears in the report; d2z integrates the
        /// corrected Vz and feeds the counting.
        /// </summary>
        List<double> dz; //displacement on z axis
        List<double> d2z;
        /// <summary>
        /// D is the moving mean of d2z, i.e. its slow trend; D2z is d2z minus that trend and is the
        /// signal the repetition counter scans.
        /// </summary>
        List<double> D;
        List<double> D2z;


        /// <summary>
        /// Raw inputs as passed in; the Even* lists hold the same streams resampled at 1 ms and
        /// trimmed to equal length, so index i in both lists refers to the same millisecond.
        /// </summary>
        List<MotionData> AccelData { get; set; }
        List<QuaternionData> QuaternionData { get; set; }
        List<MotionData> EvenAccelData { get; set; }
        List<QuaternionData> EvenQuaternionData { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double? _heightMeters = null;
        public double? HeightMeters
        {
            get
            {
                return _heightMeters;
            }
            set { _heightMeters = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double? _weightKilos = null;
        public double? WeightKilos
        {
            get
            {
                return _weightKilos;
            }
            set { _weightKilos = value; }
        }
        public double? ProfileBmi { get; set; }

        public double? StsMeanVelocity { get; set; }
        public double? StsMeanForce { get; set; }
        public double? StsMeanPower { get; set; }
        public double? AllometricStsPower { get; set; }
        public double? RelativeStsPower { get; set; }

        public double? CountdownTimeMs { get; set; }
        public DateTime? TestStartDate { get; set; }

        public List<int> StandDetectedMs { get; set; }
        public List<int> SitDetectedMs { get; set; }

        /// <summary>
        /// Stores the inputs without processing them; height is given in inches and weight in
        /// pounds and both are converted before storage.
        /// </summary>
        public SitToStandCalculation(List<MotionData> accelDataInGs, List<QuaternionData> quaternionData, double? countdownTimeMs, DateTime? testStartDate, double? profileHeight, double? profileWeight)
        {
            CountdownTimeMs = countdownTimeMs;
            TestStartDate = testStartDate;
            this.HeightMeters = UnitConversion.InchesToMeters(profileHeight);
            this.WeightKilos = UnitConversion.PoundsToKg(profileWeight);

            AccelData = accelDataInGs;
            QuaternionData = quaternionData;
        }

        #region class members

        //expected cadence in seconds
        const double sitStandCadenceInSec = 30;

        /// <summary>
        /// TaitBryanAngle data object -- this is a conversion object used to calculate the sit to stand DO NOT DELETE!!!
        /// </summary>
        private class TaitBryanAngleData
        {
            public double phi { get; set; }
            public double theta { get; set; }
            public double psi { get; set; }
            public double ts { get; set; }
        }

        #endregion class members

        /// <summary>
        /// Runs the full calculation, then returns one anonymous row per sample holding the value
        /// of every intermediate series at that index.
        /// </summary>
        public List<object> GetSitToStandScoreAndReport()
        {
            GetSitToStandScore();

            //collect report data
            var report = new List<object>();
            // vz is assigned only inside CalculateSitToStandScore, so it is still null when the
            // score returned early for lack of data, and the report is then empty.
            if (vz == null) return report;
            // Uses the shortest series length so every index is valid for all nine lists, even if
            // a helper returned a shorter series.
            var count = new[] { vz.Count, still.Count, AccProjectiononz.Count, A.Count, Vz.Count, dz.Count, d2z.Count, D.Count, D2z.Count }.Min();
            for (int i = 0; i < count; i++)
            {
                report.Add(new
                {
                    Vz = vz[i],
                    Still = still[i],
                    AccProjectiononz = AccProjectiononz[i],
                    A = A[i],
                    Vz1 = Vz[i],
                    dz = dz[i],
                    d2z = d2z[i],
                    D = D[i],
                    D2z = D2z[i]
                });
            }

            return report;
        }

        public void GetSitToStandScore()
        {
            //validate sufficient data
            if (AccelData.Count <= 2000) return;
            if (QuaternionData.Count <= 2000) return;

            // The countdown time wins when both timing values exist; without either the test
            // cannot be aligned, so it throws.
            if (CountdownTimeMs != null)
                GetEvenlySpacedData((double)CountdownTimeMs);
            else if (TestStartDate != null)
                GetEvenlySpacedData((DateTime)TestStartDate);
            else
                throw new Exception("No start time or date recorded for test!!!");

            CalculateSitToStandScore();
        }

        /// <summary>
        /// Aligns both streams to one 1 ms grid that starts after the countdown and lasts at most
        /// 30 seconds.
        /// </summary>
        private void GetEvenlySpacedData(double countdownTimeMs)
        {
            CountdownTimeMs = countdownTimeMs;

            //limit recording length to 30 seconds
            double sittostandscoreRecordingLength = 1000 * 30;

            //even out reading by selecting all accelerometer starting at the countdown time
            var evenAccelerometerData = AccelData.Where(x => x.SensorTimestampMs > countdownTimeMs).ToList();
            //even out reading by selecting all quaternion starting at the countdown time
            var evenQuaternionData = QuaternionData.Where(x => x.SensorTimestampMs > countdownTimeMs).ToList();

            //find the latest starting timestamp
            double commonStartMs = Math.Max(evenAccelerometerData.First().SensorTimestampMs, evenQuaternionData.First().SensorTimestampMs);
            // The shared span runs from the later of the two first timestamps to the earlier of
            // the two last ones, so both streams cover it.
            double commonEndMs = Math.Min(evenAccelerometerData.Last().SensorTimestampMs, evenQuaternionData.Last().SensorTimestampMs);

            //limit recording time
            commonEndMs = Math.Min(commonEndMs, commonStartMs + sittostandscoreRecordingLength);

            //get data every 1 ms 
            var evenAcceleration = MathExtensions.GetEvenlySpacedData(evenAccelerometerData, 1, commonStartMs, commonEndMs, true);
            var evenQuaternion = MathExtensions.GetEvenlySpacedData(evenQuaternionData, 1, commonStartMs, commonEndMs);

            //equalize data points
            //evenly space the accelerometer and quaternion every 1 ms
            int evenDataCount = Math.Min(evenAcceleration.Count, evenQuaternion.Count);

            if (evenAcceleration.Count > evenDataCount)
                evenAcceleration = evenAcceleration.Take(evenDataCount).ToList();
            if (evenQuaternion.Count > evenDataCount)
                evenQuaternion = evenQuaternion.Take(evenDataCount).ToList();

            //set the correct class member
            EvenAccelData = evenAcceleration;
            EvenQuaternionData = evenQuaternion;
        }

        /// <summary>
        /// Same alignment, keyed on the wall-clock OccurredOn of each sample measured from the test
        /// start date instead of the sensor timestamp.
        /// </summary>
        private void GetEvenlySpacedData(DateTime testStartDate)
        {
            TestStartDate = testStartDate;

            //get the all the accelerometers data after start test date
            var accelerometerData = AccelData.Where(x => x.OccurredOn.GetMsSince((DateTime)testStartDate) > 0).ToList();
            //get even spaced accelerometer data based on 1 ms sampling rate
            var evenAccelerometerData = MathExtensions.GetEvenlySpacedData_OccurredOn(accelerometerData, 1, (DateTime)testStartDate, true);

            //get quaternion data after the test start date
            var quaternionData = QuaternionData.Where(x => x.OccurredOn.GetMsSince((DateTime)testStartDate) > 0).ToList();
            //get even spaced quaternion data based on 1 ms sampling rate
            var evenQuaternionData = MathExtensions.GetEvenlySpacedData_OccurredOn(quaternionData, 1, (DateTime)testStartDate);

            //trim data
            int count = Math.Min(evenAccelerometerData.Count, evenQuaternionData.Count);
            if (evenAccelerometerData.Count > count)
                evenAccelerometerData = evenAccelerometerData.Take(count).ToList();
            if (evenQuaternionData.Count > count)
                evenQuaternionData = evenQuaternionData.Take(count).ToList();

            //set the correct class members
            EvenAccelData = evenAccelerometerData;
            EvenQuaternionData = evenQuaternionData;
        }

        /// <summary>
        /// Turns the aligned samples into counts; every step works per index, so it relies on
        /// EvenAccelData and EvenQuaternionData having equal length.
        /// </summary>
        private void CalculateSitToStandScore()
        {
            #region Acceleration and Quaternion baseline equalized data

            //read recorded data
            List<MotionData> motData = EvenAccelData;
            List<QuaternionData> quatData = EvenQuaternionData;

            //accelerometer
            List<double> ax = motData.Select(i => i.AccelerationX).ToList();
            List<double> ay = motData.Select(i => i.AccelerationY).ToList();
            List<double> az = motData.Select(i => i.AccelerationZ).ToList();

            //quaternion
            List<double> qw = quatData.Select(i => i.QW).ToList();
            List<double> qx = quatData.Select(i => i.QX).ToList();
            List<double> qy = quatData.Select(i => i.QY).ToList();
            List<double> qz = quatData.Select(i => i.QZ).ToList();


            #region Tait-Bryan angles

            // One angle set per quaternion sample, in step with the accelerometer samples.
            List<TaitBryanAngleData> tbAngles = GetTaitBryanAngles(qw, qx, qy, qz);

            #endregion

            #region Rotate accelerometer data for robust gravity representation

            //acceleration correction factor
            double g = -1;
            // Gravity direction in the sensor frame, expressed in g with a sign of -1, built from
            // pitch (theta) and roll (phi) only; yaw does not change where gravity points.
            List<double> axp = tbAngles.Select(i => g * Math.Sin(-i.theta)).ToList();
            List<double> ayp = tbAngles.Select(i => g * Math.Cos(-i.theta) * Math.Sin(i.phi)).ToList();
            List<double> azp = tbAngles.Select(i => g * Math.Cos(-i.theta) * Math.Cos(i.phi)).ToList();

            #endregion

            #region Zero baseline acceleration

            List<double> a_X = new List<double>();
            List<double> a_Y = new List<double>();
            List<double> a_Z = new List<double>();

            for (int j = 0; j < ax.Count; j++)
            {
                // Subtracting the expected gravity leaves the acceleration caused by movement,
                // still in g and in the sensor axes.
                a_X.Add(ax[j] - axp[j]);
                a_Y.Add(ay[j] - ayp[j]);
                a_Z.Add(az[j] - azp[j]);
            }

            #endregion

            #endregion Acceleration and Quaternion baseline equalized data

            #region projected AccelerationZ tri axial accelerometer

            AccProjectiononz = new List<double>();

            for (int i = 0; i < ax.Count; i++)
            {
                // Dot product of the movement acceleration with the unit vector of gravity's
                // direction gives its vertical component; the factor 9.81 converts g to m/s².
                double tmp1 = a_X[i] * Math.Sin(-tbAngles[i].theta) * 9.81;
                double tmp2 = a_Y[i] * Math.Sin(tbAngles[i].phi) * Math.Cos(-tbAngles[i].theta) * 9.81;
                double tmp3 = a_Z[i] * Math.Cos(tbAngles[i].phi) * Math.Cos(-tbAngles[i].theta) * 9.81;
                AccProjectiononz.Add(tmp1 + tmp2 + tmp3);
            }

            #endregion projected long axis accelerations

            #region calculating displacement based on long-axis accelerations

            // Sample period in seconds, matching the 1 ms grid.
            double Te = 0.001;

            //velocity state index 0
            vz = new List<double>() { 0 };
            //displacement
            dz = new List<double>();
            //displacement derivative
            d2z = new List<double>();

            //detrend AccProjectiononz using a linear function
            A = MathExtensions.LinearDetrend(AccProjectiononz).Select(i => i * (-1)).ToList();

            //Velocity (linear function) calculated with respect to speed in meters per second
            for (int i = 1; i < A.Count; i++)
            {
                // Trapezoidal rule: vz[i] = vz[i-1] + (A[i-1] + A[i]) × Te / 2; with A values of 1
                // and 3 m/s² the velocity grows by 0.002 m/s.
                vz.Add(vz[i - 1] + ((A[i - 1] + A[i]) * (Te / 2)));
            }

            #endregion calculating displacement based on long-axis acceleration

            #region Stability, detects when subject movement is stopped (stable) on the long axis (z)

            // Windows of w = 150 samples (150 ms); a window counts as stable when its velocity
            // standard deviation stays under 0.003 m/s.
            int w = 150;
            double thrs = 0.003;
            List<double> Vz2 = vz.Select(i => i).ToList();

            still = vz.Select(i => 0).ToList();

            #region classify stability

            // The loop stops 500 samples before the end so the forward window i..i+w always lies
            // inside the list.
            for (int i = 0; i < vz.Count - 500; i++)
            {
                List<double> arr = Vz2.SubList(i, i + w);
                double stdDev = arr.StdDev();

                // A sample is still when its forward window barely varies and either the adjusted
                // or the raw velocity is within 0.1 m/s of zero.
                if (stdDev < thrs && (Math.Abs(Vz2[i]) < 0.1 || Math.Abs(vz[i]) < 0.1))
                {
                    //the subject has started to sit down, at this point the reference frame should be modified
                    still[i] = 1; //stable

                    //fix the subject's velocity to zero in the standing position
                    double shift = arr.Median();
                    // Subtracting the window median from this index onward re-zeroes the drifting
                    // velocity in Vz2, so later stability checks compare against the corrected
                    // level.
                    if (shift != 0)
                    {
                        for (int j = i; j < Vz2.Count; j++)
                        {
                            Vz2[j] -= shift;
                        }
                    }
                }
            }

            //additional loop, looks back over the preceding window
            for (int i = w; i < vz.Count - 500; i++)
            {
                // Uses the window ending at i, so samples at the tail of a still period are marked
                // too; this pass marks flags only and shifts nothing.
                List<double> arr = Vz2.SubList(i - w, i);
                double stdDev = arr.StdDev();

                if (stdDev < thrs && (Math.Abs(Vz2[i]) < 0.1 || Math.Abs(vz[i]) < 0.1))
                {
                    still[i] = 1;
                }
            }

            //stability between stand and sit
            still[0] = 0;
            // Clearing the first and last flags makes each still run start and end inside the
            // series, so its rising and falling edges can pair up.
            still[vz.Count - 1] = 0;

            #endregion classify stability

            #region stability smoothing

            //squeeze "still" vector
            int r_s = w * 4;
            // Bridges gaps: when another still flag lies within the next 600 samples, every sample
            // in between becomes still; for example, flags at 1000 and 1400 fill 1001 to 1399.
            for (int i = 0; i < still.Count - r_s; i++)
            {
                if (still[i] == 1)
                {
                    int inum = -1;
                    // Search stops at i + r_s - 1, and the outer loop ends r_s before the end, so
                    // ja stays in range.
                    for (int ja = i + 1; ja < i + r_s; ja++)
                    {
                        if (still[ja] == 1)
                        {
                            inum = ja;
                            break;
                        }
                    }

                    // If no later flag was found, inum is still -1 and nothing is filled.
                    for (int jz = i + 1; jz < inum; jz++)
                    {
                        still[jz] = 1;
                    }
                }
            }

            #endregion stability smoothing

            #endregion stability

            #region normalize velocity and integrate velocity to displacement 

            // Changes of +1 mark where a still run begins and -1 where it ends, so the two index
            // arrays hold the run edges.
            var q = MathExtensions.GetChangeBetweenItems(still);
            int[] highStillIndx = MathExtensions.FindAllIndexof(q, i => i == 1);
            int[] lowStillIndx = MathExtensions.FindAllIndexof(q, i => i == -1);
            Vz = vz.Select(i => i).ToList();

            List<int> stillIndx = new List<int>();

            // The drift correction runs only when the edges pair up: at least one run, equal
            // counts of starts and ends, and a start before the first end.
            if (highStillIndx.Any() && highStillIndx.Length == lowStillIndx.Length && highStillIndx[0] < lowStillIndx[0])
            {
                for (int i = 0; i < highStillIndx.Length; i++)
                {
                    // Each pass starts where the previous one stopped (inici). The median window
                    // starts at 0 on the first pass and just after the run start later on, so
                    // final = ia + iB is the absolute index of the chosen median.
                    int inici = i == 0 ? 0 : stillIndx[i - 1];
                    int ia = i == 0 ? 0 : highStillIndx[i] + 1;
                    int ja = i == 0 ? lowStillIndx[i] - highStillIndx[i] + 1 : lowStillIndx[i] - highStillIndx[i];

                    List<double> arr = vz.SubList(ia, ia + ja - 1);
                    // The median of the velocity inside the window is taken as the drift level B
                    // at that point, and its position tells where the level applies.
                    var tup = FindMedianPos(arr);
                    double B = tup.Item1;
                    int iB = tup.Item2;

                    int final = i == 0 ? iB : highStillIndx[i] + iB + 1;

                    List<double> ysplit_1 = vz.SubList(inici, final + 1).ToList();
                    // A straight line from vz[inici] to B, subtracted from the segment, removes
                    // drift that grew linearly from the segment start to the median point.
                    List<double> k_1 = MathExtensions.GetLinearlySpacedData(vz[inici], B, ysplit_1.Count);
                    List<double> c = MathExtensions.DoPiecewiseOperation(ysplit_1, k_1, (a, b) => (a - b));

                    for (int j = inici; j < final; j++)
                    {
                        Vz[j] = c[j - inici];
                    }

                    // Everything after the median point is shifted down by B; later passes
                    // overwrite this tail from their own starting point.
                    for (int j = final; j < vz.Count; j++)
                    {
                        Vz[j] = vz[j] - B;
                    }

                    // The next pass begins just after this median point.
                    stillIndx.Add(final + 1);
                }
            }

            //inspired by equation 4
            //reference: A Novel Event-Based Incremental Slope Change(EISC) Algorithm for Physical Activity Classification by Posture and Movement Analysis
            //integrating velocity yields displacement
            //vz is velocity in meters per second
            for (int i = 0; i < vz.Count; i++)
            {
                // Same trapezoidal rule as the velocity, giving position in metres from the
                // uncorrected velocity.
                if (i == 0)
                    dz.Add(0);
                else
                    dz.Add(dz[i - 1] + (((vz[i - 1]) + (vz[i])) * (Te / 2)));
            }

            // Displacement from the drift-corrected velocity; this is the series that gets
            // detrended and counted.
            for (int i = 0; i < Vz.Count; i++)
            {
                if (i == 0)
                    d2z.Add(0);
                else
                    d2z.Add(d2z[i - 1] + (((Vz[i - 1]) + (Vz[i])) * (Te / 2)));
            }

            #endregion

            #region Displacement is meters per second

            #region detrend displacement

            // 4000 is passed as both window arguments of the moving mean; the mean follows the
            // slow trend, which is subtracted below so only the up-and-down movement remains.
            int nd = 4000;
            var d2z_5s_mov_mean = MathExtensions.MovMean3(d2z, nd, nd);
            //detrend the displacement signal
            D = d2z_5s_mov_mean;
            D2z = MathExtensions.DoPiecewiseOperation(
                                                        d2z,
                                                        d2z_5s_mov_mean,
                                                        (a, b) => (a - b)
                                                      );

            #endregion

            //adjust STS and SS-STS
            bool standDetected = false, sitDetected = false;

            // max and min hold the most recent local peak and trough; min starts at 100 so no
            // stand can fire before a real trough is found.
            double max = 0; //running peak of the detrended displacement
            double min = 100; //running trough of the detrended displacement

            //window buffer
            int wb = 800;


            int StandReps = 0;
            int SitReps = 0;

            SitDetectedMs = new List<int>();
            StandDetectedMs = new List<int>();

            // A sample becomes the new peak or trough when it equals the maximum or minimum of the
            // 800-sample window around it; near either end the window is clipped to the list.
            for (int i = 0; i < D2z.Count; i++)
            {
                #region Findung extrema on the displacement velocity plot

                //get relative max and min to time stamp i
                if (i <= wb)
                {
                    // Near the start there is no history, so the window runs from index 0 to i +
                    // wb.
                    List<double> seg = D2z.SubList(0, i + wb).ToList();

                    //to find peak (sit), positive force should be exerted, or extrema peak in the corresponding window
                    if (D2z[i] == seg.Max())
                    {
                        max = D2z[i]; //positive peak
                    }

                    //to find through (stand), negative force should be exerted, or extrema trough in the corresponding window
                    if (D2z[i] == seg.Min())
                    {
                        min = D2z[i]; //negative trough
                    }
                }
                else if (i <= (D2z.Count - wb - 1))
                {
                    List<double> seg = D2z.SubList(i - wb, i + wb).ToList();
                    if (D2z[i] == seg.Max())
                    {
                        max = D2z[i];
                    }
                    if (D2z[i] == seg.Min())
                    {
                        min = D2z[i];
                    }
                }
                else
                {
                    // Near the end the window runs from i - wb to the last index.
                    List<double> seg = D2z.SubList(i - wb, D2z.Count - 1).ToList();
                    if (D2z[i] == seg.Max())
                    {
                        max = D2z[i];
                    }
                    if (D2z[i] == seg.Min())
                    {
                        min = D2z[i];
                    }
                }

                #endregion

                #region Counting Stand, sit and sit-stand-sit

                // A stand is a rise of more than 0.3 m above the latest trough; for example, a
                // trough of -0.2 and a value of 0.15 give 0.35 and count. Setting standDetected
                // blocks repeats until a sit is found, and resetting max discards the old peak.
                if ((D2z[i] - min) > 0.3 && standDetected != true)
                {
                    StandReps++;
                    sitDetected = false;
                    standDetected = true;
                    max = 0;

                    StandDetectedMs.Add(i);
                }
                // A sit is a fall of more than 0.3 m below the latest peak; it re-enables stand
                // detection and puts min back to 100, so a new trough is needed. The index stored
                // is milliseconds from the start of the 1 ms grid.
                if ((D2z[i] - max) < -0.3 && sitDetected != true)
                {
                    SitReps++;
                    sitDetected = true;
                    standDetected = false;
                    min = 100;

                    SitDetectedMs.Add(i);
                }

                #endregion
            }

            // A sit-to-stand repetition is counted as one detected stand.
            StandCount = StandReps;
            SitCount = SitReps;
            SitToStandCount = StandReps;

            #endregion

            // Runs last because the power values depend on the count that has just been set.
            SetPowerData();
        }

        /// <summary>
        /// Converts each unit quaternion to roll (phi, about x), pitch (theta, about y) and yaw
        /// (psi, about z) in radians; Asin limits theta to ±π/2.
        /// </summary>
        private static List<TaitBryanAngleData> GetTaitBryanAngles(List<double> qw, List<double> qx, List<double> qy, List<double> qz)
        {
            var tbAngles = new List<TaitBryanAngleData>();
            for (int i = 0; i < qw.Count; i++)
            {
                double w = qw[i];
                double x = qx[i];
                double y = qy[i];
                double z = qz[i];

                double phi = Math.Atan2(2 * (w * x + y * z), 1 - 2 * (x * x + y * y));
                double theta = Math.Asin(2 * (w * y - z * x));
                double psi = Math.Atan2(2 * (w * z + x * y), 1 - 2 * (y * y + z * z));

                tbAngles.Add(new TaitBryanAngleData
                {
                    phi = phi,
                    theta = theta,
                    psi = psi
                });
            }
            return tbAngles;
        }

        /// <summary>
        /// Returns a median value that occurs in the list, together with its first index.
        /// </summary>
        private static Tuple<double, int> FindMedianPos(List<double> B)
        {
            double median;

            if (B.Count % 2 == 1)
                median = MathExtensions.Median(B);
            else
            {
                var ordered = B.OrderBy(x => x);
                // For an even count it takes the upper of the two middle values instead of their
                // average, so IndexOf can find it; for [4, 1, 3, 2] it gives 3 at index 2.
                median = ordered.ElementAt(B.Count / 2);
            }

            int iB = B.IndexOf(median);
            return new Tuple<double, int>(median, iB);
        }

        private void SetPowerData()
        {
            // Comparisons on nulls are false, so missing height or weight, or a zero count, leaves
            // all power values null.
            if (HeightMeters > 0 && WeightKilos > 0 && this.SitToStandCount > 0)
            {
                //BMI
                this.ProfileBmi = WeightKilos / (HeightMeters * HeightMeters);

                //OSTRC, Clark, Bennell, at al article height of seat used for ave space with sit and stand - 17" plus height ave of 2 * 0.5
                double? seatHeight = (HeightMeters * .5) - UnitConversion.InchesToMeters(17);
                // Rise height is half the body height minus a 17-inch seat; each stand lasts half
                // of 30 s divided by the count. For 1.8 m and 15 reps: 0.4682 m over 1 s gives
                // 0.4682 m/s.
                this.StsMeanVelocity = seatHeight / (sitStandCadenceInSec / SitToStandCount * 0.5);

                //rom Rejc and Laffranchi, 0.9 is the weight distribution rate for stand to sit person in 30s test
                this.StsMeanForce = WeightKilos * .9 * 9.81;

                // Continuing the example with 80 kg: force 80 × 0.9 × 9.81 = 706.32 N, and power
                // is about 330.7 W.
                this.StsMeanPower = this.StsMeanVelocity * this.StsMeanForce;

                // Dividing by height squared (3.24 m²) gives about 102.1.
                this.AllometricStsPower = this.StsMeanPower / Math.Pow((double)HeightMeters, 2);

                // Dividing by BMI (80 / 3.24 ≈ 24.69) gives about 4.13.
                this.RelativeStsPower = this.AllometricStsPower / this.ProfileBmi;
            }
        }
    }
}

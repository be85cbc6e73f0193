/*
 * Turns recorded accelerometer and quaternion streams into gravity-free acceleration, velocity and
 * displacement series along three axes, and exposes them as graphs or as rows for export. The
 * constructor only stores the raw data and the converted profile values. GetSitToStandScore clips
 * both streams to a shared window, resamples them onto a common grid and runs the Z, X and Y steps
 * in that order. The Z step derives the angles, removes gravity, projects the acceleration and
 * finds the onset index that the X and Y steps reuse. The Y step then maps the per-axis results to
 * Right/Up/Back outputs according to OsType, and most graphs and the export read only those
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.Helpers;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.WebViews;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    /// <summary>
    /// Relies on helpers inherited from MatlabAbstractions (length, mean, sin, cos, sqrt, abs,
    /// detrend) and on MatlabArray arithmetic; the loops here treat MVal and MRange as 1-based and
    /// run up to length inclusive, in MATLAB style.
    /// </summary>
    public class LinearDisplacementCalculation : MatlabAbstractions
    {
        public List<string> TEMP_ExportData;
        public IEnumerable<object> TEMP_ExportData2;
        public IEnumerable<object> TEMP_ExportData3;

        /// <summary>
        /// Flattens the graph groups into one list in a fixed order: raw data, angles and
        /// gravity-free acceleration, projected acceleration, velocity, displacement, then
        /// AdditionalGraphs. Each group is passed as a lambda, so its property is only built when
        /// TryAdd evaluates it. Every group except the raw data reads fields that
        /// GetSitToStandScore fills.
        /// </summary>
        public WebGraphCollection GetAllGraphs()
        {
            var graphGetters = new List<List<WebScatterGraphDisplay>>();
            graphGetters.TryAdd(() => rawMotion);
            graphGetters.TryAdd(() => quatMotion);
            graphGetters.TryAdd(() => s20);
            graphGetters.TryAdd(() => s21);
            graphGetters.TryAdd(() => s22);
            graphGetters.TryAdd(() => AdditionalGraphs);
            
            return new WebGraphCollection
            {
                ScatterGraphs = graphGetters.SelectMany(x => x).ToList()
            };
        }
        
        /// <summary>
        /// Rebuilt on every read. Plots the unresampled input lists against their own
        /// SensorTimestampMs, so it depends on no calculation step.
        /// </summary>
        private List<WebScatterGraphDisplay> rawMotion => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Raw Accel",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("x", AccelData.Select(x => x.SensorTimestampMs).ToList(),
                        AccelData.Select(x => x.AccelerationX).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("y", AccelData.Select(x => x.SensorTimestampMs).ToList(),
                        AccelData.Select(x => x.AccelerationY).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("z", AccelData.Select(x => x.SensorTimestampMs).ToList(),
                        AccelData.Select(x => x.AccelerationZ).ToList()),
                }
            },
            new WebScatterGraphDisplay
            {
                Title = "Raw Gyro",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("rx", GyroData.Select(x => x.SensorTimestampMs).ToList(), GyroData.Select(x => x.RotationX).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("ry", GyroData.Select(x => x.SensorTimestampMs).ToList(), GyroData.Select(x => x.RotationY).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("rz", GyroData.Select(x => x.SensorTimestampMs).ToList(), GyroData.Select(x => x.RotationZ).ToList()),
                }
            },
            new WebScatterGraphDisplay
            {
                Title = "Raw Quaternion",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("qw", QuaternionData.Select(x => x.SensorTimestampMs).ToList(), QuaternionData.Select(x => x.QW).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("qx", QuaternionData.Select(x => x.SensorTimestampMs).ToList(), QuaternionData.Select(x => x.QX).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("qy", QuaternionData.Select(x => x.SensorTimestampMs).ToList(), QuaternionData.Select(x => x.QY).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("qz", QuaternionData.Select(x => x.SensorTimestampMs).ToList(), QuaternionData.Select(x => x.QZ).ToList()),
                }
            }
        };
        
        /// <summary>
        /// psi here is the unwrapped yaw shifted to start near zero in DoStep1_Z, while phi and
        /// theta are the angles as converted.
        /// </summary>
        private List<WebScatterGraphDisplay> quatMotion => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Tait Bryan Angles",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("psi", psi),
                    WebGraphBuilder.BuildWebLineGraph("phi", phi),
                    WebGraphBuilder.BuildWebLineGraph("theta", theta),
                }
            },
            new WebScatterGraphDisplay
            {
                Title = "Acceleration No Gravity",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("x (no G)", linearACCx),
                    WebGraphBuilder.BuildWebLineGraph("y (no G)", linearACCy),
                    WebGraphBuilder.BuildWebLineGraph("z (no G)", linearACCz),
                }
            },
        };
        
        /// <summary>
        /// Right and Back come from different device axes depending on OsType; the mapping is set
        /// at the end of DoStep1_Y.
        /// </summary>
        private List<WebScatterGraphDisplay> s20 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Acceleration XYZ",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("Acceleration Right", DispAX),
                    WebGraphBuilder.BuildWebLineGraph("Acceleration Up", DispAY),
                    WebGraphBuilder.BuildWebLineGraph("Acceleration Back", DispAZ),
                }
            }
        };
        
        private List<WebScatterGraphDisplay> s21 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Velocity XYZ",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("Velocity Right", DispVX),
                    WebGraphBuilder.BuildWebLineGraph("Velocity Up", DispVY),
                    WebGraphBuilder.BuildWebLineGraph("Velocity Back", DispVZ),
                }
            }
        };

        private List<WebScatterGraphDisplay> s22 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Displacement XYZ",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("Displacement Right", DispDX),
                    WebGraphBuilder.BuildWebLineGraph("Displacement Up", DispDY),
                    WebGraphBuilder.BuildWebLineGraph("Displacement Back", DispDZ),
                }
            }
        };

        /// <summary>
        /// Raw inputs exactly as passed to the constructor; AccelData is in g, as the constructor
        /// parameter name indicates.
        /// </summary>
        private List<MotionData> AccelData { get; set; }
        private List<MotionData> GyroData { get; set; }
        private List<QuaternionData> QuaternionData { get; set; }

        /// <summary>
        /// Resampled copies trimmed to equal length by GetEvenlySpacedData, so that index i in both
        /// lists refers to the same instant.
        /// </summary>
        private List<MotionData> EvenAccelData { get; set; }
        private List<QuaternionData> EvenQuaternionData { get; set; }

        private string OsType { get; set; }

        /// <summary>
        /// Appended after all computed groups in GetAllGraphs.
        /// </summary>
        private List<WebScatterGraphDisplay> AdditionalGraphs = new List<WebScatterGraphDisplay>();

        public double? HeightMeters { get; set; }
        public double? WeightKilos { get; set; }
        public double? CountdownTimeMs { get; set; }
        public DateTime? TestStartDate { get; set; }

        /// <summary>
        /// Receives exceptions caught by TryRunStep, which does not rethrow them.
        /// </summary>
        public List<Exception> Exceptions = new List<Exception>();
        
        /// <summary>
        /// Acceleration per device axis in m/s² with the expected gravity component subtracted,
        /// produced in DoStep1_Z.
        /// </summary>
        private MatlabArray linearACCx;
        private MatlabArray linearACCy;
        private MatlabArray linearACCz;

        /// <summary>
        /// Angles converted from the resampled quaternions; only psi is adjusted afterwards.
        /// </summary>
        private MatlabArray phi;
        private MatlabArray psi;
        private MatlabArray theta;

        private MatlabArray DispX;
        private MatlabArray DispY;
        private MatlabArray DispZ;

        /// <summary>
        /// Final Right/Up/Back series, assembled in DoStep1_Y from the per-axis results according
        /// to OsType.
        /// </summary>
        private MatlabArray DispDX;
        private MatlabArray DispDY;
        private MatlabArray DispDZ;

        private MatlabArray DispVX;
        private MatlabArray DispVY;
        private MatlabArray DispVZ;

        private MatlabArray DispAX;
        private MatlabArray DispAY;
        private MatlabArray DispAZ;

        /// <summary>
        /// Trapezoid step in seconds; with millisecond timestamps and a resampling step of 1, each
        /// sample is 0.001 s apart.
        /// </summary>
        private const double dt = 0.001;

        private MatlabArray Dx;
        private MatlabArray Dy;
        private MatlabArray Dz;

        /// <summary>
        /// Terms that each device axis contributes to the projected X, Y and Z acceleration; the Z
        /// terms use only theta and phi, while the X and Y terms also use psi.
        /// </summary>
        private MatlabArray AccXonX;
        private MatlabArray AccYonX;
        private MatlabArray AccZonX;

        private MatlabArray AccXonY;
        private MatlabArray AccYonY;
        private MatlabArray AccZonY;

        private MatlabArray AccXonZ;
        private MatlabArray AccYonZ;
        private MatlabArray AccZonZ;

        private MatlabArray AccProjectiononX;
        private MatlabArray AccProjectiononY;
        private MatlabArray AccProjectiononz;

        /// <summary>
        /// Working series for each axis: the detrended acceleration, then velocity and displacement
        /// obtained by integrating it.
        /// </summary>
        private MatlabArray Az;
        private MatlabArray vz;
        private MatlabArray dz;

        private MatlabArray vx;
        private MatlabArray dx;

        private MatlabArray Ax;

        private MatlabArray Ay;
        private MatlabArray vy;
        private MatlabArray dy;

        /// <summary>
        /// Onset index shared by all three steps; only DoStep1_Z sets it, so that step must run
        /// first.
        /// </summary>
        private int begin_point;
        private double change;
        private double initial_angle;

        /// <summary>
        /// The degrees rise with each integration because a constant acceleration bias grows into a
        /// linear velocity drift and a quadratic displacement drift.
        /// </summary>
        private const int accelDetrendDegree = 1;
        private const int velocityDetrendDegree = 2;
        private const int displacementDetrendDegree = 3;

        /// <summary>
        /// Height and weight arrive in inches and pounds and are converted immediately; no
        /// calculation happens until GetSitToStandScore is called.
        /// </summary>
        public LinearDisplacementCalculation(List<MotionData> accelDataInGs, List<MotionData> gyroData,
            List<QuaternionData> quaternionData, double? countdownTimeMs, DateTime? testStartDate,
            double? profileHeight, double? profileWeight, string osType)
        {
            CountdownTimeMs = countdownTimeMs;
            TestStartDate = testStartDate;

            HeightMeters = profileHeight.InchesToMeters();
            WeightKilos = profileWeight.PoundsToKg();

            AccelData = accelDataInGs;
            GyroData = gyroData;
            QuaternionData = quaternionData;

            OsType = osType;
        }

        public void GetSitToStandScore()
        {
            LogTimeStamp();
            
            // Returns with every result field left unset when either stream has 2000 samples or
            // fewer, so later reads of those fields will find null.
            if (AccelData.Count <= 2000 || QuaternionData.Count <= 2000)
                return;
            
            // CountdownTimeMs takes precedence when both values are present; the method throws
            // only when neither is set.
            if (CountdownTimeMs != null)
                GetEvenlySpacedData(CountdownTimeMs.Value);
            else if (TestStartDate != null) 
                GetEvenlySpacedData(TestStartDate.Value);
            else
                throw new Exception("No start time or date recorded for test!!!");

            CalculateSitToStandScore();
        }

        /// <summary>
        /// Keeps only samples after the countdown, then restricts both streams to the span they
        /// share, capped at 30000 ms, and resamples at a step of 1.
        /// </summary>
        private void GetEvenlySpacedData(double countdownTimeMs)
        {
            CountdownTimeMs = countdownTimeMs;
            const double maxTimeToInclude = 30000;

            // The comparison is strict, so a sample stamped exactly at the countdown is dropped;
            // if either list ends up empty, First() throws InvalidOperationException.
            var filteredAccelData = AccelData.Where(x => x.SensorTimestampMs > countdownTimeMs).ToList();
            var filteredQuaternionData = QuaternionData.Where(x => x.SensorTimestampMs > countdownTimeMs).ToList();
            
            // Example: accel spans 5000–40000 and quaternions span 5010–39000, so the start is
            // 5010 and the end is min(39000, 5010 + 30000) = 35010.
            var startingTimestamp = Math.Max(filteredAccelData.First().SensorTimestampMs, filteredQuaternionData.First().SensorTimestampMs);
            var endingTimestamp = Math.Min(filteredAccelData.Last().SensorTimestampMs, filteredQuaternionData.Last().SensorTimestampMs);
            endingTimestamp = Math.Min(endingTimestamp, startingTimestamp + maxTimeToInclude);
            
            var evenlySpacedAccelData = filteredAccelData.GetEvenlySpacedData(1, startingTimestamp, endingTimestamp, true);
            var evenlySpacedQuatData = filteredQuaternionData.GetEvenlySpacedData(1, startingTimestamp, endingTimestamp);

            // Trimming both lists to the shorter count keeps the two streams index-aligned, which
            // DoStep1_Z relies on when it pairs each acceleration sample with its angles.
            var maxLength = Math.Min(evenlySpacedAccelData.Count, evenlySpacedQuatData.Count);
            if (evenlySpacedAccelData.Count > maxLength)
                evenlySpacedAccelData = evenlySpacedAccelData.Take(maxLength).ToList();
            if (evenlySpacedQuatData.Count > maxLength)
                evenlySpacedQuatData = evenlySpacedQuatData.Take(maxLength).ToList();
            
            EvenAccelData = evenlySpacedAccelData;
            EvenQuaternionData = evenlySpacedQuatData;
        }
        
        private void GetEvenlySpacedData(DateTime testStartDate)
        {
            TestStartDate = testStartDate;

            // Unlike the countdown overload, this one applies no 30-second cap and resamples both
            // streams from testStartDate instead of from the later of their first samples.
            var filteredAccelData = AccelData.Where(x => Extensions.Extensions.GetMsSince(x.OccurredOn, testStartDate) > 0).ToList();
            var evenlySpacedAccelData = filteredAccelData.GetEvenlySpacedData_OccurredOn(1, testStartDate, true);

            var filteredQuaternionData = QuaternionData.Where(x => Extensions.Extensions.GetMsSince(x.OccurredOn, testStartDate) > 0).ToList();
            var evenlySpacedQuatData = filteredQuaternionData.GetEvenlySpacedData_OccurredOn(1, testStartDate);
            
            var maxLength = Math.Min(evenlySpacedAccelData.Count, evenlySpacedQuatData.Count);
            if (evenlySpacedAccelData.Count > maxLength)
                evenlySpacedAccelData = evenlySpacedAccelData.Take(maxLength).ToList();
            if (evenlySpacedQuatData.Count > maxLength)
                evenlySpacedQuatData = evenlySpacedQuatData.Take(maxLength).ToList();
            
            EvenAccelData = evenlySpacedAccelData;
            EvenQuaternionData = evenlySpacedQuatData;
        }

        /// <summary>
        /// The order is required: X and Y reuse begin_point and the projections computed in Z, and
        /// Y also assembles outputs from the Z and X results.
        /// </summary>
        private void CalculateSitToStandScore()
        {
            DoStep1_Z();
            DoStep1_X();
            DoStep1_Y();
        }

        /// <summary>
        /// Invokes the action and stores any exception in Exceptions, so execution continues after
        /// a failure.
        /// </summary>
        private void TryRunStep(Action func)
        {
            try
            {
                func.Invoke();
            }
            catch (Exception e)
            {
                Exceptions.Add(e);
            }
        }

        /// <summary>
        /// Besides producing the Z-axis displacement, this step computes the angles, the
        /// gravity-free acceleration, all three projections and begin_point.
        /// </summary>
        private void DoStep1_Z()
        {
            LogTimeStamp();

            var evenlySpacedAccelData = EvenAccelData;
            var evenlySpacedQuatData = EvenQuaternionData;

            var RawDataX = new MatlabArray(evenlySpacedAccelData.Select(i => i.AccelerationX).ToList());
            var RawDataY = new MatlabArray(evenlySpacedAccelData.Select(i => i.AccelerationY).ToList());
            var RawDataZ = new MatlabArray(evenlySpacedAccelData.Select(i => i.AccelerationZ).ToList());

            var w = evenlySpacedQuatData.Select(i => i.QW).ToList();
            var x = evenlySpacedQuatData.Select(i => i.QX).ToList();
            var y = evenlySpacedQuatData.Select(i => i.QY).ToList();
            var z = evenlySpacedQuatData.Select(i => i.QZ).ToList();
            var fullAngleData = MathExtensions.GetTaitBryanAngles(w, x, y, z); //convert to Euler Angles 
            
            theta = new MatlabArray(fullAngleData.Select(angle => angle.theta));
            phi = new MatlabArray(fullAngleData.Select(angle => angle.phi));
            psi = new MatlabArray(fullAngleData.Select(angle => angle.psi));

            // Unwraps yaw in place. When consecutive samples jump by more than the threshold, 2π
            // is added or subtracted, and each comparison uses the already corrected previous
            // value. Example: a step from 3.1 to −3.1 gives a difference of 6.2, so the new sample
            // becomes −3.1 + 2π ≈ 3.18.
            for (var i = 2; i <= length(psi); i++)
            {
                if (psi.MVal(i) - psi.MVal(i - 1) > 4.71238898038469)
                {
                    psi.SetMVal(i, psi.MVal(i) - 2 * Math.PI);
                }
                else if (psi.MVal(i - 1) - psi.MVal(i) > 4.71238898038469)
                {
                    psi.SetMVal(i, psi.MVal(i) + 2 * Math.PI);
                }
            }

            // Subtracting the mean of the first ten samples makes heading relative to the start of
            // the window.
            var initialYaw = mean(psi.MRange(1, 10));
            psi = psi - initialYaw;

            var deadReckoningDeltaTs = dt; // 1/fs // the period of time samples are taken at ( 1/sample rate )
            // The coefficients give the gravity reading each axis would show for the current theta
            // and phi. Example: at theta = phi = 0 they are 0, 0 and −1, so a raw z reading of −1
            // g becomes (−1 − (−1)) × 9.81 = 0.
            var g = -1.0;

            var deadReckoningCoeff_sinTheta =
                new MatlabArray(fullAngleData.Select(i => -g * Math.Sin(i.theta)));
            var deadReckoningCoeff_cosThetaSinPhi =
                new MatlabArray(fullAngleData.Select(i => g * Math.Cos(i.theta) * Math.Sin(i.phi)));
            var deadReckoningCoeff_cosThetaCosPhi =
                new MatlabArray(fullAngleData.Select(i => g * Math.Cos(i.theta) * Math.Cos(i.phi)));

            // Multiplying by 9.81 converts the remaining acceleration from g to m/s².
            linearACCx = (RawDataX - deadReckoningCoeff_sinTheta) * 9.81;
            linearACCy = (RawDataY - deadReckoningCoeff_cosThetaSinPhi) * 9.81;
            linearACCz = (RawDataZ - deadReckoningCoeff_cosThetaCosPhi) * 9.81;
            
            LogTimeStamp();

            // Projects the device acceleration onto the vertical axis with theta and phi, then
            // negates the sum so the result points up.
            AccXonZ = -1 * linearACCx * sin(theta); // care matlab theta
            AccYonZ = linearACCy * sin(phi) * cos(theta); //care matlab theta
            AccZonZ = linearACCz * cos(phi) * cos(theta); //care matlab theta
            AccProjectiononz = -1 * (AccXonZ + AccYonZ + AccZonZ); //y-axis pointing upwards for IPHONE

            // The X and Y projections also use the yaw-corrected psi, so they are horizontal
            // components relative to the starting heading.
            AccXonX = linearACCx * cos(psi) * cos(theta);
            AccYonX = linearACCy * (-1 * cos(phi) * sin(psi) + cos(psi) * sin(phi) * sin(theta));
            AccZonX = linearACCz * (sin(phi) * sin(psi) + cos(psi) * cos(phi) * sin(theta));
            AccProjectiononX = -1 * (AccXonX + AccYonX + AccZonX);  //y-axis pointing upwards for IPHONE

            AccXonY = linearACCx * cos(theta) * sin(psi);
            AccYonY = linearACCy * (cos(phi) * cos(psi) + sin(psi) * sin(phi) * sin(theta));
            AccZonY = linearACCz * (-1 * sin(phi) * cos(psi) + sin(psi) * cos(phi) * sin(theta));
            AccProjectiononY = -1 * (AccXonY + AccYonY + AccZonY); //y-axis pointing upwards for IPHONE

            // begin_point becomes the first index from 2 whose total projected magnitude exceeds
            // 0.2 m/s². If no sample exceeds it, begin_point stays 0.
            var ax = sqrt(AccProjectiononX * AccProjectiononX + AccProjectiononY * AccProjectiononY + AccProjectiononz * AccProjectiononz);

            begin_point = 0;
            for (var i = 2; i <= length(ax); i++)
            {
                if (abs(ax.MVal(i)) > 0.2)
                {
                    begin_point = i;
                    break;
                }
            }

            // Copying keeps AccProjectiononz unchanged for later reads.
            Az = new MatlabArray(AccProjectiononz); // external values not just due to changes in angle phi where accel happens to be positive//
            vz = new MatlabArray();
            dz = new MatlabArray();

            // Detrends from onset onward, shifts the series so the onset value is zero, and zeroes
            // everything up to onset, so integration starts from rest.
            Az.SetMRange(begin_point, -1, detrend(Az.MRange(begin_point, -1), accelDetrendDegree));
            Az = Az - Az.MVal(begin_point);
            Az.SetMRange(1, begin_point, 0);

            // Trapezoid rule. Example: accelerations 0 then 0.4 add (0 + 0.4) × 0.001 / 2 = 0.0002
            // m/s to velocity.
            for (var i = begin_point + 1; i <= length(Az); i++)
            {
                vz.SetMVal(i, vz.MVal(i-1) + (Az.MVal(i-1) + Az.MVal(i)) * deadReckoningDeltaTs / 2);
            }
            
            // The same detrend, re-zero and clear sequence is applied to velocity with a higher
            // degree before it is integrated into displacement.
            vz.SetMRange(begin_point, -1, detrend(vz.MRange(begin_point, -1), velocityDetrendDegree));
            vz = vz - vz.MVal(begin_point);
            vz.SetMRange(1, begin_point, 0);

            for (var i = begin_point + 1; i <= length(vz); i++)
            {
                dz.SetMVal(i, dz.MVal(i - 1) + (vz.MVal(i - 1) + vz.MVal(i)) * deadReckoningDeltaTs / 2);
            }
            
            // Displacement gets the highest-degree detrend and the same re-zeroing, so it starts
            // at zero at onset.
            dz.SetMRange(begin_point, -1, detrend(dz.MRange(begin_point, -1), displacementDetrendDegree));
            dz = dz - dz.MVal(begin_point);
            dz.SetMRange(1, begin_point, 0);

            Dz = new MatlabArray(dz);

            LogTimeStamp();
        }
        
        /// <summary>
        /// Runs the same chain as the Z step on the X projection, using begin_point and
        /// AccProjectiononX from DoStep1_Z.
        /// </summary>
        private void DoStep1_X()
        {
             Ax = new MatlabArray(AccProjectiononX); // external values not just due to changes in angle phi where accel happens to be positive//
             vx = new MatlabArray();
             dx = new MatlabArray();

             Ax.SetMRange(begin_point, -1, detrend(Ax.MRange(begin_point, -1), accelDetrendDegree));
             Ax = Ax - Ax.MVal(begin_point);
             Ax.SetMRange(1, begin_point, 0);

             for (var i = begin_point + 1; i <= length(Ax); i++)
             {
                 vx.SetMVal(i, vx.MVal(i-1) + (Ax.MVal(i-1) + Ax.MVal(i)) * dt / 2);
             }

             vx.SetMRange(begin_point, -1, detrend(vx.MRange(begin_point, -1), velocityDetrendDegree));
             vx = vx - vx.MVal(begin_point);
             vx.SetMRange(1, begin_point, 0);

             for (var i = begin_point + 1; i <= length(vx); i++)
             {
                 dx.SetMVal(i, dx.MVal(i - 1) + (vx.MVal(i - 1) + vx.MVal(i)) * dt / 2);
             }

             dx.SetMRange(begin_point, -1, detrend(dx.MRange(begin_point, -1), displacementDetrendDegree));
             dx = dx - dx.MVal(begin_point);
             dx.SetMRange(1, begin_point, 0);

             Dx = new MatlabArray(dx);
        
            LogTimeStamp();
        }

        /// <summary>
        /// Runs the Y chain, then combines the results of all three steps into the output series.
        /// </summary>
        private void DoStep1_Y()
        {
            Ay = new MatlabArray(AccProjectiononY); // external values not just due to changes in angle phi where accel happens to be positive//
            vy = new MatlabArray();
            dy = new MatlabArray();

            Ay.SetMRange(begin_point, -1, detrend(Ay.MRange(begin_point, -1), accelDetrendDegree));
            Ay = Ay - Ay.MVal(begin_point);
            Ay.SetMRange(1, begin_point, 0);

            for (var i = begin_point + 1; i <= length(Ay); i++)
            {
                vy.SetMVal(i, vy.MVal(i-1) + (Ay.MVal(i-1) + Ay.MVal(i)) * dt / 2);
            }
            
            vy.SetMRange(begin_point, -1, detrend(vy.MRange(begin_point, -1), velocityDetrendDegree));
            vy = vy - vy.MVal(begin_point);
            vy.SetMRange(1, begin_point, 0);

            for (var i = begin_point + 1; i <= length(vy); i++)
            {
                dy.SetMVal(i, dy.MVal(i - 1) + (vy.MVal(i - 1) + vy.MVal(i)) * dt / 2);
            }

            dy.SetMRange(begin_point, -1, detrend(dy.MRange(begin_point, -1), displacementDetrendDegree));
            dy = dy - dy.MVal(begin_point);
            dy.SetMRange(1, begin_point, 0);

            Dy = new MatlabArray(dy);
            
            LogTimeStamp();
               
            // ToLower makes the check case-insensitive, and a null OsType throws
            // NullReferenceException. On iOS, Right comes from device X and Back from negated Y;
            // otherwise Right comes from Y and Back from negated X. Up is Z in both cases.
            if (OsType.ToLower() == "ios")
            {
                // DispX and DispY use a different pairing from DispD*.
                DispX = -1 * Dy;
                DispY = new MatlabArray(Dx);
                
                DispDX = 1 * Dx;
                DispDY = 1 * Dz;
                DispDZ = -1 * Dy; 
            }
            else
            {
                DispX = new MatlabArray(Dx);
                DispY = new MatlabArray(Dy);
                
                DispDX = 1 * Dy;
                DispDY = 1 * Dz;
                DispDZ = -1 * Dx;
            }

            DispZ = new MatlabArray(Dz);

            // Velocity follows the same axis mapping as displacement, so each Right/Up/Back triple
            // stays consistent.
            if (OsType.ToLower() == "ios")
            {
                DispVX = 1 * vx;
                DispVY = 1 * vz;
                DispVZ = -1 * vy;
            }
            else
            {
                DispVX = 1 * vy;
                DispVY = 1 * vz;
                DispVZ = -1 * vx;
            }

            if (OsType.ToLower() == "ios")
            {
                DispAX = 1 * Ax;
                DispAY = 1 * Az;
                DispAZ = -1 * Ay;
            }
            else
            {
                DispAX = 1 * Ay;
                DispAY = 1 * Az;
                DispAZ = -1 * Ax;
            }
            
            LogTimeStamp();
        }

        /// <summary>
        /// Pairs each row index from Select with the indexer of every output and angle series, so
        /// all of them must be at least as long as DispDX. Before GetSitToStandScore completes,
        /// DispDX is null and Select throws ArgumentNullException.
        /// </summary>
        public IEnumerable<object> ExportTestXyzData()
        {
            var xyzData = DispDX.Select((x, i) => new
            {
                Index = i,
                DispDX = DispDX[i],
                DispDY = DispDY[i],
                DispDZ = DispDZ[i],
                DispVX = DispVX[i],
                DispVY = DispVY[i],
                DispVZ = DispVZ[i],
                DispAX = DispAX[i],
                DispAY = DispAY[i],
                DispAZ = DispAZ[i],
                Phi = phi[i],
                Psi = psi[i],
                Theta = theta[i],
            }).ToList();
            return xyzData;
        }
        
        /// <summary>
        /// CallerLineNumber fills lineNumber with the line of each call site.
        /// </summary>
        private void LogTimeStamp([System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
        }
    }
}

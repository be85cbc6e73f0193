/*
 * Turns raw accelerometer, gyroscope and quaternion samples from one recorded test into a set of
 * consistency scores and chart data. The constructor only stores the inputs. GetCobaltScore must
 * run first: it resamples the streams to a common length, then runs DoCobaltCalculation, which
 * writes every intermediate and score into instance fields. That calculation cleans the
 * orientation angle psi and scans it for turning points and sign changes, which drive drift
 * correction of the integrated velocity and displacement and split the motion into cycles, each
 * with a fitted circle. GetAllGraphs, GetPublicGraphs, GetScoreBreakdown and ExportTestXyzData
 * only read those fields afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.WebViews;
using static Ixvabex.Common.Libraries.Extensions.Extensions;
using static Ixvabex.Common.Libraries.Extensions.MathExtensions;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    /// <summary>
    /// Every result lives in instance fields rather than in return values, so one instance serves
    /// one recording. The graph properties and exports read whatever the last GetCobaltScore call
    /// left behind, and the fields stay null or zero when it computed nothing.
    /// </summary>
    public class CobaltCalculation2 : MatlabAbstractions
    {
        public List<string> TEMP_ExportData;
        public IEnumerable<object> TEMP_ExportData2;
        public IEnumerable<object> TEMP_ExportData3;

        /// <summary>
        /// Marker row the length of the resampled accelerometer data, set to 1 at each beep's
        /// sample index. c13 multiplies it by max(psi), so each beep shows as a spike at the height
        /// of the largest angle.
        /// </summary>
        private MatlabIndexArray beepTimes;
        /// <summary>
        /// Acceleration with the gravity component, worked out from theta and phi, removed and then
        /// scaled by -9.81. It is built in DoCobaltCalculation and graphed by quatMotion.
        /// </summary>
        private MatlabArray linearACCx;
        private MatlabArray linearACCy;
        private MatlabArray linearACCz;
        /// <summary>
        /// Tait-Bryan angles, one per resampled quaternion sample. psi is then shifted, unwrapped
        /// and despiked in place, and all later peak finding works on that cleaned psi.
        /// </summary>
        private MatlabArray phi;
        private MatlabArray psi;
        private MatlabArray theta;
        private MatlabArray psi_max_peaks;
        private MatlabArray psi_min_peaks;
        private MatlabArray psi_fix;

        /// <summary>
        /// Ax and Ay start as the forward and lateral projections of linear acceleration and are
        /// then altered by ramp corrections between psi markers. Az is the detrended vertical
        /// projection. Velocities vx, vy, vz and displacements dx, dy, dz come from integrating
        /// them.
        /// </summary>
        private MatlabArray Ax;
        private MatlabArray Ay;
        private MatlabArray Az;
        private MatlabArray vx;
        private MatlabArray vy;
        private MatlabArray vz;
        private MatlabArray dx;
        private MatlabArray dy;
        private MatlabArray dz;

        /// <summary>
        /// Axis-remapped copies, filled only by ExportTestXyzData; the mapping depends on OsType.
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
        /// Per-cycle entries. x_circle to z_circle hold each cycle's samples moved onto its fitted
        /// circle. x_diff to z_diff hold how far a cycle's samples sit from the previous cycle's
        /// circle, stored at the earlier cycle's index.
        /// </summary>
        private MatlabMatrix x_circle;
        private MatlabMatrix y_circle;
        private MatlabMatrix z_circle;
        private MatlabMatrix x_diff;
        private MatlabMatrix y_diff;
        private MatlabMatrix z_diff;
        /// <summary>
        /// Centre of the circle fitted through each cycle's midpoint and its left and right turning
        /// points.
        /// </summary>
        private MatlabArray x_center;
        private MatlabArray y_center;
        private MatlabArray z_center;

        /// <summary>
        /// Displacement at the two turning points inside each cycle. Which of them counts as left
        /// is chosen by the sign of psi at the earlier one.
        /// </summary>
        private MatlabArray x_right;
        private MatlabArray y_right;
        private MatlabArray z_right;
        private MatlabArray x_left;
        private MatlabArray y_left;
        private MatlabArray z_left;

        /// <summary>
        /// Per-cycle arrays of signed angles, in radians, between the centre-to-midpoint radius and
        /// each centre-to-sample vector. The horizontal variant sets the z components to zero
        /// first.
        /// </summary>
        private MatlabMatrix instant_angle;
        private MatlabMatrix instant_horizontal_angle;

        /// <summary>
        /// length_diff holds per-sample distances between a cycle and the previous cycle's circle.
        /// length_diff_score holds the matching per-sample penalty, capped at 100.
        /// </summary>
        private MatlabMatrix length_diff;
        private MatlabMatrix length_percent_diff;
        private MatlabMatrix length_diff_score;

        /// <summary>
        /// Mean of length_diff_score for each consecutive pair of cycles; 100 minus its mean gives
        /// disp_consecutive_diff_score.
        /// </summary>
        private MatlabArray consecutive_data_score;

        /// <summary>
        /// Centre-movement penalties of two kinds: between consecutive cycles, judged against the
        /// earlier cycle's radius, and from the mean centre, judged against the mean radius.
        /// </summary>
        private MatlabArray center_consecutive_diff;
        private MatlabArray center_consecutive_percent_diff;
        private MatlabArray center_diff_from_mean;

        private MatlabArray center_diff;
        private MatlabArray center_percent_diff;
        
        private MatlabArray left_diff;
        private MatlabArray right_diff;
        
        private MatlabArray period_skip_first;
        private MatlabArray angle_percent_diff;
        private MatlabArray curve_percent_diff;

        /// <summary>
        /// displacement_score is the average of disp_consecutive_diff_score and
        /// displacement_consistency, and both of those are 100 minus a mean penalty.
        /// </summary>
        private double disp_consecutive_diff_score;
        private double displacement_consistency;
        private double displacement_score;
        
        /// <summary>
        /// Each consistency group below follows one pattern: a percent penalty array, a score array
        /// of 100 minus that penalty with negatives clamped to 0, and the mean of the score array
        /// as one value.
        /// </summary>
        private MatlabArray consecutive_radius_diff_percent;
        private MatlabArray consecutive_radius_diff_score;
        private double consecutive_radius_consistency;
        private MatlabArray radius_diff_from_mean_percent;
        private MatlabArray radius_diff_from_mean_score;
        private double radius_length_consistency;

        private MatlabArray consecutive_center_diff_score;
        private double consecutive_center_consistency;
        private MatlabArray center_diff_from_mean_score;
        private double center_position_consitency;
        private double center_consistency;

        private MatlabArray consecutive_angle_left_percent_diff;
        private MatlabArray consecutive_angle_left_diff_score;
        private double consecutive_angle_left_consistency;
        private MatlabArray percent_angle_left_change_from_mean;
        private MatlabArray percent_angle_left_change_from_mean_score;
        private double left_angle_consistency;

        private MatlabArray consecutive_angle_range_percent_diff;
        private MatlabArray consecutive_angle_range_diff_score;
        private double consecutive_angle_range_consistency;
        private MatlabArray angle_range_percent_diff_from_mean;
        private MatlabArray angle_range_diff_from_mean_score;
        private double angle_range_consistency;

        /// <summary>
        /// Mean of four angle consistency values: the consecutive and from-mean checks of the
        /// largest signed angle per cycle, and the same two checks of the angular span per cycle.
        /// </summary>
        private double deviation_angle_consistency_score;

        /// <summary>
        /// Rep-time checks work on each cycle's duration, which is its sample count times the
        /// integration step.
        /// </summary>
        private MatlabArray consecutive_rep_time_percent_diff;
        private MatlabArray consecutive_rep_time_diff_score;
        private double consecutive_rep_time_consistency;
        private MatlabArray rep_time_percent_diff_from_mean;
        private MatlabArray rep_time_percent_diff_score;
        private double rep_time_score;
        private double rep_time_consistency_score;

        /// <summary>
        /// VMS_score1 is a plain mean of the four main scores. VMS holds them as a row, VMS_sort is
        /// their sorted copy, and VMS_score2 is a weighted mean of that sorted row.
        /// </summary>
        private double VMS_score1;
        private MatlabArray VMS; //row
        private MatlabArray VMS_sort; //row
        private double VMS_score2;

        private MatlabArray results; //row

        #region New Data Model

        #region Web Data

        /// <summary>
        /// Each TryAdd receives a lambda rather than a built list, so a graph group is only built
        /// when TryAdd evaluates it, and each property builds a new list on every read. The groups
        /// are flattened in the order they were added, and the named scores come from
        /// GetScoreBreakdown.
        /// </summary>
        public WebGraphCollection GetAllGraphs()
        {
            List<List<WebScatterGraphDisplay>> graphs = new List<List<WebScatterGraphDisplay>>();
            graphs.TryAdd(() => rawMotion);
            graphs.TryAdd(() => quatMotion);
            graphs.TryAdd(() => s2);
            graphs.TryAdd(() => s21);
            graphs.TryAdd(() => c1);
            graphs.TryAdd(() => c2);
            graphs.TryAdd(() => c3);
            graphs.TryAdd(() => c4);
            graphs.TryAdd(() => c12);
            graphs.TryAdd(() => c13);

            return new WebGraphCollection()
            {
                NamedScores = getNamedScores(),
                ScatterGraphs = graphs.SelectMany(x => x).ToList()
            };
        }

        /// <summary>
        /// Same shape as GetAllGraphs, but with only the top-down displacement view and the
        /// angle-with-beeps chart.
        /// </summary>
        public WebGraphCollection GetPublicGraphs()
        {
            List<List<WebScatterGraphDisplay>> graphs = new List<List<WebScatterGraphDisplay>>();
            graphs.TryAdd(() => c12);
            graphs.TryAdd(() => c13);

            return new WebGraphCollection()
            {
                NamedScores = getNamedScores(),
                ScatterGraphs = graphs.SelectMany(x => x).ToList()
            };
        }

        /// <summary>
        /// Copies five computed scores into the display object. If GetCobaltScore computed nothing,
        /// the double fields still hold their default 0. The version string is a literal.
        /// </summary>
        public CobaltArmsExtendedTestDisplayData GetScoreBreakdown()
        {
            return new CobaltArmsExtendedTestDisplayData()
            {
                DisplacementScore = displacement_score,
                CenterConsistencyScore = center_consistency,
                DeviationAngleConsistencyScore = deviation_angle_consistency_score,
                RepTimeConsistencyScore = rep_time_consistency_score,
                VmsAverageScore = VMS_score2,
                AlgorithmVersion = "1",
            };
        }

        /// <summary>
        /// Builds the named score list from the same breakdown object, so the graphs and the
        /// breakdown report identical numbers.
        /// </summary>
        private List<NamedScore> getNamedScores()
        {
            CobaltArmsExtendedTestDisplayData data = GetScoreBreakdown();
            return WebGraphBuilder.MapToNamedScores(data);
        }

        /// <summary>
        /// Plots the streams as they were given to the constructor, before the start-time filter
        /// and resampling. Each sensor timestamp is cast to double as the x value.
        /// </summary>
        private List<WebScatterGraphDisplay> rawMotion => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Title = "Raw Accel",
                Series = new List<WebScatterGraphSeries>()
                {
                    WebGraphBuilder.BuildWebLineGraph("x",
                        AccelData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        AccelData.Select(x => x.AccelerationX).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("y",
                        AccelData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        AccelData.Select(x => x.AccelerationY).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("z",
                        AccelData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        AccelData.Select(x => x.AccelerationZ).ToList())
                }
            },
            new WebScatterGraphDisplay()
            {
                Title = "Raw Gyro",
                Series = new List<WebScatterGraphSeries>()
                {
                    WebGraphBuilder.BuildWebLineGraph("rx",
                        GyroData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        GyroData.Select(x => x.RotationX).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("ry",
                        GyroData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        GyroData.Select(x => x.RotationY).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("rz",
                        GyroData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        GyroData.Select(x => x.RotationZ).ToList())
                }
            },
            new WebScatterGraphDisplay()
            {
                Title = "Raw Quaternion",
                Series = new List<WebScatterGraphSeries>()
                {
                    WebGraphBuilder.BuildWebLineGraph("qw",
                        QuaternionData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        QuaternionData.Select(x => x.QW).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("qx",
                        QuaternionData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        QuaternionData.Select(x => x.QX).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("qy",
                        QuaternionData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        QuaternionData.Select(x => x.QY).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("qz",
                        QuaternionData.Select(x => (double)x.SensorTimestampMs).ToList(),
                        QuaternionData.Select(x => x.QZ).ToList())
                }
            }
        };

        /// <summary>
        /// Reads the angles and gravity-free acceleration computed in DoCobaltCalculation, so psi
        /// here is the shifted, unwrapped and despiked version.
        /// </summary>
        private List<WebScatterGraphDisplay> quatMotion => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Title = "Tait Bryan Angles",
                Series = new List<WebScatterGraphSeries>()
                {
                    WebGraphBuilder.BuildWebLineGraph("psi", psi.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("phi", phi.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("theta", theta.ToList()),
                }
            },
            new WebScatterGraphDisplay()
            {
                Title = "Acceleration No Gravity",
                Series = new List<WebScatterGraphSeries>()
                {
                    WebGraphBuilder.BuildWebLineGraph("x (no G)", linearACCx.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("y (no G)", linearACCy.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("z (no G)", linearACCz.ToList()),
                }
            }
        };

        /// <summary>
        /// Shows displacements after all drift corrections. Each axis starts being integrated at a
        /// different sample: dx at the first peaks21 entry, dy at the first peaks2 entry and dz at
        /// tp.
        /// </summary>
        private List<WebScatterGraphDisplay> s2 => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Title = "Displacement XYZ",
                Series = new List<WebScatterGraphSeries>()
                {
                    WebGraphBuilder.BuildWebLineGraph("Displacement X", dx.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("Displacement Y", dy.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("Displacement Z", dz.ToList()),
                }
            }
        };

        private List<WebScatterGraphDisplay> s21 => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Title = "Velocity XYZ",
                Series = new List<WebScatterGraphSeries>()
                {
                    WebGraphBuilder.BuildWebLineGraph("Velocity X", vx.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("Velocity Y", vy.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("Velocity Z", vz.ToList()),
                }
            }
        };

        /// <summary>
        /// Multiplying by 180/pi converts the per-cycle radian angles to degrees.
        /// </summary>
        private List<WebScatterGraphDisplay> c1 => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Title = "Actual deviation angles in each cycle",
                Series = WebGraphBuilder.BuildWebLineGraphList("Cycle", instant_angle * (180/pi)).ToList(),
                YLabel = "degrees"
            }
        };

        /// <summary>
        /// Same degree conversion, applied to the angles measured with z zeroed, so only the
        /// horizontal plane counts.
        /// </summary>
        private List<WebScatterGraphDisplay> c2 => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Title = "Deviation angles on horizontal plane in each cycle",
                Series = WebGraphBuilder.BuildWebLineGraphList("Cycle", instant_horizontal_angle * (180/pi)).ToList(),
                YLabel = "degrees"
            }
        };

        /// <summary>
        /// Plots length_diff, whose entry k compares cycle k+1 with the circle of cycle k.
        /// </summary>
        private List<WebScatterGraphDisplay> c3 => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Title = "Difference between current position and previous core",
                Series = WebGraphBuilder.BuildWebLineGraphList("Cycle", length_diff).ToList(),
                YLabel = "m"
            }
        };

        private List<WebScatterGraphDisplay> c4 => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Title = "Percentage difference between current position and previous core",
                Series = WebGraphBuilder.BuildWebLineGraphList("Cycle", length_percent_diff).ToList(),
                YLabel = "percent"
            }
        };

        /// <summary>
        /// Uses dx as the x values and dy as the y values. The centre and each endpoint add one
        /// point per cycle, built from the same x/y pair as the displacement trace.
        /// </summary>
        private List<WebScatterGraphDisplay> c12 => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Name = "CobaltTopDownView",
                Title = "2D Top Down View Of Displacement",
                Series = new List<WebScatterGraphSeries>()
                {
                    WebGraphBuilder.BuildWebLineGraph("Displacement",dx.ToList(),dy.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("Center Point",x_center.ToList(),y_center.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("Left Endpoint",x_left.ToList(),y_left.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("Right Endpoint",x_right.ToList(),y_right.ToList())
                },
                XLabel = "Lateral Displacement (m)",
                YLabel = "Front/Back Displacement (m)"
            }
        };

        /// <summary>
        /// beepTimes is 1 at beep samples and 0 elsewhere, so multiplying by max(psi) draws each
        /// beep as a spike reaching the largest angle.
        /// </summary>
        private List<WebScatterGraphDisplay> c13 => new List<WebScatterGraphDisplay>()
        {
            new WebScatterGraphDisplay()
            {
                Name = "PsiAngleWithBeeps",
                Title = "Angular Motion With Metronome Beeps",
                Series = new List<WebScatterGraphSeries>()
                {
                    WebGraphBuilder.BuildWebLineGraph("Angle",psi.ToList()),
                    WebGraphBuilder.BuildWebLineGraph("Metronome Beeps",(beepTimes*max(psi)).ToList())
                }
            }
        };

        private List<WebScatterGraphDisplay3d> t1
        {
            get
            {
                WebScatterGraphDisplay3d s = new WebScatterGraphDisplay3d()
                {
                    Title = "Displacement XYZ 3D",
                    Series = new List<WebScatterGraphSeries>()
                            {
                                WebGraphBuilder.BuildWebLineGraph3d("Actual Displacement",dx.ToList(),dy.ToList(),dz.ToList())
                            }
                            .AppendRange(WebGraphBuilder.BuildWebLineGraph3d("Ideal Circle",x_circle, y_circle, z_circle))
                            .AppendRange(WebGraphBuilder.BuildManyWebLineGraph3d("Center Point", x_center, y_center, z_center))
                            .AppendRange(WebGraphBuilder.BuildManyWebLineGraph3d("Left Endpoint", x_left, y_left, z_left))
                            .AppendRange(WebGraphBuilder.BuildManyWebLineGraph3d("Right Endpoint", x_right, y_right, z_right)).ToList(),
                    XLabel = "Displacement X (m)",
                    YLabel = "Displacement Y (m)",
                    ZLabel = "Displacement Z (m)"
                };

                return new List<WebScatterGraphDisplay3d>
                {
                    s
                };
            }
        }

        #endregion

        #region Version 1

        /// <summary>
        /// Raw input streams as given. The Even lists are the resampled, trimmed copies made by
        /// GetEvenlySpacedData, and they are what the calculation reads.
        /// </summary>
        private List<MotionData> AccelData { get; set; }
        private List<MotionData> GyroData { get; set; }
        private List<QuaternionData> QuaternionData { get; set; }
        private List<MotionData> EvenAccelData { get; set; }
        private List<MotionData> EvenGyroData { get; set; }
        private List<QuaternionData> EvenQuaternionData { get; set; }
        /// <summary>
        /// Wall-clock beep times, later converted to sample indices against the earliest stream's
        /// OccurredOn.
        /// </summary>
        private List<DateTime> BeepTimeStamps { get; set; }

        public double? TestStartTimestamp { get; set; }
        public DateTime? TestStartDate { get; set; }
        private string OsType { get; set; }

        /// <summary>
        /// Only stores references to the caller's lists; nothing is validated or computed until
        /// GetCobaltScore runs.
        /// </summary>
        public CobaltCalculation2(List<MotionData> accelDataInGs,List<MotionData> gyroData,List<QuaternionData> quaternionData,double? testStartTimestamp,DateTime? testStartDate,List<DateTime> beepTimeStamps, string osType)
        {
            TestStartTimestamp = testStartTimestamp;
            TestStartDate = testStartDate;
            AccelData = accelDataInGs;
            GyroData = gyroData;
            QuaternionData = quaternionData;
            BeepTimeStamps = beepTimeStamps;
            OsType = osType;
        }

        /// <summary>
        /// Both the accelerometer and quaternion streams need more than 2000 raw samples, counted
        /// before the start-time filter. Otherwise nothing runs and every result field keeps its
        /// default. The gyro count is not checked.
        /// </summary>
        public void GetCobaltScore()
        {
            if(AccelData.Count > 2000 && QuaternionData.Count > 2000)
            {
                GetEvenlySpacedData();
                DoCobaltCalculation();
            }
        }

        /// <summary>
        /// Drops samples at or before the test start and resamples each stream. It then places beep
        /// markers relative to the earliest stream start, and finally trims the three streams to a
        /// shared length so later element-wise maths lines up sample for sample.
        /// </summary>
        private void GetEvenlySpacedData()
        {
            DateTime minDateTime;
            // A missing TestStartTimestamp becomes 0, so the filter below keeps every sample with
            // a positive timestamp.
            double minTimeMs, testStart = TestStartTimestamp.GetValueOrDefault();

            // Remove events that occurred before test start time

            var AD = AccelData.Where(x => x.SensorTimestampMs > testStart).ToList();
            var GD = GyroData.Where(x => x.SensorTimestampMs > testStart).ToList();
            var QD = QuaternionData.Where(x => x.SensorTimestampMs > testStart).ToList();

            // GapInsert all the data streams

            var adEvenData = MathExtensions.GetEvenlySpacedData(AD, 1, AD.First().SensorTimestampMs, AD.Last().SensorTimestampMs);
            var gdEvenData = MathExtensions.GetEvenlySpacedData(GD, 1, GD.First().SensorTimestampMs, GD.Last().SensorTimestampMs, false);
            var qdEvenData = MathExtensions.GetEvenlySpacedData(QD, 1, QD.First().SensorTimestampMs, QD.Last().SensorTimestampMs);

            // Find the earliest start timestamp of the data streams

            var adTs = GyroData.First().SensorTimestampMs;
            var gdTs = AccelData.First().SensorTimestampMs;
            var qdTs = QuaternionData.First().SensorTimestampMs;

            if(adTs < gdTs && adTs < qdTs)
            {
                // GD starts first

                minTimeMs = adTs;
                minDateTime = GyroData.First().OccurredOn;
            }else if(gdTs < qdTs)
            {
                // AD starts first

                minTimeMs = gdTs;
                minDateTime = AccelData.First().OccurredOn;
            }
            else
            {
                // QD starts first

                minTimeMs = qdTs;
                minDateTime = QuaternionData.First().OccurredOn;
            }

            // Calculate Beep Times

            if(BeepTimeStamps != null)
            {
                // The index is the beep's millisecond offset from the earliest stream's
                // OccurredOn, moved onto the sensor clock by adding minTimeMs, made relative to
                // testStart, and clamped to at least 1. Example: a beep 250 ms after minDateTime,
                // with minTimeMs 1000 and testStart 1100, lands at 150; a beep before testStart
                // lands at 1. Convert.ToInt32 rounds to the nearest integer, with halves going to
                // even.
                var deltaList = new MatlabIndexArray(BeepTimeStamps.Select(x => Math.Max(1,Convert.ToInt32((x - minDateTime).TotalMilliseconds + minTimeMs - testStart))));
                // The marker row is sized to the accelerometer stream before trimming.
                beepTimes = zeros_index(1, adEvenData.Count);
                beepTimes.SetMVals(deltaList, 1);
            }

            // Cut all the rows to the same length

            var commonRow = Math.Min(Math.Min(adEvenData.Count, qdEvenData.Count), gdEvenData.Count);

            if (adEvenData.Count > commonRow) adEvenData = adEvenData.Take(commonRow).ToList();
            if (gdEvenData.Count > commonRow) gdEvenData = gdEvenData.Take(commonRow).ToList();
            if (qdEvenData.Count > commonRow) qdEvenData = qdEvenData.Take(commonRow).ToList();

            // Store Data

            EvenAccelData = adEvenData;
            EvenGyroData = gdEvenData;
            EvenQuaternionData = qdEvenData;
        }

        /// <summary>
        /// Runs on the trimmed Even lists and fills every result field in one pass. The stages are
        /// angle cleanup, psi markers, gravity removal, drift-corrected integration per axis, one
        /// circle fit per cycle, and the consistency scores. The order matters because each stage
        /// reads arrays the previous one produced. The lateral and forward corrections depend on
        /// peaks2 and peaks21, and the cycle loop indexes dx, dy and dz with initial_locations and
        /// extra_peaks.
        /// </summary>
        private void DoCobaltCalculation()
        {
            // Local Variables

            List<MotionData> motionData_accel = EvenAccelData;
            List<QuaternionData> motionData_quat = EvenQuaternionData;

            // Step used by every trapezoidal integration below; the factors of 1000 further down
            // are the same as dividing by T.
            double T = 0.001;

            // Get Data from New Objects

            var accel_x = new MatlabArray(motionData_accel.Select(i=>i.AccelerationX).ToList());
            var accel_y = new MatlabArray(motionData_accel.Select(i=>i.AccelerationY).ToList());
            var accel_z = new MatlabArray(motionData_accel.Select(i=>i.AccelerationZ).ToList());

            var quat_w = motionData_quat.Select(i => i.QW).ToList();
            var quat_x = motionData_quat.Select(i => i.QX).ToList();
            var quat_y = motionData_quat.Select(i => i.QY).ToList();
            var quat_z = motionData_quat.Select(i => i.QZ).ToList();

            var acceleration_x = new MatlabArray(accel_x);
            var acceleration_y = new MatlabArray(accel_y);
            var acceleration_z = new MatlabArray(accel_z);

            // ===== MAIN CODE ============

            // Calculate Tait Bryan Angles

            var taitBryanAngles = GetTaitBryanAngles(quat_w, quat_x, quat_y, quat_z);
            // Each angle array has one entry per resampled quaternion sample, which matches the
            // accelerometer arrays after trimming.
            theta = new MatlabArray(taitBryanAngles.Select(x => x.theta));
            phi = new MatlabArray(taitBryanAngles.Select(x => x.phi));
            psi = new MatlabArray(taitBryanAngles.Select(x => x.psi));

            // Re-zeroes psi on the mean of its first five samples. The start-of-motion search and
            // the π/15 thresholds, which measure from zero and from psi(1), then see a trace that
            // starts near 0.
            psi = psi - mean(psi.MRange(1, 5));

            // Unwrap: when a step between neighbours exceeds π, the current sample is moved by 2π
            // toward the previous one. Because the previous sample has already been corrected, the
            // shift carries through the rest of a wrapped run. Example: previous 3.1 and current
            // -3.1 is a drop of 6.2, so the current becomes -3.1 + 2π ≈ 3.18.
            for (int i = 2; i <= length<double>(psi); i++)
            {
                if ((psi.MVal(i) - psi.MVal(i - 1)) > Math.PI)
                {
                    psi.SetMVal(i, psi.MVal(i) - 2 * Math.PI);
                }else{
                    if ((psi.MVal(i - 1) - psi.MVal(i)) > Math.PI)
                    {
                        psi.SetMVal(i, psi.MVal(i) + 2 * Math.PI);
                    }
                }
            }

            // Despike: a sample that differs by more than 0.1 from the median of its 11-sample
            // window (i-5 to i+5) is replaced by the mean of the samples five before and five
            // after. Edits happen in place, so later windows see replaced values. The first and
            // last ten samples are never changed.
            for (int i = 11; i <= (length<double>(psi) - 10); i++)
            {
                if (abs(psi.MVal(i) - median(psi.MRange(i - 5, i + 5))) > 0.1)
                {
                    psi.SetMVal(i, (psi.MVal(i - 5) + psi.MVal(i + 5)) / 2);
                }
            }

            // Marker codes per psi sample: 1 is a window extreme that was not accepted, 2 an
            // accepted turning point, 3 the first sign change after an accepted turning point, and
            // 4 the detected start of motion. A later write overwrites an earlier code at the same
            // sample.
            var rem_peaks = zeros_index(1, length<double>(psi));

            // Half-width, in samples, of the window a psi value must dominate to count as an
            // extreme.
            const int MP_dist = 300;

            // These flags make accepted turning points alternate: after an accepted maximum only a
            // minimum can be accepted next, and the reverse. Both start true, so the first
            // accepted extreme may be either kind.
            bool next_pos = true;
            bool next_neg = true;
            // Scans from sample 100 to 50 samples before the end, with three window shapes. Near
            // the start the window runs from 1 to i+300, in the middle from i-300 to i+300, and
            // near the end from i-300 to the tail (passed as -1). A sample is tested as a minimum
            // only when it is not the window maximum.
            for (int i = 100; i <= (length<double>(psi) - 50); i++)
            {
                if (i <= MP_dist)
                {
                    // Equality with the window maximum is exact, so on a flat top every tied
                    // sample is marked.
                    if (psi.MVal(i) == max(psi.MRange(1, i + MP_dist)))
                    {
                        // A maximum is accepted only if it lies more than π/15 (about 0.209 rad)
                        // above psi(1) and a maximum is due. Example: with psi(1) = 0, a peak of
                        // 0.3 gets code 2, while a peak of 0.15 or a second maximum in a row gets
                        // code 1.
                        if ((psi.MVal(i) - psi.MVal(1)) > pi / 15 && next_pos)
                        {
                            rem_peaks.SetMVal(i, 2);
                            next_pos = false;
                            next_neg = true;
                        }else{
                            rem_peaks.SetMVal(i, 1);
                        }
                    }else{
                        // The minimum test mirrors the maximum test: a minimum must lie more than
                        // π/15 below psi(1), and a minimum must be due.
                        if (psi.MVal(i) == min(psi.MRange(1, i + MP_dist)))
                        {
                            if ((psi.MVal(i) - psi.MVal(1)) < -1 * pi / 15 && next_neg)
                            {
                                rem_peaks.SetMVal(i, 2);
                                next_pos = true;
                                next_neg = false;
                            }else{
                                rem_peaks.SetMVal(i, 1);
                            }
                        }
                    }
                }else{
                    if (i <= (length<double>(psi) - MP_dist))
                    {
                        if (psi.MVal(i) == max(psi.MRange(i - MP_dist, i + MP_dist)))
                        {
                            if ((psi.MVal(i) - psi.MVal(1)) > pi / 15 && next_pos)
                            {
                                rem_peaks.SetMVal(i, 2);
                                next_pos = false;
                                next_neg = true;
                            }else{
                                rem_peaks.SetMVal(i, 1);
                            }
                        }else
                        {
                            if (psi.MVal(i) == min(psi.MRange(i - MP_dist, i + MP_dist)))
                            {
                                if ((psi.MVal(i) - psi.MVal(1)) < -1 * pi / 15 && next_neg)
                                {
                                    rem_peaks.SetMVal(i, 2);
                                    next_pos = true;
                                    next_neg = false;
                                }else{
                                    rem_peaks.SetMVal(i, 1);
                                }
                            }
                        }
                    }else{
                        if (psi.MVal(i) == max(psi.MRange(i - MP_dist, -1)))
                        {
                            if ((psi.MVal(i) - psi.MVal(1)) > pi / 15 && next_pos)
                            {
                                rem_peaks.SetMVal(i, 2);
                                next_pos = false;
                                next_neg = true;
                            }else{
                                rem_peaks.SetMVal(i, 1);
                            }
                        }else{
                            if (psi.MVal(i) == min(psi.MRange(i - MP_dist, -1)))
                            {
                                if ((psi.MVal(i) - psi.MVal(1)) < -1 * pi / 15 && next_neg)
                                {
                                    rem_peaks.SetMVal(i, 2);
                                    next_pos = true;
                                    next_neg = false;
                                }else
                                {
                                    rem_peaks.SetMVal(i, 1);
                                }
                            }
                        }
                    }
                }
            }

            // Positions of every sample marked 2.
            var extra_peaks = find<int>(rem_peaks, 2);

            // For each accepted turning point, walks forward to the next one (or to the end of psi
            // for the last one). It marks with 3 the first sample whose psi has reached the
            // opposite sign: a point on the negative side looks for psi >= 0, a point on the
            // positive side for psi <= 0. If no such sample exists in that span, nothing is
            // marked.
            for (int i = 1; i <= length<int>(extra_peaks); i++)
            {
                if (i < length<int>(extra_peaks))
                {
                    if (psi.MVal(extra_peaks.MVal(i)) < 0)
                    {
                        for (int j = extra_peaks.MVal(i); j <= extra_peaks.MVal(i + 1); j++)
                        {
                            if (psi.MVal(j) >= 0)
                            {
                                rem_peaks.SetMVal(j, 3);
                                break;
                            }
                        }
                    }else{
                        for (int j = extra_peaks.MVal(i); j <= extra_peaks.MVal(i + 1); j++)
                        {
                            if (psi.MVal(j) <= 0)
                            {
                                rem_peaks.SetMVal(j, 3);
                                break;
                            }
                        }
                    }
                }else if(i == length<int>(extra_peaks)) {
                    if (psi.MVal(extra_peaks.MVal(i)) > 0)
                    {
                        for (int j = extra_peaks.MVal(i); j <= length<double>(psi); j++)
                        {
                            if (psi.MVal(j) <= 0)
                            {
                                rem_peaks.SetMVal(j, 3);
                                break;
                            }
                        }
                    }else
                    {
                        for (int j = extra_peaks.MVal(i); j <= length<double>(psi); j++)
                        {
                            if (psi.MVal(j) >= 0)
                            {
                                rem_peaks.SetMVal(j, 3);
                                break;
                            }
                        }
                    }
                }
            }

            // Start of motion is the first sample whose |psi| exceeds 0.01, or whose sample 20
            // later exceeds 0.05. If none is found before 50 samples from the end, tp stays 1.
            var tp = 1;

            for (int i = 1; i <= (length<double>(psi) - 50); i++)
            {
                if (abs(psi.MVal(i))> 0.01)
                {
                    tp = i;
                    break;
                }else if(abs(psi.MVal(i + 20)) > 0.05)
                {
                    tp = i;
                    break;
                }
            }

            // Code 4 overwrites whatever marker was already at tp. initial_locations becomes tp
            // followed by every sign-change sample, so every second entry bounds one full cycle
            // used by the circle loop.
            rem_peaks.SetMVal(tp, 4);
            var initial_locations = find<int>(rem_peaks, 3);
            initial_locations.Insert(0, tp);

            // peaks2 collects every marked sample (codes 1 to 4), and peaks21 the same without the
            // sign changes. Both are sorted so that consecutive entries bound the segments the
            // drift corrections work on, and each integration starts at its first entry.
            var peaks2 =new MatlabIndexArray(find<int>(rem_peaks, 4).Concat(find<int>(rem_peaks,1)).Concat(find<int>(rem_peaks,2)).Concat(find<int>(rem_peaks,3)));
            peaks2 = sort(peaks2);
            var peaks21 = new MatlabIndexArray(find<int>(rem_peaks, 4).Concat(find<int>(rem_peaks, 1)).Concat(find<int>(rem_peaks, 2)));
            peaks21 = sort(peaks21);

            // Gravity in the device frame is built from theta and phi with sign roll_dir and
            // subtracted per axis. The result is multiplied by -9.81.
            double roll_dir = -1;

            var accel_j = (-1*roll_dir) * (sin(theta));
            var accel_k = (roll_dir) * (cos(theta)) * (sin(phi));
            var accel_i = (roll_dir) * (cos(theta)) * (cos(phi));
            linearACCx = (acceleration_x - accel_j) * -9.81;
            linearACCy = (acceleration_y - accel_k) * -9.81;
            linearACCz = (acceleration_z - accel_i) * -9.81;

            // Vertical component of the linear acceleration, built from the same theta and phi
            // terms.
            var accel_i1 = -1 * linearACCx * sin(theta);                  
            var accel_j1 = linearACCy * sin(phi) * cos(theta);
            var accel_k1 = linearACCz * cos(phi) * cos(theta);

            var accel_vertical = accel_i1 + accel_j1 + accel_k1;

            T = 0.001;

            // The forward and lateral components rotate the linear acceleration by psi, theta and
            // phi; each term multiplies one axis by one entry of a rotation row.
            var accel_j2 = linearACCx * cos(psi) * cos(theta);
            var accel_j21 = linearACCy * (-1 * cos(phi) * sin(psi) + cos(psi) * sin(phi) * sin(theta));
            var accel_j22 = linearACCz * (sin(phi) * sin(psi) + cos(psi) * cos(phi) * sin(theta));
            var accel_forward = accel_j2 + accel_j21 + accel_j22;

            var accel_i2 = linearACCx * cos(theta) * sin(psi);
            var accel_i21 = linearACCy * (cos(phi) * cos(psi) + sin(psi) * sin(phi) * sin(theta));
            var accel_i22 = linearACCz * (-1 * sin(phi) * cos(psi) + sin(psi) * cos(phi) * sin(theta));
            var accel_lateral = accel_i2 + accel_i21 + accel_i22;

            // Lateral integration starts at the first peaks2 entry with zero velocity and zero
            // displacement.
            vy = new MatlabArray();
            dy = new MatlabArray();

            vy.SetMVal(peaks2.MVal(1), 0);

            dy.SetMVal(peaks2.MVal(1), 0);

            double peak_factor = 0;

            Ay = new MatlabArray(accel_lateral);

            // Trapezoidal rule: v(i) = v(i-1) + (a(i-1) + a(i))·T/2. Example: accelerations of 2
            // and 4 add 0.003 to the velocity. This first pass only supplies the velocity changes
            // that the correction loop reads.
            for (int i = peaks2.MVal(1)+1; i <=length<double>(Ay); i++)
            {
                vy.SetMVal(i, vy.MVal(i-1)+((Ay.MVal(i-1)+Ay.MVal(i))*T)/2);
            }

            // Lateral drift correction, one segment at a time. peak_factor = 2·Δv·1000/Δn, where
            // Δv is the velocity change across the segment and Δn is its sample count. The ramps
            // removed average peak_factor/2 = Δv/(Δn·T), so re-integration brings the segment's
            // velocity change to about zero. Example: Δv = 0.02 over 400 samples gives peak_factor
            // 0.1, and an average removal of 0.05 over 0.4 s takes away 0.02.
            for (int i = 2; i <=length<int>(peaks2); i++)
            {
                // For segments ending on an accepted turning point: after a code 1 or 4, the
                // removal is split at the midpoint ti into two ramps, pf/4→3pf/4 and then
                // 3pf/4→pf/4. After a sign change (code 3), one ramp of 3pf/4→pf/4 covers the
                // whole segment. After another code 2, nothing is changed.
                if(rem_peaks.MVal(peaks2.MVal(i)) == 2)
                {
                    if (rem_peaks.MVal(peaks2.MVal(i-1)) ==1 || rem_peaks.MVal(peaks2.MVal(i-1)) ==4){
                        peak_factor = (2*(vy.MVal(peaks2.MVal(i)) - vy.MVal(peaks2.MVal(i-1)))*1000)/(peaks2.MVal(i)-peaks2.MVal(i-1));
                        int ti = round((peaks2.MVal(i)+peaks2.MVal(i-1))/2);
                        Ay.SetMRange(peaks2.MVal(i-1)+1, ti, Ay.MRange(peaks2.MVal(i-1)+1, ti) - linspace(peak_factor/4, (peak_factor*3)/4, ti-peaks2.MVal(i-1)));
                        Ay.SetMRange(ti+1, peaks2.MVal(i), Ay.MRange(ti+1, peaks2.MVal(i)) + linspace(-((peak_factor*3)/4), ((peak_factor*-1)/4), peaks2.MVal(i)-ti));
                    }else{
                        if (rem_peaks.MVal(peaks2.MVal(i-1))==3)
                        {
                            peak_factor = (2*(vy.MVal(peaks2.MVal(i))-vy.MVal(peaks2.MVal(i-1)))*1000)/(peaks2.MVal(i)-peaks2.MVal(i-1));
                            Ay.SetMRange(peaks2.MVal(i-1)+1, peaks2.MVal(i), Ay.MRange(peaks2.MVal(i-1)+1, peaks2.MVal(i)) + linspace(-((peak_factor*3)/4), ((peak_factor*-1)/4), peaks2.MVal(i)-peaks2.MVal(i-1)));
                        }
                    }                    
                }else{
                    // Segments ending on an unaccepted extreme use the two-ramp split. Segments
                    // ending on a sign change get one ramp of pf/4→3pf/4. Segments ending on code
                    // 4 are left unchanged.
                    if (rem_peaks.MVal(peaks2.MVal(i))==1)
                    {
                        peak_factor = (2*(vy.MVal(peaks2.MVal(i))-vy.MVal(peaks2.MVal(i-1)))*1000)/(peaks2.MVal(i)-peaks2.MVal(i-1));
                        int ti = round((peaks2.MVal(i)+peaks2.MVal(i-1))/2);
                        Ay.SetMRange(peaks2.MVal(i-1)+1, ti, Ay.MRange(peaks2.MVal(i-1)+1, ti) - linspace(peak_factor/4, (peak_factor*3)/4, ti-peaks2.MVal(i-1)));
                        Ay.SetMRange(ti+1, peaks2.MVal(i), Ay.MRange(ti+1, peaks2.MVal(i)) + linspace(-((peak_factor*3)/4), ((peak_factor*-1)/4), peaks2.MVal(i)-ti));
                    }else{
                        if(rem_peaks.MVal(peaks2.MVal(i))==3)
                        {
                            peak_factor = (2*(vy.MVal(peaks2.MVal(i))-vy.MVal(peaks2.MVal(i-1)))*1000)/(peaks2.MVal(i)-peaks2.MVal(i-1));
                            Ay.SetMRange(peaks2.MVal(i-1)+1, peaks2.MVal(i), Ay.MRange(peaks2.MVal(i-1)+1, peaks2.MVal(i)) - linspace(peak_factor/4, (peak_factor*3)/4, peaks2.MVal(i)-peaks2.MVal(i-1)));
                        }
                    }                    
                }
            }
            
            // Second integration with the corrected Ay, overwriting the first-pass vy from just
            // after the first peaks2 entry onward.
            for (int i = peaks2.MVal(1)+1; i <=length<double>(Ay); i++)
            {
                vy.SetMVal(i, vy.MVal(i-1)+((Ay.MVal(i-1)+Ay.MVal(i))*T)/2);
            }

            // Displacement from the corrected velocity, using the same trapezoidal rule.
            for (int i = peaks2.MVal(1)+1; i <=length<double>(vy); i++)
            {
                dy.SetMVal(i, dy.MVal(i-1)+((vy.MVal(i-1)+vy.MVal(i))*T)/2);
            }

            // Displacement threshold for the correction below; the forward axis uses the same
            // value.
            var vy_max = 0.01;

            // For each pair of consecutive start/sign-change samples, if dy moved by more than
            // vy_max, a constant Δd·1000/Δn = Δd/(Δn·T) is subtracted from vy over that span,
            // which removes Δd from the displacement there. Example: Δd = 0.05 over 500 samples
            // subtracts 0.1 from vy for 0.5 s. dy is then integrated again.
            for (int i = 2; i <=length<int>(initial_locations); i++)
            {
                peak_factor = dy.MVal(initial_locations.MVal(i))-dy.MVal(initial_locations.MVal(i-1));
                if (abs(peak_factor)> vy_max)
                {
                    peak_factor = (peak_factor*1000)/(initial_locations.MVal(i)-initial_locations.MVal(i-1));
                    vy.SetMRange(initial_locations.MVal(i-1)+1, initial_locations.MVal(i), vy.MRange(initial_locations.MVal(i-1)+1, initial_locations.MVal(i)) - peak_factor);
                }
            }

            for (int i = peaks2.MVal(1)+1; i <=length<double>(vy); i++)
            {
                dy.SetMVal(i, dy.MVal(i-1)+((vy.MVal(i-1)+vy.MVal(i))*T)/2);
            }

            // The forward axis repeats the lateral steps with peaks21, which leaves out the
            // sign-change markers.
            Ax = new MatlabArray(accel_forward);
            vx = new MatlabArray();
            dx = new MatlabArray();

            vx.SetMVal(peaks21.MVal(1), 0);
            dx.SetMVal(peaks21.MVal(1), 0);

            for (int i = peaks21.MVal(1)+1; i <=length<double>(Ax); i++)
            {
                vx.SetMVal(i, vx.MVal(i-1) + ((Ax.MVal(i-1)+Ax.MVal(i))*T)/2);
            }

            // Every forward segment is corrected the same way: a ramp 0→peak_factor is subtracted
            // up to the midpoint ti, then -peak_factor→0 is added after it. Both halves average
            // peak_factor/2, so, as on the lateral axis, the segment's velocity change is brought
            // to about zero.
            for (int i = 2; i <=length<int>(peaks21); i++)
            {
                peak_factor = 2*(vx.MVal(peaks21.MVal(i))-vx.MVal(peaks21.MVal(i-1)))*1000/(peaks21.MVal(i)-peaks21.MVal(i-1));
                int ti = round((peaks21.MVal(i)+peaks21.MVal(i-1))/2);
                Ax.SetMRange(peaks21.MVal(i-1)+1, ti, Ax.MRange(peaks21.MVal(i-1)+1, ti) - linspace(0, peak_factor, ti-peaks21.MVal(i-1)));
                Ax.SetMRange(ti+1, peaks21.MVal(i), Ax.MRange(ti+1, peaks21.MVal(i)) + linspace(-peak_factor, 0, peaks21.MVal(i)-ti));
            }

            for (int i = peaks21.MVal(1)+1; i <=length<double>(Ax); i++)
            {
                vx.SetMVal(i, vx.MVal(i-1)+((Ax.MVal(i-1)+Ax.MVal(i))*T)/2);
            }

            for (int i = peaks21.MVal(1)+1; i <=length<double>(vx); i++)
            {
                dx.SetMVal(i, dx.MVal(i-1)+((vx.MVal(i-1)+vx.MVal(i))*T)/2);
            }

            // Same displacement correction as on the lateral axis, with the same threshold.
            for (int i = 2; i <=length<int>(initial_locations); i++)
            {
                peak_factor = dx.MVal(initial_locations.MVal(i))-dx.MVal(initial_locations.MVal(i-1));
                if (abs(peak_factor)> vy_max)
                {
                    peak_factor = (peak_factor*1000)/(initial_locations.MVal(i)-initial_locations.MVal(i-1));
                    vx.SetMRange(initial_locations.MVal(i-1)+1, initial_locations.MVal(i), vx.MRange(initial_locations.MVal(i-1)+1, initial_locations.MVal(i)) - peak_factor);
                }
            }

            for (int i = peaks21.MVal(1)+1; i <=length<double>(vx); i++)
            {
                dx.SetMVal(i, dx.MVal(i-1)+((vx.MVal(i-1)+vx.MVal(i))*T)/2);
            }

            // Vertical integration starts at tp, the start of motion, and uses no marker-based
            // ramps.
            vz = new MatlabArray();
            dz = new MatlabArray();

            vz.SetMVal(tp, 0);
            dz.SetMVal(tp, 0);

            // Az is passed through detrend with argument 1, then shifted by the mean of its first
            // 100 samples so the start sits near zero before integrating.
            Az = detrend(accel_vertical, 1);
            Az = Az - mean(Az.MRange(1, 100));

            for (int i = tp+1; i <=length<double>(Az); i++)
            {
                vz.SetMVal(i, vz.MVal(i-1) + (Az.MVal(i-1) + Az.MVal(i))*T/2);
            }

            // From tp on, vz is detrended with argument 2 and shifted to 0 at tp. The whole array
            // is then detrended again and shifted so its first sample is 0. The second, full-array
            // pass also changes the values from tp on.
            vz.SetMRange(tp, -1, detrend(vz.MRange(tp, -1), 2));

            vz.SetMRange(tp, -1, vz.MRange(tp, -1) - vz.MVal(tp));

            vz = detrend(vz, 2);
            vz = vz - vz.MVal(1);

            for (int i = tp+1; i <=length<double>(vz); i++)
            {
                dz.SetMVal(i, dz.MVal(i-1)+(vz.MVal(i-1)+vz.MVal(i))*T/2);
            }

            // Displacement gets the same detrend and zero-at-tp shift, but only for the span from
            // tp onward.
            dz.SetMRange(tp, -1, detrend(dz.MRange(tp, -1), 2));
            dz.SetMRange(tp, -1, dz.MRange(tp, -1) - dz.MVal(tp));

            x_circle = new MatlabMatrix();
            y_circle = new MatlabMatrix();
            z_circle = new MatlabMatrix();
            var x_mid = new MatlabArray();
            var y_mid = new MatlabArray();
            var z_mid = new MatlabArray();

            x_center = new MatlabArray();
            y_center = new MatlabArray();
            z_center = new MatlabArray();

            x_right = new MatlabArray();
            y_right = new MatlabArray();
            z_right = new MatlabArray();
            x_left = new MatlabArray();
            y_left = new MatlabArray();
            z_left = new MatlabArray();

            instant_angle = new MatlabMatrix();
            instant_horizontal_angle = new MatlabMatrix();

            var temp_angle = new MatlabArray();
            var temp_angle_min = new MatlabArray();
            var curve_range = new MatlabArray();

            var final_point_x = new MatlabMatrix();
            var final_point_y = new MatlabMatrix();
            var final_point_z = new MatlabMatrix();
            var cross_prod = new MatlabMatrix();

            var circle_radius = new MatlabArray();
            var angle_point_2 = new MatlabArray();

            // Counts successful circle fits and is the index every per-cycle array writes to.
            int cycle = 1;

            // Takes every second entry of initial_locations, so each cycle runs from just after
            // one entry to two entries later. Because i+2 must exist, 7 entries give cycles
            // starting at i = 1, 3 and 5. The cycle index advances only when the fit succeeds, so
            // a failed fit's slot is reused by the next span.
            for (int i = 1; i <= length<int>(initial_locations); i=i+2)
            {
                if (i < length<int>(initial_locations) - 1)
                {
                    final_point_x.SetMVal(cycle, dx.MRange(initial_locations.MVal(i)+1, initial_locations.MVal(i+2)));
                    final_point_y.SetMVal(cycle, dy.MRange(initial_locations.MVal(i)+1, initial_locations.MVal(i+2)));
                    final_point_z.SetMVal(cycle, dz.MRange(initial_locations.MVal(i)+1, initial_locations.MVal(i+2)));
                    // The midpoint is the average displacement at the two bounding samples.
                    x_mid.SetMVal(cycle, (dx.MVal(initial_locations.MVal(i)) + dx.MVal(initial_locations.MVal(i+2)))/2);
                    y_mid.SetMVal(cycle, (dy.MVal(initial_locations.MVal(i)) + dy.MVal(initial_locations.MVal(i+2)))/2);
                    z_mid.SetMVal(cycle, (dz.MVal(initial_locations.MVal(i)) + dz.MVal(initial_locations.MVal(i+2)))/2);
                    // Cycle duration: the cycle's sample count times T.
                    curve_range.SetMVal(cycle, length<double>(final_point_x.MVal(cycle))*T);
                    // Finds the indices into extra_peaks of turning points before the middle
                    // entry. The last of them and the one after it become the cycle's two turning
                    // points.
                    var temp_index = find<int>(extra_peaks, c => c < initial_locations.MVal(i+1));
                    int temp_i = temp_index.MVal(-1);
                    // When psi is positive at the earlier turning point, that point is taken as
                    // left; otherwise the later one is.
                    if (psi.MVal(extra_peaks.MVal(temp_i)) > 0)
                    {
                        x_left.SetMVal(cycle, dx.MVal(extra_peaks.MVal(temp_i)));
                        y_left.SetMVal(cycle, dy.MVal(extra_peaks.MVal(temp_i)));
                        z_left.SetMVal(cycle, dz.MVal(extra_peaks.MVal(temp_i)));
                        x_right.SetMVal(cycle, dx.MVal(extra_peaks.MVal(temp_i + 1)));
                        y_right.SetMVal(cycle, dy.MVal(extra_peaks.MVal(temp_i + 1)));
                        z_right.SetMVal(cycle, dz.MVal(extra_peaks.MVal(temp_i + 1)));
                    }else
                    {
                        x_left.SetMVal(cycle, dx.MVal(extra_peaks.MVal(temp_i + 1)));
                        y_left.SetMVal(cycle, dy.MVal(extra_peaks.MVal(temp_i + 1)));
                        z_left.SetMVal(cycle, dz.MVal(extra_peaks.MVal(temp_i + 1)));
                        x_right.SetMVal(cycle, dx.MVal(extra_peaks.MVal(temp_i)));
                        y_right.SetMVal(cycle, dy.MVal(extra_peaks.MVal(temp_i)));
                        z_right.SetMVal(cycle, dz.MVal(extra_peaks.MVal(temp_i)));
                    }
                    // Normal of the plane through the midpoint, left point and right point: the
                    // cross product of the midpoint-to-left and midpoint-to-right vectors.
                    cross_prod.SetMVal(cycle, cross(new MatlabArray(new double[] { x_left.MVal(cycle)-x_mid.MVal(cycle), y_left.MVal(cycle)-y_mid.MVal(cycle), z_left.MVal(cycle)-z_mid.MVal(cycle) }), new MatlabArray(new double[] { x_right.MVal(cycle)-x_mid.MVal(cycle), y_right.MVal(cycle)-y_mid.MVal(cycle), z_right.MVal(cycle)-z_mid.MVal(cycle) })));
                    // Both vectors lie in that plane and are perpendicular to the chords
                    // midpoint-to-right and midpoint-to-left. They therefore point along the
                    // perpendicular bisectors, whose crossing is the circle centre.
                    var cross_prod_x_vab2 = cross(new MatlabArray(new double[] { x_right.MVal(cycle)-x_mid.MVal(cycle), y_right.MVal(cycle)-y_mid.MVal(cycle), z_right.MVal(cycle)-z_mid.MVal(cycle) }), cross_prod.MVal(cycle));
                    var cross_prod_x_vab1 = cross(cross_prod.MVal(cycle), new MatlabArray(new double[] { x_left.MVal(cycle)-x_mid.MVal(cycle), y_left.MVal(cycle)-y_mid.MVal(cycle), z_left.MVal(cycle)-z_mid.MVal(cycle) }));
                    // The intersection is solved from the x and y components only. If those
                    // components are parallel, the determinant is zero and this span yields no
                    // cycle.
                    if (cross_prod_x_vab1.MVal(1)*cross_prod_x_vab2.MVal(2) != cross_prod_x_vab1.MVal(2)*cross_prod_x_vab2.MVal(1))
                    {
                        // Parameter along the right bisector where it meets the left one; the
                        // centre follows from it. Example: midpoint (0,-1,0), left (-1,0,0) and
                        // right (1,0,0) give bisector directions (2,2,0) and (-2,2,0). Then temp_x
                        // = -4/-16 = 0.25, and the centre is (0.5,-0.5,0) + 0.25·(-2,2,0) =
                        // (0,0,0), with radius 1.
                        var temp_x = ((x_left.MVal(cycle)+x_mid.MVal(cycle))*cross_prod_x_vab1.MVal(2) - (y_left.MVal(cycle)+y_mid.MVal(cycle))*cross_prod_x_vab1.MVal(1) + (y_right.MVal(cycle)+y_mid.MVal(cycle))*cross_prod_x_vab1.MVal(1) - (x_right.MVal(cycle)+x_mid.MVal(cycle))*cross_prod_x_vab1.MVal(2))/(2*(cross_prod_x_vab1.MVal(2)*cross_prod_x_vab2.MVal(1)-cross_prod_x_vab1.MVal(1)*cross_prod_x_vab2.MVal(2)));
                        x_center.SetMVal(cycle, (x_right.MVal(cycle)+x_mid.MVal(cycle))/2 + temp_x*cross_prod_x_vab2.MVal(1));
                        y_center.SetMVal(cycle, (y_right.MVal(cycle)+y_mid.MVal(cycle))/2 + temp_x*cross_prod_x_vab2.MVal(2));
                        z_center.SetMVal(cycle, (z_right.MVal(cycle)+z_mid.MVal(cycle))/2 + temp_x*cross_prod_x_vab2.MVal(3));
                        // Projects each sample of the cycle onto the fitted plane: t = n·(mid -
                        // p)/|n|², and the projected point is p + t·n.
                        var temp_dot_prod = (cross_prod.MVal(cycle).MVal(1)*(x_mid.MVal(cycle)-final_point_x.MVal(cycle)) + cross_prod.MVal(cycle).MVal(2)*(y_mid.MVal(cycle)-final_point_y.MVal(cycle)) + cross_prod.MVal(cycle).MVal(3)*(z_mid.MVal(cycle)-final_point_z.MVal(cycle)))/sum(cross_prod.MVal(cycle)*cross_prod.MVal(cycle));
                        var final_point_x_proj = final_point_x.MVal(cycle) + cross_prod.MVal(cycle).MVal(1)*temp_dot_prod;
                        var final_point_y_proj = final_point_y.MVal(cycle) + cross_prod.MVal(cycle).MVal(2)*temp_dot_prod;
                        var final_point_z_proj = final_point_z.MVal(cycle) + cross_prod.MVal(cycle).MVal(3)*temp_dot_prod;
                        // The radius is the midpoint's distance from the centre.
                        circle_radius.SetMVal(cycle, sqrt(Math.Pow(x_mid.MVal(cycle)-x_center.MVal(cycle), 2)+Math.Pow(y_mid.MVal(cycle)-y_center.MVal(cycle), 2)+Math.Pow(z_mid.MVal(cycle)-z_center.MVal(cycle), 2)));
                        // Each projected sample is pushed along its ray from the centre onto the
                        // circle, by scaling its offset by the radius over its distance.
                        var point1_distance = sqrt(square(final_point_x_proj-x_center.MVal(cycle)*ones(1, length<double>(final_point_x_proj)))+square(final_point_y_proj-y_center.MVal(cycle)*ones(1, length<double>(final_point_y_proj)))+square(final_point_z_proj-z_center.MVal(cycle)*ones(1, length<double>(final_point_x_proj))));
                        x_circle.SetMVal(cycle, x_center.MVal(cycle) + (final_point_x_proj-x_center.MVal(cycle)*ones(1, length<double>(final_point_x_proj)))*circle_radius.MVal(cycle)/point1_distance);
                        y_circle.SetMVal(cycle, y_center.MVal(cycle) + (final_point_y_proj-y_center.MVal(cycle)*ones(1, length<double>(final_point_y_proj)))*circle_radius.MVal(cycle)/point1_distance);
                        z_circle.SetMVal(cycle, z_center.MVal(cycle) + (final_point_z_proj-z_center.MVal(cycle)*ones(1, length<double>(final_point_z_proj)))*circle_radius.MVal(cycle)/point1_distance);
                        // S5 repeats the centre-to-midpoint vector for every sample, and S4 holds
                        // the centre-to-sample vectors, one row each, so row-wise cross products
                        // give one angle per sample.
                        var S5 = new MatlabMatrix(
                            new MatlabArray[]{
                                (x_mid.MVal(cycle)-x_center.MVal(cycle))*ones(1, length<double>(final_point_x.MVal(cycle))),
                                (y_mid.MVal(cycle)-y_center.MVal(cycle))*ones(1, length<double>(final_point_y.MVal(cycle))),
                                (z_mid.MVal(cycle)-z_center.MVal(cycle))*ones(1, length<double>(final_point_z.MVal(cycle)))
                            }, true);

                        var S4 = new MatlabMatrix(
                            new MatlabArray[]{
                                final_point_x_proj-x_center.MVal(cycle)*ones(1, length<double>(final_point_x.MVal(cycle))),
                                final_point_y_proj-y_center.MVal(cycle)*ones(1, length<double>(final_point_y.MVal(cycle))),
                                final_point_z_proj-z_center.MVal(cycle)*ones(1, length<double>(final_point_z.MVal(cycle)))
                            }, true);

                        var x_curve_cross_prod = cross(S5, S4, 2);//row
                        //angle between vectors
                        var curve_magnitude_temp = sqrt(sum(x_curve_cross_prod*x_curve_cross_prod, 2));
                        var curve_magnitude = sqrt(sum(S4*S4, 2));
                        var circle_magnitude = sqrt(sum(S5*S5, 2));
                        // Angle = asin(|S5×S4| / (|S4|·|S5|)), so magnitudes stay within 0..π/2.
                        // Rows whose cross product has a negative z are negated, giving each side
                        // of the midpoint its own sign.
                        instant_angle.SetMVal(cycle, asin(curve_magnitude_temp/(curve_magnitude*circle_magnitude)));
                        var c_all = find<double>(x_curve_cross_prod.GetColumn(3), x=>x<0);
                        instant_angle.MVal(cycle).SetMVals(c_all, -1 * instant_angle.MVal(cycle).MVals(c_all)); 
                        // temp_angle is the largest signed angle, temp_angle_min the size of the
                        // smallest, and angle_point_2 their sum, which is the cycle's full angular
                        // span. Example: a max of 0.6 and a min of -0.5 give a span of 1.1 rad.
                        temp_angle_min.SetMVal(cycle, abs(min(instant_angle.MVal(cycle))));
                        temp_angle.SetMVal(cycle, max(instant_angle.MVal(cycle)));
                        angle_point_2.SetMVal(cycle, temp_angle.MVal(cycle) + temp_angle_min.MVal(cycle));
                        // Same angle with z set to zero in both vectors, so only the horizontal
                        // plane is measured. The sign comes from the z of the cross product, as
                        // above.
                        var xprod_x_curve_2 = new MatlabMatrix(
                            new MatlabArray[]{
                                (x_mid.MVal(cycle)-x_center.MVal(cycle))*ones(1, length<double>(final_point_x.MVal(cycle))),
                                (y_mid.MVal(cycle)-y_center.MVal(cycle))*ones(1, length<double>(final_point_y.MVal(cycle))),
                                zeros(1, length<double>(final_point_z.MVal(cycle)))
                            }, true); 
                        var xprod_x_curve_1 = new MatlabMatrix(
                            new MatlabArray[]{
                                final_point_x_proj - x_center.MVal(cycle) * ones(1, length<double>(final_point_x.MVal(cycle))),
                                final_point_y_proj - y_center.MVal(cycle) * ones(1, length<double>(final_point_y.MVal(cycle))),
                                zeros(1, length<double>(final_point_z.MVal(cycle)))
                            }, true);
                        var xprod_x_z = cross(xprod_x_curve_2, xprod_x_curve_1, 2);
                        var xprod_magnitude = sqrt(sum(xprod_x_z*xprod_x_z, 2));
                        var curve_horizontal_magnitude = sqrt(sum(xprod_x_curve_1 * xprod_x_curve_1, 2));
                        var circle_horizontal_magnitude = sqrt(sum(xprod_x_curve_2 * xprod_x_curve_2, 2));
                        instant_horizontal_angle.SetMVal(cycle, asin(xprod_magnitude/(curve_horizontal_magnitude*circle_horizontal_magnitude)));
                        c_all = find<double>(xprod_x_z.GetColumn(3), x => x < 0);
                        instant_horizontal_angle.MVal(cycle).SetMVals(c_all, -1 * instant_horizontal_angle.MVal(cycle).MVals(c_all)); 
                        cycle = cycle + 1;
                    }
                }
            }

            x_diff = new MatlabMatrix();
            y_diff = new MatlabMatrix();
            z_diff = new MatlabMatrix();
            length_diff = new MatlabMatrix();
            length_diff_score = new MatlabMatrix();
            consecutive_data_score = new MatlabArray();
            center_consecutive_diff = new MatlabArray();
            center_consecutive_percent_diff = new MatlabArray();
            center_diff_from_mean = new MatlabArray();
            left_diff = new MatlabArray();
            right_diff = new MatlabArray();
            angle_percent_diff = new MatlabArray();
            curve_percent_diff = new MatlabArray();

            var not_consecutive_score = new MatlabMatrix();
            var mean_not_consecutive_score = new MatlabMatrix();
            var final_not_consecutive_score = new MatlabArray();

            // Every penalty below is 3·max(0, d - P·ref)/(ref·P2)·100. Deviations up to 5% of the
            // reference cost nothing, and the penalty reaches 100 at d ≈ 0.367·ref. Example: ref
            // 0.5 and d 0.1 give 3·0.075/0.475·100 ≈ 47.4, so a score of about 52.6.
            var P = 0.05;
            var P2 = 1-P;

            // One pass per fitted cycle. Pairwise checks start at the second cycle and store at
            // the earlier cycle's index, so they have one entry fewer.
            for (int i = 1; i <= length<MatlabArray>(final_point_x); i++)
            {

                // Distance of this centre from the mean centre, judged against the mean radius. It
                // is not capped at 100 here, but the score later clamps negatives to 0.
                center_diff_from_mean.SetMVal(i, 3*max(0, sqrt(power(x_center.MVal(i)-mean(x_center), 2)+power(y_center.MVal(i)-mean(y_center), 2)+power(z_center.MVal(i)-mean(z_center), 2)) - P*mean(circle_radius))/(mean(circle_radius)*P2) * 100);
                if (i > 1)
                {
                    // Projects cycle i onto the previous cycle's plane, then pushes it radially
                    // onto that circle (k11 to k13). x_diff to z_diff therefore measure how far
                    // cycle i strays from the previous circle.
                    var k6 = (cross_prod.MVal(i-1).MVal(1)*(x_mid.MVal(i-1)-final_point_x.MVal(i))+cross_prod.MVal(i-1).MVal(2)*(y_mid.MVal(i-1)-final_point_y.MVal(i))+cross_prod.MVal(i-1).MVal(3)*(z_mid.MVal(i-1)-final_point_z.MVal(i)))/sum(cross_prod.MVal(i-1)*cross_prod.MVal(i-1));
                    var k4 = final_point_x.MVal(i)+cross_prod.MVal(i-1).MVal(1)*k6;
                    var k5 = final_point_y.MVal(i)+cross_prod.MVal(i-1).MVal(2)*k6;
                    var k6_temp = final_point_z.MVal(i)+cross_prod.MVal(i-1).MVal(3)*k6;
                    var k7 = k4-(x_center.MVal(i-1)*ones(length<double>(final_point_x.MVal(i)), 1));
                    var k8 = k5-(y_center.MVal(i-1)*ones(length<double>(final_point_y.MVal(i)), 1));
                    var k9_temp = k6_temp-(z_center.MVal(i-1)*ones(length<double>(final_point_z.MVal(i)), 1));
                    var k10 = sqrt(k7*k7+k8*k8+k9_temp*k9_temp);
                    MatlabArray k11 = x_center.MVal(i-1)+k7*circle_radius.MVal(i-1)/k10;
                    MatlabArray k12 = y_center.MVal(i-1)+k8*circle_radius.MVal(i-1)/k10;
                    MatlabArray k13 = z_center.MVal(i-1)+k9_temp*circle_radius.MVal(i-1)/k10;

                    x_diff.SetMVal(i-1, final_point_x.MVal(i)-k11);
                    y_diff.SetMVal(i-1, final_point_y.MVal(i)-k12);
                    z_diff.SetMVal(i-1, final_point_z.MVal(i)-k13);

                    length_diff.SetMVal(i-1, sqrt(sum(new MatlabMatrix(new List<MatlabArray>(){ x_diff.MVal(i - 1) * x_diff.MVal(i - 1),y_diff.MVal(i - 1) * y_diff.MVal(i - 1),z_diff.MVal(i - 1) * z_diff.MVal(i - 1) },true),2)));

                    // Per-sample penalty against the previous cycle's radius, capped at 100 and
                    // then averaged into consecutive_data_score.
                    length_diff_score.SetMVal(i-1, min(100, 3*max(0, length_diff.MVal(i-1) - P*circle_radius.MVal(i-1))/(circle_radius.MVal(i-1)*P2) * 100));

                    consecutive_data_score.SetMVal(i-1, mean(length_diff_score.MVal(i-1)));

                    // Centre shift between consecutive cycles, judged against the earlier cycle's
                    // radius.
                    center_consecutive_diff.SetMVal(i-1, sqrt(power(x_center.MVal(i)-x_center.MVal(i-1), 2) + power(y_center.MVal(i)-y_center.MVal(i-1), 2) + power(z_center.MVal(i)-z_center.MVal(i-1), 2)));
                    center_consecutive_percent_diff.SetMVal(i-1, 3*max(0, center_consecutive_diff.MVal(i-1) - P*circle_radius.MVal(i-1))/(circle_radius.MVal(i-1)*P2) * 100);

                    left_diff.SetMVal(i-1, sqrt(square(x_left.MVal(i)-x_left.MVal(i-1))+square(y_left.MVal(i)-y_left.MVal(i-1))+square(z_left.MVal(i)-z_left.MVal(i-1))));
                    right_diff.SetMVal(i-1, sqrt(square(x_right.MVal(i)-x_right.MVal(i-1))+square(y_right.MVal(i)-y_right.MVal(i-1))+square(z_right.MVal(i)-z_right.MVal(i-1))));
                }
                // Compares cycle i with every other cycle m in the same way as above and sums the
                // capped per-sample penalties. The sum is then divided by the number of other
                // cycles and averaged over the samples.
                not_consecutive_score.SetMVal(i, zeros(1, length<double>(final_point_x.MVal(i))));
                for (int m = 1; m <= length<MatlabArray>(final_point_x); m++)
                {
                    if (m != i)
                    {
                        var k6_temp = (cross_prod.MVal(m).MVal(1)*(x_mid.MVal(m)-final_point_x.MVal(i))+cross_prod.MVal(m).MVal(2)*(y_mid.MVal(m)-final_point_y.MVal(i))+cross_prod.MVal(m).MVal(3)*(z_mid.MVal(m)-final_point_z.MVal(i)))/sum(cross_prod.MVal(m)*cross_prod.MVal(m));
                        var k4 = final_point_x.MVal(i)+cross_prod.MVal(m).MVal(1)*k6_temp;
                        var k5 = final_point_y.MVal(i)+cross_prod.MVal(m).MVal(2)*k6_temp;
                        var k6 = final_point_z.MVal(i)+cross_prod.MVal(m).MVal(3)*k6_temp;
                        var k7 = k4-(x_center.MVal(m)*ones(length<double>(final_point_x.MVal(i)), 1));
                        var k8 = k5-(y_center.MVal(m)*ones(length<double>(final_point_y.MVal(i)), 1));
                        var k9 = k6-(z_center.MVal(m)*ones(length<double>(final_point_z.MVal(i)), 1));
                        var k10 = sqrt(k7*k7+k8*k8+k9*k9);
                        MatlabArray k11 = x_center.MVal(m)+k7*circle_radius.MVal(m)/k10;
                        MatlabArray k12 = y_center.MVal(m)+k8*circle_radius.MVal(m)/k10;
                        MatlabArray k13 = z_center.MVal(m)+k9*circle_radius.MVal(m)/k10;
                        var r1 = final_point_x.MVal(i)-k11;
                        var r2 = final_point_y.MVal(i)-k12;
                        var r3 = final_point_z.MVal(i)-k13;
                        var k14 = sqrt(r1*r1+r2*r2+r3*r3);
                        not_consecutive_score.SetMVal(i, not_consecutive_score.MVal(i) + min(100, 3*max(0,k14 - P*circle_radius.MVal(m))/(circle_radius.MVal(m)*P2) * 100));
                    }
                }
                mean_not_consecutive_score.SetMVal(i, not_consecutive_score.MVal(i) / (double)(length<MatlabArray>(final_point_x) - 1));
                final_not_consecutive_score.SetMVal(i, mean(mean_not_consecutive_score.MVal(i)));
            }
                        
            // Each score is 100 minus a mean penalty; displacement_score averages the consecutive
            // version and the all-pairs version.
            disp_consecutive_diff_score = 100 - mean(consecutive_data_score);
            displacement_consistency = 100 - mean(final_not_consecutive_score);
            displacement_score = ((displacement_consistency) + (disp_consecutive_diff_score))/2;

            // diff gives one fewer entry than circle_radius, and MRange(1, -2) supplies the
            // reference paired with each consecutive difference.
            consecutive_radius_diff_percent = 3*max(0, abs(diff(circle_radius))-P*circle_radius.MRange(1,-2))/(circle_radius.MRange(1, -2)*P2)*100;
            consecutive_radius_diff_score = 100-consecutive_radius_diff_percent;
            // These penalties are not capped, so scores below 0 are clamped to 0 before averaging.
            consecutive_radius_diff_score.SetMValWhere(c => c < 0, 0);
            consecutive_radius_consistency = mean(consecutive_radius_diff_score);

            radius_diff_from_mean_percent = 3*max(0, abs(circle_radius-mean(circle_radius))-P*mean(circle_radius))/(mean(circle_radius)*P2)*100; 
            radius_diff_from_mean_score = 100-radius_diff_from_mean_percent;
            radius_diff_from_mean_score.SetMValWhere(c => c < 0, 0);
            radius_length_consistency = mean(radius_diff_from_mean_score);

            consecutive_center_diff_score = 100 - center_consecutive_percent_diff;
            consecutive_center_diff_score.SetMValWhere(c => c < 0, 0);
            consecutive_center_consistency = mean(consecutive_center_diff_score);

            center_diff_from_mean_score = 100 - center_diff_from_mean;
            center_diff_from_mean_score.SetMValWhere(c => c < 0, 0);
            center_position_consitency = mean(center_diff_from_mean_score);

            // Plain mean of the two centre checks and the two radius checks.
            center_consistency = (consecutive_center_consistency + center_position_consitency + consecutive_radius_consistency + radius_length_consistency)/4;

            // The angle checks repeat the pattern on temp_angle (the largest signed angle per
            // cycle) and on angle_point_2 (the angular span).
            consecutive_angle_left_percent_diff = 3*max(0, abs(diff(temp_angle))-P*temp_angle.MRange(1, -2))/(temp_angle.MRange(1, -2)*P2)*100; 
            consecutive_angle_left_diff_score = 100 - consecutive_angle_left_percent_diff;
            consecutive_angle_left_diff_score.SetMValWhere(c => c < 0, 0);
            consecutive_angle_left_consistency = mean(consecutive_angle_left_diff_score);

            // From-mean checks use the mean of temp_angle as the reference for every cycle.
            percent_angle_left_change_from_mean = 3*max(0, abs(temp_angle-mean(temp_angle))-P*mean(temp_angle))/(mean(temp_angle)*P2)*100;
            percent_angle_left_change_from_mean_score = 100-percent_angle_left_change_from_mean;
            percent_angle_left_change_from_mean_score.SetMValWhere(c => c < 0, 0);
            left_angle_consistency = mean(percent_angle_left_change_from_mean_score);

            consecutive_angle_range_percent_diff = 3*max(0, abs(diff(angle_point_2))-P*angle_point_2.MRange(1, -2))/(angle_point_2.MRange(1, -2)*P2)*100; 
            consecutive_angle_range_diff_score = 100 - consecutive_angle_range_percent_diff;
            consecutive_angle_range_diff_score.SetMValWhere(c => c < 0, 0);
            consecutive_angle_range_consistency = mean(consecutive_angle_range_diff_score);

            angle_range_percent_diff_from_mean = 3*max(0, abs(angle_point_2-mean(angle_point_2))-P*mean(angle_point_2))/(mean(angle_point_2)*P2)*100; 
            angle_range_diff_from_mean_score = 100-angle_range_percent_diff_from_mean;
            angle_range_diff_from_mean_score.SetMValWhere(c => c < 0, 0);
            angle_range_consistency = mean(angle_range_diff_from_mean_score);

            deviation_angle_consistency_score = (consecutive_angle_range_consistency + angle_range_consistency + left_angle_consistency + consecutive_angle_left_consistency)/4;

            // Rep-time checks use curve_range, each cycle's duration.
            consecutive_rep_time_percent_diff = 3*max(0, abs(diff(curve_range))-P*curve_range.MRange(1, -2))/(curve_range.MRange(1, -2)*P2)*100; 
            consecutive_rep_time_diff_score = 100 - consecutive_rep_time_percent_diff;
            consecutive_rep_time_diff_score.SetMValWhere(c => c < 0, 0);
            consecutive_rep_time_consistency = mean(consecutive_rep_time_diff_score);
            
            rep_time_percent_diff_from_mean = 3*max(0, abs(curve_range-mean(curve_range))-P*mean(curve_range))/(mean(curve_range)*P2)*100;
            rep_time_percent_diff_score = 100-rep_time_percent_diff_from_mean;
            rep_time_percent_diff_score.SetMValWhere(c => c < 0, 0);
            rep_time_score = mean(rep_time_percent_diff_score);

            // Average of the consecutive duration score and the from-mean duration score.
            rep_time_consistency_score = (consecutive_rep_time_consistency + rep_time_score)/2;

            // Each score times 5, summed and divided by 20, is a plain mean of the four.
            VMS_score1 = ((displacement_score*5) + (center_consistency*5) + (deviation_angle_consistency_score*5) + (rep_time_consistency_score*5))/20;
            VMS = new MatlabArray(displacement_score, new double[] { center_consistency, deviation_angle_consistency_score, rep_time_consistency_score }); //row
            VMS_sort = sort(VMS); //row
            // Weights come from ArrayFromRange with the number of scores. Dividing by their sum
            // makes VMS_score2 a weighted mean of the sorted scores, so which score gets which
            // weight depends on its rank rather than its name.
            var cobalt_weights = new MatlabArray(ArrayFromRange(length<double>(VMS),1,-1));

            VMS_score2 = sum(VMS_sort*cobalt_weights)/sum(cobalt_weights);

            results = new MatlabArray(displacement_score, new double[] { center_consistency, deviation_angle_consistency_score, rep_time_consistency_score, VMS_score1, VMS_score2 });

        }

        /// <summary>
        /// Requires GetCobaltScore to have filled the arrays and OsType to be non-null, since
        /// calling ToLower on null throws NullReferenceException. Because of ToLower, the
        /// comparison with "ios" ignores case.
        /// </summary>
        public IEnumerable<object> ExportTestXyzData()
        {
            // For "ios", X takes the axis integrated from accel_forward, Y the vertical axis and Z
            // the negated lateral axis. Otherwise X takes the lateral axis and Z the negated
            // forward axis. The same mapping is applied to displacement, velocity and
            // acceleration.
            if (OsType.ToLower() == "ios")
            {
                DispDX = 1 * dx;
                DispDY = 1 * dz;
                DispDZ = -1 * dy;
            }
            else
            {
                DispDX = 1 * dy;
                DispDY = 1 * dz;
                DispDZ = -1 * dx;
            }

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

            // Builds one anonymous row per position of DispDX, reading every other array,
            // including the angles, at the same position. It uses the [] indexer with LINQ's
            // zero-based i, unlike the MVal calls above, which count from 1.
            var returnVal =
            DispDX.Select(
                (double x, int i) =>
                    new
                    {
                        Index = i,
                        DisplacementX = DispDX[i],
                        DisplacementY = DispDY[i],
                        DisplacementZ = DispDZ[i],
                        VelocityX = DispVX[i],
                        VelocityY = DispVY[i],
                        VelocityZ = DispVZ[i],
                        AccelerationX = DispAX[i],
                        AccelerationY = DispAY[i],
                        AccelerationZ = DispAZ[i],
                        Phi = phi[i],
                        Psi = psi[i],
                        Theta = theta[i]
                    }
                ).ToList();

            return returnVal;
        }

        #endregion
        #endregion
    }
}

/*
 * Scores a series of squat repetitions from accelerometer, gyroscope and quaternion samples. The
 * samples either arrive one at a time through the AddTo methods or are handed over whole and
 * replayed by GetScore. Samples are resampled to one per timestamp unit, which dt treats as 1 ms.
 * The quaternion gives the angles psi, theta and phi; gravity is removed, and the rest of the
 * acceleration is rotated into a heading-relative frame and integrated to vertical velocity and
 * displacement. DoCalculationIteration(int) handles one index at a time in ascending order: it
 * marks detrend points from phi peaks and GYROX zero crossings and stops after five of them.
 * CalculateFinalResults then re-integrates all three axes between those points, splits each squat
 * into fall and raise phases and reduces them to the scores that GetAllGraphs returns with chart
 * series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.WebViews;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    #region Internal Declarations

    public class FunctionalSquatCalculation2 : MatlabAbstractions
    {
        #region Calculation variables

        /// <summary>
        /// Velocity and displacement series per axis, rebuilt by CalculateFinalResults from the
        /// projected accelerations; vz and dz start as copies of vertical_velo and vertical_disp.
        /// </summary>
        private MatlabArray vx;
        private MatlabArray vy;
        private MatlabArray vz;
        private MatlabArray dx;
        private MatlabArray dy;
        private MatlabArray dz;
        private MatlabArray jx;
        private MatlabArray jy;
        private MatlabArray jz;
        /// <summary>
        /// Acceleration with gravity removed, in m/s², written one index at a time by
        /// DoCalculationIteration(int).
        /// </summary>
        private MatlabArray linearACCx;
        private MatlabArray linearACCy;
        private MatlabArray linearACCz;
        private MatlabArray left_area;
        private MatlabArray right_area;
        private MatlabArray fall_start;
        private MatlabArray fall_end;
        private MatlabArray raise_start;
        private MatlabArray raise_end;
        private MatlabIndexArray fall_time;
        private MatlabIndexArray raise_time;
        private MatlabIndexArray phi_max;
        private MatlabIndexArray phi_min;
        /// <summary>
        /// Indices where squat_points holds 1, found again at the start of every
        /// CalculateFinalResults call; once that call ends, index 1 is inserted in front.
        /// </summary>
        public MatlabIndexArray standing_pos;
        public MatlabIndexArray stand_pos;
        /// <summary>
        /// True only for the constructor that starts with empty lists; it makes the AddTo methods
        /// append each sample to the raw lists themselves.
        /// </summary>
        public bool IsStreamingData;
        /// <summary>
        /// Set once squat_count reaches 5. It is checked before and during every per-index step, so
        /// nothing is processed after that point.
        /// </summary>
        public bool ShouldTerminateStream;
        private int FiveCountIndex;
        public IEnumerable<object> TEMP_ExportData2;
        private double body_height;
        private double body_mass;
        /// <summary>
        /// Index reached when the fifth squat was counted in streaming mode; in batch mode the
        /// DoFullCalculationByIteration loop uses this same field as its counter.
        /// </summary>
        private int stop_point;
        /// <summary>
        /// Start of the segment that the next detrend corrects; it moves to each accepted detrend
        /// point so that the segments follow each other without overlap.
        /// </summary>
        private int pin_point;
        private int squat_count;
        /// <summary>
        /// Half-width, in samples, of the phi peak test; the centre index lags the newest sample by
        /// this amount.
        /// </summary>
        private int window;
        /// <summary>
        /// Gravity components in g for the current index, from theta and phi; overwritten on every
        /// step.
        /// </summary>
        private double GX;
        private double GY;
        private double GZ;
        private double g;
        private double dt;
        private double initial_psi;
        /// <summary>
        /// Minimum dip, in metres, below both ends of a detrended segment for it to count as a
        /// squat; it also sets the floor of the depth score.
        /// </summary>
        private double vertical_threshold;
        /// <summary>
        /// How many samples either side of a phi peak are searched for a GYROX zero crossing.
        /// </summary>
        private double gyro_limit;
        /// <summary>
        /// Trapezoid-integrated vertical velocity and displacement; both are later rewritten in
        /// place whenever a detrend point is accepted.
        /// </summary>
        private MatlabArray vertical_velo;
        private MatlabArray vertical_disp;
        /// <summary>
        /// Linear acceleration rotated from the sensor axes into the frame set by phi, theta and
        /// the heading-relative psi.
        /// </summary>
        private MatlabArray AccProjectiononZ;
        private MatlabArray AccProjectiononY;
        private MatlabArray AccProjectiononX;
        /// <summary>
        /// Resampled sensor channels with 1-based indexing; index i refers to the same instant
        /// across all ten arrays.
        /// </summary>
        private MatlabArray ACCX;
        private MatlabArray ACCY;
        private MatlabArray ACCZ;
        private MatlabArray GYROX;
        private MatlabArray GYROY;
        private MatlabArray GYROZ;
        private MatlabArray QUATW;
        private MatlabArray QUATX;
        private MatlabArray QUATY;
        private MatlabArray QUATZ;
        /// <summary>
        /// Marks each detrend point with 1; CalculateFinalResults reads the marks back as standing
        /// positions.
        /// </summary>
        private MatlabIndexArray squat_points;
        /// <summary>
        /// Summary values set by CalculateFinalResults; depths and displacements are in centimetres
        /// and angles in degrees.
        /// </summary>
        private double mean_squat_depth;
        private double max_squat_depth;
        private double min_squat_depth;
        private double mean_forward_disp;
        private double mean_left_disp;
        private double mean_right_disp;
        private double mean_forward_angle;
        private double mean_left_angle;
        private double mean_right_angle;
        /// <summary>
        /// Component scores, mostly on a 0 to 100 scale; they are combined into score_weighted and
        /// score_average.
        /// </summary>
        private double depth_score;
        private double anterior_score;
        private double posterior_score;
        private double form_score;
        private double lateral_angle_symmetry_score;
        private double lateral_displacement_symmetry_score;
        private double symmetry_score;
        private double consistency_score;
        private double lateral_jerk_score;
        private double lateral_curvature_score;
        private double control_score;
        private double score_weighted;
        private double score_average;

        #endregion

        /// <summary>
        /// Collects every chart group and the named scores into one collection. Each group property
        /// builds new graph objects every time it is read, so the arrays have to be filled first.
        /// The properties are passed as delegates, which lets TryAdd evaluate each group itself.
        /// </summary>
        public WebGraphCollection GetAllGraphs()
        {
            // Output -> Group, Graph, List<Series>
            var allGraphs = new List<List<WebScatterGraphDisplay>>();
            allGraphs.TryAdd(() => rawMotion);
            allGraphs.TryAdd(() => quatMotion);
            allGraphs.TryAdd(() => s0);
            allGraphs.TryAdd(() => s1);
            allGraphs.TryAdd(() => s2);
            allGraphs.TryAdd(() => s22);
            allGraphs.TryAdd(() => s3);
            allGraphs.TryAdd(() => s4);
            allGraphs.TryAdd(() => s5);
            return new WebGraphCollection
            {
                NamedScores = TryGetNamedScores(),
                ScatterGraphs = allGraphs.SelectMany(x => x).ToList(),
            };
        }

        /// <summary>
        /// Formats every score with four decimals in a fixed display order. If anything in building
        /// the list throws, the exception is written to the console and null is returned instead of
        /// a partial list.
        /// </summary>
        private List<NamedScore> TryGetNamedScores()
        {
            try
            {
                return new List<NamedScore>
                {
                    new NamedScore{Name = "Lateral curvature score", Score = lateral_curvature_score.ToString("0.0000")},
                    new NamedScore{Name = "Lateral jerk score", Score = lateral_jerk_score.ToString("0.0000")},              
                    new NamedScore{Name = "Consistency score", Score = consistency_score.ToString("0.0000")},
                    new NamedScore{Name = "Control score", Score = control_score.ToString("0.0000")},
                    new NamedScore{Name = "Lateral deviation angle symmetry", Score = lateral_angle_symmetry_score.ToString("0.0000")},
                    new NamedScore{Name = "Lateral displacement symmetry", Score = lateral_displacement_symmetry_score.ToString("0.0000")},
                    new NamedScore{Name = "Lateral symmetry score", Score = symmetry_score.ToString("0.0000")},
                    new NamedScore{Name = "Anterior score", Score = anterior_score.ToString("0.0000")},         
                    new NamedScore{Name = "Posterior score", Score = posterior_score.ToString("0.0000")},  
                    new NamedScore{Name = "Form score", Score = form_score.ToString("0.0000")},
                    new NamedScore{Name = "average depth (cm)", Score = mean_squat_depth.ToString("0.0000")},
                    new NamedScore{Name = "max depth (cm)", Score = max_squat_depth.ToString("0.0000")},
                    new NamedScore{Name = "min depth (cm)", Score = min_squat_depth.ToString("0.0000")},
                    new NamedScore{Name = "Depth score", Score = depth_score.ToString("0.0000")},
                    new NamedScore{Name = "Squat score (average)", Score = score_average.ToString("0.0000")},
                    new NamedScore{Name = "Squat score (ranking weighted)", Score = score_weighted.ToString("0.0000")},
                    new NamedScore{Name = "Mean max forward displacement", Score = mean_forward_disp.ToString("0.0000")},
                    new NamedScore{Name = "Mean max left displacement", Score = mean_left_disp.ToString("0.0000")},
                    new NamedScore{Name = "Mean max right displacement", Score = mean_right_disp.ToString("0.0000")},
                    new NamedScore{Name = "Forward deviation angle", Score = mean_forward_angle.ToString("0.0000")},
                    new NamedScore{Name = "Mean max left deviation angle", Score = mean_left_angle.ToString("0.0000")},
                    new NamedScore{Name = "Mean max right deviation angle", Score = mean_right_angle.ToString("0.0000")}
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Charts the three world-frame acceleration projections against the sample index.
        /// </summary>
        private List<WebScatterGraphDisplay> s0 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Accel Projection",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("Accel X",(List<double>)AccProjectiononX),
                    WebGraphBuilder.BuildWebLineGraph("Accel Y",(List<double>)AccProjectiononY),
                    WebGraphBuilder.BuildWebLineGraph("Accel Z",(List<double>)AccProjectiononZ),
                }
            },
        };

        /// <summary>
        /// Charts the raw samples before resampling, against their own sensor timestamps, so their
        /// x axis differs from the index-based charts.
        /// </summary>
        private List<WebScatterGraphDisplay> rawMotion => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Raw Accel",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("x", AccelData.Select(x => x.SensorTimestampMs).ToList(), AccelData.Select(x => x.AccelerationX).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("y", AccelData.Select(x => x.SensorTimestampMs).ToList(), AccelData.Select(x => x.AccelerationY).ToList()),
                    WebGraphBuilder.BuildWebLineGraph("z", AccelData.Select(x => x.SensorTimestampMs).ToList(), AccelData.Select(x => x.AccelerationZ).ToList()),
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
            },
        };

        /// <summary>
        /// Charts the unwrapped angles (psi taken relative to its first value) and the gravity-free
        /// acceleration.
        /// </summary>
        private List<WebScatterGraphDisplay> quatMotion => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Tait Bryan Angles",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("psi",(List<double>)psi),
                    WebGraphBuilder.BuildWebLineGraph("phi",(List<double>)phi),
                    WebGraphBuilder.BuildWebLineGraph("theta",(List<double>)theta),
                }
            },
            new WebScatterGraphDisplay
            {
                Title = "Acceleration No Gravity",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("x (no G)",(List<double>)linearACCx),
                    WebGraphBuilder.BuildWebLineGraph("y (no G)",(List<double>)linearACCy),
                    WebGraphBuilder.BuildWebLineGraph("z (no G)",(List<double>)linearACCz),
                }
            },
        };

        private List<WebScatterGraphDisplay> s1 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Velocity XYZ",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("Velocity X",(List<double>)vx),
                    WebGraphBuilder.BuildWebLineGraph("Velocity Y",(List<double>)vy),
                    WebGraphBuilder.BuildWebLineGraph("Velocity Z",(List<double>)vz),
                }
            },
        };

        private List<WebScatterGraphDisplay> s2 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Displacement XYZ",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("Displacement X",(List<double>)dx),
                    WebGraphBuilder.BuildWebLineGraph("Displacement Y",(List<double>)dy),
                    WebGraphBuilder.BuildWebLineGraph("Displacement Z",(List<double>)dz),
                }
            },
        };

        private List<WebScatterGraphDisplay> s22 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Jerk XYZ",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("Jerk X",(List<double>)jx),
                    WebGraphBuilder.BuildWebLineGraph("Jerk Y",(List<double>)jy),
                    WebGraphBuilder.BuildWebLineGraph("Jerk Z",(List<double>)jz),
                }
            },
        };

        private List<WebScatterGraphDisplay> s3 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "Lateral area during squat movement",
                XLabel = "squat cycle",
                YLabel = "square meter",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("left area",(List<double>)left_area),
                    WebGraphBuilder.BuildWebLineGraph("right area",(List<double>)right_area),
                }
            },
        };

        /// <summary>
        /// Charts dz next to the negated fall and raise marker arrays, so that positive markers
        /// point downward like the squat dips.
        /// </summary>
        private List<WebScatterGraphDisplay> s4 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "vertical displacement",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("dz",(List<double>)dz),
                    WebGraphBuilder.BuildWebLineGraph("fall_start",(List<double>)(-1d * fall_start)),
                    WebGraphBuilder.BuildWebLineGraph("fall_end",(List<double>)(-1d * fall_end)),
                    WebGraphBuilder.BuildWebLineGraph("raise_start",(List<double>)(-1d * raise_start)),
                    WebGraphBuilder.BuildWebLineGraph("raise_end",(List<double>)(-1d * raise_end)),
                }
            },

        };

        /// <summary>
        /// Charts the fall and raise times as integer series over the squat cycles.
        /// </summary>
        private List<WebScatterGraphDisplay> s5 => new List<WebScatterGraphDisplay>
        {
            new WebScatterGraphDisplay
            {
                Title = "vertical displacement",
                XLabel = "Squat cycle",
                YLabel = "ms",
                Series = new List<WebScatterGraphSeries>
                {
                    WebGraphBuilder.BuildWebLineGraph("falling time",(List<int>) fall_time),
                    WebGraphBuilder.BuildWebLineGraph("raising time",(List<int>) raise_time),
                }
            },
        };

        #region Scratch Stuff

        /// <summary>
        /// Raw samples as received; in streaming mode they grow under a lock on each list.
        /// </summary>
        private List<MotionData> AccelData { get; set; } // gs
        private List<MotionData> GyroData { get; set; }
        private List<QuaternionData> QuaternionData { get; set; }

        /// <summary>
        /// Samples resampled to one per timestamp unit; they feed the ACC, GYRO and QUAT arrays.
        /// </summary>
        private List<MotionData> EvenAccelData { get; set; }
        private List<MotionData> EvenGyroData { get; set; }
        private List<QuaternionData> EvenQuaternionData { get; set; }

        /// <summary>
        /// Only samples at or after this start are used; when TestStartTimestamp is null,
        /// TestStartDate is compared with OccurredOn instead.
        /// </summary>
        public double? TestStartTimestamp { get; set; }
        public DateTime? TestStartDate { get; set; }

        #endregion

        #region Complete Indexed Calculation variables

        MatlabArray phi = new MatlabArray();
        MatlabArray psi = new MatlabArray();
        MatlabArray theta = new MatlabArray();
        int LastPhiProcessedIndex = 0;
        int LastThetaProcessedIndex = 0;

        MatlabIndexArray phi_max_pos = new MatlabIndexArray();
        MatlabIndexArray phi_max_fake = new MatlabIndexArray();
        MatlabIndexArray phi_min_pos = new MatlabIndexArray();
        MatlabIndexArray theta_peak_pos = new MatlabIndexArray();

        double? Psi_Initial = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Largest common resampled count seen so far; the calculation only advances when this
        /// count grows.
        /// </summary>
        private int lastDataCountNumber = 0;
        /// <summary>
        /// The counter lives inside an object so that the same instance can serve as the lock
        /// target while its Index changes; an int field could not be locked on.
        /// </summary>
        private IndexHolder lastProcessedIndex = new FunctionalSquatCalculation2.IndexHolder { Index = 1 };

        /// <summary>
        /// Start iteration data streaming
        /// </summary>
        /// <param name="testStartTimestamp"></param>
        /// <param name="testStartDate"></param>
        public FunctionalSquatCalculation2(double? testStartTimestamp, DateTime? testStartDate)
        {
            // Streaming mode starts with all six lists empty, so the AddTo methods can fetch
            // earlier samples from them and append to them.
            IsStreamingData = true;
            TestStartTimestamp = testStartTimestamp;
            TestStartDate = testStartDate;
            AccelData = new List<MotionData>();
            GyroData = new List<MotionData>();
            QuaternionData = new List<QuaternionData>();
            EvenAccelData = new List<MotionData>();
            EvenGyroData = new List<MotionData>();
            EvenQuaternionData = new List<QuaternionData>();
            SetupCalculation();
        }

        /// <summary>
        /// To do it in one batch
        /// </summary>
        /// <param name="accelDataInGs"></param>
        /// <param name="gyroData"></param>
        /// <param name="quaternionData"></param>
        /// <param name="testStartTimestamp"></param>
        /// <param name="testStartDate"></param>
        public FunctionalSquatCalculation2(List<MotionData> accelDataInGs, List<MotionData> gyroData, List<QuaternionData> quaternionData, double? testStartTimestamp, DateTime? testStartDate)
        {
            // Batch mode keeps the caller's lists; the Even lists are assigned only later, by
            // GetEvenlySpacedData.
            IsStreamingData = false;
            TestStartTimestamp = testStartTimestamp;
            TestStartDate = testStartDate;
            AccelData = accelDataInGs;
            GyroData = gyroData;
            QuaternionData = quaternionData;
            SetupCalculation();
        }

        #endregion

        #region Public Entry Points

        /// <summary>
        /// This is triggered when the stream ends
        /// </summary>
        public void GetScore()
        {
            // Runs only if both accel and quaternion have more than 2000 raw samples; with fewer,
            // no field changes and every score keeps its previous value. The gyro count is not
            // checked.
            if (AccelData.Count > 2000
                && QuaternionData.Count > 2000)
            {
                GetEvenlySpacedData();
                SetupFullData();
                DoFullCalculationByIteration();
            }
        }

        /// <summary>
        /// This is triggered each time there is new data
        /// </summary>
        /// <param name="accelDataInGs"></param>
        /// <param name="gyroData"></param>
        /// <param name="quaternionData"></param>
        public void GetByIteration(List<MotionData> accelDataInGs, List<MotionData> gyroData, List<QuaternionData> quaternionData)
        {
            // Feeds a new chunk through the AddTo methods and then recomputes every final result
            // from what has been processed so far.
            DoCalculationIteration(accelDataInGs, gyroData, quaternionData);
            CalculateFinalResults();
        }

        #endregion

        #region Even Data Setup

        /// <summary>
        /// Keeps only samples strictly after the test start, resamples each stream at a step of 1
        /// between its own first and last timestamp, then trims all three to the shortest length.
        /// First() and Last() throw when a stream has no samples after the start.
        /// </summary>
        private void GetEvenlySpacedData()
        {
            List<MotionData> accelData;
            List<MotionData> gyroData;
            List<QuaternionData> quaternionData;

            // When both starts are null, TestStartDate.GetValueOrDefault() gives
            // DateTime.MinValue, so the date branch keeps every sample stamped later than that.
            if (TestStartTimestamp != null)
            {
                var testStart = TestStartTimestamp.GetValueOrDefault();
                accelData = AccelData.Where(x => x.SensorTimestampMs > testStart).ToList();
                gyroData = GyroData.Where(x => x.SensorTimestampMs > testStart).ToList();
                quaternionData = QuaternionData.Where(x => x.SensorTimestampMs > testStart).ToList();
            }
            else
            {
                var testStart = TestStartDate.GetValueOrDefault();
                accelData = AccelData.Where(x => x.OccurredOn > testStart).ToList();
                gyroData = GyroData.Where(x => x.OccurredOn > testStart).ToList();
                quaternionData = QuaternionData.Where(x => x.OccurredOn > testStart).ToList();
            }


            // Only the accel call passes true as the fourth argument.
            var evenAccel = accelData.GetEvenlySpacedData(1, accelData.First().SensorTimestampMs, accelData.Last().SensorTimestampMs, true);
            var evenGyro = gyroData.GetEvenlySpacedData(1, gyroData.First().SensorTimestampMs, gyroData.Last().SensorTimestampMs);
            var evenQuat = quaternionData.GetEvenlySpacedData(1, quaternionData.First().SensorTimestampMs, quaternionData.Last().SensorTimestampMs);

            // Trimming to the shortest stream keeps index i at the same instant in every channel.
            // For example, counts 5000, 4998 and 5001 leave 4998 in each.
            var dataCount = Math.Min(Math.Min(evenAccel.Count, evenQuat.Count), evenGyro.Count);
            if (evenAccel.Count > dataCount) evenAccel = evenAccel.Take(dataCount).ToList();
            if (evenGyro.Count > dataCount) evenGyro = evenGyro.Take(dataCount).ToList();
            if (evenQuat.Count > dataCount) evenQuat = evenQuat.Take(dataCount).ToList();

            EvenAccelData = evenAccel;
            EvenGyroData = evenGyro;
            EvenQuaternionData = evenQuat;
        }

        #endregion

        /// <summary>
        /// Interleaves the three lists one sample at a time (accel, gyro, quat) so that each
        /// channel advances at about the same rate; the longest list sets the number of rounds.
        /// </summary>
        public void DoCalculationIteration(List<MotionData> accelDataInGs, List<MotionData> gyroData, List<QuaternionData> quaternionData)
        {
            var loopIterations = MatlabAbstractions.max(quaternionData.Count, MatlabAbstractions.max(gyroData.Count, accelDataInGs.Count));
            for (var i = 0; i < loopIterations; i++)
            {
                if (i < accelDataInGs.Count) AddToAccel(accelDataInGs[i]);
                if (i < gyroData.Count) AddToGyro(gyroData[i]);
                if (i < quaternionData.Count) AddToQuat(quaternionData[i]);
                // Stops mid-chunk once five squats are counted, so the remaining samples are never
                // appended.
                if (ShouldTerminateStream) return;
            }
        }

        #region Iteration Methods

        /// <summary>
        /// Appends a gyro sample and resamples the span from two samples back to this one, so that
        /// interpolation always has three raw points. Outside streaming mode nothing is appended,
        /// and the two previous samples must be passed in.
        /// </summary>
        public void AddToGyro(MotionData data, MotionData prevData = null, MotionData prevPrevData = null)
        {
            if (IsStreamingData)
            {
                if (GyroData.Count >= 2)
                {
                    // Reading the last two samples and appending the new one happen under one
                    // lock, so another caller can't slip a sample in between.
                    lock (GyroData)
                    {
                        prevPrevData = GyroData[GyroData.Count - 2];
                        prevData = GyroData[GyroData.Count - 1];
                        GyroData.Add(data);
                    }
                }
                else
                {
                    GyroData.Add(data);
                }
            }

            // Resampling starts only after two earlier samples exist and the older one lies at or
            // after the test start; without a start value the condition fails and nothing is
            // processed.
            if ((!ShouldTerminateStream)
                && prevData != null
                && prevPrevData != null
                && (TestStartTimestamp != null && prevPrevData.SensorTimestampMs >= TestStartTimestamp.GetValueOrDefault() ||
                TestStartTimestamp == null && TestStartDate != null && prevPrevData.OccurredOn >= TestStartDate.GetValueOrDefault()))
            {
                // Resumes one unit after the last resampled timestamp so no instant is emitted
                // twice. With no resampled data yet, it starts at the oldest of the three raw
                // points.
                double lastEvenStart = prevPrevData.SensorTimestampMs;
                if (EvenGyroData.LastOrDefault() != null)
                    lastEvenStart = EvenGyroData.Last().SensorTimestampMs + 1;

                // Three raw points span the new interval even when lastEvenStart lies before
                // prevData.
                var twoPoints = new List<MotionData> { prevPrevData, prevData, data };
                var newData = twoPoints.GetEvenlySpacedData(1, lastEvenStart, data.SensorTimestampMs);

                // The resampled points go to both the Even list and the per-axis arrays, which
                // keeps their lengths equal.
                EvenGyroData.AddRange(newData);
                GYROX.AddRange(newData.Select(i => i.RotationX));
                GYROY.AddRange(newData.Select(i => i.RotationY));
                GYROZ.AddRange(newData.Select(i => i.RotationZ));

                if (!ShouldTerminateStream)
                {
                    DataPointAdded();
                }
            }
        }

        /// <summary>
        /// Same flow as AddToGyro for accelerometer samples, except that the resampling call passes
        /// true as its fourth argument.
        /// </summary>
        public void AddToAccel(MotionData data, MotionData prevData = null, MotionData prevPrevData = null)
        {
            if (IsStreamingData)
            {
                if (AccelData.Count >= 2)
                {
                    lock (AccelData)
                    {
                        prevPrevData = AccelData[AccelData.Count - 2];
                        prevData = AccelData[AccelData.Count - 1];
                        AccelData.Add(data);
                    }
                }
                else
                {
                    AccelData.Add(data);
                }
            }

            if (!ShouldTerminateStream
                && prevData != null
                && prevPrevData != null
                && (TestStartTimestamp != null && prevPrevData.SensorTimestampMs >= TestStartTimestamp.GetValueOrDefault() ||
                TestStartTimestamp == null && TestStartDate != null && prevPrevData.OccurredOn >= TestStartDate.GetValueOrDefault()))
            {
                var lastEvenStart = prevPrevData.SensorTimestampMs;
                if (EvenAccelData.LastOrDefault() != null)
                    lastEvenStart = EvenAccelData.Last().SensorTimestampMs + 1;

                var twoPoints = new List<MotionData> { prevPrevData, prevData, data };
                var newData = twoPoints.GetEvenlySpacedData(1, lastEvenStart, data.SensorTimestampMs, true);

                EvenAccelData.AddRange(newData);
                ACCX.AddRange(newData.Select(i => i.AccelerationX));
                ACCY.AddRange(newData.Select(i => i.AccelerationY));
                ACCZ.AddRange(newData.Select(i => i.AccelerationZ));

                if (!ShouldTerminateStream)
                {
                    DataPointAdded();
                }
            }
        }

        /// <summary>
        /// Same flow as AddToGyro for quaternion samples, feeding the four QUAT arrays.
        /// </summary>
        public void AddToQuat(QuaternionData data, QuaternionData prevData = null, QuaternionData prevPrevData = null)
        {
            if (IsStreamingData)
            {
                if (QuaternionData.Count >= 2)
                {
                    lock (QuaternionData)
                    {
                        prevPrevData = QuaternionData[QuaternionData.Count - 2];
                        prevData = QuaternionData[QuaternionData.Count - 1];
                        QuaternionData.Add(data);
                    }
                }
                else
                {
                    QuaternionData.Add(data);
                }
            }

            if (!ShouldTerminateStream
                && prevData != null
                && prevPrevData != null
                && (TestStartTimestamp != null && prevPrevData.SensorTimestampMs >= TestStartTimestamp.GetValueOrDefault() ||
                TestStartTimestamp == null && TestStartDate != null && prevPrevData.OccurredOn >= TestStartDate.GetValueOrDefault()))
            {
                double lastEvenStart = prevPrevData.SensorTimestampMs;
                if (EvenQuaternionData.LastOrDefault() != null)
                    lastEvenStart = EvenQuaternionData.Last().SensorTimestampMs + 1;

                var twoPoints = new List<QuaternionData> { prevPrevData, prevData, data };
                var newData = twoPoints.GetEvenlySpacedData(1, lastEvenStart, data.SensorTimestampMs);

                EvenQuaternionData.AddRange(newData);
                QUATW.AddRange(newData.Select(i => i.QW));
                QUATX.AddRange(newData.Select(i => i.QX));
                QUATY.AddRange(newData.Select(i => i.QY));
                QUATZ.AddRange(newData.Select(i => i.QZ));

                if (!ShouldTerminateStream)
                {
                    DataPointAdded();
                }
            }
        }

        /// <summary>
        /// Only indices that exist in all three resampled channels can be processed, so the
        /// smallest count decides how far the calculation may advance.
        /// </summary>
        private void DataPointAdded()
        {
            var dataCount = new[] { EvenQuaternionData.Count, EvenGyroData.Count, EvenAccelData.Count }.Min();
            if (dataCount > lastDataCountNumber)
            {
                lastDataCountNumber = dataCount;
                ContinueCalculationIteration(dataCount);
            }
        }

        /// <summary>
        /// Processes each index from the stored position up to dataCount - 1. The newest common
        /// index therefore waits until the next increase. The lock keeps overlapping callers from
        /// processing one index twice.
        /// </summary>
        private void ContinueCalculationIteration(int dataCount)
        {
            lock (lastProcessedIndex)
            {
                if (ShouldTerminateStream) return;

                // Example: with Index at 40 and dataCount 43, indices 40, 41 and 42 run and Index
                // ends at 43.
                while (lastProcessedIndex.Index < dataCount)
                {
                    if (ShouldTerminateStream) break;
                    DoCalculationIteration(lastProcessedIndex.Index);
                    lastProcessedIndex.Index++;
                }
            }
        }

        /// <summary>
        /// One step of the streaming pipeline for a single 1-based index: angles, gravity removal,
        /// projection, integration and then squat detection. Each step reads results stored at
        /// index - 1, so indices must be processed strictly in ascending order starting at 1.
        /// </summary>
        private void DoCalculationIteration(int stop_point)
        {
            if (ShouldTerminateStream) return;

            try
            {
                #region calc theta, phi, psi, gravX, gravY, gravZ, linearActX, linearActY, linearActZ

                // Converts the quaternion at this index into the three angles; theta and phi are
                // stored as they come, while psi becomes relative to the first sample.
                var purel = MathExtensions.GetTaitBryanAngles(QUATW.MVal(stop_point),
                    QUATX.MVal(stop_point),
                    QUATY.MVal(stop_point),
                    QUATZ.MVal(stop_point));

                var psi_temp = purel.psi;
                var theta_temp = purel.theta;
                var phi_temp = purel.phi;

                theta.SetMVal(stop_point, theta_temp);
                phi.SetMVal(stop_point, phi_temp);

                // The first heading becomes the zero reference, so the X and Y projections follow
                // the starting direction rather than absolute yaw.
                if (stop_point == 1)
                {
                    initial_psi = psi_temp;
                    psi.SetMVal(stop_point, 0);
                }
                else
                {
                    psi.SetMVal(stop_point, psi_temp - initial_psi);
                }

                // Unwraps jumps across ±π. For example, psi going from 3.1 to -3.1 differs by 6.2,
                // which exceeds 3π/2 ≈ 4.71, so 2π is added and the value becomes about 3.18.
                if (stop_point > 1)
                {
                    if (psi.MVal(stop_point) - psi.MVal(stop_point - 1) > 3 * pi / 2)
                    {
                        psi.SetMVal(stop_point, psi.MVal(stop_point) - 2 * pi);
                    }
                    else if (psi.MVal(stop_point - 1) - psi.MVal(stop_point) > 3 * pi / 2)
                    {
                        psi.SetMVal(stop_point, psi.MVal(stop_point) + 2 * pi);
                    }

                    if (phi.MVal(stop_point) - phi.MVal(stop_point - 1) > 3 * pi / 2)
                    {
                        phi.SetMVal(stop_point, phi.MVal(stop_point) - 2 * pi);
                    }
                    else if (phi.MVal(stop_point - 1) - phi.MVal(stop_point) > 3 * pi / 2)
                    {
                        phi.SetMVal(stop_point, phi.MVal(stop_point) + 2 * pi);
                    }
                }

                // With g = -1, the expected gravity reading in g. At theta = phi = 0 this gives GX
                // = 0, GY = 0 and GZ = -1, so a z reading of -1 g gives zero linear acceleration.
                GX = -g * MatlabAbstractions.sin(theta.MVal(stop_point));
                GY = g * MatlabAbstractions.cos(theta.MVal(stop_point)) * MatlabAbstractions.sin(phi.MVal(stop_point));
                GZ = g * MatlabAbstractions.cos(theta.MVal(stop_point)) * MatlabAbstractions.cos(phi.MVal(stop_point));

                // Subtracts gravity, flips the sign and converts from g to m/s² by multiplying by
                // 9.81.
                linearACCx.SetMVal(stop_point, -(ACCX.MVal(stop_point) - GX) * 9.81);
                linearACCy.SetMVal(stop_point, -(ACCY.MVal(stop_point) - GY) * 9.81);
                linearACCz.SetMVal(stop_point, -(ACCZ.MVal(stop_point) - GZ) * 9.81);
                #endregion

                #region calculate acceleration projection in z, x, y direction
                // The Z projection uses the third row of the Z-Y-X (psi, theta, phi) body-to-world
                // rotation matrix, so it does not depend on heading.
                var temp1 = -linearACCx.MVal(stop_point) * MatlabAbstractions.sin(theta.MVal(stop_point));
                var temp2 = linearACCy.MVal(stop_point) * MatlabAbstractions.sin(phi.MVal(stop_point)) * MatlabAbstractions.cos(theta.MVal(stop_point));
                var temp3 = linearACCz.MVal(stop_point) * MatlabAbstractions.cos(phi.MVal(stop_point)) * MatlabAbstractions.cos(theta.MVal(stop_point));

                AccProjectiononZ.SetMVal(stop_point, temp1 + temp2 + temp3);

                // The X projection uses the first row of the same rotation, with psi relative to
                // the starting heading.
                var temp4 = linearACCx.MVal(stop_point) * MatlabAbstractions.cos(psi.MVal(stop_point)) * MatlabAbstractions.cos(theta.MVal(stop_point));
                var temp5 = linearACCy.MVal(stop_point) * (-MatlabAbstractions.cos(phi.MVal(stop_point)) * MatlabAbstractions.sin(psi.MVal(stop_point)) + MatlabAbstractions.cos(psi.MVal(stop_point)) * MatlabAbstractions.sin(phi.MVal(stop_point)) * MatlabAbstractions.sin(theta.MVal(stop_point)));
                var temp6 = linearACCz.MVal(stop_point) * (MatlabAbstractions.sin(phi.MVal(stop_point)) * MatlabAbstractions.sin(psi.MVal(stop_point)) + MatlabAbstractions.cos(psi.MVal(stop_point)) * MatlabAbstractions.cos(phi.MVal(stop_point)) * MatlabAbstractions.sin(theta.MVal(stop_point)));

                AccProjectiononX.SetMVal(stop_point, temp4 + temp5 + temp6);

                // The Y projection uses the second row of the rotation.
                var temp7 = linearACCx.MVal(stop_point) * MatlabAbstractions.cos(theta.MVal(stop_point)) * MatlabAbstractions.sin(psi.MVal(stop_point));
                var temp8 = linearACCy.MVal(stop_point) * (MatlabAbstractions.cos(phi.MVal(stop_point)) * MatlabAbstractions.cos(psi.MVal(stop_point)) + MatlabAbstractions.sin(psi.MVal(stop_point)) * MatlabAbstractions.sin(phi.MVal(stop_point)) * MatlabAbstractions.sin(theta.MVal(stop_point)));
                var temp9 = linearACCz.MVal(stop_point) * (-MatlabAbstractions.sin(phi.MVal(stop_point)) * MatlabAbstractions.cos(psi.MVal(stop_point)) + MatlabAbstractions.sin(psi.MVal(stop_point)) * MatlabAbstractions.cos(phi.MVal(stop_point)) * MatlabAbstractions.sin(theta.MVal(stop_point)));

                AccProjectiononY.SetMVal(stop_point, temp7 + temp8 + temp9);
                #endregion

                #region do integration to get z direction velocity and displacement
                // Velocity and displacement start at zero and then use the trapezoid rule with dt
                // = 1 ms. For example, accelerations 0.2 and 0.4 add (0.2 + 0.4) × 0.001 / 2 =
                // 0.0003 m/s.
                if (stop_point == 1)
                {
                    vertical_velo.SetMVal(stop_point, 0);
                    vertical_disp.SetMVal(stop_point, 0);
                }
                else
                {
                    vertical_velo.SetMVal(stop_point, vertical_velo.MVal(stop_point - 1) + (AccProjectiononZ.MVal(stop_point - 1) + AccProjectiononZ.MVal(stop_point)) * dt / 2);
                    vertical_disp.SetMVal(stop_point, vertical_disp.MVal(stop_point - 1) + (vertical_velo.MVal(stop_point - 1) + vertical_velo.MVal(stop_point)) * dt / 2);
                }
                #endregion

                #region squat counting, conditions to run (incoming data array length larger than 2*window), and detrend between squat cycles (to be verified)
                // Runs once more than 2 × window samples exist. That guarantees ci - window is at
                // least 1 and puts ci + window exactly at the newest sample.
                if (stop_point > 2 * window)
                {
                    // The candidate lags by window samples, so a full window on both sides already
                    // exists.
                    var ci = (int)(stop_point - window);

                    // ci counts as a phi peak when no value within ±window samples is larger.
                    if (phi.MVal(ci) == MatlabAbstractions.max(phi.MRange(ci - window, ci + window)))
                    {
                        var ex = ci;

                        // Find nearest gyro-zero crossing or stop-and-move spot to the left
                        for (ex = ci; ex >= ci - gyro_limit; ex--)
                        {
                            // A near-zero GYROX, or a sign change from its value at ci, ends the
                            // search. If none is found within gyro_limit, ex ends at ci -
                            // gyro_limit - 1.
                            if (MatlabAbstractions.abs(GYROX.MVal(ex)) < 0.01 || GYROX.MVal(ci) * GYROX.MVal(ex) <= 0)
                            {
                                break;
                            }
                        }

                        var id = ci;

                        // Find nearest gyro-zero crossing or stop-and-move spot to the right
                        for (id = ci; id <= ci + gyro_limit; id++)
                        {
                            if (MatlabAbstractions.abs(GYROX.MVal(id)) < 0.01 || GYROX.MVal(ci) * GYROX.MVal(id) <= 0)
                            {
                                break;
                            }
                        }

                        // The right-side crossing is used when it is no farther than the left one
                        // and lies strictly within gyro_limit. The left one is used when it is
                        // strictly closer. Otherwise ci itself is the detrend point.
                        if (id - ci <= ci - ex && id - ci < gyro_limit)   // right side is closer
                        {
                            // Removes from the pin_point to id segment a velocity drift that ramps
                            // linearly from 0 to tempslope0; tempint is the ramp's displacement
                            // over time t = 0..ns ms in seconds.
                            var ns = id - pin_point;                // ns is the number of samples that are being detrended
                            var tempslope0 = vertical_velo.MVal(id) - vertical_velo.MVal(pin_point);    // tempslope will create the slope that will match the end condition of velocity
                            // tempint(t) = tempslope0 / (2T) × t² + v(pin) × t with T = ns / 1000.
                            // Example: ns = 1000, v(pin) = 0, v(id) = 0.2 gives 0.1 t², which
                            // reaches 0.1 m at the end.
                            var tempint = tempslope0 / (2 * ns / 1000d) * MatlabAbstractions.square(MatlabAbstractions.ArrayFromRange(0, ns, 1) / 1000d) + vertical_velo.MVal(pin_point) * MatlabAbstractions.ArrayFromRange(0, ns, 1) / 1000d;
                            var tempdisp2 = vertical_disp.MRange(pin_point, id) - tempint;       // tempint is the ramp velocity integrated to a displacement

                            // Accepted only if the corrected segment dips more than
                            // vertical_threshold (0.15 m) below both its first and last values;
                            // otherwise nothing is changed and pin_point stays.
                            if (tempdisp2.MVal(-1) - MatlabAbstractions.min(tempdisp2) > vertical_threshold && tempdisp2.MVal(1) - MatlabAbstractions.min(tempdisp2) > vertical_threshold)
                            {
                                squat_points.SetMVal(id, 1);
                                squat_count = squat_count + 1;
                                // Writes the corrected segment back and shifts everything after id
                                // by the same end correction, so the series stays continuous.
                                vertical_disp.SetMRange(pin_point, id, tempdisp2);
                                vertical_disp.SetMRange(id + 1, -1, vertical_disp.MRange(id + 1, -1) - tempint.MVal(-1));
                                // After the ramp is subtracted, velocity at id equals velocity at
                                // pin_point, and every later sample is lowered by the same
                                // tempslope0.
                                vertical_velo.SetMRange(pin_point, id, vertical_velo.MRange(pin_point, id) - MatlabAbstractions.linspace(0, tempslope0, ns + 1));
                                vertical_velo.SetMRange(id + 1, -1, vertical_velo.MRange(id + 1, -1) - tempslope0);
                                // Only this branch also lowers AccProjectiononZ over the segment.
                                AccProjectiononZ.SetMRange(pin_point, id, AccProjectiononZ.MRange(pin_point, id) - tempslope0);
                                pin_point = id;
                            }
                        }
                        else if (ci - ex < id - ci)  // left side is closer
                        {
                            // Same correction as the right-side branch, but ending at the left
                            // crossing ex.
                            var ns = ex - pin_point;
                            var tempslope0 = vertical_velo.MVal(ex) - vertical_velo.MVal(pin_point);
                            var tempint = tempslope0 / (2 * ns / 1000d) * MatlabAbstractions.square(MatlabAbstractions.ArrayFromRange(0, ns, 1) / 1000d) + vertical_velo.MVal(pin_point) * MatlabAbstractions.ArrayFromRange(0, ns, 1) / 1000d;
                            var tempdisp2 = vertical_disp.MRange(pin_point, ex) - tempint;

                            if (tempdisp2.MVal(-1) - MatlabAbstractions.min(tempdisp2) > vertical_threshold && tempdisp2.MVal(1) - MatlabAbstractions.min(tempdisp2) > vertical_threshold)
                            {
                                squat_points.SetMVal(ex, 1);
                                squat_count = squat_count + 1;
                                vertical_disp.SetMRange(pin_point, ex, tempdisp2);
                                vertical_disp.SetMRange(ex + 1, -1, vertical_disp.MRange(ex + 1, -1) - tempint.MVal(-1));
                                vertical_velo.SetMRange(pin_point, ex, vertical_velo.MRange(pin_point, ex) - MatlabAbstractions.linspace(0, tempslope0, ns + 1));
                                vertical_velo.SetMRange(ex + 1, -1, vertical_velo.MRange(ex + 1, -1) - tempslope0);
                                pin_point = ex;
                            }
                        }
                        else
                        {
                            // Neither crossing qualified, so the segment ends at the phi peak ci
                            // itself.
                            var ns = ci - pin_point;
                            var tempslope0 = vertical_velo.MVal(ci) - vertical_velo.MVal(pin_point);
                            var tempint = tempslope0 / (2 * ns / 1000d) * MatlabAbstractions.square(MatlabAbstractions.ArrayFromRange(0, ns, 1) / 1000d) + vertical_velo.MVal(pin_point) * MatlabAbstractions.ArrayFromRange(0, ns, 1) / 1000d;
                            var tempdisp2 = vertical_disp.MRange(pin_point, ci) - tempint;

                            if (tempdisp2.MVal(-1) - MatlabAbstractions.min(tempdisp2) > vertical_threshold && tempdisp2.MVal(1) - MatlabAbstractions.min(tempdisp2) > vertical_threshold)
                            {
                                squat_points.SetMVal(ci, 1);
                                squat_count = squat_count + 1;
                                vertical_disp.SetMRange(pin_point, ci, tempdisp2);
                                vertical_disp.SetMRange(ci + 1, -1, vertical_disp.MRange(ci + 1, -1) - tempint.MVal(-1));
                                vertical_velo.SetMRange(pin_point, ci, vertical_velo.MRange(pin_point, ci) - MatlabAbstractions.linspace(0, tempslope0, ns + 1));
                                vertical_velo.SetMRange(ci + 1, -1, vertical_velo.MRange(ci + 1, -1) - tempslope0);
                                pin_point = ci;
                            }
                        }

                        // Identify when there is no gyro-zero crossing within the past 30 samples, AND we are at the initial yaw, we find the previous detrend point and detrend
                    }
                    else if (phi.MVal(ci) > phi.MVal(1) - 0.1 && (MatlabAbstractions.abs(GYROX.MVal(ci)) < 0.01 || GYROX.MVal(ci) * GYROX.MVal(ci - 1) <= 0))
                    {
                        // Same detrend at ci, reached when ci is no phi peak but phi is within 0.1
                        // of its first value and GYROX is near zero or changes sign between ci - 1
                        // and ci.
                        var ns = ci - pin_point;
                        var tempslope0 = vertical_velo.MVal(ci) - vertical_velo.MVal(pin_point);
                        var tempint = tempslope0 / (2 * ns / 1000d) * MatlabAbstractions.square(MatlabAbstractions.ArrayFromRange(0, ns, 1) / 1000d) + vertical_velo.MVal(pin_point) * MatlabAbstractions.ArrayFromRange(0, ns, 1) / 1000d;
                        var tempdisp2 = vertical_disp.MRange(pin_point, ci) - tempint;

                        if (tempdisp2.MVal(-1) - MatlabAbstractions.min(tempdisp2) > vertical_threshold && tempdisp2.MVal(1) - MatlabAbstractions.min(tempdisp2) > vertical_threshold)
                        {
                            squat_points.SetMVal(ci, 1);
                            squat_count = squat_count + 1;
                            vertical_disp.SetMRange(pin_point, ci, tempdisp2);
                            vertical_disp.SetMRange(ci + 1, -1, vertical_disp.MRange(ci + 1, -1) - tempint.MVal(-1));
                            vertical_velo.SetMRange(pin_point, ci, vertical_velo.MRange(pin_point, ci) - MatlabAbstractions.linspace(0, tempslope0, ns + 1));
                            vertical_velo.SetMRange(ci + 1, -1, vertical_velo.MRange(ci + 1, -1) - tempslope0);
                            pin_point = ci;
                        }
                    }

                    // The fifth counted squat ends the session: further steps return at once, and
                    // the index reached is saved in the field.
                    if (squat_count == 5)
                    {
                        ShouldTerminateStream = true;
                        this.stop_point = stop_point;
                        return;
                    }
                }
                #endregion
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Calculation

        /// <summary>
        /// Sets the constants and new empty arrays. This has to happen before any AddTo or
        /// per-index call, because those append to and index into these arrays.
        /// </summary>
        public void SetupCalculation()
        {
            // Fixed values; body_height is used in centimetres for the depth target T_H.
            body_mass = 92.9864;
            body_height = 187.97;
            QUATW = new MatlabArray();
            QUATX = new MatlabArray();
            QUATY = new MatlabArray();
            QUATZ = new MatlabArray();
            GYROX = new MatlabArray();
            GYROY = new MatlabArray();
            GYROZ = new MatlabArray();
            ACCX = new MatlabArray();
            ACCY = new MatlabArray();
            ACCZ = new MatlabArray();
            psi = new MatlabArray();
            phi = new MatlabArray();
            theta = new MatlabArray();
            // Gravity in units of g, negative to match the sensor's sign convention used in the
            // GX, GY and GZ formulas.
            g = -1;
            linearACCx = new MatlabArray();
            linearACCy = new MatlabArray();
            linearACCz = new MatlabArray();
            // One sample per millisecond, matching the resampling step of 1 and the /1000
            // conversions used throughout.
            dt = 1d / 1000d;
            AccProjectiononZ = new MatlabArray();
            AccProjectiononY = new MatlabArray();
            AccProjectiononX = new MatlabArray();
            vertical_velo = new MatlabArray();
            vertical_disp = new MatlabArray();
            // The first detrend segment starts at the first sample.
            pin_point = 1;
            vertical_threshold = 0.15;
            // 300 samples, about 0.3 s at 1 ms per sample.
            window = 30 * 10;
            gyro_limit = 30;
            squat_count = 0;
            squat_points = new MatlabIndexArray();
        }

        /// <summary>
        /// Batch mode loads the resampled lists into the channel arrays in one go instead of
        /// appending per sample.
        /// </summary>
        private void SetupFullData()
        {
            QUATW = new MatlabArray(EvenQuaternionData.Select(i => i.QW).ToList());
            QUATX = new MatlabArray(EvenQuaternionData.Select(i => i.QX).ToList());
            QUATY = new MatlabArray(EvenQuaternionData.Select(i => i.QY).ToList());
            QUATZ = new MatlabArray(EvenQuaternionData.Select(i => i.QZ).ToList());
            GYROX = new MatlabArray(EvenGyroData.Select(i => i.RotationX).ToList());
            GYROY = new MatlabArray(EvenGyroData.Select(i => i.RotationY).ToList());
            GYROZ = new MatlabArray(EvenGyroData.Select(i => i.RotationZ).ToList());
            ACCX = new MatlabArray(EvenAccelData.Select(i => i.AccelerationX).ToList());
            ACCY = new MatlabArray(EvenAccelData.Select(i => i.AccelerationY).ToList());
            ACCZ = new MatlabArray(EvenAccelData.Select(i => i.AccelerationZ).ToList());
        }

        /// <summary>
        /// Replays every index in order. Once the fifth squat sets ShouldTerminateStream, the later
        /// calls return immediately, but the loop still advances stop_point to length(QUATW) + 1.
        /// </summary>
        private void DoFullCalculationByIteration()
        {
            stop_point = 1;
            while (stop_point <= length(QUATW))
            {
                DoCalculationIteration(stop_point);
                stop_point = stop_point + 1;
            }

            CalculateFinalResults();
        }

        #region Final Calcs

        /// <summary>
        /// Turns the processed data into per-squat phases and scores. standing_pos, the angle
        /// series and the projections must already be filled. With no detrend points, standing_pos
        /// is empty, every per-squat array has length zero, and the means below are taken over
        /// empty arrays.
        /// </summary>
        public void CalculateFinalResults()
        {
            #region find important key-frames for each squat trial, obtain falling/raising times and spatial measurements
            // standing_pos becomes the sorted detrend indices, one per counted squat.
            standing_pos = find<int>(squat_points, 1); // find the key-frames where the detrending happens

            //this parameter is used to calculate the local peaks inside one period of squat. 
            //if it is too small, some fake peaks could happen due to the small bump and drift of acceleration
            //if it is too large, less points could be identified for calculation the scores
            //it should be determined based on the sampling frequency
            //the larger is sampling frequecny, the larger spacing_theta could be
            var spacing_theta = 500;

            //in this case, theta[k] =(max or min) only theta[k] is its local peak in a period of 2*spacing_theta
            theta_peak_pos = zeros_index(1, length(theta));

            // A theta peak is an index that is the largest or smallest value within ±500 samples.
            // Near the end the window is cut at the last sample, and the last 100 samples are
            // never tested.
            for (var k = spacing_theta + 1; k <= length(theta) - 100; k++)
            {
                if (k > length(theta) - spacing_theta)
                {
                    if (theta.MVal(k) == max(theta.MRange(k - spacing_theta, -1)) || theta.MVal(k) == min(theta.MRange(k - spacing_theta, -1)))
                    {
                        theta_peak_pos.SetMVal(k, 1);
                    }
                }
                else
                {
                    if (theta.MVal(k) == max(theta.MRange(k - spacing_theta, k + spacing_theta)) || theta.MVal(k) == min(theta.MRange(k - spacing_theta, k + spacing_theta)))
                    {
                        theta_peak_pos.SetMVal(k, 1);
                    }
                }
            }


            // The indices of all theta extremes, in ascending order.
            var peak_index = find<int>(theta_peak_pos, 1);

            #region find the zero-crossing after the peak of theta

            // After each theta extreme, marks the first later index where GYROZ changes sign or
            // hits zero, searching no further than stop_point.
            var yaw_zero_crossing_point = zeros(1, stop_point);

            for (var k = 1; k <= length(peak_index); k++)
            {
                // If the loop finishes without a break, zero_point_index ends at stop_point + 1,
                // and the check below skips marking it.
                var zero_point_index = peak_index.MVal(k) + 1;
                for (zero_point_index = peak_index.MVal(k) + 1; zero_point_index <= stop_point; zero_point_index++)
                {
                    if (GYROZ.MVal(peak_index.MVal(k)) * GYROZ.MVal(zero_point_index) <= 0)
                    {
                        break;
                    }
                }
                if (zero_point_index <= stop_point)
                    yaw_zero_crossing_point.SetMVal(zero_point_index, 1);
            }

            var yaw_zero_crossing_index = find<double>(yaw_zero_crossing_point, 1);
            #endregion

            // Copies, so the vertical detrend below leaves vertical_velo and vertical_disp
            // unchanged.
            vz = new MatlabArray(vertical_velo);//vertical velocity without adjustment
            dz = new MatlabArray(vertical_disp);//vertical displacement without adjustment

            //Use the detrend points to alter the v and d signal between the detrend points so as to 
            //get rid of the drifted characteristics during the squat period
            if (length(standing_pos) > 1)
            {
                // Subtracts a linear ramp between consecutive standing points so dz returns to the
                // same level at each one. Example: with dz = 0.04 at the first standing point
                // 1000, a ramp from 0 to 0.04 is removed over samples 1 to 1000, and every later
                // sample drops by 0.04.
                for (var k = 1; k <= length(standing_pos); k++)
                {
                    if (k == 1)//beginning
                    {
                        var left_index = standing_pos.MVal(1);//the index of first standing point
                        var tempdisp2 = dz.MVal(standing_pos.MVal(1));

                        // The first ramp has left_index values over samples 1..s1; the middle
                        // ramps have left_index + 1 values because they include both end points.
                        dz.SetMRange(1, standing_pos.MVal(1), dz.MRange(1, standing_pos.MVal(1)) - linspace(0, tempdisp2, left_index));
                        dz.SetMRange(standing_pos.MVal(1) + 1, -1, dz.MRange(standing_pos.MVal(1) + 1, -1) - tempdisp2);  //final part where detrend is not applicable
                        vz.SetMRange(1, standing_pos.MVal(1), vz.MRange(1, standing_pos.MVal(1)) - tempdisp2);    //assume no drift using acceleration after each squat event
                    }
                    else               //in the middle
                    {
                        // Middle segments remove only the rise between two standing points, so the
                        // value already corrected at the earlier point stays put because the ramp
                        // starts at 0.
                        var left_index = standing_pos.MVal(k) - standing_pos.MVal(k - 1);
                        var tempdisp2 = dz.MVal(standing_pos.MVal(k)) - dz.MVal(standing_pos.MVal(k - 1));

                        dz.SetMRange(standing_pos.MVal(k - 1), standing_pos.MVal(k), dz.MRange(standing_pos.MVal(k - 1), standing_pos.MVal(k)) - linspace(0, tempdisp2, left_index + 1));
                        dz.SetMRange(standing_pos.MVal(k) + 1, -1, dz.MRange(standing_pos.MVal(k) + 1, -1) - tempdisp2);  //final part where detrend is not applicable
                        vz.SetMRange(standing_pos.MVal(k - 1), standing_pos.MVal(k), vz.MRange(standing_pos.MVal(k - 1), standing_pos.MVal(k)) - tempdisp2);    //assume no drift using acceleration after each squat event          
                    }
                }
            }
            #endregion

            #region Get Y-AxisDisplacement
            // The Y axis is integrated twice, first from the raw projection and then again after
            // the acceleration is corrected so velocity has no drift between standing points.
            vy = new MatlabArray();
            dy = new MatlabArray();

            vy.SetMVal(1, 0);
            dy.SetMVal(1, 0);

            // No copy is made here, unlike the X axis, so the corrections below are written into
            // the array held in tempay.
            var tempay = AccProjectiononY;

            // Velocity by the trapezoid rule; the first sample is fixed at 0.
            for (var k = 2; k <= length(tempay); k++)
            {
                vy.SetMVal(k, vy.MVal(k - 1) + (tempay.MVal(k - 1) + tempay.MVal(k)) * dt / 2);
            }

            for (var k = 2; k <= length(vy); k++)
            {
                dy.SetMVal(k, dy.MVal(k - 1) + (vy.MVal(k - 1) + vy.MVal(k)) * dt / 2);
            }

            // adjust the acceleration so that the velocity has no drift between standing points
            if (!isempty(standing_pos))
            {
                // The first segment removes a constant acceleration equal to the velocity reached
                // at the first standing point divided by its duration in seconds.
                for (var k = 1; k <= length(standing_pos); k++)
                {
                    if (k == 1)//beginning
                    {
                        var drift_accel = vy.MVal(standing_pos.MVal(1)) / (standing_pos.MVal(1) / 1000d);
                        tempay.SetMRange(1, standing_pos.MVal(1), tempay.MRange(1, standing_pos.MVal(1)) - drift_accel);
                    }
                    else               //in the middle
                    {
                        // In middle segments, the correction is a triangle that peaks at the
                        // midpoint, and its area equals the velocity gain. Example: Δv = 0.05 m/s
                        // over 1000 samples gives drift_accel = 2 × 0.05 / 1 = 0.1, and the
                        // triangle's area is 0.1 × 1 / 2 = 0.05.
                        var drift_accel = 2 * (vy.MVal(standing_pos.MVal(k)) - vy.MVal(standing_pos.MVal(k - 1))) / ((standing_pos.MVal(k) - standing_pos.MVal(k - 1)) / 1000d);
                        var mid_point = round((standing_pos.MVal(k) + standing_pos.MVal(k - 1)) / 2d);

                        // The first half ramps the subtraction up from 0 to drift_accel. The
                        // second half adds -drift_accel..0, which ramps it back down.
                        tempay.SetMRange(standing_pos.MVal(k - 1) + 1, mid_point, tempay.MRange(standing_pos.MVal(k - 1) + 1, mid_point) - linspace(0, drift_accel, mid_point - standing_pos.MVal(k - 1)));
                        tempay.SetMRange(mid_point + 1, standing_pos.MVal(k), tempay.MRange(mid_point + 1, standing_pos.MVal(k)) + linspace(-drift_accel, 0, standing_pos.MVal(k) - mid_point));
                    }
                }
            }

            // Integrates again from the corrected acceleration, overwriting every velocity and
            // displacement value except the first.
            for (var k = 2; k <= length(tempay); k++)
            {
                vy.SetMVal(k, vy.MVal(k - 1) + (tempay.MVal(k - 1) + tempay.MVal(k)) * dt / 2);
            }

            for (var k = 2; k <= length(vy); k++)
            {
                dy.SetMVal(k, dy.MVal(k - 1) + (vy.MVal(k - 1) + vy.MVal(k)) * dt / 2);
            }

            //using detrend points to get rid of the drift issue of displacement between last and current squat period
            if (length(standing_pos) > 1)
            {
                // Same ramp detrend of displacement between standing points as used for dz, here
                // applied to dy and vy.
                for (var k = 1; k <= length(standing_pos); k++)
                {
                    if (k == 1)//beginning
                    {
                        var left_index = standing_pos.MVal(1);//the index of first standing point
                        var tempdisp2 = dy.MVal(standing_pos.MVal(1));

                        dy.SetMRange(1, standing_pos.MVal(1), dy.MRange(1, standing_pos.MVal(1)) - linspace(0, tempdisp2, left_index));
                        dy.SetMRange(standing_pos.MVal(1) + 1, -1, dy.MRange(standing_pos.MVal(1) + 1, -1) - tempdisp2);  //final part where detrend is not applicable
                        vy.SetMRange(1, standing_pos.MVal(1), vy.MRange(1, standing_pos.MVal(1)) - tempdisp2);    //assume no drift using acceleration after each squat event
                    }
                    else               //in the middle
                    {
                        var left_index = standing_pos.MVal(k) - standing_pos.MVal(k - 1);
                        var tempdisp2 = dy.MVal(standing_pos.MVal(k)) - dy.MVal(standing_pos.MVal(k - 1));

                        dy.SetMRange(standing_pos.MVal(k - 1), standing_pos.MVal(k), dy.MRange(standing_pos.MVal(k - 1), standing_pos.MVal(k)) - linspace(0, tempdisp2, left_index + 1));
                        dy.SetMRange(standing_pos.MVal(k) + 1, -1, dy.MRange(standing_pos.MVal(k) + 1, -1) - tempdisp2);  //final part where detrend is not applicable
                        vy.SetMRange(standing_pos.MVal(k - 1) + 1, standing_pos.MVal(k), vy.MRange(standing_pos.MVal(k - 1) + 1, standing_pos.MVal(k)) - tempdisp2);    //assume no drift using acceleration after each squat event          
                    }
                }
            }
            #endregion

            #region Get X-AxisDisplacement
            vx = new MatlabArray();
            dx = new MatlabArray();

            vx.SetMVal(1, 0);
            dx.SetMVal(1, 0);
            // A copy, so the velocity corrections below leave AccProjectiononX unchanged for the
            // jerk calculation.
            var tempax = new MatlabArray((IEnumerable<double>)AccProjectiononX);//acceleration projection without adjustment

            for (var k = 2; k <= length(tempax); k++)
            {
                vx.SetMVal(k, vx.MVal(k - 1) + (tempax.MVal(k - 1) + tempax.MVal(k)) * dt / 2);
            }

            // X velocity is pinned to zero at the GYROZ crossings after theta extremes rather than
            // at the standing points, using the same ramp scheme.
            if (!isempty(yaw_zero_crossing_index))
            {
                for (var k = 1; k <= length(yaw_zero_crossing_index); k++)
                {
                    if (k == 1)//beginning
                    {
                        var left_index = yaw_zero_crossing_index.MVal(1);
                        var tempdisp2 = vx.MVal(yaw_zero_crossing_index.MVal(1));

                        // The ramp reaches vx at the first crossing, so vx becomes 0 there; every
                        // later value drops by the same amount.
                        vx.SetMRange(1, yaw_zero_crossing_index.MVal(1), vx.MRange(1, yaw_zero_crossing_index.MVal(1)) - linspace(0, tempdisp2, left_index));
                        vx.SetMRange(yaw_zero_crossing_index.MVal(1) + 1, -1, vx.MRange(yaw_zero_crossing_index.MVal(1) + 1, -1) - tempdisp2);  //final part where detrend is not applicable
                        tempax.SetMRange(1, yaw_zero_crossing_index.MVal(1), tempax.MRange(1, yaw_zero_crossing_index.MVal(1)) - tempdisp2);
                    }
                    else               //in the middle
                    {
                        var left_index = yaw_zero_crossing_index.MVal(k) - yaw_zero_crossing_index.MVal(k - 1);
                        var tempdisp2 = vx.MVal(yaw_zero_crossing_index.MVal(k)) - vx.MVal(yaw_zero_crossing_index.MVal(k - 1));

                        vx.SetMRange(yaw_zero_crossing_index.MVal(k - 1), yaw_zero_crossing_index.MVal(k), vx.MRange(yaw_zero_crossing_index.MVal(k - 1), yaw_zero_crossing_index.MVal(k)) - linspace(0, tempdisp2, left_index + 1));
                        vx.SetMRange(yaw_zero_crossing_index.MVal(k) + 1, -1, vx.MRange(yaw_zero_crossing_index.MVal(k) + 1, -1) - tempdisp2);  //final part where detrend is not applicable
                        tempax.SetMRange(yaw_zero_crossing_index.MVal(k - 1) + 1, yaw_zero_crossing_index.MVal(k), tempax.MRange(yaw_zero_crossing_index.MVal(k - 1) + 1, yaw_zero_crossing_index.MVal(k)) - tempdisp2);
                    }
                }
            }

            // X displacement comes from the corrected vx and is then detrended at the standing
            // points like dy and dz.
            for (var k = 2; k <= length(vx); k++)
            {
                dx.SetMVal(k, dx.MVal(k - 1) + (vx.MVal(k - 1) + vx.MVal(k)) * dt / 2);
            }

            //using detrend points to get rid of the drift issue of displacement between last and current squat period
            if (length(standing_pos) > 1)
            {
                for (var k = 1; k <= length(standing_pos); k++)
                {
                    if (k == 1)//beginning
                    {
                        var left_index = standing_pos.MVal(1);//the index of first standing point
                        var tempdisp2 = dx.MVal(standing_pos.MVal(1));

                        dx.SetMRange(1, standing_pos.MVal(1), dx.MRange(1, standing_pos.MVal(1)) - linspace(0, tempdisp2, left_index));
                        dx.SetMRange(standing_pos.MVal(1) + 1, -1, dx.MRange(standing_pos.MVal(1) + 1, -1) - tempdisp2);  //final part where detrend is not applicable
                        vx.SetMRange(1, standing_pos.MVal(1), vx.MRange(1, standing_pos.MVal(1)) - tempdisp2);    //assume no drift using acceleration after each squat event
                    }
                    else               //in the middle
                    {
                        var left_index = standing_pos.MVal(k) - standing_pos.MVal(k - 1);
                        var tempdisp2 = dx.MVal(standing_pos.MVal(k)) - dx.MVal(standing_pos.MVal(k - 1));

                        dx.SetMRange(standing_pos.MVal(k - 1), standing_pos.MVal(k), dx.MRange(standing_pos.MVal(k - 1), standing_pos.MVal(k)) - linspace(0, tempdisp2, left_index + 1));
                        dx.SetMRange(standing_pos.MVal(k) + 1, -1, dx.MRange(standing_pos.MVal(k) + 1, -1) - tempdisp2);  //final part where detrend is not applicable
                        vx.SetMRange(standing_pos.MVal(k - 1) + 1, standing_pos.MVal(k), vx.MRange(standing_pos.MVal(k - 1) + 1, standing_pos.MVal(k)) - tempdisp2);    //assume no drift using acceleration after each squat event          
                    }
                }
            }
            #endregion

            // determine squat trajectory, calculate the fall start and end and the raise start and end
            var raise_end_changes_detrend = ones_index(1, length(standing_pos));
            // Per-squat phase indices start at 1; when no later condition matches, the entry keeps
            // that 1.
            var fall_start_changes_detrend = ones_index(1, length(standing_pos));
            var fall_end_changes_detrend = ones_index(1, length(standing_pos));
            var raise_start_changes_detrend = ones_index(1, length(standing_pos));
            var lowest_point_dz_detrend = ones_index(1, length(standing_pos));
            var raise_duration = zeros(1, length(standing_pos));
            var fall_duration = zeros(1, length(standing_pos));

            // Per-squat height from the lowest point to the standing point, kept apart from the
            // per-sample vertical_disp series, which later samples keep extending.
            var squat_height = zeros(1, length(standing_pos));

            // For each squat, locates the lowest dz point, the fall phase that ends there and the
            // raise phase that leaves it, all within the stretch from the previous standing point
            // to this one.
            for (var k = 1; k <= length(standing_pos); k++)
            {
                if (k == 1)
                {
                    // The first squat searches from sample 1; MIndex gives the position of the
                    // minimum within that range.
                    var min_dz_changes_region_detrend = min(dz.MRange(1, standing_pos.MVal(1)));
                    var changes_min_dz_index_detrend = dz.MRange(1, standing_pos.MVal(1)).MIndex(min_dz_changes_region_detrend);
                    lowest_point_dz_detrend.SetMVal(1, changes_min_dz_index_detrend);
                    squat_height.SetMVal(1, dz.MVal(standing_pos.MVal(1)) - min_dz_changes_region_detrend);

                    var getV2 = dz.MRange(1, standing_pos.MVal(1));
                    // Samples within 5 mm of the minimum form the bottom. The first of them ends
                    // the fall and the last starts the raise.
                    var Dips = find(getV2, (double ci) => (ci < min_dz_changes_region_detrend + .005));

                    fall_end_changes_detrend.SetMVal(1, Dips.MVal(1));
                    raise_start_changes_detrend.SetMVal(1, Dips.MVal(-1));

                    //identify the raise end
                    for (var k2 = raise_start_changes_detrend.MVal(1) + 300; k2 <= standing_pos.MVal(1); k2++)
                    {
                        // The raise ends at the first index, at least 300 samples after the raise
                        // starts, where dz is above -1 cm and vz crosses from upward to downward,
                        // or where both dz and phi are back within 1 cm and 0.03 of their values
                        // at the standing point.
                        if ((dz.MVal(k2) > (-0.01) && vz.MVal(k2) >= 0 && vz.MVal(k2 + 1) <= 0) || (dz.MVal(k2) > (dz.MVal(standing_pos.MVal(k)) - 0.01) && phi.MVal(k2) > phi.MVal(standing_pos.MVal(k)) - 0.03))
                        {
                            raise_end_changes_detrend.SetMVal(1, k2);
                            break;
                        }
                    }

                    //identify the fall start
                    for (var k2 = fall_end_changes_detrend.MVal(1) - 1; k2 >= 1; k2--)
                    {
                        // The fall start is found by searching backward from the bottom for the
                        // last sample above -5 mm.
                        if (dz.MVal(k2) > (-0.005))
                        {
                            fall_start_changes_detrend.SetMVal(1, k2);
                            break;
                        }
                    }
                }

                else
                {
                    // Later squats search only between the previous and current standing points,
                    // so positions are relative and get standing_pos(k - 1) added back.
                    var min_dz_changes_region_detrend = min(dz.MRange(standing_pos.MVal(k - 1) + 1, standing_pos.MVal(k)));
                    var changes_min_dz_index_detrend = dz.MRange(standing_pos.MVal(k - 1) + 1, standing_pos.MVal(k)).MIndex(min_dz_changes_region_detrend);
                    lowest_point_dz_detrend.SetMVal(k, standing_pos.MVal(k - 1) + changes_min_dz_index_detrend);
                    squat_height.SetMVal(k, dz.MVal(standing_pos.MVal(k)) - min_dz_changes_region_detrend);

                    var getV = dz.MRange(standing_pos.MVal(k - 1) + 1, standing_pos.MVal(k));
                    var Dip = find(getV, (double ci) => (ci < min_dz_changes_region_detrend + .005));

                    raise_start_changes_detrend.SetMVal(k, standing_pos.MVal(k - 1) + Dip.MVal(-1));
                    fall_end_changes_detrend.SetMVal(k, standing_pos.MVal(k - 1) + Dip.MVal(1));

                    //identify the raise end
                    for (var k2 = raise_start_changes_detrend.MVal(k) + 300; k2 <= standing_pos.MVal(k); k2++)
                    {
                        if ((dz.MVal(k2) > (-0.01) && vz.MVal(k2) >= 0 && vz.MVal(k2 + 1) <= 0) || (dz.MVal(k2) > (dz.MVal(standing_pos.MVal(k)) - 0.01) && phi.MVal(k2) > phi.MVal(standing_pos.MVal(k)) - 0.03))
                        {
                            raise_end_changes_detrend.SetMVal(k, k2);
                            break;
                        }
                    }

                    //identify the fall start
                    for (var k2 = standing_pos.MVal(k - 1); k2 <= length(dz); k2++)
                    {
                        // Later fall starts are found by searching forward from the previous
                        // standing point for the first sample that is more than 1 cm lower and
                        // 0.04 lower in phi.
                        if (dz.MVal(k2) < (dz.MVal(standing_pos.MVal(k - 1)) - 0.01) && phi.MVal(k2) < (phi.MVal(standing_pos.MVal(k - 1)) - 0.04))
                        {
                            fall_start_changes_detrend.SetMVal(k, k2);
                            break;
                        }
                    }
                }

                // Index differences are milliseconds, so dividing by 1000 gives seconds. Example:
                // a fall from 2300 to 3100 lasts 0.8 s.
                fall_duration.SetMVal(k, (fall_end_changes_detrend.MVal(k) - fall_start_changes_detrend.MVal(k)) / 1000d);//unit: second
                raise_duration.SetMVal(k, (raise_end_changes_detrend.MVal(k) - raise_start_changes_detrend.MVal(k)) / 1000d);//unit: second
            }

            // The copy with 1 in front lists the cycle boundaries: entry k starts cycle k and
            // entry k + 1 ends it.
            stand_pos = new MatlabIndexArray(standing_pos);
            stand_pos.Insert(0, 1);

            // Each row holds (dy, dz) at a cycle start; xy_loc holds the same pair at that cycle's
            // fall end.
            var dz_dxdy = new MatlabMatrix(dy.MVals(stand_pos.MRange(1, -2)), dz.MVals(stand_pos.MRange(1, -2))); //point vector, the starting point of each squat cycle
            var xy_loc = new MatlabMatrix(dy.MVals(fall_end_changes_detrend), dz.MVals(fall_end_changes_detrend));
            var xy_loc2 = xy_loc - dz_dxdy; // remove the baseline
            // Row-wise length of the start-to-bottom vector in the dy-dz plane.
            var dist_y = sqrt(sum(square(xy_loc2), 2));//side length of the box using points at the lowest point and the starting point of a squat cycle
            // The forward angle of that vector. Example: Δy = 0.1 and Δz = -0.3 give a length of
            // 0.316 and an angle of asin(0.316) ≈ 18.4°.
            var temp = asin((xy_loc.GetColumn(1) - dz_dxdy.GetColumn(1)) / dist_y) * 180 / pi; // the value is the angle between the right-side angle and hypotenuse of the box, 0-90
            var GK_Angle = new MatlabArray();
            var temp2 = new MatlabMatrix();
            var avg_temp2 = new MatlabArray();

            // Same construction for the raise, from each cycle's end back to its raise start.
            var dz_dxdy2 = new MatlabMatrix(dy.MVals(stand_pos.MRange(2, -1)), dz.MVals(stand_pos.MRange(2, -1))); //point vector, the ending point of each squat cycle
            var xy_loc3 = new MatlabMatrix(dy.MVals(raise_start_changes_detrend), dz.MVals(raise_start_changes_detrend));
            var xy_loc4 = xy_loc3 - dz_dxdy2; // remove the baseline
            var dist_y2 = sqrt(sum(square(xy_loc4), 2));
            var raise_angle = asin((xy_loc3.GetColumn(1) - dz_dxdy2.GetColumn(1)) / dist_y2) * 180 / pi;
            var GK_Angle_RL = new MatlabArray();
            var temp2_x = new MatlabMatrix();

            // Same angles in the dx-dz plane, which give the lateral deviation during the fall and
            // the raise.
            var dx_dz_start = new MatlabMatrix(dx.MVals(stand_pos.MRange(1, -2)), dz.MVals(stand_pos.MRange(1, -2)));
            var xz_loc = new MatlabMatrix(dx.MVals(fall_end_changes_detrend), dz.MVals(fall_end_changes_detrend));
            var xz_loc2 = xz_loc - dx_dz_start; // remove the baseline
            var dist_xz = sqrt(sum(square(xz_loc2), 2));
            var lateral_angle_fall = asin((xz_loc.GetColumn(1) - dx_dz_start.GetColumn(1)) / dist_xz) * 180 / pi;

            var dx_dz_end = new MatlabMatrix(dx.MVals(stand_pos.MRange(2, -1)), dz.MVals(stand_pos.MRange(2, -1)));
            var xz_loc3 = new MatlabMatrix(dx.MVals(raise_start_changes_detrend), dz.MVals(raise_start_changes_detrend));
            var xz_loc4 = xz_loc3 - dx_dz_end; // remove the baseline
            var dist_xz2 = sqrt(sum(square(xz_loc4), 2));
            var lateral_angle_raise = asin((xz_loc3.GetColumn(1) - dx_dz_end.GetColumn(1)) / dist_xz2) * 180 / pi;

            #region determine the displacement and deviation angle conducted in the right/left time period
            var forward_deviation_score = zeros(1, length(standing_pos));
            var side_deviation_score = zeros(1, length(standing_pos));
            var lateral_angle_cut = 30d;
            var lateral_angle_score_LR = zeros(1, length(standing_pos));
            var lateral_angle_score_RL = zeros(1, length(standing_pos));
            var lateral_angle_score2_LR = zeros(1, length(standing_pos));
            var lateral_angle_score2_RL = zeros(1, length(standing_pos));
            var angle_cut = 5d;
            var angle_cut_score = 40d;

            var angle_squat_LR = new MatlabArray();
            var angle_squat_RL = new MatlabArray();

            var squat_depth = zeros(1, length(standing_pos));
            var squat_depth_score = zeros(1, length(standing_pos));
            // Target depth in metres: 2/7 of body height. For 187.97 cm this is about 0.537 m.
            var T_H = body_height * 2 / 7 / 100;
            var rythm_regulation = zeros(1, length(standing_pos));
            var xwalkingB = zeros(1, length(standing_pos));
            var d_avg = 0.03;

            var forward_angle = zeros(1, length(standing_pos));
            var left_angle = zeros(1, length(standing_pos));
            var right_angle = zeros(1, length(standing_pos));
            var forward_disp_max = zeros(1, length(standing_pos));
            var left_disp_max = zeros(1, length(standing_pos));
            var right_disp_max = zeros(1, length(standing_pos));

            // A curvature-style measure of the X motion, |a| / (1 + v²)^1.5, taken sample by
            // sample.
            var XJx = abs(tempax) / power(1d + square(vx), 1.5);

            var right_lateral_curve = zeros(1, length(standing_pos));
            var left_lateral_curve = zeros(1, length(standing_pos));

            var lateral_curvature_threshold = 0.5;
            var squat_angle_cut_min = 5d; //deg
            var squat_angle_cut_max = 50d; //deg

            // Scores each squat. Squat k uses rows k of the start, end and phase arrays built
            // above, so all of them must have one entry per standing point.
            for (var k = 1; k <= length(standing_pos); k++)
            {
                // Number of samples in the fall phase, both ends included.
                var fall_samples = fall_end_changes_detrend.MVal(k) - fall_start_changes_detrend.MVal(k) + 1;
                // Fall path points as rows of (dy, dz, 0), so the 3-D cross product below can be
                // used.
                var dz_dxy_LR = new MatlabMatrix(dy.MRange(fall_start_changes_detrend.MVal(k), fall_end_changes_detrend.MVal(k)), dz.MRange(fall_start_changes_detrend.MVal(k), fall_end_changes_detrend.MVal(k)), zeros(fall_samples, 1));
                var baseline_LR = repmat(Ixvabex.Common.Libraries.Extensions.Extensions.TryAdd((List<double>)dz_dxdy.GetRow(k), 0d), fall_samples, 1);
                var dz_dxy_LR2 = dz_dxy_LR - baseline_LR; // remove the baseline
                var aLR = repmat(Ixvabex.Common.Libraries.Extensions.Extensions.TryAdd((List<double>)xy_loc2.GetRow(k), 0d), fall_samples, 1);// vector in the new coordinate system created on the baseline of the box
                // For planar rows, the third column of the cross product is a1·b2 - a2·b1.
                // Dividing it by the chord length gives each point's signed distance from the
                // start-to-bottom line.
                var f1LR = cross(aLR, dz_dxy_LR2, 2);//cross product of current point vector and the baseline in the new coordinate system
                var d3ex_LR = f1LR.GetColumn(3);
                temp2.SetMVal(k, d3ex_LR / dist_y.MVal(k));
                avg_temp2.SetMVal(k, mean(temp2.MVal(k)));

                // The path's average bulge off the chord, turned into an angle against half the
                // chord length.
                angle_squat_LR.SetMVal(k, atan2(avg_temp2.MVal(k), dist_y.MVal(k) / 2) * 180 / pi);

                #region whether should include angle_squat into the overall angle for score calculation purpose
                // The bulge is added to the chord angle only when it exceeds 2.5° (angle_cut / 2).
                if (abs(angle_squat_LR.MVal(k)) > angle_cut / 2)
                {
                    GK_Angle.SetMVal(k, temp.MVal(k) + angle_squat_LR.MVal(k));
                }
                else
                {
                    GK_Angle.SetMVal(k, temp.MVal(k));
                }

                // Linear score from 100 at 5° down to 0 at 40°, clamped at 0. Example: 22.5° gives
                // 100 - 17.5 / 35 × 100 = 50.
                lateral_angle_score_LR.SetMVal(k, 100 - max(0d, (GK_Angle.MVal(k) - angle_cut)) / (angle_cut_score - angle_cut) * 100);

                if (lateral_angle_score_LR.MVal(k) < 0)
                {
                    lateral_angle_score_LR.SetMVal(k, 0);
                }

                // Square-root penalty that rises from 0 at 5°, capped at 100. Example: 22.5° gives
                // sqrt(0.5) × 100 ≈ 70.7.
                lateral_angle_score2_LR.SetMVal(k, sqrt(max(0d, (GK_Angle.MVal(k) - angle_cut)) / (angle_cut_score - angle_cut)) * 100);

                if (lateral_angle_score2_LR.MVal(k) > 100)
                {
                    lateral_angle_score2_LR.SetMVal(k, 100);
                }
                #endregion

                // The raise phase goes through the same chord, bulge and scoring steps, measured
                // from the cycle's end point.
                var raise_samples = raise_end_changes_detrend.MVal(k) - raise_start_changes_detrend.MVal(k) + 1;
                var dz_dxy_LR_right = new MatlabMatrix(dy.MRange(raise_start_changes_detrend.MVal(k), raise_end_changes_detrend.MVal(k)), dz.MRange(raise_start_changes_detrend.MVal(k), raise_end_changes_detrend.MVal(k)), zeros(raise_samples, 1));
                var baseline_RL = repmat(Ixvabex.Common.Libraries.Extensions.Extensions.TryAdd((List<double>)dz_dxdy2.GetRow(k), 0d), raise_samples, 1);
                var dz_dxy_RL_right = dz_dxy_LR_right - baseline_RL; // remove the baseline
                var aRL_right = repmat(Ixvabex.Common.Libraries.Extensions.Extensions.TryAdd((List<double>)xy_loc4.GetRow(k), 0d), raise_samples, 1);// vector in the new coordinate system created on the baseline of the box
                var f1RL_right = cross(aRL_right, dz_dxy_RL_right, 2);//cross product of current point vector and the baseline in the new coordinate system
                var d3ex_RL_right = f1RL_right.GetColumn(3);
                temp2_x.SetMVal(k, d3ex_RL_right / dist_y2.MVal(k));
                var avg_temp2_x = mean(temp2_x.MVal(k));

                angle_squat_RL.SetMVal(k, atan2(avg_temp2_x, dist_y2.MVal(k) / 2) * 180 / pi);

                #region whether the angle_squat should be included into the overall angle for score calculation purpose
                if (abs(angle_squat_RL.MVal(k)) > angle_cut / 2)
                {
                    GK_Angle_RL.SetMVal(k, raise_angle.MVal(k) + angle_squat_RL.MVal(k));
                }
                else
                {
                    GK_Angle_RL.SetMVal(k, raise_angle.MVal(k));
                }

                lateral_angle_score_RL.SetMVal(k, 100 - max(0d, (GK_Angle_RL.MVal(k) - angle_cut)) / (angle_cut_score - angle_cut) * 100);

                if (lateral_angle_score_RL.MVal(k) < 0)
                {
                    lateral_angle_score_RL.SetMVal(k, 0);
                }

                lateral_angle_score2_RL.SetMVal(k, sqrt(max(0d, (GK_Angle_RL.MVal(k) - angle_cut)) / (angle_cut_score - angle_cut)) * 100);

                if (lateral_angle_score2_RL.MVal(k) > 100)
                {
                    lateral_angle_score2_RL.SetMVal(k, 100);
                }
                #endregion

                #region squat depth and depth score
                // Depth is how far dz drops at the lowest point, in metres.
                squat_depth.SetMVal(k, -dz.MVal(lowest_point_dz_detrend.MVal(k)));
                // 100 when depth reaches T_H, falling with the square root of the shortfall.
                // Example: depth 0.30 m with T_H ≈ 0.537 gives 100 - sqrt(0.237 / 0.387) × 100 ≈
                // 21.7.
                squat_depth_score.SetMVal(k, 100 - sqrt(max(0d, T_H - squat_depth.MVal(k)) / (T_H - vertical_threshold)) * 100);

                if (squat_depth_score.MVal(k) < 0)
                {
                    squat_depth_score.SetMVal(k, 0);
                }
                #endregion

                // Takes the maximum over the GK_Angle entries filled so far, which are entries
                // 1..k, not over entry k alone.
                forward_angle.SetMVal(k, max(max(GK_Angle), max(GK_Angle_RL)));
                // lateral_angle_fall and lateral_angle_raise are already complete, so every squat
                // gets the same left and right angles here.
                left_angle.SetMVal(k, max(abs(min(lateral_angle_fall)), abs(min(lateral_angle_raise))));
                right_angle.SetMVal(k, max(max(0d, max(lateral_angle_fall)), max(0d, max(lateral_angle_raise))));

                // figure out the max. lateral displacement (left and right separately)
                forward_disp_max.SetMVal(k, max(dy.MRange(stand_pos.MVal(k), stand_pos.MVal(k + 1))));

                // Leftward is the negative part of dx and rightward the positive part, each 0 if
                // the cycle never goes that way.
                left_disp_max.SetMVal(k, abs(min(0d, min(dx.MRange(stand_pos.MVal(k), stand_pos.MVal(k + 1))))));//left measured by x
                right_disp_max.SetMVal(k, max(0d, max(dx.MRange(stand_pos.MVal(k), stand_pos.MVal(k + 1)))));//right measured by x

                #region regulation score measured by the lateral displacement while falling and raising
                var temp_RR_B = dx.MRange(fall_start_changes_detrend.MVal(k), fall_end_changes_detrend.MVal(k));
                // Near 100 when dx swings evenly around zero. Example: dx with mean 0.02 and mean
                // |dx| 0.02 divides by max(0.02, 0.03) = 0.03, giving 100 - 66.7 = 33.3.
                rythm_regulation.SetMVal(k, 100 - abs(mean(temp_RR_B)) / max(mean(abs(temp_RR_B)), d_avg) * 100);

                var temp_R_B = dx.MRange(raise_start_changes_detrend.MVal(k), raise_end_changes_detrend.MVal(k));
                xwalkingB.SetMVal(k, 100 - abs(mean(temp_R_B)) / max(mean(abs(temp_R_B)), d_avg) * 100);
                #endregion

                #region lateral deviation angle scores
                // Drops to 0 at 15°, half of lateral_angle_cut. Example: 7.5° gives 50.
                forward_deviation_score.SetMVal(k, max(0d, 100 - abs(lateral_angle_fall.MVal(k)) / lateral_angle_cut * 2 * 100));
                side_deviation_score.SetMVal(k, max(0d, 100 - abs(lateral_angle_raise.MVal(k)) / lateral_angle_cut * 2 * 100));
                #endregion

                #region lateral curvature score
                var temp_RR_B2 = XJx.MRange(fall_start_changes_detrend.MVal(k), fall_end_changes_detrend.MVal(k));
                // Percentage of fall-phase samples whose curvature measure exceeds 0.5.
                right_lateral_curve.SetMVal(k, (double)length(find(temp_RR_B2, (double l) => l > lateral_curvature_threshold)) / (double)length(temp_RR_B2) * 100);

                var temp_R_B2 = XJx.MRange(raise_start_changes_detrend.MVal(k), raise_end_changes_detrend.MVal(k));
                left_lateral_curve.SetMVal(k, (double)length(find(temp_R_B2, (double l) => l > lateral_curvature_threshold)) / (double)length(temp_R_B2) * 100);
                #endregion
            }
            #endregion

            #region statistical results
            // Scaling by 100 converts metres to centimetres.
            mean_squat_depth = mean(squat_depth) * 100;
            max_squat_depth = max(squat_depth) * 100;
            min_squat_depth = min(squat_depth) * 100;
            mean_forward_disp = mean(forward_disp_max) * 100;
            mean_left_disp = mean(left_disp_max) * 100;
            mean_right_disp = mean(right_disp_max) * 100;
            mean_forward_angle = mean(forward_angle);
            mean_left_angle = mean(left_angle);
            mean_right_angle = mean(right_angle);
            #endregion

            #region Depth score

            // Weights n..1 are applied to the sorted scores, so the value sorted first counts
            // most. Example: sorted 40, 60, 80 with weights 3, 2, 1 gives 320 / 6 ≈ 53.3.
            var temp_1 = sort(squat_depth_score);
            var index_Rhythm = new MatlabArray(ArrayFromRange(length(squat_depth_score), 1, -1));
            depth_score = sum(temp_1 * index_Rhythm) / sum(index_Rhythm);

            #endregion

            // The anterior score averages the fall and raise angle scores; the posterior score
            // does the same with the square-root penalty.
            anterior_score = mean(lateral_angle_score_LR + lateral_angle_score_RL) / 2;
            posterior_score = mean(lateral_angle_score2_LR + lateral_angle_score2_RL) / 2;
            // The posterior score is a penalty, so it enters as 100 minus itself.
            form_score = (anterior_score + 100 - posterior_score) / 2;

            #region Lateral symmetry

            // Averages the per-squat angle and dx-balance scores, then weights the two results 2:1
            // after sorting, the same way as the depth score.
            lateral_angle_symmetry_score = (mean(forward_deviation_score) + mean(side_deviation_score)) / 2;
            lateral_displacement_symmetry_score = (mean(xwalkingB) + mean(rythm_regulation)) / 2;
            var gaofenxingqingkuang = new MatlabArray(lateral_angle_symmetry_score, lateral_displacement_symmetry_score);
            var temp_sym = sort(gaofenxingqingkuang);
            index_Rhythm = new MatlabArray(ArrayFromRange(length(gaofenxingqingkuang), 1, -1));
            symmetry_score = sum(temp_sym * index_Rhythm) / sum(index_Rhythm);

            #endregion

            #region Consistency score

            // Each term is 100 minus twice the coefficient of variation, floored at 0. For depth,
            // the mean is taken above vertical_threshold. Example: fall times with std 0.1 s and
            // mean 1.0 s give 80.
            var depth_consis = max(0d, 100 - 2 * std(squat_depth) / (mean(squat_depth) - vertical_threshold) * 100);
            var fall_time_consis = max(0d, 100 - 2 * std(fall_duration) / mean(fall_duration) * 100);
            var raise_time_consis = max(0d, 100 - 2 * std(raise_duration) / mean(raise_duration) * 100);
            var time_score = (fall_time_consis + raise_time_consis) / 2;

            // Spread of the combined forward angles across squats, relative to their mean
            // magnitude.
            var angle_lateral = max(0d, 100 - 2 * std(GK_Angle) / mean(abs(GK_Angle)) * 100);
            var disp_lateral = max(0d, 100 - 2 * std(GK_Angle_RL) / mean(abs(GK_Angle_RL)) * 100);
            var lateral_deviation_score = (angle_lateral + disp_lateral) / 2;
            // The lateral angles divide by at least 15°, so small mean angles can't inflate the
            // penalty.
            var angle_forward = max(0d, 100 - 2 * std(lateral_angle_fall) / max(lateral_angle_cut / 2, mean(abs(lateral_angle_fall))) * 100);
            var angle_side = max(0d, 100 - 2 * std(lateral_angle_raise) / max(lateral_angle_cut / 2, mean(abs(lateral_angle_raise))) * 100);
            var deviation_score = (angle_forward + angle_side) / 2;
            // The four consistency parts are combined with weights 4, 3, 2, 1 after sorting.
            var cond = new MatlabArray(new[] { depth_consis, time_score, lateral_deviation_score, deviation_score });
            var temp_cond = sort(cond);
            index_Rhythm = new MatlabArray(ArrayFromRange(length(cond), 1, -1));
            consistency_score = sum(temp_cond * index_Rhythm) / sum(index_Rhythm);

            #endregion

            var accel_x = AccProjectiononX;
            // Sample-to-sample change of the X projection; the leading 0 restores the original
            // length so index k matches sample k again.
            var jerk_x = diff(accel_x);
            jerk_x.Insert(0, 0);
            var lateral_jerk_threshold = .02;

            var jerk_samples = zeros(1, length(standing_pos)); //preallocation of memery
            // Counts the samples from fall start to raise end whose jerk magnitude exceeds 0.02.
            for (var k = 1; k <= length(standing_pos); k++)
            {
                var temp_jerk = jerk_x.MRange(fall_start_changes_detrend.MVal(k), raise_end_changes_detrend.MVal(k));
                jerk_samples.SetMVal(k, length(find(temp_jerk, (double f) => abs(f) > lateral_jerk_threshold)));
            }

            var mean_jerk_samples = mean(jerk_samples);

            // Loses one point for every 10 jerk samples. Example: a mean of 300 gives 70.
            lateral_jerk_score = max(0d, 100 - mean_jerk_samples / 10);

            // 100 when at most 5% of samples are curved, 0 at 50% or more, clamped. Example: 20%
            // gives 30 / 45 × 100 ≈ 66.7.
            var temp_R_B_23 = (squat_angle_cut_max - right_lateral_curve) / (squat_angle_cut_max - squat_angle_cut_min) * 100;
            temp_R_B_23.SetMValWhere((l) => l < 0, 0d);
            temp_R_B_23.SetMValWhere((l) => l > 100, 100d);

            var temp_R_B_24 = (squat_angle_cut_max - left_lateral_curve) / (squat_angle_cut_max - squat_angle_cut_min) * 100;
            temp_R_B_24.SetMValWhere((l) => l < 0, 0d);
            temp_R_B_24.SetMValWhere((l) => l > 100, 100d);

            lateral_curvature_score = (mean(temp_R_B_23) + mean(temp_R_B_24)) / 2;

            // Control is the plain mean of consistency, jerk and curvature scores.
            control_score = (consistency_score + lateral_jerk_score + lateral_curvature_score) / 3;

            #region Calc Scores

            // The overall score combines control, symmetry, depth and form, both with
            // sort-then-weight (weights 4, 3, 2, 1, divided by 10) and as a plain mean.
            var latAngleRate = new MatlabArray(new[] { control_score, symmetry_score, depth_score, form_score });
            var temp_sco = sort(latAngleRate);
            index_Rhythm = new MatlabArray(ArrayFromRange(length(latAngleRate), 1, -1));
            score_weighted = sum(temp_sco * index_Rhythm) / sum(index_Rhythm);
            score_average = sum(latAngleRate) / length(latAngleRate);

            // Add first standing position
            standing_pos.Insert(0, 1);
            // standing_pos is rebuilt with find at the start of each call, so the inserted 1 only
            // affects the public value between calls.
            stand_pos = new MatlabIndexArray(standing_pos);

            #endregion
        }

        #endregion

        #endregion

        #region Other

        /// <summary>
        /// Builds one row per index of dx, pairing the motion series and angles at that index.
        /// Every series read here must be at least as long as dx; the rows are collected into a
        /// list before being returned.
        /// </summary>
        public IEnumerable<object> ExportTestXyzData()
        {
            var ps = dx.Select((x, i) => new
            {
                i,
                dx = dx[i],
                dy = dy[i],
                dz = dz[i],
                vx = vx[i],
                vy = vy[i],
                vz = vz[i],
                linearACCx = linearACCx[i],
                linearACCy = linearACCy[i],
                linearACCz = linearACCz[i],
                phi = phi[i],
                psi = psi[i],
                theta = theta[i],
            });

            var output = ps.ToList();
            return output;
        }

        /// <summary>
        /// Mutable counter wrapper used both as the next index to process and as the lock object in
        /// ContinueCalculationIteration.
        /// </summary>
        private class IndexHolder
        {
            public int Index { get; set; }
        }
        #endregion
    }

    #endregion
}

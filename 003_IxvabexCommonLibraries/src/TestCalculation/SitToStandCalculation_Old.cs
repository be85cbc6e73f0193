/*
 * Counts sit-to-stand repetitions from accelerometer and gyroscope samples and turns the count,
 * profile height and weight into velocity, force and power estimates. The constructor runs the
 * whole pipeline, so every result property is filled, or left at its default, once construction
 * returns. Both streams are resampled, acceleration is projected onto the resting gravity
 * direction, both signals are smoothed with moving means, and gyro peaks gated by the smoothed
 * acceleration are accepted as repetitions. SlidingWindowStatistics moves a window over doubles
 * and stores one StatsHolder per step, updating sum and sum of squared deviations incrementally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.Extensions;
using MathNet.Numerics.LinearAlgebra.Double;
using Ixvabex.Common.Libraries.Helpers;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    using Ixvabex.Common.Libraries.TestData;

    public class SitToStandCalculation_Old
    {
        public List<double> EvenGAccel;
        public List<double> EvenXGyro;

        private List<MotionData> AccelData { get; set; } 
        private List<MotionData> GyroData { get; set; } 

        /// <summary>
        /// Indices into the resampled signals where a repetition was accepted, in detection order.
        /// </summary>
        public List<int> StandDetectedLocations { get; set; } = new List<int>();
        public List<int> StandDetectedMs { get; set; } = new List<int>();

        public double? HeightMeters
        {
            get => _heightMeters;
            set => _heightMeters = value;
        }
        public double? WeightKilos
        {
            get => _weightKilos;
            set => _weightKilos = value;
        }
        public double? ProfileBmi { get; set; }

        public int SitToStandCount { get; set; } = 0;
        public double? StsMeanVelocity { get; set; }
        public double? StsMeanForce { get; set; }
        public double? StsMeanPower { get; set; }

        public double? AllometricStsPower { get; set; }

        public double? RelativeStsPower { get; set; }


        public List<double> PrimarySignal { get; set; }

        public List<double> FalseStartDetector { get; set; }

        public DateTime TestStartedTime { get; set; }

        public double GravOffsetAngle { get; set; }

        public double InitialMedianY { get; set; }
        public double InitialMedianZ { get; set; }
        public double InitialGravity { get; set; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? _heightMeters = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? _weightKilos = null;


        /// <summary>
        /// Height goes through InchesToMeters and weight through PoundsToKg before storage;
        /// detection runs here, so results are ready as soon as the object exists.
        /// </summary>
        public SitToStandCalculation_Old(List<MotionData> accelDataInGs, List<MotionData> gyroDataInRads, DateTime testStartedTime, double? profileHeight, double? profileWeight)
        {
            this.TestStartedTime = testStartedTime;
            this.HeightMeters = UnitConversion.InchesToMeters(profileHeight);
            this.WeightKilos = UnitConversion.PoundsToKg(profileWeight);
            this.AccelData = accelDataInGs;
            this.GyroData = gyroDataInRads;
            GetSitToStandScore();
        }

        private void GetSitToStandScore()
        {
            // Both streams need more than 2000 samples; shorter input leaves the count at 0, the
            // lists empty and the signal and power properties null.
            if (AccelData.Count > 2000 && GyroData.Count > 2000)
            {
                SetCompositeXYZData();
                FindCorrespondingPeaks();
            }
            
        }

        private void SetCompositeXYZData()
        {
            // FindCorrespondingPeaks compares both resampled lists index by index, which relies on
            // the shared start time and 1.0 spacing.
            var evenTimeStampedAccelData = AccelData.GetEvenlySpacedData_OccurredOn(1.0, TestStartedTime, isAccel: true);
            var evenTimeStampedGyroData = GyroData.GetEvenlySpacedData_OccurredOn(1.0, TestStartedTime, isAccel: false);

            // The first 1000 Y and Z values are sorted and the values at positions 500 and 501
            // averaged to give the resting orientation; this needs at least 502 resampled samples.
            var firstTrimmedData = evenTimeStampedAccelData.Take(1000).Select(m => m.AccelerationY).OrderBy(m => m).ToList();
            var secondTrimmedData = evenTimeStampedAccelData.Take(1000).Select(m => m.AccelerationZ).OrderBy(m => m).ToList();
            InitialMedianY = (firstTrimmedData[500] + firstTrimmedData[501]) / 2;
            InitialMedianZ = (secondTrimmedData[500] + secondTrimmedData[501]) / 2;

            InitialGravity = Math.Sqrt(InitialMedianY * InitialMedianY + InitialMedianZ * InitialMedianZ);

            GravOffsetAngle = Math.Atan2(InitialMedianZ, InitialMedianY);

            //Removed gravity by projecting on two
            var sinAngle = Math.Sin(GravOffsetAngle);
            var cosAngle = Math.Cos(GravOffsetAngle);

            // Projects each sample onto the resting gravity direction so that 1 g along it maps to
            // 0; with angle 0, Y=1.1 gives 1.1×(−9.81)+9.81 = −0.981.
            EvenGAccel = evenTimeStampedAccelData.Select(m => ((m.AccelerationY * cosAngle + m.AccelerationZ * sinAngle) * -9.81) + 9.81).ToList();

            EvenXGyro = evenTimeStampedGyroData.Select(m => m.RotationX).ToList();
            // Acceleration is smoothed twice (250, then 500) and the gyro once (500); these two
            // lists drive every peak test below.
            FalseStartDetector = EvenGAccel.MovMean(250).MovMean(500);
            PrimarySignal = EvenXGyro.MovMean(500);
        }

        private void FindCorrespondingPeaks()
        {
            var lastPeak = 0;
            var maxBreak = Math.Min(FalseStartDetector.Count, PrimarySignal.Count);

            //find stand peaks
            for (var i = 1600; i < maxBreak - 500; i++)
            {
                // A repetition is a strict local maximum of the smoothed gyro above 0.3, also
                // above the values 50 back and 51 ahead, more than 1200 indices after the last
                // accepted peak, while the smoothed acceleration rises at i and at i−50 and is
                // higher 500 ahead than 499 behind.
                if (PrimarySignal[i] > 0.3 &&
                    PrimarySignal[i - 1] < PrimarySignal[i] &&
                    PrimarySignal[i + 1] < PrimarySignal[i] &&
                    PrimarySignal[i - 50] < PrimarySignal[i] &&
                    PrimarySignal[i + 51] < PrimarySignal[i] &&
                    lastPeak < i - 1200 &&
                    FalseStartDetector[i - 1] < FalseStartDetector[i] &&
                    FalseStartDetector[i - 51] < FalseStartDetector[i - 50] &&
                    FalseStartDetector[i + 500] > FalseStartDetector[i - 499])
                {
                    lastPeak = i;
                    StandDetectedLocations.Add(i);
                }
            }

            //get negative mean
            var negativePrimaryPeaksInRange = StandDetectedLocations.Select(x => PrimarySignal[x]).Where(x => x < 0).ToList();
            double? primarySignalNegativePeakMean = negativePrimaryPeaksInRange.Any() ? negativePrimaryPeaksInRange.Average() : (double?)null;


            //find stop peaks
            for (var i = maxBreak - 500; i < maxBreak - 1; i++)
            {
                if (PrimarySignal[i] > 0.3 &&
                    PrimarySignal[i - 1] < PrimarySignal[i] &&
                    PrimarySignal[i + 1] < PrimarySignal[i] &&
                    lastPeak < i - 1200 &&
                    PrimarySignal[i - 300] < PrimarySignal[i] &&
                    PrimarySignal[i - 50] < PrimarySignal[i] &&
                    FalseStartDetector[i - 51] < FalseStartDetector[i - 50])
                {
                    lastPeak = i;
                    StandDetectedLocations.Add(i);
                }
                else if (primarySignalNegativePeakMean != null &&
                    (((PrimarySignal[i] - primarySignalNegativePeakMean) / primarySignalNegativePeakMean) > -0.15) &&
                    PrimarySignal[i - 1] < PrimarySignal[i] &&
                    lastPeak < i - 1200 &&
                    PrimarySignal[i] > 0.05 &&
                    FalseStartDetector[i - 51] > FalseStartDetector[i - 50]) //Trying to find the gravity secondary correlation to the rotational primary 
                {
                    lastPeak = i;
                    StandDetectedLocations.Add(i);
                }
            }
            foreach (var loc in StandDetectedLocations)
            {
                // Shifts each location back by 1000, e.g. 2500 becomes 1500.
                StandDetectedMs.Add(loc - 1000);
            }
            SitToStandCount = StandDetectedLocations.Count;

            // Comparisons on the nullable height and weight are false for null, so a missing
            // profile value leaves every power output null.
            if (HeightMeters > 0 && WeightKilos > 0 && SitToStandCount > 0)
            {
                ProfileBmi = WeightKilos / (HeightMeters * HeightMeters);

                var legLength = UnitConversion.InchesToMeters(17);
                // Velocity is (half the height minus 17 passed through InchesToMeters) divided by
                // (30/count)×0.5; height 1.8, count 10 and a leg length of 0.4318 give 0.4682/1.5
                // ≈ 0.312. Nothing is clamped, so a half-height below the leg length makes this
                // and every later output negative.
                StsMeanVelocity = (((HeightMeters * .5) - legLength) / ((30.0/SitToStandCount)*.5));
                StsMeanForce = (WeightKilos * 0.9 * 9.81);
                // With 80 kg, force is 80×0.9×9.81 = 706.32 and power about 0.312×706.32 ≈ 220.5.
                StsMeanPower = StsMeanVelocity * StsMeanForce;
                AllometricStsPower = StsMeanPower / (Math.Pow((double)HeightMeters, 2));
                // Continuing the example: 220.5/3.24 ≈ 68.0, and dividing by BMI 80/3.24 ≈ 24.69
                // gives about 2.76.
                RelativeStsPower = AllometricStsPower / (ProfileBmi);
            }
        }






    }

    public class SlidingWindowStatistics
    {
        /// <summary>
        /// In AddRecords, LookAheadWindow values are queued before the first entry and as many
        /// drain steps follow the input; LookBackWindow sets when the oldest value starts being
        /// dropped.
        /// </summary>
        private int                             LookAheadWindow;
        private int                             LookBackWindow;
        private int                             RecordsProcessed;
        /// <summary>
        /// False means values are never dequeued, so each entry covers everything added so far.
        /// </summary>
        private bool                            IsFiniteWindow      = true;
        private Queue<IndexedValue>             Queue;

        public MatlabArray<StatsHolder>         Stats               = new MatlabArray<StatsHolder>();

        /// <summary>
        /// The list-and-window constructor sets Median, Min and Max but not DSquared; AddRecords
        /// sets DSquared but leaves Median, Min and Max at 0.
        /// </summary>
        public class StatsHolder
        {
            public double Count;
            public double Sum;
            public double Mean;
            public double Median;

            public double StdDev;
            public double DSquared;

            public double Max;
            public double Min;
        }

        private class IndexedValue : IComparable<IndexedValue>
        {
            public int    Index;
            public double Value;
            public IndexedValue(int index, double value)
            {
                Index = index;
                Value = value;
            }

            /// <summary>
            /// Ties on value fall back to index, so equal values stay separate SortedSet entries
            /// and Remove matches by value and index even for a different instance.
            /// </summary>
            public int CompareTo(IndexedValue other)
            {
                int valueComparison = Value.CompareTo(other.Value);
                if (valueComparison == 0)
                {
                    return Index.CompareTo(other.Index);
                }
                return valueComparison;
            }
        }

        /// <summary>
        /// Entry i covers input[i+1] through input[i+lookAheadWindow], because the preloaded window
        /// is shifted once before the first entry; this yields Count−lookAheadWindow entries, and
        /// input shorter than the window throws in the preload loop.
        /// </summary>
        public SlidingWindowStatistics(List<double> input, int lookAheadWindow)
        {
            // Initialize window.
            Queue<IndexedValue> window = new Queue<IndexedValue>();
            SortedSet<IndexedValue> sortedWindow = new SortedSet<IndexedValue>();

            var dSquared = new List<double>();
            double sum = 0;
            for (int j = 0; j < lookAheadWindow; j++)
            {
                double value = input[j];
                window.Enqueue(new IndexedValue(j, value));
                sortedWindow.Add(new IndexedValue(j, value));
                sum += value;
            }

            for (int i = 0; i < input.Count - lookAheadWindow; i++)
            {
                int newIndex = i + lookAheadWindow;
                double newValue = input[newIndex];
                IndexedValue oldEntry = window.Dequeue();
                var newEntry = new IndexedValue(newIndex, newValue);
                window.Enqueue(newEntry);
                sortedWindow.Add(newEntry);
                sortedWindow.Remove(oldEntry);

                sum += newValue - oldEntry.Value;

                double mean = sum / lookAheadWindow;
                // Median by position: window 4 averages sorted elements 1 and 2, window 5 takes
                // element 2.
                var windowMedian = lookAheadWindow % 2 == 1
                    ? sortedWindow.ElementAt(lookAheadWindow / 2).Value
                    : (sortedWindow.ElementAt((lookAheadWindow / 2) - 1).Value +
                        sortedWindow.ElementAt(lookAheadWindow / 2).Value) / 2;

                double std;
                if (!Stats.Any())
                {
                    // The first entry's deviation is turned back into a sum of squares by
                    // multiplying by window−1, matching the division used later.
                    std = window.Select(x => x.Value).ToList().StdDev();
                    dSquared.Add(std * std * (lookAheadWindow - 1));
                }
                else
                {
                    var prevStats = Stats[i - 1];
                    var prevDSquared = dSquared[i - 1];
                    // Swapping old for new changes the sum of squares by
                    // (new−old)(new+old−newMean−oldMean), so the window is never rescanned.
                    var newDSquared = prevDSquared + (newValue - oldEntry.Value) * (newValue + oldEntry.Value - mean - prevStats.Mean);
                    std = Math.Sqrt(newDSquared / (lookAheadWindow - 1));
                    dSquared.Add(newDSquared);
                }

                var stats = new StatsHolder()
                {
                    Count = window.Count,
                    Sum = sum,
                    Mean = mean,
                    Median = windowMedian,
                    StdDev = std,
                    Min = sortedWindow.First().Value,
                    Max = sortedWindow.Last().Value
                };
                Stats.Add(stats);
            }
        }

        /// <summary>
        /// Growing window: each stats entry covers every record added so far.
        /// </summary>
        public SlidingWindowStatistics() : this(false) { }

        public SlidingWindowStatistics(bool isFiniteWindow)
        {
            LookAheadWindow = 0;
            LookBackWindow = 0;
            IsFiniteWindow = isFiniteWindow;
            Queue = new Queue<IndexedValue>();
            RecordsProcessed = 0;
        }

        public SlidingWindowStatistics(List<double> input, int lookAheadWindow, int lookBackWindow)
        {
            LookAheadWindow = lookAheadWindow;
            LookBackWindow = lookBackWindow;
            Queue = new Queue<IndexedValue>();
            RecordsProcessed = 0;
            AddRecords(input);
        }

        public SlidingWindowStatistics(int lookAheadWindow, int lookBackWindow)
        {
            LookAheadWindow = lookAheadWindow;
            LookBackWindow = lookBackWindow;
            Queue = new Queue<IndexedValue>();
            RecordsProcessed = 0;
        }

        public void AddRecords(List<double> input)
        {
            // Sum and sum of squares resume from the last entry, and Queue persists, so repeated
            // calls continue one running window.
            var prevStats = Stats.LastOrDefault();
            double dSquared = prevStats?.DSquared ?? 0;
            double sum = prevStats?.Sum ?? 0;
            // The first LookAheadWindow steps only queue values, the next input.Count steps each
            // emit an entry, and the last LookBackWindow steps change only RecordsProcessed.
            for (int i = 0; i < LookAheadWindow + input.Count + LookBackWindow; i++)
            {
                if (i < LookAheadWindow)
                {
                    double value = input[i];
                    Queue.Enqueue(new IndexedValue(i, value));
                    sum += value;
                }
                else if (i < input.Count + LookAheadWindow)
                {
                    IndexedValue newEntry = null;
                    double? newValue = null;
                    int newIndex = Stats.Count;
                    // In the final LookAheadWindow emitting steps i is past the input, so nothing
                    // is added.
                    if (i < input.Count)
                    {
                        newValue = input[i];
                        newEntry = new IndexedValue(newIndex, (double)newValue);
                        Queue.Enqueue(newEntry);
                    }
                    IndexedValue oldEntry = null;
                    // With LookAheadWindow 0 and LookBackWindow 2, dropping starts at the fourth
                    // entry, after which the window holds 3 values.
                    if (IsFiniteWindow && newIndex >= LookBackWindow + 1)
                    {
                        oldEntry = Queue.Dequeue();
                    }
                    int count = Queue.Count;
                    sum += newValue.GetValueOrDefault() - (oldEntry?.Value ?? 0d);

                    double mean = sum / count;

                    double std;
                    if (!Stats.Any())
                    {
                        std = Queue.Select(x => x.Value).ToList().StdDev();
                        dSquared = std * std * (count - 1);
                    }
                    else if (oldEntry == null && newValue != null)
                    {
                        var prevStat = Stats[newIndex - 1];
                        // Growing without removal: from a sum of squares of 0 for [2], adding 4
                        // gives mean 3 and 0 + (4−3)(4−2) = 2, so std is √2 ≈ 1.414.
                        dSquared += ((double)newValue - mean) * ((double)newValue - prevStat.Mean);
                        std = Math.Sqrt(dSquared / (count - 1));
                    }
                    else if (newValue != null)
                    {
                        var prevStat = Stats[newIndex - 1];
                        dSquared += ((double)newValue - oldEntry.Value) * ((double)newValue + oldEntry.Value - mean - prevStat.Mean);
                        std = Math.Sqrt(dSquared / (count - 1));
                    }
                    else
                    {
                        // Drain steps report std 0 and keep the sum of squares, though the sum
                        // still loses any dropped value.
                        std = 0;
                    }

                    var stats = new StatsHolder()
                    {
                        Count = Queue.Count,
                        Sum = sum,
                        Mean = mean,
                        StdDev = std,
                        DSquared = dSquared
                    };
                    Stats.Add(stats);
                }
                RecordsProcessed = i;
            }
        }
    }
}

/*
 * Runs a timed motion test in which the phone records gyroscope, accelerometer and quaternion
 * samples while a metronome beeps every 1.5 seconds, then turns those samples into a score.
 * TestStarting resets the sample lists, subscribes to IMotionManager events and counts down.
 * TestStarted marks the start and begins the recursive StartMetronome, and TestFinished stops the
 * sensors, scores the samples and serializes everything into TrialData. While the test runs,
 * HandleScreenChange compares the current psi angle with the first one seen to drive GreenLevel
 * and the focus overlay. The score averages a wobble part, built from smoothed-versus-raw
 * deviations on each axis, and a sweep part, built from the size and consistency of rotation runs
 * to each side.
 */
using MvvmCross;
using MvvmCross.Base;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class CobaltArmsExtendedTestViewModel : TestViewModel
    {
        /// <summary>
        /// Stores a GreenIntensity value as an int. HandleScreenChange sets it from how far psi has
        /// moved from the baseline, and it is reset to None at the start and whenever the metronome
        /// stops.
        /// </summary>
        public int GreenLevel { get => _greenLevel; set => SetProperty(ref _greenLevel, value); }
        public bool IsFocusShowing { get => _isFocusShowing; set => SetProperty(ref _isFocusShowing, value); }
        public bool IsFocusTextShowing { get => _isFocusTextShowing; set => SetProperty(ref _isFocusTextShowing, value); }

        private readonly double GravityConst = -9.81;
        private DateTime TestStartedTime;
        private double TestStartedTimestamp;
        private IMotionManager Motion { get; }

        private List<MotionData> GyroData { get; set; }
        private List<MotionData> MotionData { get; set; }
        private List<QuaternionData> QuaternionData { get; set; }
        private List<DateTime> BeepTimeStamps { get; set; } = new List<DateTime>();
        private int NumberOfBeeps { get; set; }
        private bool TimesUp { get; set; }

        /// <summary>
        /// Baseline psi, taken from the first quaternion handled after motion updates start;
        /// StopMotionUpdates clears it so the next run takes a fresh baseline.
        /// </summary>
        private double? initPsi { get; set; }
        /// <summary>
        /// These thresholds are in radians, so they compare directly with the normalized angles in
        /// HandleScreenChange.
        /// </summary>
        private const double thirtyDegrees = 30.0 * (Math.PI / 180.0);
        private const double tenDegrees = 10.0 * (Math.PI / 180.0);
        private const double twentyFiveDegrees = 25 * (Math.PI / 180.0);

        private const double twoPi = 2 * Math.PI * (1.0 / 360.0);
        private int _greenLevel = (int)GreenIntensity.None;

        private bool _isFocusShowing = false;
        private bool _isFocusTextShowing = false;

        public CobaltArmsExtendedTestViewModel(Tests testType, int regulationMeasureId) : base(testType, regulationMeasureId)
        {
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();
            HasVueInstructions = true;
        }

        protected override async Task TestStarting()
        {
            // New lists for each run, so samples and beep times from an earlier attempt never end
            // up in this trial's data.
            GyroData = new List<MotionData>();
            MotionData = new List<MotionData>();
            QuaternionData = new List<QuaternionData>();
            NumberOfBeeps = 0;
            BeepTimeStamps = new List<DateTime>();

            // In dev mode no sensors are started, so the trial is later scored from empty lists.
            if (Constants.IsDevMode)
            {
                await CountdownAsync(1, false);
            }
            else
            {
                // Sensors start before the countdown, so samples taken during the countdown are
                // also added to the lists.
                StartMotionUpdates();
                await CountdownAsync(3, false);
            }

            DeviceManager.Vibrate();
            FlashLight();
            DeviceManager.PlaySound(SoundType.Tink);
        }

        protected override async Task TestStarted()
        {
            // If instructions are showing or the test has already ended by the time the countdown
            // finishes, nothing starts.
            if (IsTestComplete || IsShowingInstructions)
                return;

            GreenLevel = (int)GreenIntensity.None;
            IsFocusShowing = true;
            IsFocusTextShowing = true;
            TestState = TestStateEnum.TestStarted;
            TestStartedTime = DateTime.UtcNow;
            // Records a start point on the motion manager's own clock next to the UTC start time.
            TestStartedTimestamp = Motion.GetSystemClockElapsedMs();

            if (Constants.IsDevMode)
            {
                // Dev mode finishes after a short pause, without any metronome beeps.
                await Task.Delay(300);
                await TestFinished();
            }
            else
            {
                await StartMetronome();
            }
        }

        private async Task TestFinished()
        {
            if (IsTestComplete)
                return;

            StopMotionUpdates();
            HideLoading();

            TestState = TestStateEnum.TestComplete;

            CobaltArmsExtendedTestDisplayData displayData = GetCobaltScore();

            CobaltArmsExtendedTestData data = new CobaltArmsExtendedTestData
            {
                MotionData = MotionData,
                GyroData = GyroData,
                QuaternionData = QuaternionData,
                BeepTimeStamps = BeepTimeStamps,
                TestStartedDate = TestStartedTime,
                TestStartedTimestamp = TestStartedTimestamp
            };

            // Each part is clamped at 0 before averaging, so a wobble of 80 and a sweep of -10
            // give (80 + 0) / 2 = 40.
            TrialData.Score = (Math.Max(displayData.WobbleScore, 0) + Math.Max(displayData.SweepScore, 0)) / 2;
            // Data holds the raw samples and beep times; DisplayData holds the computed scores and
            // wobble components.
            TrialData.Data = JsonConvert.SerializeObject(data);
            TrialData.DisplayData = JsonConvert.SerializeObject(displayData);

            await CompleteTest(false);
        }

        /// <summary>
        /// Each call beeps once, records the time, waits 1.5 s and calls itself while IsTesting
        /// holds. The first call after 14 beeps ends the test, which gives about 21 s of beeping.
        /// If IsTesting becomes false during a wait, the sensors stop and the overlay hides, but
        /// TestFinished is not called from here.
        /// </summary>
        private async Task StartMetronome()
        {
            if (NumberOfBeeps < 14)
            {
                NumberOfBeeps++;
                BeepTimeStamps.Add(DateTime.UtcNow);
                // The sound runs on the thread pool and is not awaited, so the 1.5 s delay starts
                // at once.
                _ = Task.Run(PlaySound);
                await Task.Delay(1500);
                if (IsTesting)
                {
                    await StartMetronome();
                }
                else
                {
                    StopMotionUpdates();
                    GreenLevel = (int)GreenIntensity.None;
                    IsFocusShowing = false;
                    IsFocusTextShowing = false;
                }
            }
            else
            {
                TimesUp = true;
                StopMotionUpdates();
                GreenLevel = (int)GreenIntensity.None;
                IsFocusShowing = false;
                IsFocusTextShowing = false;
                await TestFinished();
            }
        }

        private async Task PlaySound()
        {
            DeviceManager.PlaySound(SoundType.Tink);
        }

        #region Motion Helper Methods
        /// <summary>
        /// Showing instructions stops the sensors and drops the sample. Once TimesUp is set, the
        /// next gyro or accel sample calls TestFinished, and later calls return early from it when
        /// IsTestComplete is true.
        /// </summary>
        private async void GyroDataChanged(object sender, MotionData data)
        {
            if (IsShowingInstructions)
            {
                StopMotionUpdates();
                return;
            }

            if (TimesUp)
            {
                StopMotionUpdates();
                await TestFinished();
            }
            else
            {
                GyroData.Add(data);
            }
        }

        private async void AccelDataChanged(object sender, MotionData data)
        {
            if (IsShowingInstructions)
            {
                StopMotionUpdates();
                return;
            }

            if (TimesUp)
            {
                StopMotionUpdates();
                await TestFinished();
            }
            else
            {
                MotionData.Add(data);
            }
        }

        private void QuaternionChanged(object sender, QuaternionData data)
        {
            if (IsShowingInstructions)
            {
                StopMotionUpdates();
                return;
            }

            if (TimesUp)
            {
                StopMotionUpdates();
                return;
            }

            QuaternionData.Add(data);
            // Screen feedback runs on the thread pool so the sensor callback returns at once.
            _ = Task.Run(() => HandleScreenChange(data));
        }

        private void StartMotionUpdates()
        {
            // Unsubscribing first keeps each handler attached only once, even when this method is
            // called twice.
            StopMotionUpdates();
            Motion.GyroDataChanged += GyroDataChanged;
            Motion.AccelDataChanged += AccelDataChanged;
            Motion.QuaternionChanged += QuaternionChanged;
            Motion.StartGyroMotionUpdates(0.001);
            Motion.StartAccelMotionUpdates(0.001);
            Motion.StartQuaternionUpdates(0.001);
        }

        private void StopMotionUpdates()
        {
            initPsi = null;
            Motion.GyroDataChanged -= GyroDataChanged;
            Motion.AccelDataChanged -= AccelDataChanged;
            Motion.QuaternionChanged -= QuaternionChanged;
            Motion.StopMotionUpdates();
        }
        #endregion

        private async void HandleScreenChange(QuaternionData data)
        {
            if (!IsTesting)
                return;

            // The quaternion is converted to Tait-Bryan angles, and only psi is used.
            MathExtensions.TaitBryanAngleData taitBryan = MathExtensions.GetTaitBryanAngles(data.QW, data.QX, data.QY, data.QZ);

            double psi = MathExtensions.NormalizeAngle(taitBryan.psi);

            if (initPsi == null)
            {
                initPsi = psi;
            }

            // Both directions are measured from the baseline. They are nullable because initPsi is
            // a double?.
            double? rightAngle = MathExtensions.NormalizeAngle(initPsi - psi);
            double? leftAngle = MathExtensions.NormalizeAngle(psi - initPsi);

            // The focus hint text hides once both measures reach 10° and stays hidden, because
            // nothing in this method shows it again.
            if (leftAngle != null && (leftAngle >= tenDegrees) && rightAngle != null && (rightAngle >= tenDegrees))
            {
                if (IsFocusTextShowing)
                    IsFocusTextShowing = false;
            }

            // Green feedback applies only to the two CobaltArmsExtended test types: Full when both
            // measures are at least 30°, OneQuarter at 25°, otherwise None. A level is assigned
            // only when it differs from the current one, which avoids needless property sets on
            // this high-rate path.
            if (this.Test == Tests.CobaltArmsExtended || this.Test == Tests.CobaltArmsExtendedPoor)
            {
                if (rightAngle != null && (rightAngle >= thirtyDegrees) && leftAngle != null && (leftAngle >= thirtyDegrees))
                {
                    if (GreenLevel != (int)GreenIntensity.Full)
                        GreenLevel = (int)GreenIntensity.Full;
                }
                else if ((rightAngle != null && (rightAngle >= twentyFiveDegrees) && leftAngle != null && (leftAngle >= twentyFiveDegrees)))
                {
                    if (GreenLevel != (int)GreenIntensity.OneQuarter)
                        GreenLevel = (int)GreenIntensity.OneQuarter;
                }
                else
                {
                    if (GreenLevel != (int)GreenIntensity.None)
                        GreenLevel = (int)GreenIntensity.None;
                }
            }
        }

        public enum GreenIntensity
        {
            None = 0,
            OneQuarter = 1,
            Full = 2
        }

        private CobaltArmsExtendedTestDisplayData GetCobaltScore()
        {
            var data = new CobaltArmsExtendedTestDisplayData();

            // Item1 is the clamped wobble score and Item2 the six per-axis components kept for
            // display.
            var wobble = DoWobbleCalculations();

            data.WobbleComponents = wobble.Item2;
            data.WobbleScore = wobble.Item1;

            data.SweepScore = DoSweepCalculations();

            return data;
        }

        /// <summary>
        /// Averages the six axis components and subtracts the average from 100. For example, an
        /// average of 30 gives 70, and any average above 100 is clamped to 0.
        /// </summary>
        private Tuple<double, List<double>> DoWobbleCalculations()
        {
            var gyros = this.DoGyroCalculations();
            var accels = this.DoAccelCalculations();

            var components = new List<double> { gyros.X, gyros.Y, gyros.Z, accels.X, accels.Y, accels.Z };
            var average = components.Average();

            var actual = Math.Max(100 - average, 0);

            return new Tuple<double, List<double>>(actual, components);
        }

        /// <summary>
        /// For each axis the gyro signal is smoothed twice with MovMean, and each smoothed value is
        /// compared with the raw sample one window earlier. A small offset is subtracted per
        /// sample, and the absolute value of the total becomes the component. X uses window 50 and
        /// offset 0.005, Z uses window 150 and offset 0.05, and Y uses window 50 and offset 0.1
        /// with the total divided by 10. With fewer samples than the window, the loop does not run
        /// and the component is 0.
        /// </summary>
        private XyzHolder DoGyroCalculations()
        {
            var RX = this.GyroData.Select(m => m.RotationX).MovMean(50).MovMean(50);
            var sumX = 0D;
            for (var i = 50; i < this.GyroData.Count; i++)
            {
                sumX += Math.Abs(RX[i] - this.GyroData[i - 50].RotationX) - 0.005;
            }
            sumX = Math.Abs(sumX);
            var RZ = this.GyroData.Select(m => m.RotationZ).MovMean(150).MovMean(150);
            var sumZ = 0D;
            for (var i = 150; i < this.GyroData.Count; i++)
            {
                sumZ += Math.Abs(RZ[i] - this.GyroData[i - 150].RotationZ) - 0.05;
            }
            sumZ = Math.Abs(sumZ / 1);

            var RY = this.GyroData.Select(m => m.RotationY).MovMean(50).MovMean(50);
            var sumY = 0D;
            for (var i = 50; i < this.GyroData.Count; i++)
            {
                sumY += Math.Abs(RY[i] - this.GyroData[i - 50].RotationY) - 0.1;
            }
            sumY = Math.Abs(sumY / 10);

            return new XyzHolder()
            {
                X = sumX,
                Z = sumZ,
                Y = sumY
            };
        }

        private XyzHolder DoAccelCalculations()
        {
            // Works like the gyro step, but only deviations above a threshold count. The
            // AccelerationY series (window 20) adds squares above 0.05, the AccelerationX series
            // (window 20) adds plain values above 0.25, and AccelerationZ (window 50) adds squares
            // above 0.015 and is then divided by 10.
            List<double> sAX = MotionData.Select(m => m.AccelerationY * 1).ToList();
            List<double> aAX = sAX.MovMean(20).MovMean(20);

            var sumX = 0D;
            // The smoothed value at i + 20 is compared with the raw value at i, so the loop stops
            // 20 short of the end and does not run with fewer than 20 samples.
            for (var i = 0; i < sAX.Count - 20; i++)
            {
                var result = Math.Abs(aAX[i + 20] - sAX[i]);
                if (result > .05)
                {
                    sumX += result * result;
                }
            }

            List<double> sAY = MotionData.Select(m => m.AccelerationX * 1).ToList();
            List<double> aAY = sAY.MovMean(20).MovMean(20);
            var sumY = 0D;
            for (var i = 0; i < sAY.Count - 20; i++)
            {
                var result = Math.Abs(aAY[i + 20] - sAY[i]);
                if (result > .25) sumY += result;
            }

            List<double> sAZ = MotionData.Select(m => m.AccelerationZ * 1).ToList();
            List<double> aAZ = sAZ.MovMean(50).MovMean(50);
            var sumZ = 0D;
            for (var i = 0; i < sAZ.Count - 50; i++)
            {
                var result = Math.Abs(aAZ[i + 50] - sAZ[i]);
                if (result > 0.015) sumZ += result * result;
            }
            sumZ = sumZ / 10.0;

            // The sums are swapped back here: X carries the AccelerationX-based sum and Y the
            // AccelerationY-based one.
            return new XyzHolder()
            {
                X = sumY,
                Y = sumX,
                Z = sumZ
            };
        }

        /**
         * Calculate movement in only one direction per sample. Then take the average of each component as the score
         */
        private double DoSweepCalculations()
        {
            // Roll is RotationY smoothed twice with window 60. Each later sample goes to positive
            // or negative according to the sign of the sample before it, with 0 added to the other
            // list. Both lists begin with a 0, so a run at the very start is still detected.
            var roll = this.GyroData.Select(m => m.RotationY).MovMean(60).MovMean(60);

            var positive = new List<double> { 0 };
            var negative = new List<double> { 0 };

            for (int i = 1; i < roll.Count - 1; i++)
            {
                if (roll[i - 1] > 0)
                {
                    positive.Add(Math.Abs(roll[i]));
                }
                else
                {
                    positive.Add(0);
                }

                if (roll[i - 1] < 0)
                {
                    negative.Add(Math.Abs(roll[i]));
                }
                else
                {
                    negative.Add(0);
                }
            }


            List<double> posSums = new List<double>();
            List<double> negSums = new List<double>();

            // A run starts where a list goes from 0 to nonzero and is summed up to the next 0, or
            // to the end. Each run yields one sweep total.
            for (int j = 1; j < positive.Count; j++)
            {
                if (positive[j - 1] == 0 && positive[j] > 0)
                {
                    // start positive sum
                    var nextZeroIndex = positive.FindIndex(j, m => m == 0);

                    if (nextZeroIndex > -1)
                    {
                        var sumToAdd = positive.GetRange(j, nextZeroIndex - j);
                        posSums.Add(sumToAdd.Sum());
                    }
                    else
                    {
                        var sumToAdd = positive.GetRange(j, positive.Count - j);
                        posSums.Add(sumToAdd.Sum());
                    }
                }

                if (negative[j - 1] == 0 && negative[j] > 0)
                {
                    // start negative sum
                    var nextZeroIndex = negative.FindIndex(j, m => m == 0);

                    if (nextZeroIndex > -1)
                    {
                        var sumToAdd = negative.GetRange(j, nextZeroIndex - j);
                        negSums.Add(sumToAdd.Sum());
                    }
                    else
                    {
                        var sumToAdd = negative.GetRange(j, negative.Count - j);
                        negSums.Add(sumToAdd.Sum());
                    }
                }
            }

            var leftScore = 0D;
            // The first and last runs are dropped, so a side needs at least three runs; with two
            // or fewer, that side scores 0.
            if (negSums.Count > 2)
            {
                //remove first and last
                List<double> negSumsFiltered = negSums.GetRange(1, negSums.Count - 2);
                var leftDiff = negSumsFiltered.Average() - 60;
                var meanNegDiff = Math.Abs(leftDiff);
                var negSD = negSumsFiltered.StdDev();
                // The score penalises distance from 60 and spread. For example, inner runs
                // averaging 70 with a standard deviation of 4 give 100 - (10 + 4) = 86.
                leftScore = 100 - (meanNegDiff + negSD);
            }

            var rightScore = 0D;
            if (posSums.Count > 2)
            {
                //remove first and last
                List<double> posSumsFiltered = posSums.GetRange(1, posSums.Count - 2);
                var rightDiff = posSumsFiltered.Average() - 60;
                var meanPosDiff = Math.Abs(rightDiff);
                var posSD = posSumsFiltered.StdDev();
                rightScore = 100 - (meanPosDiff + posSD);
            }

            // The two sides are averaged and the result is clamped at 0. A side with too few runs
            // counts as 0, so scores of 86 and 0 give 43.
            var actualScore = new double[] { leftScore, rightScore }.Average();
            return Math.Max(actualScore, 0);
        }

        /// <summary>
        /// Plain holder for one value per axis.
        /// </summary>
        private class XyzHolder
        {
            public double X;
            public double Y;
            public double Z;
        }
    }
}

/*
 * Runs a timed squat trial that records raw accelerometer, gyroscope and quaternion samples and
 * submits them as JSON with a score of zero. TestStarting clears the three lists and, outside dev
 * mode, subscribes to the motion manager before the countdown. TestStarted then awaits a
 * cancellable delay, and when that delay expires it calls TestFinished. TimesUp is shared between
 * the finish path and the sensor handlers: once it is set, each handler unsubscribes instead of
 * appending. ResetTest cancels the pending delay, so an abandoned trial never reaches
 * TestFinished.
 */
using MvvmCross;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class FunctionalSquatTestViewModel : TestViewModel
    {
        private IMotionManager Motion { get; }
        private List<MotionData> AccelData { get; set; }
        private List<MotionData> GyroData { get; set; }
        private List<QuaternionData> QuaternionData { get; set; }
        private bool TimesUp { get; set; }
        /// <summary>
        /// FunctionalSquatPreTx and FunctionalSquatPostTx run for 40000 ms; any other Test value
        /// gets 30000 ms.
        /// </summary>
        private int TestTimeMs => Test == Tests.FunctionalSquatPreTx || Test == Tests.FunctionalSquatPostTx ? 40000 : 30000;
        private CancellationTokenSource TestCancelToken { get; set; } = new CancellationTokenSource();
        private DateTime TestStartedTime;

        public FunctionalSquatTestViewModel(Tests testType, int regulationMeasureId) : base(testType, regulationMeasureId)
        {
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();
            HasVueInstructions = true;
        }

        protected override async Task TestStarting()
        {
            // Fresh lists for each attempt, so a retried test never carries samples from an
            // earlier run.
            AccelData = new List<MotionData>();
            GyroData = new List<MotionData>();
            QuaternionData = new List<QuaternionData>();
            TimesUp = false;
            if (Constants.IsDevMode)
            {
                // Dev mode never subscribes to the sensors, so the lists stay empty and serialize
                // as empty arrays.
                await CountdownAsync(1, false);
            }
            else
            {
                // Because it subscribes before the countdown, samples that arrive during the
                // countdown are stored too, unless IsShowingInstructions is set.
                StartMotionUpdates();
                await CountdownAsync(3, false);
            }
            DeviceManager.Vibrate();
            FlashLight();
            DeviceManager.PlaySound(SoundType.TestPing);
        }

        protected override async Task TestStarted()
        {
            // Stops here if the trial already finished or the instructions were brought back while
            // the countdown ran.
            if (IsTestComplete || IsShowingInstructions) return;
            TestState = TestStateEnum.TestStarted;
            // Recorded in UTC and serialized with the samples in TestFinished.
            TestStartedTime = DateTime.UtcNow;
            ShowTestingHud();
            if (Constants.IsDevMode)
            {
                await Task.Delay(300);
                await TestFinished();
            }
            else
            {
                // Awaits the whole 30000 or 40000 ms window, and returns without finishing if
                // ResetTest cancels it.
                await StartTimer();
            }

        }

        protected override void ResetTest()
        {
            if (TestState != TestStateEnum.ShowInstructions) TestState = TestStateEnum.ShowInstructions;
            // Cancelling makes the delay in StartTimer throw, so the reset trial never reaches
            // TestFinished.
            TestCancelToken.Cancel();
            // A new source is needed because a cancelled source's token stays cancelled and would
            // end every later delay at once.
            TestCancelToken = new CancellationTokenSource();
            base.ResetTest();
        }


        private async Task TestFinished()
        {
            // Set before the completion check, so the sensor handlers stop and unsubscribe even
            // when the test is already complete.
            TimesUp = true;
            if (IsTestComplete) return;
            StopMotionUpdates();
            HideLoading();

            TestState = TestStateEnum.TestComplete;
            // The score is fixed at 0; what the trial carries is the serialized raw samples.
            TrialData.Score = 0;
            var data = new FunctionalSquatTestData
            {
                TestStartedTime = TestStartedTime,
                MotionData = AccelData,
                GyroData = GyroData,
                QuaternionData = QuaternionData
            };
            // The accelerometer list is written under the JSON key motionData, as the attributes
            // on FunctionalSquatTestData specify.
            TrialData.Data = JsonConvert.SerializeObject(data);
            await CompleteTest(false);
        }


        private async Task StartTimer()
        {
            bool isCancelled = false;
            try
            {
                // Task.Delay throws TaskCanceledException when the token is cancelled, and that is
                // the only way isCancelled becomes true.
                await Task.Delay(TestTimeMs, TestCancelToken.Token);
            }
            catch (TaskCanceledException)
            {
                isCancelled = true;
            }

            if (!isCancelled)
                await TestFinished();
        }

        private void GyroDataChanged(object sender, MotionData data)
        {
            // Each of the three handlers detaches all sensors once instructions are shown or time
            // is up, so late events stop arriving instead of growing the lists.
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
            GyroData.Add(data);
        }


        private void AccelDataChanged(object sender, MotionData data)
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
            AccelData.Add(data);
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
        }

        private void StartMotionUpdates()
        {
            // Unsubscribing first keeps each handler attached once; a second += would deliver
            // every sample twice.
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
            Motion.GyroDataChanged -= GyroDataChanged;
            Motion.AccelDataChanged -= AccelDataChanged;
            Motion.QuaternionChanged -= QuaternionChanged;
            Motion.StopMotionUpdates();
        }
    }

    /// <summary>
    /// The serialized shape of a squat trial; the JsonProperty names become the keys inside
    /// TrialData.Data.
    /// </summary>
    public class FunctionalSquatTestData
    {
        [JsonProperty("testStartedTime")]
        public DateTime TestStartedTime { get; set; }

        [JsonProperty("motionData")]
        public List<MotionData> MotionData { get; set; }

        [JsonProperty("gyroData")]
        public List<MotionData> GyroData { get; set; }

        [JsonProperty("quaternionData")]
        public List<QuaternionData> QuaternionData { get; set; }
    }

}

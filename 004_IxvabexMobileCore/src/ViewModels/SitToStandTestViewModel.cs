/*
 * Runs a timed sit-to-stand trial. TestStarting clears the three sample lists and, outside dev
 * mode, subscribes to the motion manager, whose accelerometer, gyroscope and quaternion events
 * append to those lists. TestStarted records the start time, signals the user and waits out the
 * test time on a cancellable delay. If that wait ends normally, TestFinished stops the sensors,
 * passes the accelerometer and quaternion samples plus the profile's height and weight to
 * SitToStandCalculation, and stores raw and display JSON on TrialData. ResetTest cancels the wait,
 * so a reset trial never reaches TestFinished, and the shared TimesUp flag makes the handlers
 * detach instead of recording once time is up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestCalculation;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Mobile.Core.ViewModels
{
    /// <summary>
    /// 30-second sit-to-stand test: records accelerometer, gyroscope and quaternion samples for 30
    /// seconds with the device held against the chest, then counts the sit-to-stands and the power
    /// with SitToStandCalculation.
    /// </summary>
    public class SitToStandTestViewModel : TestViewModel
    {
        /// <summary>
        /// 30 seconds; dev mode waits only 300 ms instead.
        /// </summary>
        private const int TestTimeMs = 30000;

        private IMotionManager Motion { get; }
        private List<MotionData> AccelData { get; set; }
        private List<MotionData> GyroData { get; set; }
        private List<QuaternionData> QuaternionData { get; set; }
        private bool TimesUp { get; set; }
        /// <summary>
        /// Cancelled by ResetTest to end the pending delay, and replaced there with a new source
        /// because a cancelled source stays cancelled.
        /// </summary>
        private CancellationTokenSource TestCancelToken { get; set; } = new CancellationTokenSource();
        private DateTime TestStartedTime;
        private double TestStartedTimestamp;

        public SitToStandTestViewModel(Tests testType, int regulationMeasureId) : base(testType, regulationMeasureId)
        {
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();
            HasVueInstructions = true;
        }

        protected override async Task TestStarting()
        {
            // Fresh lists for each run, so samples of an earlier attempt are not stored.
            AccelData = new List<MotionData>();
            GyroData = new List<MotionData>();
            QuaternionData = new List<QuaternionData>();
            TimesUp = false;
            // In dev mode nothing is subscribed, so the lists stay empty and the calculation runs
            // on no samples.
            if (!Constants.IsDevMode) StartMotionUpdates();
        }

        protected override async Task TestStarted()
        {
            if (IsTestComplete || IsShowingInstructions) return;
            // The calculation keeps the samples after this sensor time.
            TestStartedTime = DateTime.UtcNow;
            TestStartedTimestamp = Motion.GetSystemClockElapsedMs();
            DeviceManager.Vibrate();
            DeviceManager.PlaySound(SoundType.TestPing);
            ShowTestingHud();

            bool isCancelled = false;
            try
            {
                // Cancellation throws TaskCanceledException, which is caught below. For example, a
                // reset ten seconds in ends the wait and skips TestFinished.
                await Task.Delay(Constants.IsDevMode ? 300 : TestTimeMs, TestCancelToken.Token);
            }
            catch (TaskCanceledException)
            {
                isCancelled = true;
            }

            if (!isCancelled)
                await TestFinished();
        }

        protected override void ResetTest()
        {
            if (TestState != TestStateEnum.ShowInstructions) TestState = TestStateEnum.ShowInstructions;
            // Cancelling before replacing the source lets the delay awaited in TestStarted see
            // this token's cancellation.
            TestCancelToken.Cancel();
            TestCancelToken = new CancellationTokenSource();
            StopMotionUpdates();
            base.ResetTest();
        }

        private async Task TestFinished()
        {
            // Set before the completion check so that any later sample makes its handler detach,
            // even when this call returns early.
            TimesUp = true;
            // Returns so that an already completed trial's TrialData is not built again.
            if (IsTestComplete) return;
            StopMotionUpdates();
            HideLoading();

            TestState = TestStateEnum.TestComplete;

            // The raw data also keeps the gyroscope samples, although the calculation below reads
            // only the accelerometer and quaternion samples.
            var data = new SitToStandData
            {
                TestStartedTime = TestStartedTime,
                TestStartedTimestamp = TestStartedTimestamp,
                MotionData = AccelData,
                GyroData = GyroData,
                QuaternionData = QuaternionData
            };

            var profile = GetProfile();
            // With no profile, height and weight are passed as null.
            var calculation = new SitToStandCalculation(AccelData, QuaternionData, TestStartedTimestamp, TestStartedTime, profile?.Height, profile?.Weight);
            try
            {
                // A failure here is only logged; the display data below is still built from
                // whatever the calculation holds afterwards.
                calculation.GetSitToStandScore();
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
            }

            var displayData = new SitToStandDisplayData
            {
                SitCount = calculation.SitCount,
                StandCount = calculation.StandCount,
                SitToStandCount = calculation.SitToStandCount,
                HeightMeters = calculation.HeightMeters,
                WeightKilos = calculation.WeightKilos,
                ProfileBmi = calculation.ProfileBmi,
                StsMeanVelocity = calculation.StsMeanVelocity,
                StsMeanForce = calculation.StsMeanForce,
                StsMeanPower = calculation.StsMeanPower,
                AllometricStsPower = calculation.AllometricStsPower,
                RelativeStsPower = calculation.RelativeStsPower
            };

            // The trial score is the count of sit-to-stands.
            TrialData.Score = calculation.SitToStandCount;
            TrialData.Data = JsonConvert.SerializeObject(data);
            TrialData.DisplayData = JsonConvert.SerializeObject(displayData);
            await CompleteTest(false);
        }

        /// <summary>
        /// The tested profile, whose height and weight give the power values.
        /// </summary>
        private Profile GetProfile()
        {
            try
            {
                var profileId = App.CurrentTest?.ProfileId;
                // No current test or no profile id means no profile.
                if (profileId == null) return null;
                var realm = App.GetRealmInstance();
                return realm.All<Profile>().FirstOrDefault(x => x.Id == profileId);
            }
            catch (Exception e)
            {
                // Any failure reading the store also yields null, so the calculation gets no
                // height or weight.
                DebugHelper.DebugException(e);
                return null;
            }
        }

        private void AccelDataChanged(object sender, MotionData data)
        {
            // Once instructions show or time is up, the first late sample detaches all three
            // handlers and is dropped instead of stored.
            if (IsShowingInstructions || TimesUp)
            {
                StopMotionUpdates();
                return;
            }
            AccelData.Add(data);
        }

        private void GyroDataChanged(object sender, MotionData data)
        {
            if (IsShowingInstructions || TimesUp)
            {
                StopMotionUpdates();
                return;
            }
            GyroData.Add(data);
        }

        private void QuaternionChanged(object sender, QuaternionData data)
        {
            if (IsShowingInstructions || TimesUp)
            {
                StopMotionUpdates();
                return;
            }
            QuaternionData.Add(data);
        }

        private void StartMotionUpdates()
        {
            // Detaching first keeps each handler from being attached twice when updates are
            // restarted.
            StopMotionUpdates();
            Motion.AccelDataChanged += AccelDataChanged;
            Motion.GyroDataChanged += GyroDataChanged;
            Motion.QuaternionChanged += QuaternionChanged;
            Motion.StartAccelMotionUpdates(0.01);
            Motion.StartGyroMotionUpdates(0.01);
            Motion.StartQuaternionUpdates(0.01);
        }

        private void StopMotionUpdates()
        {
            // Removing a handler that is not attached does nothing, so this can run from reset,
            // from finish and from each late sample.
            Motion.AccelDataChanged -= AccelDataChanged;
            Motion.GyroDataChanged -= GyroDataChanged;
            Motion.QuaternionChanged -= QuaternionChanged;
            Motion.StopMotionUpdates();
        }
    }
}

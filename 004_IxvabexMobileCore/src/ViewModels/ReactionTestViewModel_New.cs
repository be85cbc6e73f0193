/*
 * Runs one timed reaction trial. TestStarting builds a fresh calculation and clears the trial
 * state; TestStarted starts the sensors, waits a random delay, shows the stimulus and then waits
 * out a timeout. Each sensor sample is fed into the calculation under _calculationLock, and
 * CheckForMotion turns the calculation's end of stream into either an onset time on the sensor
 * clock or a gap error, then calls TestFinished. TestFinished marks premature reactions, converts
 * the onset into CompletedOn and a reaction time, and serializes the calculation's results into
 * TrialData. HandleRestartTrial then opens a retry, restarts the test type after movement on a
 * no-go trial, or returns false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestCalculation;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Managers;
using TrialDataModel = Ixvabex.Mobile.Core.Entities.TrialDataModel;

namespace Ixvabex.Mobile.Core.ViewModels
{
    /// <summary>
    /// Reaction and impulse control trials scored by the streaming ReactionTimeCalculation_New:
    /// accelerometer, gyroscope and quaternion samples are fed to it as they arrive, and the motion
    /// onset it finds is the reaction. One view model is one trial.
    /// </summary>
    public class ReactionTestViewModel_New : TestViewModel
    {
        #region Properties

        /// <summary>
        /// Guards every read and replacement of Calculation, because sensor handlers keep adding
        /// samples while TestStarting replaces it and TestFinished reads its lists.
        /// </summary>
        private readonly object _calculationLock = new object();
        private DateTime? _completedOn = null;
        private bool _isShowingStimulus = false;
        private bool _isPrematureReaction = false;
        private string _actionImageName;
        /// <summary>
        /// Only carried into the view model built for a retry in HandleRestartTrial.
        /// </summary>
        private bool IsExpeditedPractice;

        private IMotionManager Motion { get; }
        private ReactionTimeCalculation_New Calculation { get; set; }

        /// <summary>
        /// Random number of seconds between the start and the stimulus
        /// </summary>
        private double RandomNumber { get; set; }
        /// <summary>
        /// UTC time at TestStarting, stored in the trial data next to AppearedOn and CompletedOn.
        /// </summary>
        private DateTime StartedOn { get; set; }
        /// <summary>
        /// Holds default(DateTime) until the stimulus is shown; TestFinished reads that default as
        /// "no stimulus yet" and marks the trial premature.
        /// </summary>
        public DateTime AppearedOn { get; set; }

        /// <summary>
        /// Date and time the stimulus appears (unix milliseconds)
        /// </summary>
        public double StimulusAppearedOnMs { get; set; }

        /// <summary>
        /// Sensor clock (milliseconds) when the stimulus appeared, to compare with sample timestamps
        /// </summary>
        private double StimulusSensorMs { get; set; }

        /// <summary>
        /// Sensor clock (milliseconds) of the motion onset, when motion was detected
        /// </summary>
        private double? OnsetSensorMs { get; set; }

        /// <summary>
        /// Set only in CheckForMotion; together they mark that a motion onset was found and stop
        /// CheckForMotion from handling a second end of stream.
        /// </summary>
        private bool DidPassAccelThreshold { get; set; }
        private bool DidPassGyroThreshold { get; set; }
        /// <summary>
        /// Set when the calculation reports a sample gap; it also blocks further CheckForMotion
        /// handling and yields invalid reason 2.
        /// </summary>
        private bool IsFiftyMsBetweenMotionData { get; set; }

        /// <summary>
        /// Set by the view on the first display refresh after the stimulus
        /// </summary>
        public bool CurrentTrialRefreshCaptured { get; set; } = false;
        /// <summary>
        /// Milliseconds from the stimulus time to the refresh that drew it
        /// </summary>
        public double CurrentTrialRefreshAdjustmentMs { get; set; } = 0;

        /// <summary>
        /// Should the go actions show, otherwise the no-go actions will appear on Impulse Control tests
        /// </summary>
        public bool IsGo { get; set; }

        /// <summary>
        /// OrangeAppeared, ActionImageAppeared and IsInactiveViewShown all read CompletedOn, so
        /// each change re-raises all three.
        /// </summary>
        public DateTime? CompletedOn
        {
            get => _completedOn;
            protected set
            {
                SetProperty(ref _completedOn, value);
                RaisePropertyChanged(nameof(OrangeAppeared));
                RaisePropertyChanged(nameof(ActionImageAppeared));
                RaisePropertyChanged(nameof(IsInactiveViewShown));
            }
        }
        #endregion

        #region Observable Properties

        /// <summary>
        /// IsInactiveViewShown reads IsTesting, so it is re-raised on every test state change.
        /// </summary>
        protected override void OnTestStateChanged(TestStateEnum value)
        {
            base.OnTestStateChanged(value);
            RaisePropertyChanged(nameof(IsInactiveViewShown));
        }

        public bool IsShowingStimulus
        {
            get => _isShowingStimulus;
            set
            {
                SetProperty(ref _isShowingStimulus, value);
                RaisePropertyChanged(nameof(OrangeAppeared));
                RaisePropertyChanged(nameof(ActionImageAppeared));
                RaisePropertyChanged(nameof(IsInactiveViewShown));
            }
        }

        /// <summary>
        /// Both image properties are false while this is true, so a premature trial hides the
        /// stimulus even after CompletedOn is set.
        /// </summary>
        private bool IsPrematureReaction
        {
            get => _isPrematureReaction;
            set
            {
                SetProperty(ref _isPrematureReaction, value);
                RaisePropertyChanged(nameof(OrangeAppeared));
                RaisePropertyChanged(nameof(ActionImageAppeared));
            }
        }

        /// <summary>
        /// Raises its notifications on every set, even when the value is the same, and always
        /// refreshes the lowercase form.
        /// </summary>
        public string ActionImageName
        {
            get => _actionImageName;
            set
            {
                _actionImageName = value;
                RaisePropertyChanged(nameof(ActionImageName));
                RaisePropertyChanged(nameof(ActionImageNameLower));
            }
        }

        public string ActionImageNameLower => ActionImageName?.ToLower();

        /// <summary>
        /// Should the empty inactive view be shown?
        /// </summary>
        public bool IsInactiveViewShown => IsTesting && !IsShowingStimulus && !CompletedOn.HasValue;

        /// <summary>
        /// With CompletedOn set, the image stays visible after IsShowingStimulus is cleared;
        /// reaction tests use the orange view and other tests use the action image.
        /// </summary>
        public bool ActionImageAppeared => (IsShowingStimulus || CompletedOn.HasValue) && !Test.IsReaction() && !IsPrematureReaction;

        public bool OrangeAppeared => (IsShowingStimulus || CompletedOn.HasValue) && Test.IsReaction() && !IsPrematureReaction;
        #endregion

        /// <summary>
        /// When autoStartTest is true the trial goes straight to TestStarted; otherwise it opens on
        /// the instructions. A premature retry uses the second path.
        /// </summary>
        public ReactionTestViewModel_New(Tests testType, bool autoStartTest, int regulationMeasureId, bool isExpeditedPractice = false, bool isGo = false) : base(testType, regulationMeasureId)
        {
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();
            IsDisplayedPortrait = false;
            IsFlashlightEnabled = false;
            // The interval passed to all three sensor starts in StartMotionUpdates.
            UpdateInterval = 0.001;
            ShouldAutoStartTrial = autoStartTest;
            if (autoStartTest) TestState = TestStateEnum.TestStarted;
            else TestState = TestStateEnum.ShowInstructions;
            IsExpeditedPractice = isExpeditedPractice;
            IsGo = isGo;
            HasVueInstructions = true;
        }

        /// <summary>
        /// Impulse control picks the green image for go trials and the red one for no-go trials;
        /// the stimulus for other tests is the orange view.
        /// </summary>
        public override Task Initialize()
        {
            HasGuideTwo = true;
            if (Test.IsImpulseControl())
            {
                ActionImageName = IsGo ? "ImpulseControlGreen" : "ImpulseControlRed";
            }
            return base.Initialize();
        }

        #region Test Process

        protected override async Task TestStarting()
        {
            // The delay before the stimulus is a random 2-4 s, which also gives the calculation the
            // still baseline it compares the motion against.
            RandomNumber = Constants.IsDevMode ? 0.1 : GetRandomNumber(2, 4);

            // TestFinished returns early when this is false, so each trial begins by marking the
            // app as in the foreground.
            App.IsAppInForeground = true;
            lock (_calculationLock)
            {
                // A new calculation each trial, so no samples or results carry over from an
                // earlier attempt.
                Calculation = new ReactionTimeCalculation_New();
            }
            StartedOn = DateTime.UtcNow;
            CompletedOn = null;
            // Puts the "no stimulus yet" marker back, which the premature check in TestFinished
            // relies on.
            AppearedOn = default(DateTime);
            OnsetSensorMs = null;
            DidPassAccelThreshold = false;
            DidPassGyroThreshold = false;
            IsShowingStimulus = false;
            IsPrematureReaction = false;
            IsFiftyMsBetweenMotionData = false;
            // A new source each trial, because the previous one ends cancelled by TestFinished or
            // ResetTest.
            EndTestToken = new CancellationTokenSource();
        }

        protected override async Task TestStarted()
        {
            // Cleared before the stimulus so the view captures the refresh adjustment for this
            // trial and not the previous one.
            CurrentTrialRefreshCaptured = false;
            CurrentTrialRefreshAdjustmentMs = 0;

            // Sensors start before the delay, so samples from the still wait are recorded and a
            // movement during it can be detected.
            StartMotionUpdates();

            try
            {
                // For example, a random value of 2.5 gives a 2500 ms wait; the int cast drops
                // fractions of a millisecond.
                await Task.Delay((int)(RandomNumber * 1000), EndTestToken.Token);
            }
            catch (TaskCanceledException)
            {
                // Cancellation here comes from ResetTest or from TestFinished after an early
                // movement; the handler leaves the state alone in the premature case.
                await OnTaskCancelledException();
                return;
            }

            // The test may have been reset or finished by a premature motion during the wait.
            if (!IsTesting) return;

            IsShowingStimulus = true;
            StimulusAppearedOnMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Taken on the same clock as the sample timestamps, so it can be compared directly
            // with OnsetSensorMs.
            StimulusSensorMs = Motion.GetSystemClockElapsedMs();
            AppearedOn = DateTime.UtcNow;

            // Without a detected motion the trial ends after 2 s (0.3 s in dev mode).
            try
            {
                await Task.Delay(Constants.IsDevMode ? 300 : 2000, EndTestToken.Token);
            }
            catch (TaskCanceledException)
            {
                // A detected motion or a reset cancels this wait, and that path has already
                // finished or reset the trial.
                return;
            }
            await TestFinished();
        }

        /// <summary>
        /// Actions after the trial has completed, by a detected motion or by the timeout
        /// </summary>
        protected async Task TestFinished()
        {
            // Once an earlier pass or ResetTest has cancelled EndTestToken, any later call returns
            // here, so the timeout and a detected motion never both record a result.
            var cancelled = EndTestToken?.IsCancellationRequested ?? false;
            if (!IsTesting || !App.IsAppInForeground || cancelled) return;

            // A motion before the stimulus appeared is premature; this must run while the state is
            // still TestStarted.
            if (AppearedOn == default(DateTime) || (OnsetSensorMs.HasValue && OnsetSensorMs < StimulusSensorMs))
            {
                IsPrematureReaction = true;
            }

            TestState = TestStateEnum.TestComplete;
            IsShowingStimulus = false;
            HideLoading();
            StopMotionUpdates();
            // Cancelling ends whichever delay in TestStarted is still pending.
            EndTestToken?.Cancel();

            if (!ShouldExcludeTrial)
            {
                // The stimulus time is moved forward by the frame-refresh delay the view measured.
                AppearedOn = AppearedOn.AddMilliseconds(CurrentTrialRefreshAdjustmentMs);
                // A local copy, so StimulusSensorMs stays unadjusted for the premature check while
                // both the wall-clock and sensor stimulus times move by the same amount.
                var stimulusSensorMs = StimulusSensorMs + CurrentTrialRefreshAdjustmentMs;

                if (OnsetSensorMs.HasValue && !IsPrematureReaction)
                {
                    // For example, a stimulus at sensor 5000 ms with a 16 ms adjustment becomes
                    // 5016; an onset at 5300 puts CompletedOn 284 ms after the adjusted
                    // AppearedOn, so the reaction time is 0.284 s.
                    CompletedOn = AppearedOn.AddMilliseconds(OnsetSensorMs.Value - stimulusSensorMs);
                }
                else if (!CompletedOn.HasValue)
                {
                    // On the timeout, a sample gap or a premature trial there is no usable onset,
                    // so the finish time itself is used.
                    CompletedOn = DateTime.UtcNow;
                }

                // Invalid reason 1 means premature, 3 means movement on red and 2 means a sensor
                // gap over 50 ms.
                var invalidReasonId = IsPrematureReaction ? (int?)1 : MovementOnRed ? 3 : IsFiftyMsBetweenMotionData ? 2 : default(int?);
                var reactionTime = Math.Round((CompletedOn.Value - AppearedOn).TotalSeconds, 6);

                ReactionTrialData_New trialData;
                // A sample handler already running can still add to the calculation's lists, so
                // they are read under the lock.
                lock (_calculationLock)
                {
                    trialData = new ReactionTrialData_New
                    {
                        AccelSignificantMs = Calculation.AccelSignificantMs,
                        AccelSubstantialMs = Calculation.AccelSubstantialMs,
                        AccelWobble = Calculation.AccelWobble,
                        AccelMax = Calculation.AccelMax,
                        GyroSignificantMs = Calculation.GyroSignificantMs,
                        GyroSubstantialMs = Calculation.GyroSubstantialMs,
                        GyroWobble = Calculation.GyroWobble,
                        GyroMax = Calculation.GyroMax,
                        StartedOn = StartedOn,
                        AppearedOn = AppearedOn,
                        CompletedOn = CompletedOn,
                        RandomNumber = RandomNumber,
                        ReactionTime = reactionTime,
                        NumberOfAccelData = Calculation.AccelData.Count,
                        NumberOfGyroData = Calculation.GyroData.Count,
                        NumberOfQuaternionData = Calculation.QuaternionData.Count,
                        DidPassThreshold = DidPassAccelThreshold || DidPassGyroThreshold,
                        CurrentTrialRefreshAdjustmentMs = CurrentTrialRefreshAdjustmentMs,
                        InvalidReasonId = invalidReasonId,
                        IsGo = Test.IsImpulseControl() ? IsGo : (bool?)null,
                        AccelData = Calculation.AccelData,
                        GyroData = Calculation.GyroData,
                        QuaternionData = Calculation.QuaternionData,
                    };
                }

                var trialDisplayData = new ReactionTimeDisplayTrialData_New
                {
                    CompletedOn = CompletedOn,
                    ReactionTime = reactionTime,
                    Score = reactionTime,
                    DidPassAccelThreshold = DidPassAccelThreshold,
                    DidPassGyroThreshold = DidPassGyroThreshold,
                    InvalidReasonId = invalidReasonId,
                    IsGo = trialData.IsGo
                };

                if (TrialData == null)
                {
                    TrialData = new TrialDataModel
                    {
                        TestId = (int)Test,
                        RegulationMeasureId = RegulationMeasureId,
                    };
                }

                TrialData.Score = reactionTime;
                // The repeat number is copied only when the blueprint has one, leaving any earlier
                // value otherwise.
                if (TestBlueprint?.MeasureBlueprint?.MeasureRepeatNumber != null)
                {
                    TrialData.MeasureRepeatNumber = TestBlueprint.MeasureBlueprint.MeasureRepeatNumber;
                }
                TrialData.Data = JsonConvert.SerializeObject(trialData);
                TrialData.DisplayData = JsonConvert.SerializeObject(trialDisplayData);
            }

            await CompleteTest();
        }

        protected override void ResetTest()
        {
            // Sensors stop and the token is cancelled before the base reset, so neither a sample
            // nor a pending delay in TestStarted can finish the reset trial.
            StopMotionUpdates();
            EndTestToken?.Cancel();
            CompletedOn = null;
            IsShowingStimulus = false;
            base.ResetTest();
        }

        /// <summary>
        /// Returns true when it has navigated to a retry or restarted the test type, and false when
        /// the normal flow should go on.
        /// </summary>
        protected override async Task<bool> HandleRestartTrial()
        {
            var shouldAutoStart = true;

            if (IsPrematureReaction)
            {
                ErrorOnTest = true;
                // A premature retry opens on the instructions instead of starting at once, and is
                // forced to restart even if nothing else asked for it.
                shouldAutoStart = false;
                ShouldRestartTrial = true;
                await Dialogs.AlertAsync("You reacted prematurely. Please try again!", "Test Failed");
            }

            if (ShouldRestartTrial)
            {
                // The retried trial keeps the same go or no-go condition.
                var newViewModel = new ReactionTestViewModel_New(Test, shouldAutoStart, RegulationMeasureId, IsExpeditedPractice, IsGo)
                {
                    TestNumber = TestNumber,
                    TotalTests = TotalTests,
                    TestBlueprint = TestBlueprint,
                    TrialData = new TrialDataModel
                    {
                        TestId = (int)Test,
                        RegulationMeasureId = RegulationMeasureId,
                    }
                };
                // The retry takes over this trial's place in the sequence by inheriting its next
                // view model.
                if (NextViewModel != null) newViewModel.NextViewModel = NextViewModel;

                await NavigateToTest(newViewModel);
                return true;
            }

            // On a no-go trial any detected motion is a failure, and the impulse control test
            // starts over.
            if (Test.IsImpulseControl() && !IsGo && (DidPassAccelThreshold || DidPassGyroThreshold))
            {
                ErrorOnTest = true;
                MovementOnRed = true;
                await Dialogs.AlertAsync("Your test was canceled because of an incorrect answer. Please try again.", "Test Canceled");
                await RestartCurrentTestType();
                return true;
            }

            return false;
        }
        #endregion

        #region Motion

        /// <summary>
        /// The handler returns at once after the test ends, so samples after completion never reach
        /// the calculation.
        /// </summary>
        private async void AccelDataChanged(object sender, MotionData data)
        {
            if (!IsTesting) return;
            lock (_calculationLock)
            {
                Calculation.AddToAccel(data);
            }
            await CheckForMotion();
        }

        private async void GyroDataChanged(object sender, MotionData data)
        {
            if (!IsTesting) return;
            lock (_calculationLock)
            {
                Calculation.AddToGyro(data);
            }
            await CheckForMotion();
        }

        private async void QuaternionChanged(object sender, QuaternionData data)
        {
            if (!IsTesting) return;
            lock (_calculationLock)
            {
                Calculation.AddToQuat(data);
            }
            await CheckForMotion();
        }

        /// <summary>
        /// Once the calculation stops its stream, either a motion was found or the samples had a
        /// gap over 50 ms; both end the trial.
        /// </summary>
        private async Task CheckForMotion()
        {
            // Await is not allowed inside a lock, so the decision is made under the lock and the
            // stop and finish run after it is released.
            lock (_calculationLock)
            {
                // Returns until the calculation ends its stream, and after the first onset or gap
                // has been handled, so later samples cannot finish the trial again.
                if (!Calculation.ShouldTerminateStream || DidPassAccelThreshold || DidPassGyroThreshold || IsFiftyMsBetweenMotionData) return;

                if (Calculation.IsMoreThanFiftyMsError)
                {
                    IsFiftyMsBetweenMotionData = true;
                    // A gap leaves OnsetSensorMs null, so TestFinished uses the current time and
                    // the retry is forced.
                    ShouldRestartTrial = true;
                }
                else if (Calculation.AccelSubstantialMs > 0)
                {
                    // The onset index counts evenly spaced 1 ms samples from the first raw sample.
                    DidPassAccelThreshold = true;
                    // The significant index is used when present, otherwise the substantial one;
                    // an accelerometer onset takes precedence over a gyroscope one.
                    var onsetIndex = Calculation.AccelSignificantMs > 0 ? Calculation.AccelSignificantMs : Calculation.AccelSubstantialMs;
                    // For example, a first sample at 10000 ms with an onset index of 1500 gives an
                    // onset at 11499 ms.
                    OnsetSensorMs = Calculation.AccelData[0].SensorTimestampMs + onsetIndex - 1;
                }
                else if (Calculation.GyroSubstantialMs > 0)
                {
                    DidPassGyroThreshold = true;
                    var onsetIndex = Calculation.GyroSignificantMs > 0 ? Calculation.GyroSignificantMs : Calculation.GyroSubstantialMs;
                    OnsetSensorMs = Calculation.GyroData[0].SensorTimestampMs + onsetIndex - 1;
                }
                else
                {
                    // The stream ended without a gap or an onset, so the trial keeps running until
                    // the timeout.
                    return;
                }
            }

            // Stopping first keeps further samples from arriving while TestFinished works.
            StopMotionUpdates();
            await TestFinished();
        }

        private void StartMotionUpdates()
        {
            // Removing the handlers first keeps a second start from subscribing them twice;
            // removing one that is not attached does nothing.
            StopMotionUpdates();
            Motion.AccelDataChanged += AccelDataChanged;
            Motion.GyroDataChanged += GyroDataChanged;
            Motion.QuaternionChanged += QuaternionChanged;
            Motion.StartAccelMotionUpdates(UpdateInterval);
            Motion.StartGyroMotionUpdates(UpdateInterval);
            Motion.StartQuaternionUpdates(UpdateInterval);
        }

        private void StopMotionUpdates()
        {
            Motion.AccelDataChanged -= AccelDataChanged;
            Motion.GyroDataChanged -= GyroDataChanged;
            Motion.QuaternionChanged -= QuaternionChanged;
            Motion.StopMotionUpdates();
        }
        #endregion

        #region Helpers

        private double GetRandomNumber(double min, double max)
        {
            // Uniform in [min, max), rounded to 8 decimals; for example, a draw of 0.25 with min 2
            // and max 4 gives 2.5 seconds.
            return Math.Round(new Random().NextDouble() * (max - min) + min, 8);
        }

        private async Task OnTaskCancelledException()
        {
            // After an early movement, TestFinished has already completed the trial and
            // HandleRestartTrial handles the retry, so the state is left alone.
            if (IsPrematureReaction) return;

            // Otherwise a reset cancelled the wait, and after 300 ms the trial goes back to its
            // instructions.
            await Task.Delay(300);
            TestState = TestStateEnum.ShowInstructions;
        }
        #endregion
    }
}

/*
 * Runs one cued Stroop reaction trial in landscape, where the answer is given by rotating the
 * phone. TestStarting resets per-trial state. TestStarted subscribes to gyroscope updates, waits a
 * fixed delay, shows the stimulus and stamps AppearedOn, then allows 10 s before finishing anyway.
 * OnGyroDataChanged checks each sample for a top, left or right rotation past set limits. When one
 * is found it stops the sensor, checks the direction against the stimulus and walks back through
 * the stored samples to date when the movement began. TestFinished turns that into a reaction time
 * and a data dictionary on TrialData. A movement before the stimulus appears resets the trial and
 * shows an alert.
 */
using MvvmCross;
using System;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Common.Libraries.Enums;
using Xamarin.Essentials;
using Ixvabex.Common.Libraries.TestData;
using System.Collections.Generic;
using Ixvabex.Mobile.Core.Managers;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Commands;
using System.Threading;
using System.Linq;
using Ixvabex.Common.Libraries.Extensions;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class CuedStroopTestViewModel : TestViewModel
    {
        private DateTime? _completedOn;
        private IMvxLog Logger { get; }
        private IMotionManager Motion { get; }
        private MotionData PrevMotionData { get; set; }
        private List<MotionData> MotionData { get; set; }
        private MotionData PrevGyroData { get; set; }
        private List<MotionData> GyroData { get; set; }
        /// <summary>
        /// Seconds to wait before the stimulus appears; TestStarting sets it to 2, or to 0.1 in dev
        /// mode.
        /// </summary>
        private double RandomNumber { get; set; }
        private DateTime StartedOn { get; set; }
        public DateTime AppearedOn { get; set; }
        public double StimulusAppearedOnMs { get ; set; }
        private int NumberOfMotionData { get; set; } = 0;
        /// <summary>
        /// Gyro samples up to the detected start of movement, stored as numGyroData. TestFinished
        /// falls back to the full sample count when it is still 0.
        /// </summary>
        private int NumberOfGyroData { get; set; } = 0;
        public int NumberOfFramesSinceFirstStimShown { get; set; } = 0;
        public int SetNumber { get; set; }
        private double AccelThreshold { get; set; }
        private double GyroThreshold { get; set; } = 0;
        private bool DidPassThreshold { get; set; } = false;
        private double ThresholdPassedValue { get; set; }
        private double GyroThresholdPassedValue { get; set; }

        public int FrameCount { get; set; } = 0;
        public int AccelerometerChanged { get; set; }
        public bool CurrentTrialRefreshCaptured { get; set; } = false;
        /// <summary>
        /// Milliseconds added to AppearedOn in TestFinished before the reaction time is computed.
        /// </summary>
        public double CurrentTrialRefreshAdjustmentMs { get; set; } = 0;
        public int StimulusNumberOfFrames { get; set; } = 100;
        public bool IsFailure { get; set; } = false;

        /// <summary>
        /// Time the movement began, as found by the backward scan in OnGyroDataChanged, or the
        /// finish time when none was found. The setter re-raises the three computed properties that
        /// read it.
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

        /// <summary>
        /// IsInactiveViewShown is computed from IsTesting, so it is re-raised on every test state
        /// change.
        /// </summary>
        protected override void OnTestStateChanged(TestStateEnum value)
        {
            base.OnTestStateChanged(value);
            RaisePropertyChanged(nameof(IsInactiveViewShown));
        }

        private bool _isShowingStimulus;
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

        private string _actionImageName;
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

        public bool IsInactiveViewShown => IsTesting;
        public string ActionImageNameLower => ActionImageName.ToLower();
        /// <summary>
        /// ActionImageAppeared and OrangeAppeared are never both true. The test type picks one, and
        /// it shows once the stimulus is up or CompletedOn is set.
        /// </summary>
        public bool ActionImageAppeared => (IsShowingStimulus || CompletedOn != null) && Test != Tests.MarkTrailsB;
        public bool OrangeAppeared => (IsShowingStimulus || CompletedOn != null) && Test == Tests.MarkTrailsB;
        public bool IsGo { get; set; } = false;
        private bool IsLeft { get; set; } = false;
        public IMvxCommand LeftBtnCommand { get; }
        public IMvxCommand RightBtnCommand { get; }
        public CuedStroopStimulus Stimulus { get; set; }
        public bool TopThresholdPassed { get; set; } = false;
        public bool LeftThresholdPassed { get; set; } = false;
        public bool RightThresholdPassed { get; set; } = false;
        private bool LeftBtnClicked = false;
        private bool RightBtnClicked = false;

        /// <summary>
        /// With autoStartTest the trial skips the instructions state. The UpdateInterval of 0.001
        /// set here is the rate StartMotionUpdates requests.
        /// </summary>
        public CuedStroopTestViewModel(Tests testType, bool autoStartTest, CuedStroopStimulus stimulus, int regulationMeasureId, int setNumber) : base(testType, regulationMeasureId)
        {
            var logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
            Logger = logProvider.GetLogFor<ReactionTestViewModel>();
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();

            IsDisplayedPortrait = false;
            IsFlashlightEnabled = false;
            UpdateInterval = 0.001;
            ShouldAutoStartTrial = autoStartTest;
            if (autoStartTest)
                TestState = TestStateEnum.TestStarted;
            else
                TestState = TestStateEnum.ShowInstructions;

            Stimulus = stimulus;
            SetNumber = setNumber;
        }

        public override Task Initialize()
        {
            HasGuideTwo = true;
            GyroThreshold = 1;
            return base.Initialize();
        }

        /// <summary>
        /// Stores each gyroscope sample, and once enough are stored, tests it against the three
        /// rotation limits. The first sample past a limit ends the trial.
        /// </summary>
        private async void OnGyroDataChanged(object sender, MotionData data)
        {
            if (Test == Tests.InspectionTimeLeftRight) return;

            // Assigning the property to itself runs the setter, which re-raises OrangeAppeared,
            // ActionImageAppeared and IsInactiveViewShown on every sample.
            IsShowingStimulus = IsShowingStimulus;
            if (!IsTesting || CompletedOn != null) return;
            lock (GyroData)
            {
                GyroData.Add(data);
            }
            // Samples 1 to 99 of a trial are only stored. The limit check starts with the 100th
            // sample.
            if (GyroData.Count > 0 && GyroData.Count < 100)
            {
                PrevGyroData = data;
                return;
            }

            var rotx = data.RotationX;
            var roty = data.RotationY;
            var rotz = data.RotationZ;

            // Directions are tried in order: top, left, right. For example, RotationX −0.8,
            // RotationY 0.2, RotationZ 0.1 fails top and passes left. RotationX 0.6 with RotationY
            // 1.6 passes none, because top needs |RotationX| < 0.5 and right needs |RotationY| <
            // 1.5.
            var isTopThresholdPassed = roty > 1.5 && Math.Abs(rotx) < 0.5 && Math.Abs(rotz) < 0.3;
            var isLeftThresholdPassed = rotx < -0.5 && Math.Abs(roty) < 1.5 && Math.Abs(rotz) < 1.5;
            var isRightThresholdPassed = rotx > 0.5 && Math.Abs(roty) < 1.5 && Math.Abs(rotz) < 1.5;

            if (!isTopThresholdPassed && !isLeftThresholdPassed && !isRightThresholdPassed)
            {
                PrevGyroData = data;
                return;
            }

            DidPassThreshold = true;
            // Detaching here keeps further samples out of this handler while the result is worked
            // out.
            StopMotionUpdates();

            // If the stimulus has not appeared yet, this call has already reset the trial and
            // shown the alert, so nothing is scored.
            if (CheckIfPrematureReaction()) return;

            double? previousAxisValue = null;
            DateTime previousOccurredOn = default(DateTime);

            // IsFailure is true when the detected direction differs from the stimulus's
            // DirectionalAnswer.
            if (isTopThresholdPassed)
            {
                IsFailure = Stimulus.DirectionalAnswer != CuedStroopAnswer.Top;
                TopThresholdPassed = true;
            }
            else if (isLeftThresholdPassed)
            {
                IsFailure = Stimulus.DirectionalAnswer != CuedStroopAnswer.Left;
                LeftThresholdPassed = true;
            }
            else if (isRightThresholdPassed)
            {
                IsFailure = Stimulus.DirectionalAnswer != CuedStroopAnswer.Right;
                RightThresholdPassed = true;
            }

            // Walks back from the newest sample, the one that crossed the limit, to the latest
            // earlier sample still near rest on that axis: |RotationY| < 0.3 for top, RotationX
            // above −0.3 for left, below 0.3 for right. For example, if the limit is crossed at
            // index 150 and index 140 is the first resting sample found, CompletedOn becomes index
            // 140's time and NumberOfGyroData becomes 141. If none is found, CompletedOn stays
            // null.
            for (var i = GyroData.Count - 1; i >= 0; i--)
            {
                var thisGyro = GyroData[i];

                var currentOccuredOn = thisGyro.OccurredOn;
                var currentAxisValue = 0d;

                // previousAxisValue is only ever 0. It marks the first pass, which just records
                // the newest sample's time.
                if (previousAxisValue == null)
                {
                    previousAxisValue = currentAxisValue;
                    previousOccurredOn = currentOccuredOn;
                    continue;
                }

                var msDifference = (previousOccurredOn - currentOccuredOn).TotalMilliseconds;

                // A gap over 50 ms between neighbouring samples in the scanned stretch marks the
                // trial to be excluded and restarted. The scan still continues.
                if (msDifference > 50)
                {
                    ShouldExcludeTrial = true;
                    ShouldRestartTrial = true;
                }

                if (isTopThresholdPassed)
                {
                    if (Math.Abs(thisGyro.RotationY) < 0.3)
                    {
                        CompletedOn = currentOccuredOn;
                        NumberOfGyroData = i + 1;
                        break;
                    }
                    previousAxisValue = currentAxisValue;
                    previousOccurredOn = currentOccuredOn;
                }
                else if (isLeftThresholdPassed)
                {
                    if (thisGyro.RotationX > -0.3)
                    {
                        CompletedOn = currentOccuredOn;
                        NumberOfGyroData = i + 1;
                        break;
                    }
                    previousAxisValue = currentAxisValue;
                    previousOccurredOn = currentOccuredOn;
                }
                else if (isRightThresholdPassed)
                {
                    if (thisGyro.RotationX < 0.3)
                    {
                        CompletedOn = currentOccuredOn;
                        NumberOfGyroData = i + 1;
                        break;
                    }
                    previousAxisValue = currentAxisValue;
                    previousOccurredOn = currentOccuredOn;
                }
            }

            await TestFinished();
        }

        /// <summary>
        /// Resets per-trial state. A fresh EndTestToken is required, because a token that is
        /// already cancelled would abort the next trial's delays at once.
        /// </summary>
        protected override async Task TestStarting()
        {
            PrevGyroData = null;
            GyroData = new List<MotionData>();

            if (Constants.IsDevMode)
            {
                RandomNumber = 0.1;
            }
            else
            {
                RandomNumber = 2;
            }
            App.IsAppInForeground = true;
            NumberOfGyroData = 0;
            NumberOfFramesSinceFirstStimShown = 0;
            StartedOn = DateTime.UtcNow;
            CompletedOn = null;
            // A default AppearedOn is how CheckIfPrematureReaction tells that the stimulus has not
            // appeared yet.
            AppearedOn = default(DateTime);
            DidPassThreshold = false;
            IsShowingStimulus = false;
            EndTestToken = new CancellationTokenSource();
        }

        protected override async Task TestStarted()
        {
            CurrentTrialRefreshCaptured = false;
            CurrentTrialRefreshAdjustmentMs = 0;
            NumberOfFramesSinceFirstStimShown = 0;

            StartMotionUpdates();

            if (Constants.IsDevMode)
            {
                await Task.Delay(1000);
            }
            else
            {
                try
                {
                    // Cancelling EndTestToken during this wait, through a premature reaction or a
                    // reset, lands in the catch. The trial then returns to the instructions state
                    // after 300 ms.
                    await Task.Delay((int)(RandomNumber * 1000), EndTestToken.Token);
                }
                catch (TaskCanceledException)
                {
                    await OnTaskCancelledException();
                    return;
                }
            }

            if (!IsTesting) return;

            IsShowingStimulus = true;
            // StimulusAppearedOnMs is local Unix time in milliseconds, while AppearedOn is UTC;
            // the reaction time uses only AppearedOn.
            StimulusAppearedOnMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            AppearedOn = DateTime.UtcNow;

            //Give enough time for someone to react when trial length reached
            if (!(Test == Tests.InspectionTimeLeftRight))
            {

                // This wait is the trial's time limit for every test except
                // InspectionTimeLeftRight. With no movement, CompletedOn is null when TestFinished
                // runs, so the reaction time comes out as roughly this wait.
                if (Constants.IsDevMode)
                    await Task.Delay(300);
                else
                    await Task.Delay(10000);
                await TestFinished();
            }
        }

        /// <summary>
        /// Scores and stores the trial. The guard also returns when the app is not in the
        /// foreground or EndTestToken was cancelled. Calling CheckIfPrematureReaction inside the
        /// guard resets the trial if the stimulus has not appeared yet.
        /// </summary>
        protected async Task TestFinished()
        {
            var isCancellationRequested = EndTestToken?.IsCancellationRequested ?? false;

            //Make sure this only runs once, when we're supposed to
            if (!IsTesting || CheckIfPrematureReaction() || !App.IsAppInForeground || isCancellationRequested) return;

            TestState = TestStateEnum.TestComplete;
            IsShowingStimulus = false;

            HideLoading();
            if (Test == Tests.InspectionTimeLeftRight) App.StopTimeoutTimer();

            StopMotionUpdates();

            // Excluded trials still complete, but they get no score and no data dictionary.
            if (!ShouldExcludeTrial)
            {
                //In case no movement was detected, still mark as complete
                if (CompletedOn == null) CompletedOn = DateTime.UtcNow;
                if (NumberOfGyroData == 0) NumberOfGyroData = GyroData.Count;

                //Adjust AppearedOn depending on refresh rate
                AppearedOn = AppearedOn.AddMilliseconds(CurrentTrialRefreshAdjustmentMs);

                // gyroDataToStore is the same list object as GyroData, so trimming it to the
                // newest 50 samples also trims GyroData. For example, 230 samples lose the first
                // 180.
                var gyroDataToStore = GyroData;
                if (GyroData?.Count > 50) gyroDataToStore.RemoveRange(0, GyroData.Count - 50);

                // Seconds from the adjusted stimulus time to movement onset. For example,
                // appearing at 10.000 s and completing at 10.450 s gives 0.45.
                var reactionTime = (CompletedOn.Value - AppearedOn).TotalSeconds;

                var dict = new Dictionary<string, object>
                {
                    { "startedOn", StartedOn },
                    { "appearedOn", AppearedOn },
                    { "completedOn", CompletedOn },
                    { "randomNum", RandomNumber },
                    { "reactionTime", reactionTime },
                    { "numMotionData", NumberOfMotionData },
                    { "numGyroData", NumberOfGyroData },
                    { "motionThreshold", AccelThreshold },
                    { "passedThreshold", DidPassThreshold },
                    { "refreshRateAdjustmentMs", CurrentTrialRefreshAdjustmentMs },
                    { "gyroData", gyroDataToStore },
                    { "isFailure", IsFailure },
                    { "stimulusType", Stimulus.StimulusType},
                    { "stimulus", Stimulus},
                    { "topThresholdPassed", TopThresholdPassed},
                    { "leftThresholdPassed", LeftThresholdPassed},
                    { "rightThresholdPassed", RightThresholdPassed},
                    { "cuedStroopSetNumber", SetNumber}
                };

                TrialData.Score = reactionTime;
                TrialData.DataDict = dict;
            }

            await CompleteTest();
        }

        /// <summary>
        /// Ends an inspection-time trial after a set wait: 300 ms in dev mode, 3000 ms for
        /// InspectionTimeLeftRight, otherwise 2000 ms. If EndTestToken is cancelled during the
        /// wait, TestFinished is skipped.
        /// </summary>
        public async Task ScheduleInspectionTimeTestToEnd()
        {
            int timeToWaitAfterStimulus = 2000;

            if (Constants.IsDevMode)
                timeToWaitAfterStimulus = 300;

            else
            {
                switch (Test)
                {
                    case Tests.InspectionTimeLeftRight:
                        timeToWaitAfterStimulus = 3000;
                        break;
                }
            }

            try
            {
                await Task.Delay(timeToWaitAfterStimulus, EndTestToken.Token);
            }
            catch (TaskCanceledException e)
            {
                DebugHelper.DebugException(e);
                return;
            }

            await TestFinished();
        }

        /// <summary>
        /// Reports a premature reaction only while testing is under way and AppearedOn is still
        /// default. In that case it cancels EndTestToken, which also aborts the pending delay in
        /// TestStarted, then resets the trial and shows the alert.
        /// </summary>
        private bool CheckIfPrematureReaction()
        {
            var appearedOn = AppearedOn;
            if (appearedOn != default(DateTime) || !IsTesting) return false;

            if (EndTestToken != null)
            {
                EndTestToken.Cancel();
            }
            ResetTestAndShowMessage("You reacted prematurely. Please try again!");

            return true;
        }



        #region Helper functions

        /// <summary>
        /// Returns the view to its pre-stimulus state before ResetTest, then shows the message; the
        /// title defaults to "Test Failed".
        /// </summary>
        private void ResetTestAndShowMessage(string message, string title = "Test Failed")
        {
            StopMotionUpdates();

            if (Test == Tests.InspectionTimeLeftRight)
                ActionImageName = IsLeft ? "InspectionTimeLeft" : "InspectionTimeRight";

            AppearedOn = default(DateTime);

            IsShowingStimulus = false;

            ResetTest();
            Dialogs.Alert(message, title, "OK");
        }

        /// <summary>
        /// Cancels EndTestToken so a pending delay in TestStarted or
        /// ScheduleInspectionTimeTestToEnd stops instead of finishing a trial that was reset.
        /// </summary>
        protected override void ResetTest()
        {
            StopMotionUpdates();

            //Cancel test timer, to reset it.
            if (EndTestToken != null)
            {
                EndTestToken.Cancel();
            }

            if (Test == Tests.InspectionTimeLeftRight)
                ActionImageName = IsLeft ? "InspectionTimeLeft" : "InspectionTimeRight";

            CompletedOn = null;

            IsShowingStimulus = false;
            base.ResetTest();
        }

        /// <summary>
        /// Pair each call with StopMotionUpdates, which both detaches the handler and stops the
        /// sensor.
        /// </summary>
        private void StartMotionUpdates()
        {
            Motion.GyroDataChanged += OnGyroDataChanged;
            Motion.StartGyroMotionUpdates(UpdateInterval);
        }

        private void StopMotionUpdates()
        {
            Motion.GyroDataChanged -= OnGyroDataChanged;
            Motion.StopMotionUpdates();
        }

        /// <summary>
        /// Returns a value in [min, max). For example, NextDouble 0.25 with min 1 and max 3 gives
        /// 1.5.
        /// </summary>
        private double GetRandomNumber(double min, double max)
        {
            return new Random().NextDouble() * (max - min) + min;
        }

        private async Task OnTaskCancelledException()
        {
            await Task.Delay(300);
            TestState = TestStateEnum.ShowInstructions;
        }
    }
    #endregion
}

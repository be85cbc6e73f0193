/*
 * Runs one trial of a timed left-or-right judgement. After a delay, a left or right image shows
 * for a set number of frames, and the user either presses a side button or the trial times out.
 * TestStarting resets per-trial state and creates EndTestToken, and TestStarted waits and then
 * shows the stimulus. A button command or ScheduleInspectionTimeTestToEnd then calls TestFinished,
 * which scores the trial and asks InspectionTimeCalculation for the next frame count. When a count
 * comes back, a new view model carrying it is chained as NextViewModel, and a null count ends the
 * series.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Ixvabex.Common.Libraries;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestCalculation;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using TrialDataModel = Ixvabex.Mobile.Core.Entities.TrialDataModel;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class InspectionTimeTestViewModel : TestViewModel
    {
        #region Convergence Test Parameters

        /// <summary>
        /// TestStarted clears both refresh values at the start of each trial, and TestFinished adds
        /// the adjustment in milliseconds to AppearedOn and stores it with the trial.
        /// </summary>
        public bool CurrentTrialRefreshCaptured { get; set; } = false;
        public double CurrentTrialRefreshAdjustmentMs { get; set; } = 0;

        /// <summary>
        /// Zero means no count was handed over, so Initialize picks the starting count;
        /// TestFinished sets a nonzero count and IsConvergence on the next trial's view model.
        /// </summary>
        public int StimulusNumberOfFrames { get; set; } = 0;
        public bool IsConvergence { get; set; } = true;

        #endregion Convergence Test Parameters

        #region Variables

        private IMvxLog Logger { get; }

        /// <summary>
        /// Starting frame count for a normal first trial; expedited practice starts at 30 instead.
        /// </summary>
        private const int StartFrameCount = 9;

        private double DelaySeconds { get; set; }
        private DateTime? _completedOn = null;
        private bool _isShowingStimulus = false;
        private string _actionImageName;
        private string _inactiveViewImageName;

        /// <summary>
        /// Side of this trial's stimulus, drawn at random in Initialize and compared with the
        /// pressed button in TestFinished.
        /// </summary>
        private bool IsLeft { get; set; }

        private DateTime StartedOn { get; set; }
        /// <summary>
        /// Left at default(DateTime) until the stimulus shows; CheckIfPrematureReaction treats the
        /// default value as a press made too early.
        /// </summary>
        public DateTime AppearedOn { get; set; }
        public double StimulusAppearedOnMs { get; set; }
        public int NumberOfFramesSinceFirstStimShown { get; set; }
        /// <summary>
        /// One more than the number of stored earlier trials, set in TestFinished and read by
        /// NavigateToTest for the break prompt.
        /// </summary>
        private int TrialNumber { get; set; }
        private bool IsExpeditedPractice;
        /// <summary>
        /// Press flags for the current trial; both stay false when the trial ends by timeout, which
        /// records a failure with no side.
        /// </summary>
        private bool LeftBtnClicked = false;
        private bool RightBtnClicked = false;

        #endregion Variables

        #region Binding Variables

        /// <summary>
        /// The setter also raises ActionImageAppeared and IsInactiveViewShown, since both read
        /// CompletedOn.
        /// </summary>
        public DateTime? CompletedOn
        {
            get => _completedOn;
            protected set
            {
                SetProperty(ref _completedOn, value);
                RaisePropertyChanged(() => ActionImageAppeared);
                RaisePropertyChanged(() => IsInactiveViewShown);
            }
        }

        /// <summary>
        /// IsInactiveViewShown reads IsTesting, so it is refreshed whenever the test state changes.
        /// </summary>
        protected override void OnTestStateChanged(TestStateEnum value)
        {
            base.OnTestStateChanged(value);
            RaisePropertyChanged(() => IsInactiveViewShown);
        }

        public bool IsShowingStimulus
        {
            get => _isShowingStimulus;
            set
            {
                SetProperty(ref _isShowingStimulus, value);
                RaisePropertyChanged(() => ActionImageAppeared);
                RaisePropertyChanged(() => IsInactiveViewShown);
            }
        }

        public string ActionImageName
        {
            get => _actionImageName;
            set
            {
                _actionImageName = value;
                RaisePropertyChanged(() => ActionImageName);
                RaisePropertyChanged(() => ActionImageNameLower);
            }
        }
        public string InactiveViewImageName
        {
            get => _inactiveViewImageName;
            set
            {
                _inactiveViewImageName = value;
                RaisePropertyChanged(() => InactiveViewImageName);
                RaisePropertyChanged(() => InactiveViewImageNameLower);
            }
        }

        /// <summary>
        /// The placeholder view shows only while testing, before the stimulus appears and before a
        /// completion time is set.
        /// </summary>
        public bool IsInactiveViewShown => IsTesting && !IsShowingStimulus && !CompletedOn.HasValue;

        /// <summary>
        /// Lower-case forms of the image names; the name setters raise change notices for these as
        /// well.
        /// </summary>
        public string ActionImageNameLower => ActionImageName.ToLower();
        public string InactiveViewImageNameLower => InactiveViewImageName.ToLower();

        /// <summary>
        /// Stays true once CompletedOn is set, so the stimulus image remains visible after the
        /// trial has ended.
        /// </summary>
        public bool ActionImageAppeared => IsShowingStimulus || CompletedOn.HasValue;

        #endregion Binding Variables

        #region Commands

        public IMvxCommand LeftBtnCommand { get;}

        public IMvxCommand RightBtnCommand { get;}

        #endregion Commands

        #region Constructor

        /// <summary>
        /// Passing true for autoStartTest, as chained and restarted trials do, skips the
        /// instructions state and goes straight to TestStarted.
        /// </summary>
        public InspectionTimeTestViewModel(Tests testType, bool autoStartTest, int regulationMeasureId, bool isExpeditedPractice)
            : base(testType, regulationMeasureId)
        {
            var loggerFactory = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
            Logger = loggerFactory.GetLogFor<InspectionTimeTestViewModel>();
            LeftBtnCommand = new MvxAsyncCommand(async () => await InspectionTimeButtonClicked("left"));
            RightBtnCommand = new MvxAsyncCommand(async () => await InspectionTimeButtonClicked("right"));
            IsDisplayedPortrait = false;
            IsFlashlightEnabled = false;
            UpdateInterval = .001;
            ShouldAutoStartTrial = autoStartTest;
            if (autoStartTest)
                TestState = TestStateEnum.TestStarted;
            else
                TestState = TestStateEnum.ShowInstructions;
            IsPracticeTrial = false;
            IsExpeditedPractice = isExpeditedPractice;
            HasVueInstructions = true;
            InactiveViewImageName = "InspectionTimePlus";
        }

        #endregion Constructor

        #region Button Commands

        /// <summary>
        /// Any direction other than left or right sets neither flag but still finishes the trial,
        /// which then scores as a miss with no side.
        /// </summary>
        public async Task InspectionTimeButtonClicked(string direction)
        {
            switch (direction)
            {
                case "left":
                    LeftBtnClicked = true;
                    break;
                case "right":
                    RightBtnClicked = true;
                    break;
            }
            await TestFinished();
        }

        #endregion Button Commands

        #region Overriden Methods

        /// <summary>
        /// The side is drawn once per view model here, so a reset keeps the same side while a
        /// chained trial draws anew.
        /// </summary>
        public override Task Initialize()
        {
            HasGuideTwo = true;
            // NextDouble gives a value in [0, 1), so left is picked about half the time.
            IsLeft = (GetRandomNumber(0, 1) <= .5);
            ActionImageName = (IsLeft) ? "InspectionTimeLeft" : "InspectionTimeRight";
            // A chained trial already has its count from TestFinished and keeps it; only a view
            // model without one starts at 9, or at 30 in expedited practice.
            if (StimulusNumberOfFrames == 0)
            {
                if (IsExpeditedPractice)
                    StimulusNumberOfFrames = 30;
                else
                    StimulusNumberOfFrames = StartFrameCount;
            }

            return base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }

        /// <summary>
        /// Resets per-trial timing before the stimulus; AppearedOn goes back to its default so an
        /// early press is caught as premature.
        /// </summary>
        protected override async Task TestStarting()
        {
            if (Constants.IsDevMode)
            {
                DelaySeconds = .1;
            }
            else
            {
                DelaySeconds = 1.5;
            }

            App.IsAppInForeground = true;
            NumberOfFramesSinceFirstStimShown = 0;
            StartedOn = DateTime.UtcNow;
            CompletedOn = null;
            AppearedOn = new DateTime();
            IsShowingStimulus = false;
            // A fresh token per trial; cancelling it stops the delays in TestStarted and
            // ScheduleInspectionTimeTestToEnd and makes TestFinished return early.
            EndTestToken = new CancellationTokenSource();
        }

        protected override async Task TestStarted()
        {
            CurrentTrialRefreshCaptured = false;
            CurrentTrialRefreshAdjustmentMs = 0;
            NumberOfFramesSinceFirstStimShown = 0;
            // The delay before the stimulus is 2 s normally and 1 s in dev mode; only the normal
            // delay can be cancelled, and cancelling it returns to the instructions instead of
            // showing the stimulus.
            if (Constants.IsDevMode)
            {
                await Task.Delay(1000);
            }
            else
            {
                try
                {
                    await Task.Delay(2000, EndTestToken.Token);
                }
                catch (TaskCanceledException)
                {
                    await OnTaskCancelledException();
                    return;
                }
            }
            // A reset during the delay leaves the test no longer running, so no stimulus is shown.
            if (!IsTesting)
                return;
            IsShowingStimulus = true;

            // Two clocks are recorded: local Unix milliseconds here and UTC AppearedOn below,
            // which also stops presses counting as premature.
            StimulusAppearedOnMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            AppearedOn = DateTime.UtcNow;
        }

        /// <summary>
        /// Shared end point for both button presses and the timeout, so the guard below decides
        /// whether a call is scored.
        /// </summary>
        protected async Task TestFinished()
        {
            var isCancellationRequested = EndTestToken?.IsCancellationRequested ?? false;
            // Returns without scoring when the test is not running, the press came before the
            // stimulus, the app is in the background, or the token was cancelled.
            if (!IsTesting || CheckIfPrematureReaction() || !App.IsAppInForeground || isCancellationRequested)
                return;

            TestState = TestStateEnum.TestComplete;
            IsShowingStimulus = false;
            HideLoading();
            App.StopTimeoutTimer();

            // Excluded trials skip scoring and chaining but still reach CompleteTest.
            if (!ShouldExcludeTrial)
            {
                // A completion time that is already set is kept.
                if (!CompletedOn.HasValue)
                    CompletedOn = DateTime.UtcNow;

                AppearedOn = AppearedOn.AddMilliseconds(CurrentTrialRefreshAdjustmentMs);

                // A hit needs the pressed side to match the stimulus, so a left stimulus with a
                // left press counts; outside dev mode, a timeout with no press always fails.
                var isSuccess = ((IsLeft && LeftBtnClicked) || (!IsLeft && RightBtnClicked));
                if (Constants.IsDevMode)
                    isSuccess = true;

                var inspectionTimeResults = GetPreviousTrials();
                var detailResults = inspectionTimeResults.Select(x => JsonConvert.DeserializeObject<InspectionTimeTrialData>(x.Data)).ToList();
                // Numbering continues from the stored trials: with 3 earlier results, this trial
                // is number 4.
                TrialNumber = inspectionTimeResults.Count + 1;
                var trialDataDetail = new InspectionTimeTrialData
                {
                    TrialNumber = TrialNumber,
                    StartedOn = StartedOn,
                    AppearedOn = AppearedOn,
                    CompletedOn = CompletedOn,
                    RefreshRateAdjustmentMs = CurrentTrialRefreshAdjustmentMs,
                    IsLeft = IsLeft,
                    IsFailure = !isSuccess,
                    FrameCount = StimulusNumberOfFrames,
                    SideClicked = LeftBtnClicked ? "L" : RightBtnClicked ? "R" : null
                };

                if (TestBlueprint?.MeasureBlueprint?.MeasureRepeatNumber != null)
                    TrialData.MeasureRepeatNumber = TestBlueprint?.MeasureBlueprint?.MeasureRepeatNumber;

                var isNextTrialConvergence = IsConvergence;
                // If the convergence pass returns no count outside expedited practice, the count
                // is requested again with convergence off, and that flag is handed to the next
                // trial.
                int? newStimulusFrames = GetNextTestFrameCount(detailResults, trialDataDetail, IsExpeditedPractice, isNextTrialConvergence);
                if (!newStimulusFrames.HasValue && !IsExpeditedPractice && IsConvergence)
                {
                    isNextTrialConvergence = false;
                    newStimulusFrames = GetNextTestFrameCount(detailResults, trialDataDetail, IsExpeditedPractice, isNextTrialConvergence);
                }
                // A null count means the series is over, so no next view model is chained.
                var isInspectionTimeComplete = !newStimulusFrames.HasValue;

                if (!isInspectionTimeComplete)
                {
                    // The next trial inherits the protocol, counts, blueprint and any existing
                    // NextViewModel, and is placed ahead of that view model so the chain continues
                    // through it.
                    var newViewModel = new InspectionTimeTestViewModel(Test, true, RegulationMeasureId, IsExpeditedPractice);

                    TrialData.Data = JsonConvert.SerializeObject(trialDataDetail);

                    newViewModel.ProtocolId = ProtocolId;

                    newViewModel.TestNumber = TestNumber;
                    newViewModel.TotalTests = TotalTests;

                    // Gives the next trial its own TrialDataModel with only the test and measure
                    // ids filled.
                    newViewModel.TrialData = new TrialDataModel
                    {
                        TestId = (int)newViewModel.Test,
                        RegulationMeasureId = newViewModel.RegulationMeasureId
                    };

                    if (NextViewModel != null)
                    {
                        newViewModel.NextViewModel = NextViewModel;
                    }

                    newViewModel.StimulusNumberOfFrames = newStimulusFrames.Value;
                    newViewModel.IsConvergence = isNextTrialConvergence;

                    newViewModel.TestBlueprint = TestBlueprint;

                    NextViewModel = newViewModel;
                }

                // The score is the frame count times 0.017, so a 9-frame trial scores 0.153.
                TrialData.Score = StimulusNumberOfFrames * 0.017;

                TrialData.Data = JsonConvert.SerializeObject(trialDataDetail);
            }
           
            await CompleteTest();
        }

        /// <summary>
        /// Works on a copy with the current result appended, leaving the caller's list unchanged.
        /// Shape memory uses the older rule with previous and current passed apart, expedited
        /// practice looks only at the current result, and other tests use the full list; null means
        /// no further trial.
        /// </summary>
        private int? GetNextTestFrameCount(List<InspectionTimeTrialData> previousTrialResults, InspectionTimeTrialData currentResult, bool isExpeditedPractice, bool isConvergence)
        {
            var updatedResults = new List<InspectionTimeTrialData>(previousTrialResults);
            updatedResults.Add(currentResult);

            InspectionTimeCalculation inspectionTimeCalculation = new InspectionTimeCalculation();

            if (Test == Tests.ShapeMemory)
                return inspectionTimeCalculation.GetNextTestFrameCount_Old(previousTrialResults, currentResult);
            else if (isExpeditedPractice)
                return inspectionTimeCalculation.GetNextTestFrameCount_Practice(currentResult);
            else
                return inspectionTimeCalculation.GetNextTestFrameCount_New(updatedResults);
        }

        #endregion Overriden Methods

        /// <summary>
        /// Timeout path run after the stimulus: unless the token is cancelled first, it finishes
        /// the trial as unanswered, after 300 ms in dev mode.
        /// </summary>
        public async Task ScheduleInspectionTimeTestToEnd()
        {
            var timeToWaitAfterStimulus = 2000;
            if (Constants.IsDevMode)
            {
                timeToWaitAfterStimulus = 300;
            }
            else
            {
                timeToWaitAfterStimulus = 3000;
            }
            //Add a 3 second delay in case person does not click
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
        /// A press while AppearedOn is still default and the test is running means the stimulus had
        /// not appeared yet. The token is cancelled so pending delays stop, and the trial is reset
        /// with an alert.
        /// </summary>
        private bool CheckIfPrematureReaction()
        {
            if (AppearedOn == default(DateTime) && IsTesting)
            {
                EndTestToken?.Cancel();
                ErrorOnTest = true;
                ResetTestAndShowMessage("You reacted prematurely. Please try again!", "Test Failed");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restores the side image and clears AppearedOn before ResetTest, so the next attempt
        /// again treats early presses as premature.
        /// </summary>
        private void ResetTestAndShowMessage(string message, string title = "Test Failed")
        {
            ActionImageName = (IsLeft) ? "InspectionTimeLeft" : "InspectionTimeRight";
            AppearedOn = new DateTime();
            IsShowingStimulus = false;
            ResetTest();
            Dialogs.Alert(message, title, "OK");
        }

        /// <summary>
        /// Restarts with a new view model carrying the same settings; the frame count is not
        /// copied, so its Initialize gives it the starting count.
        /// </summary>
        protected override async Task<bool> HandleRestartTrial()
        {
            if (ShouldRestartTrial)
            {
                var newViewModel = new InspectionTimeTestViewModel(Test, true, RegulationMeasureId, IsExpeditedPractice);
                newViewModel.TestNumber = TestNumber;
                newViewModel.TotalTests = TotalTests;
                newViewModel.ProtocolId = ProtocolId;
                newViewModel.TestBlueprint = TestBlueprint;
                newViewModel.TrialData = new TrialDataModel
                {
                    TestId = (int)newViewModel.Test,
                    RegulationMeasureId = newViewModel.RegulationMeasureId
                };

                if (NextViewModel != null)
                {
                    newViewModel.NextViewModel = NextViewModel;
                }

                newViewModel.IsConvergence = IsConvergence;

                await NavigateToTest(newViewModel);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Cancels the token first so pending delays end, then clears the completion time and
        /// button flags so the next attempt starts unanswered.
        /// </summary>
        protected override void ResetTest()
        {
            EndTestToken?.Cancel();
            ActionImageName = (IsLeft) ? "InspectionTimeLeft" : "InspectionTimeRight";
            CompletedOn = null;
            IsShowingStimulus = false;
            LeftBtnClicked = false;
            RightBtnClicked = false;
            base.ResetTest();
        }


        private double GetRandomNumber(double min, double max)
        {
            return new Random().NextDouble() * (max - min) + min;
        }

        /// <summary>
        /// Short pause before returning to the instructions after the pre-stimulus delay is
        /// cancelled.
        /// </summary>
        private async Task OnTaskCancelledException()
        {
            await Task.Delay(300);
            TestState = TestStateEnum.ShowInstructions;
        }

        /// <summary>
        /// Every eighth trial gets a break prompt before navigating: trials 8 and 16 show it, while
        /// trials 0 and 7 do not.
        /// </summary>
        protected override async Task NavigateToTest(BaseChainableViewModel next, bool resetPreviousViewModel = false)
        {
            if (TrialNumber > 0 && TrialNumber % 8 == 0)
            {
                await Dialogs.AlertAsync("You're doing great! Take a few seconds before starting the next test. Stay focused. Click OK to continue.");
            }
            await base.NavigateToTest(next, resetPreviousViewModel);
        }
    }
}

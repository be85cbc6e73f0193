/*
 * Base view model for one timed test screen in a chain of test screens. It moves through a
 * four-state cycle: instructions, countdown, running, complete. Prepare subscribes to app pause
 * and resume events and starts the timeout timer. StartTest runs the countdown and then calls the
 * TestStarting and TestStarted hooks that subclasses override. CompleteTest records TrialData in
 * App.CurrentTest and in the blueprint, then either navigates to the next chained test view model
 * or saves the measure once and goes on to the next measure, closes, or opens the profile results.
 * TestClosing undoes Prepare's subscriptions and timer, and CancelTestSession, CompleteTest and
 * restarts call it before the screen is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.WebViews;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Xamarin.Essentials;
using TrialDataModel = Ixvabex.Mobile.Core.Entities.TrialDataModel;

namespace Ixvabex.Mobile.Core.ViewModels
{
    /// <summary>
    /// Abstract base for individual test screens. Concrete tests pass their Tests value and
    /// regulation measure id to the constructor and override the protected virtual hooks to run
    /// their own measurement.
    /// </summary>
    public abstract class TestViewModel : BaseChainableViewModel
    {
        public enum TestStateEnum
        {
            ShowInstructions = 1,
            CountingDown = 2,
            TestStarted = 3,
            TestComplete = 4,
        }
        private string _json;
        /// <summary>
        /// Set to true by AppPausedCallback when the app is paused mid-test. Nothing in this class
        /// resets it.
        /// </summary>
        protected bool TestInvalidatedFromPause { get; set; } = false;
        protected bool IsFlashlightEnabled { get; set; } = true;

        public string Json
        {
            get { return _json; }
            set { SetProperty(ref _json, value); }
        }

        public IMvxAsyncCommand CancelTestCommand { get; }
        public IMvxAsyncCommand ShowInstructionsCommand { get; }
        public IMvxCommand StartTestCommand { get; }

        public bool ShouldPlayCompletionSound { get; set; } = true;
        public bool ShouldExcludeTrial { get; set; } = false;
        public bool ShouldRestartTrial { get; set; } = false;
        public bool HasMeasureInstructions { get; set; } = false;
        /// <summary>
        /// Becomes true once StartTest reaches the TestStarted hook. It is carried into both
        /// instruction JSON models, so instruction views can tell a first run from a repeat.
        /// </summary>
        public bool HasCompletedInstructions = false;
        public bool IsPracticeTrial { get; set; } = false;
        public bool ShouldAutoStartTrial { get; set; }

        /// <summary>
        /// On a Memory restart, RestartCurrentTestType_WithBlueprint copies this flag onto the
        /// fresh view model before navigating to it.
        /// </summary>
        protected bool IsReturningFromMemoryPause { get; set; } = false;
        public Tests Test { get; private set; }
        public int RegulationMeasureId { get; set; }
        /// <summary>
        /// Starts at ShowInstructions, so Initialize only auto-starts the test if the state was
        /// changed before Initialize runs.
        /// </summary>
        protected TestStateEnum _testState = TestStateEnum.ShowInstructions;
        /// <summary>
        /// Created lazily in ViewAppeared when the test has a second guide image. It fades that
        /// image out periodically.
        /// </summary>
        protected System.Threading.Timer GuideImageTimer { get; set; }
        /// <summary>
        /// Each action-sheet option in ShowEndTestPopup sets this back to false when chosen.
        /// </summary>
        public bool IsDialogShowing
        {
            get { return _IsDialogShowing; }
            set {
                SetProperty(ref _IsDialogShowing, value);
                this.RaisePropertyChanged("IsDialogShowing");
            }
        }
        protected float _guideTwoOpacity;

        public float GuideTwoOpacity
        {
            get { return _guideTwoOpacity; }
            set { SetProperty(ref _guideTwoOpacity, value); }
        }

        /// <summary>
        /// Built from the enum's numeric value; for a Tests value of 7 this gives "Guide7", and
        /// GuideTwoName gives "Guide7b".
        /// </summary>
        public virtual string GuideName => "Guide" + ((int)Test);
        public virtual string GuideTwoName => GuideName + "b";
        public bool HasGuideTwo { get; set; }

        public bool HasVueInstructions { get; set; }
        public double UpdateInterval { get; set; }
        public double NeuromotorGyroUpdateInterval { get; set; }
        protected bool ShouldShowPopupOnResume { get; set; } = false;

        public virtual bool IncludeInTestCount => true;

        public int? ProtocolId { get; set; }

        public ITestResultBlueprint TestBlueprint { get; set; }
        protected readonly ProtocolService protocolService;
        protected readonly TestingService testingService;
        /// <summary>
        /// Guard that makes ActuallySaveTheTestData run its save and navigation at most once per
        /// view model instance.
        /// </summary>
        protected bool IsActuallySaveTheTestDataCalled { get; set; } = false;
        public bool IsDisplayedPortrait { get; set; } = true;

        /// <summary>
        /// Cancelled by CancelTestSession in the impairment environment, so work holding this token
        /// can stop when the test is cancelled.
        /// </summary>
        public CancellationTokenSource EndTestToken { get; set; }

        #region Observable Properties

        /// <summary>
        /// The setter is protected, so only this class and subclasses drive the state machine. Each
        /// assignment goes through SetProperty and then OnTestStateChanged.
        /// </summary>
        public TestStateEnum TestState
        {
            get { return _testState; }
            protected set
            {
                SetProperty(ref _testState, value);
                OnTestStateChanged(value);
            }
        }

        /// <summary>
        /// Notifies bindings for every property computed from TestState. Overrides should call
        /// base, or those bindings go stale.
        /// </summary>
        protected virtual void OnTestStateChanged(TestStateEnum value)
        {
            this.RaisePropertyChanged("ButtonsDisabled");
            this.RaisePropertyChanged("ShowInstructions");
            this.RaisePropertyChanged("IsShowingInstructions");
            this.RaisePropertyChanged("IsTestComplete");
            this.RaisePropertyChanged("IsCountingDown");
            this.RaisePropertyChanged("IsTesting");
        }

        public bool IsShowingInstructions => TestState == TestStateEnum.ShowInstructions;
        protected bool IsTestComplete => TestState == TestStateEnum.TestComplete;
        public bool IsCountingDown => TestState == TestStateEnum.CountingDown;
        public string PlaceDeviceAgainstChestText => "Place the device against your chest";
        public bool IsTesting => TestState == TestStateEnum.TestStarted;

        //For the memory test we want the test to remain visible during instructions
        public bool ButtonsDisabled => !IsShowingInstructions && !(Test == Tests.Memory);

        private int _totalTests;
        public int TotalTests
        {
            get { return _totalTests; }
            set
            {
                SetProperty(ref _totalTests, value);
                this.RaisePropertyChanged("CurrentTestDisplay");
            }
        }

        private int _testNumber;
        public int TestNumber
        {
            get { return _testNumber; }
            set
            {
                SetProperty(ref _testNumber, value);
                this.RaisePropertyChanged("CurrentTestDisplay");
            }
        }

        private bool _isTestingHudShowing;
        public bool IsTestingHudShowing
        {
            get { return _isTestingHudShowing; }
            set
            {
                SetProperty(ref _isTestingHudShowing, value);
                this.RaisePropertyChanged("IsTestingHudShowing");
            }
        }

        public bool ErrorOnTest { get; set; }
        public bool MovementOnRed { get; set; }

        /// <summary>
        /// With TestNumber 2 and TotalTests 5 this reads "2/5". Both setters raise this property's
        /// change explicitly because it has no backing field.
        /// </summary>
        public string CurrentTestDisplay => $"{TestNumber}/{TotalTests}";

        private String _countdownDisplay = string.Empty;
        private bool _IsDialogShowing;

        public string CountdownDisplay
        {
            get { return _countdownDisplay; }
            protected set { SetProperty(ref _countdownDisplay, value); }
        }

        public int NumberOfBeeps { get; set; }
        public bool ShouldPlayMetronome { get; set; }
        public bool ShowInstructions => IsShowingInstructions;

        #endregion

        public TrialDataModel TrialData { get; set; }

        /// <summary>
        /// Rebuilt on every read. The session counters come from the blueprint's grandparent
        /// repeater only when TestBlueprint is an ExpSessionTestResultBlueprint; otherwise they are
        /// null.
        /// </summary>
        public InstructionsJsonModel InstructionsJson
        {
            get
            {
                var expSessionTestResult = TestBlueprint as ExpSessionTestResultBlueprint;
                ExpSessionMeasureRepeater repeater = expSessionTestResult?.Parent?.Parent;

                return new InstructionsJsonModel
                {
                    TestId = (int)Test,
                    SessionCompletedTests = repeater?.TestsCompleted,
                    SessionExpectedTests = repeater?.ExpectedTestsRequired,
                    SessionCompletedTrials = repeater?.TrialsCompleted,
                    SessionExpectedTrials = repeater?.ExpectedTrialsRequired,
                    RegulationMeasureId = RegulationMeasureId,
                    ErrorOnTest = ErrorOnTest,
                    MovementOnRed = MovementOnRed,
                    HasCompletedInstructions = HasCompletedInstructions,
                    FallbackTestName = Test.DescriptionAttr(),
                };
            }
        }

        /// <summary>
        /// Same lookup as InstructionsJson, carrying only the fields the measure-level instructions
        /// need.
        /// </summary>
        public MeasureInstructionsJsonModel MeasureInstructionsJson
        {
            get
            {
                var expSessionTestResult = TestBlueprint as ExpSessionTestResultBlueprint;
                ExpSessionMeasureRepeater repeater = expSessionTestResult?.Parent?.Parent;

                return new MeasureInstructionsJsonModel
                {
                    RegulationMeasureId = RegulationMeasureId,
                    SessionCompletedTests = repeater?.TestsCompleted,
                    SessionExpectedTests = repeater?.ExpectedTestsRequired,
                    SessionCompletedTrials = repeater?.TrialsCompleted,
                    SessionExpectedTrials = repeater?.ExpectedTrialsRequired,
                    HasCompletedInstructions = HasCompletedInstructions,
                    ErrorOnTest = ErrorOnTest
                };
            }
        }

        /// <summary>
        /// Services are resolved from the MvvmCross IoC container at construction. The global
        /// App.IsTestCancelled flag is cleared so a previous cancellation does not block StartTest
        /// on this screen.
        /// </summary>
        protected TestViewModel(Tests testType, int regulationMeasureId)
        {
            protocolService = Mvx.IoCProvider.Resolve<ProtocolService>();
            testingService = Mvx.IoCProvider.Resolve<TestingService>();

            CancelTestCommand = new MvxAsyncCommand(() => ShowEndTestPopup());
            StartTestCommand = new MvxCommand(StartTest);

            App.IsTestCancelled = false;
            Test = testType;
            RegulationMeasureId = regulationMeasureId;
        }

        #region Xamarin Methods

        /// <summary>
        /// Auto-starts only when the state is already past ShowInstructions. The 300 ms delay runs
        /// before StartTest.
        /// </summary>
        public override async Task Initialize()
        {
            if (!IsShowingInstructions)
            {
                await Task.Delay(300);
                StartTest();
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so calling Prepare again does not attach a
        /// second handler. TestClosing removes them when the test ends.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            App.AppPaused -= AppPaused;
            App.AppPaused += AppPaused;

            App.AppResumed -= AppResumed;
            App.AppResumed += AppResumed;

            ResetTestTimer();
        }

        /// <summary>
        /// Sets screen brightness to full for the test; a failure is only logged. Guide animation
        /// is skipped when Vue instructions are used, and the timer is created at most once.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            try { DeviceManager.SetBrightness(1); }
            catch (Exception e) { DebugHelper.DebugException(e); }
            
            if (HasVueInstructions) return;
            if (GuideImageTimer == null && HasGuideTwo)
            {
                // Interval between fades: 2 seconds by default, 6 seconds for NBack.
                int changeTimeInSeconds = 2;
                if (Test == Tests.NBack) changeTimeInSeconds = 6;

                // Each tick fades GuideTwoOpacity by 0.05 every 10 ms until it is no longer above
                // zero; from 1.0 that is about 20 steps, or roughly 200 ms. The timer is then
                // re-armed with the same period. Ticks do nothing while the opacity is already
                // zero.
                GuideImageTimer = new Timer(async (e) =>
                {
                    if (GuideTwoOpacity > 0f)
                    {
                        while (GuideTwoOpacity > 0f)
                        {
                            GuideTwoOpacity -= 0.05f;
                            await Task.Delay(10);
                        }
                        GuideImageTimer.Change(TimeSpan.FromSeconds(changeTimeInSeconds),
                            TimeSpan.FromSeconds(changeTimeInSeconds));
                    }
                }, null, TimeSpan.FromSeconds(changeTimeInSeconds), TimeSpan.FromSeconds(changeTimeInSeconds));
            }
        }

        /// <summary>
        /// Event handlers only forward to the virtual callbacks, so subclasses can change pause and
        /// resume behaviour without touching the subscriptions.
        /// </summary>
        protected void AppPaused(object sender, EventArgs e)
        {
            AppPausedCallback();
        }

        protected void AppResumed(object sender, EventArgs e)
        {
            AppResumedCallback();
        }
        #endregion

        #region Counting
        /// <summary>
        /// checkForDownsampling is taken from callers and changes nothing here.
        /// </summary>
        protected async Task CountdownAsync(int seconds = 3, bool getReadyMessage = false, bool checkForDownsampling = false)
        {
            // Entering CountingDown is what StartTest's post-countdown check relies on. The method
            // leaves the state as CountingDown, and the caller moves it on.
            TestState = TestStateEnum.CountingDown;

            // With getReadyMessage, seconds is ignored: "Ready" shows for one fixed second.
            if (getReadyMessage)
            {
                CountdownDisplay = "Ready";
                DeviceManager.PlaySound(SoundType.CountdownTick);
                await Task.Delay(1000);
            }
            else
            {
                // For seconds = 3, the display shows "3", "2", "1", each with a tick and a pause
                // of AppEnvironment.TestCountdownMs. Any state change, such as a cancel resetting
                // to ShowInstructions, stops the loop before the next number.
                for (int i = seconds; i > 0; i--)
                {
                    if (TestState != TestStateEnum.CountingDown) return; //used for cancelling an in-progress countdown
                    CountdownDisplay = $"{i}";
                    DeviceManager.PlaySound(SoundType.CountdownTick);
                    await Task.Delay(AppEnvironment.TestCountdownMs);
                }
            }
        }
        #endregion

        #region Popups
        /// <summary>
        /// The test is halted and returned to instructions before the sheet appears. "Return to
        /// Test" only restarts the timeout timer, so the user starts the test again from the
        /// instructions.
        /// </summary>
        public async Task ShowEndTestPopup()
        {
            await StopMetronome();
            InvalidatingTest();
            ResetTest();

            var actionSheet = new ActionSheetConfig()
                .SetTitle("Are you sure?")
                .SetMessage("Please select an option below:")
                .Add("Return to Test", () =>
                {
                    ResetTestTimer();
                    IsDialogShowing = false;
                })
                .Add("End Test", async () =>
                {
                    await CancelTestSession(true);
                    IsDialogShowing = false;
                });

            // The skip option appears only when the current organization enables skipping and the
            // test is not an organization survey.
            Organization org = App.GetCurrentOrganization();
            if (org != null && org.IsSkipTestEnabled)
            {
                if (Test.IsOrganizationSurvey())
                {
                    //Do not show option to skip organization tests
                }
                else
                {
                    actionSheet.Add("Skip Current Test", async () =>
                    {
                        await SkipCurrentTest();
                        IsDialogShowing = false;
                    });
                }
            }

            actionSheet.SetCancel("Cancel", () => IsDialogShowing = false);
            // The action sheet is shown without waiting for a choice. The chosen option's callback
            // does the work later.
            Dialogs.ActionSheet(actionSheet);
        }
        #endregion

        #region Test Process
        #region Cancelling
        /// <summary>
        /// Cancels and releases the current test session, navigating back to the start test screen. Ends the timeout timer.
        /// </summary>
        protected async Task CancelTestSession(bool showConfirm, bool changeBackBrightness = true)
        {
            // Sports tests are invalidated. Impairment tests cancel EndTestToken and return to
            // instructions. In other environments only the steps below run.
            await StopMetronome();
            if (AppEnvironment.IsSports)
            {
                InvalidatingTest();
            }
            else if (AppEnvironment.IsImpairment)
            {
                if (EndTestToken != null)
                {
                    EndTestToken.Cancel();
                }
                TestState = TestStateEnum.ShowInstructions;
            }
            // If the user declines the confirmation, the timeout timer is restarted and the screen
            // stays at instructions, because ResetTest already ran.
            if (showConfirm)
            {
                ResetTest();
                bool cancelSession = await Dialogs.ConfirmAsync("Are you sure you want to cancel this test? All data will be lost for this test.", "Cancel Test", "Yes", "No");

                if (!cancelSession)
                {
                    ResetTestTimer();
                    return;
                }
            }

            try
            {
                // The display settings are marshalled to the main thread. Failures are swallowed
                // or logged so cancellation always goes on to close the screen.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try { DeviceDisplay.KeepScreenOn = false; }
                    catch (Exception) { }
                });
            }
            catch (Exception e) { DebugHelper.DebugException(e, showDebuggerException: false); }

            // Restores the brightness recorded before testing, or 0.5 if none was recorded.
            try { MainThread.BeginInvokeOnMainThread(async () => { DeviceManager.SetBrightness(App.ExistingBrightness ?? 0.5f); }); }
            catch (Exception e) { DebugHelper.DebugException(e, showDebuggerException: false); }

            // Clears recorded measure data and the global current test, then unsubscribes and
            // stops the timer before closing. Otherwise a later timeout could fire against a
            // closed screen.
            if (TestBlueprint != null)
            {
                TestBlueprint.MeasureBlueprint.ClearMeasureTestData();
            }
            App.CurrentTest = null;
            TestClosing();
            ResetTest();
            App.StopTimeoutTimer();

            await Navigation.Close(this);
        }

        /// <summary>
        /// Skips the current test assuming no data was recorded for the remainder of this test
        /// </summary>
        private async Task SkipCurrentTest()
        {
            // A skip is recorded as a real trial with score 0, empty JSON data and the skipped
            // flag. TrialData must already exist here.
            TrialData.Score = 0;
            TrialData.Data = "{}";
            TrialData.IsSkipped = true;

            // Passing true bypasses the completion feedback and instruction-state checks in
            // CompleteTest, and makes it jump past the following screens of the same test type.
            await CompleteTest(true);
        }
        #endregion

        #region Start Test

        public async void StartTest()
        {
            // Called from StartTestCommand and Initialize. As an async void method, callers cannot
            // await it, and exceptions are not returned to them.
            ResetTestTimer();
            ErrorOnTest = false;
            MovementOnRed = false;

            bool hasCountdown = false;

            // These test types start with no countdown and go straight to the hooks below.
            if (!Test.IsMemory() && !Test.IsMultipleObjectTracking() && !Test.IsOrganizationSurvey() 
                && !Test.IsCuedStroopMovement() && !Test.IsCuedStroopTouch() && Test != Tests.VocalMotorTesting 
                && !Test.IsFunctionalSquat() && Test != Tests.FourStageBalance && Test != Tests.FiveTimesSitToStand
                && !Test.IsVOMS() && !Test.IsCobaltArmsExtended())
            {
                // For repeated-trial tests, the countdown runs when the blueprint has no trial yet
                // for this test type. Otherwise it runs only if the state is not already
                // TestStarted. If TestBlueprint or its TrialData is null, only the state check
                // decides.
                if (Test.IsInspectionTime() || Test.IsReaction() || Test.IsImpulseControl() || Test.IsNumberCounting())
                {
                    //These tests have special countdown rules for their various repetitions
                    //Countdown only occurs before the first replicate of each iteration
                    bool isFirstTest = false;
                    if (TestBlueprint?.TrialData != null && !TestBlueprint.TrialData.Where(x => x.Test == Test).Any())
                    {
                        isFirstTest = true;
                    }
                    else
                    {
                        isFirstTest = TestState != TestStateEnum.TestStarted;
                    }

                    if (isFirstTest)
                    {
                        hasCountdown = true;
                        // Dev mode shortens the countdown to one second; otherwise the default of
                        // 3 is used.
                        if (Constants.IsDevMode) await CountdownAsync(1);
                        else await CountdownAsync();
                    }
                }
                else
                {
                    if (!Test.IsOrganizationSurvey() && !Test.IsVOMS())
                    {
                        hasCountdown = true;
                        if (Constants.IsDevMode) await CountdownAsync(1);
                        else await CountdownAsync();
                    }
                }
            }

            if (hasCountdown && IsShowingInstructions) return; //exit in case the test instructions were opened during the countdown

            // Nothing starts if a cancellation has been flagged globally since this view model was
            // constructed.
            if (!App.IsTestCancelled)
            {
                await TestStarting();
                // VocalMotorTesting and functional squat are left in their current state here. The
                // other tests switch to TestStarted before the TestStarted hook runs.
                if (Test != Tests.VocalMotorTesting)
                {
                    if (!Test.IsFunctionalSquat()) //prevent changing the test state on functional squat since it sets its own test state
                    {
                        TestState = TestStateEnum.TestStarted;
                    }
                }

                // Marked before the hook runs, so the hook and any instruction JSON built
                // afterwards already see it set.
                HasCompletedInstructions = true;
                await TestStarted();
            }
        }

        /// <summary>
        /// Returns to instructions only if not already there, which avoids a redundant round of
        /// notifications. Also dismisses the HUD and restarts the timeout timer.
        /// </summary>
        protected virtual void ResetTest()
        {
            if (TestState != TestStateEnum.ShowInstructions)
                TestState = TestStateEnum.ShowInstructions;
            HideLoading();
            ResetTestTimer();
        }

        public void ResetTestTimer()
        {
            //If a preceding inspection time trial has already taken place, assume that a full test has been started, and start the timer at 1 minute before timeout, else, reset it
            if (Test.IsInspectionTime() && GetPreviousTrials().Any())
            {
                // A test with earlier inspection-time trials gets 60000 ms (one minute) before
                // TimeoutTest fires.
                App.StartTimeoutTimer(() => TimeoutTest(), 60000);
            }
            else
            {
                // Every other case gets 300000 ms, which is five minutes. Prepare, StartTest,
                // ResetTest and the "return to test" paths all call this method.
                App.StartTimeoutTimer(() => TimeoutTest(), 300000);
            }
        }

        /// <summary>
        /// Filters App.CurrentTest's trials to this test type. When the blueprint has a measure
        /// repeat number, it also filters to that repeat. Returns an empty list when there is no
        /// current test or trial list.
        /// </summary>
        protected List<TrialDataModel> GetPreviousTrials()
        {
            var currentTest = App.CurrentTest;
            if (currentTest?.TrialDataList == null) return new List<TrialDataModel>();

            var matchingTrials = currentTest.TrialDataList.Where(x => x.Test == Test);
            if (TestBlueprint?.MeasureBlueprint?.MeasureRepeatNumber != null)
            {
                matchingTrials = matchingTrials.Where(x => x.MeasureRepeatNumber == TestBlueprint.MeasureBlueprint.MeasureRepeatNumber);
            }

            return matchingTrials.ToList();
        }

        /// <summary>
        /// Counterpart to Prepare: it stops the timeout and detaches the pause and resume handlers.
        /// Every path that leaves the screen calls it first.
        /// </summary>
        protected void TestClosing()
        {
            App.StopTimeoutTimer();
            App.AppPaused -= AppPaused;
            App.AppResumed -= AppResumed;
        }

        /// <summary>
        /// Hook run just before the state becomes TestStarted. The base version only clears
        /// ErrorOnTest.
        /// </summary>
        protected virtual async Task TestStarting()
        {
            ErrorOnTest = false;
        }

        /// <summary>
        /// Hook where subclasses begin the actual measurement. The base version does nothing.
        /// </summary>
        protected virtual async Task TestStarted()
        {

        }

        /// <summary>
        /// Forwards to RestartCurrentTestType_WithBlueprint.
        /// </summary>
        protected async Task RestartCurrentTestType(bool shouldShowInstructions = true, bool shouldAutoStart = false)
        {
            await RestartCurrentTestType_WithBlueprint();
        }

        /// <summary>
        /// Only impulse control, inspection time and Memory tests are restarted; for other types
        /// only the timeout timer is stopped.
        /// </summary>
        private async Task RestartCurrentTestType_WithBlueprint()
        {
            App.StopTimeoutTimer();

            if (Test.IsImpulseControl() || Test.IsInspectionTime() || Test.IsMemory())
            {
                var lastTrial = TestBlueprint.TrialData.LastOrDefault();
                foreach (var trial in TestBlueprint.TrialData)
                {
                    var dict = trial.DataDict;

                    // Every trial recorded so far is marked invalid. With three trials that have
                    // no reason yet, the first two get NotRecorded and the last gets
                    // TestCancelled. A reason that is already set and not null is kept because of
                    // the ?? operator.
                    var type = trial == lastTrial ? InvalidReasonType.TestCancelled : InvalidReasonType.NotRecorded;
                    if (dict.ContainsKey("invalidReasonId"))
                    {
                        dict["invalidReasonId"] = dict["invalidReasonId"] ?? (int)type;
                    }
                    else
                    {
                        dict.Add("invalidReasonId", (int)type);
                    }
                    // Assigned back so the DataDict setter receives the changed dictionary.
                    trial.DataDict = dict;

                    // DisplayData is read as reaction-time display data and given the same invalid
                    // reason rule before being written back as JSON.
                    var displayData = JsonConvert.DeserializeObject<ReactionTimeDisplayTrialData>(trial.DisplayData);
                    displayData.InvalidReasonId = displayData.InvalidReasonId ?? (int)type;
                    trial.DisplayData = JsonConvert.SerializeObject(displayData);
                }

                // The protocol service builds a new chain of view models for this blueprint. The
                // first one is opened in place of this screen; if none are returned, the cancelled
                // popup is shown instead.
                List<TestViewModel> freshViewModels = protocolService.GetRefreshedTestViewModels(TestBlueprint);
                if (freshViewModels != null && freshViewModels.Any())
                {
                    if (Test == Tests.Memory && IsReturningFromMemoryPause)
                    {
                        freshViewModels.First().IsReturningFromMemoryPause = true;
                    }

                    TestClosing();
                    await NavigateToTest(freshViewModels.First());
                    return;
                }
                await InvalidatedTest();
            }
        }

        protected async Task CompleteTest(bool isSkippingTest = false)
        {
            await StopMetronome();
            // Skipped tests and sit-to-stand tests get no vibration, flashlight or sound. The
            // other tests return without recording if the state is back at instructions, which
            // means the test was cancelled.
            if (!isSkippingTest && !Test.IsSitToStand())
            {
                if (IsShowingInstructions) return;
                DeviceManager.Vibrate();

                if (Test.IsBalance() || Test.IsFunctionalSquat() || Test.IsTandemGait() || Test.IsTimedUpAndGo() || Test.IsSitToStand())
                {
                    FlashLight();
                }

                // Memory, VOMS, Corsi and NBack never play the finished sound. The others play it
                // unless ShouldPlayCompletionSound is false.
                if (Test != Tests.Memory && Test != Tests.VOMS && Test != Tests.Corsi && Test != Tests.NBack)
                {
                    if (ShouldPlayCompletionSound) DeviceManager.PlaySound(SoundType.TestFinished);
                }
            }

            // The timeout and pause handlers are detached before recording, so a pause during
            // navigation does not invalidate a finished test.
            TestClosing();

            var currentTest = App.CurrentTest;
            // Completion needs a current test to record into, so a missing one is thrown as an
            // error.
            if (currentTest == null)
            {
                throw new Exception("App.CurrentTest is null in CompleteTest method");
            }

            //if we're subtracting the RT's from the other test's scores, we want to ignore the RT trials entirely
            if (!ShouldExcludeTrial)
            {
                // The completion time is stamped in UTC. The Contains checks keep a second
                // CompleteTest call for the same TrialData from adding it twice to either list.
                if (TrialData != null)
                {
                    TrialData.CompletedOn = DateTimeOffset.UtcNow;
                }

                if (currentTest?.TrialDataList == null)
                {
                    currentTest.TrialDataList = new List<TrialDataModel>();
                }
                if (!currentTest.TrialDataList.Contains(TrialData))
                {
                    currentTest.TrialDataList.Add(TrialData);
                }

                if (TestBlueprint != null && !TestBlueprint.TrialData.Contains(TrialData))
                {
                    TestBlueprint.TrialData.Add(TrialData);
                }
            }

            // A subclass can take over here, after the trial has been recorded, to rerun the
            // trial. Returning true ends completion at this point.
            bool isRestarting = await HandleRestartTrial();
            if (isRestarting) return;

            if (isSkippingTest || (!App.IsTestCancelled && !IsShowingInstructions))
            {
                // Go to the next test
                var next = NextViewModel as TestViewModel;
                // When skipping, the chain is walked past every following screen of the same test
                // type. For a chain A, A, A, B, skipping from the first A goes straight to B.
                if (isSkippingTest)
                {
                    while (next != null && next.Test == Test)
                    {
                        next = next.NextViewModel as TestViewModel;
                    }
                }
                if (next != null)
                {
                    await NavigateToTest(next);
                }
                else
                {
                    // The last screen in the chain stops the timer and saves all collected data.
                    App.StopTimeoutTimer();
                    await ActuallySaveTheTestData(currentTest);
                }
            }
        }

        /// <summary>
        /// Default: never restart a trial.
        /// </summary>
        protected virtual async Task<bool> HandleRestartTrial()
        {
            return false;
        }

        protected async Task ActuallySaveTheTestData(TestDataModel currentTest)
        {
            // A second call returns immediately, so the measure is not saved twice or navigated
            // from twice.
            if (IsActuallySaveTheTestDataCalled == true)
                return;

            IsActuallySaveTheTestDataCalled = true;

            // Saves the measure and returns the parameters used later for the profile results
            // screen.
            var profileViewModelParameters = await testingService.SaveSingleMeasure(TestBlueprint?.MeasureBlueprint, this);

            // In an active baseline session whose sequence is unfinished, the next measure's first
            // view model is opened with resetPreviousViewModel set. The completed-tests counter is
            // not incremented on this path.
            if (TestBlueprint != null && ShouldContinueBaselining())
            {
                var viewModels = protocolService.MeasureCollectionToViewModels(TestBlueprint.MeasureBlueprint.ProfileTestBlueprint.GetNextMeasureBlueprint());
                await NavigateToTest(viewModels.First(), resetPreviousViewModel: true);
            }
            else
            {
                // If the profile still has tests left, this screen just closes after counting the
                // completed test, returning to whatever opened it.
                if (TestBlueprint?.MeasureBlueprint?.ProfileTestBlueprint != null && !TestBlueprint.MeasureBlueprint.ProfileTestBlueprint.IsTestingComplete())
                {
                    App.CompletedTests++;
                    await Navigation.Close(this);
                }
                else
                {
                    App.CompletedTests++;
                    
                    try { DeviceManager.SetBrightness(App.ExistingBrightness ?? 0.5f); }
                    catch (Exception e) { DebugHelper.DebugException(e, showDebuggerException: false); }
                   
                    // A saved baseline session (nonzero Id) that is not set to show results ends
                    // by closing instead of opening the results.
                    if (App.CurrentBaselineSession != null && App.CurrentBaselineSession.Id != 0 && App.CurrentBaselineSession.ShowResultsAfterSession != true)
                    {
                        await Navigation.Close(this);
                        return;
                    }
                    
                    await Navigation.Navigate<AbstractProfileTestViewModel, ProfileTestViewModelParameters>(profileViewModelParameters, new MvvmCross.ViewModels.MvxBundle(
                        new Dictionary<string, string>
                        {
                            { "TransitionModeKey", "TransitionModeAppearAnimated" }
                        })
                    );

                    // On Android this screen is also closed after opening results. On other
                    // platforms it stays underneath.
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                        await Navigation.Close(this);
                }
            }
        }

        private bool ShouldContinueBaselining()
        {
            // True only with a current baseline session, an experimental-session blueprint, and a
            // grandparent sequence that is not yet complete.
            if(App.CurrentBaselineSession != null)
            {
                var measureBlueprint = TestBlueprint as ExpSessionTestResultBlueprint;
                if (measureBlueprint != null)
                    return !measureBlueprint.Parent.Parent.IsSequenceComplete();
            }
            return false;
        }

        /// <summary>
        /// Navigates to a test
        /// </summary>
        /// <param name="next">The viewmodel of the test to navigate to</param>
        /// <param name="resetPreviousViewModel">Whether to reset the previous viewmodel and clear any existing data. This will overwrite any creation of dual transmission tests or select inspection tests</param>
        /// <returns></returns>
        protected virtual async Task NavigateToTest(BaseChainableViewModel next, bool resetPreviousViewModel = false)
        {
            //Passes RT test-specific data to the next test viewmodel
            if (next != null && !resetPreviousViewModel && next is ReactionTestViewModel nextVm && this is ReactionTestViewModel thisVm)
                nextVm.SetDataToPassToNextViewModel(thisVm);

            // The transition depends on the current test: quick-repeat tests use the plain appear
            // mode, VOMS uses the animated one, and all others use the default.
            if (Test.IsInspectionTime() || Test.IsImpulseControl() || Test.IsReaction() || Test.IsCuedStroopTouch())
            {
                await Navigation.Navigate(next, new MvvmCross.ViewModels.MvxBundle(
                    new Dictionary<string, string>
                    {
                        { "TransitionModeKey", "TransitionModeAppear" }
                    })
                );
            }
            else if (Test == Tests.VOMS)
            {
                await Navigation.Navigate(next, new MvvmCross.ViewModels.MvxBundle(
                        new Dictionary<string, string>
                        {
                            { "TransitionModeKey", "TransitionModeAppearAnimated" }
                        })
                    );
            }
            else
            {
                await Navigation.Navigate(next);
            }
        }

        protected virtual void InvalidatingTest()
        {
            //because invalidated test could be occuring while a popup is showing, revert back to instructions. popstacks are hacky right now.
            if (TestState != TestStateEnum.ShowInstructions)
                TestState = TestStateEnum.ShowInstructions;
            ResetTest();
        }

        /// <summary>
        /// Only a pause while the test is running counts. It invalidates the run and arranges for a
        /// popup on resume.
        /// </summary>
        protected virtual void AppPausedCallback()
        {
            if (IsTesting)
            {
                ShouldShowPopupOnResume = true;
                InvalidatingTest();
                TestInvalidatedFromPause = true;
            }
        }

        protected virtual void AppResumedCallback()
        {
            // InvalidatedTest is not awaited, so the flag is cleared straight away and a second
            // resume does not show the popup again.
            if (ShouldShowPopupOnResume)
                InvalidatedTest();
            ShouldShowPopupOnResume = false;
        }

        protected async Task InvalidatedTest()
        {
            // The popup is shown only if the screen is back at instructions, after the device is
            // unlocked and a one-second pause. It is suppressed if a timeout happened, because
            // TimeoutTest shows its own alert.
            HideLoading();
            if (!IsShowingInstructions)
                return;

            await App.WaitForUnlockAsync();

            await Task.Delay(1000);
            if (App.HasTimedOut)
                return;

            await ShowTestCancelledPopup();
        }

        #endregion
        #endregion

        #region Timing

        public async Task InitialStartMetronome(int beatsPerMinute)
        {
            // The flag must be set first, because StartMetronome stops as soon as it finds it
            // false.
            ShouldPlayMetronome = true;
            await StartMetronome(beatsPerMinute);
        }

        public async Task StartMetronome(int beatsPerMinute)
        {
            // Beeps only while the flag is set and the screen is at instructions. Each beep
            // counts, is timestamped, and plays on a background task.
            if (ShouldPlayMetronome && IsShowingInstructions)
            {
                NumberOfBeeps++;

                BeepTimeStamps.Add(DateTime.UtcNow);

                _ = Task.Run(PlaySound);
                if (beatsPerMinute > 0)
                {
                    // Integer division: 120 bpm gives 500 ms and 90 bpm gives 666 ms. The method
                    // then calls itself for the next beat, so the returned task completes only
                    // when the metronome stops. A rate of 0 or less plays a single beep.
                    int msPerBeep = (60000 / beatsPerMinute);
                    await Task.Delay(msPerBeep);
                    await StartMetronome(beatsPerMinute);
                }
            }
            else
            {
                // The beep count is reset once the loop finds it should stop. BeepTimeStamps is
                // left intact.
                NumberOfBeeps = 0;
            }
        }

        // Stops the metronome
        public async Task StopMetronome()
        {
            // The running loop sees this on its next beat, so at most one pending delay passes
            // after this call, with no further beep.
            ShouldPlayMetronome = false;
        }

        private async Task PlaySound()
        {
            // Cobalt arms-extended and head-rotation tests use the Tink sound; all others use
            // TestPing.
            if (Test.IsCobaltArmsExtended() || Test.IsCobaltHeadRotation())
                DeviceManager.PlaySound(SoundType.Tink);
            else
                DeviceManager.PlaySound(SoundType.TestPing);
        }

        /// <summary>
        /// One UTC timestamp per metronome beep. This class never clears the list.
        /// </summary>
        public List<DateTime> BeepTimeStamps { get; set; } = new List<DateTime>();

        /// <summary>
        /// Virtual so subclasses can replace the interruption message shown after a pause or a
        /// failed restart.
        /// </summary>
        protected virtual async Task ShowTestCancelledPopup()
        {
            await Dialogs.AlertAsync("Your test was canceled because it was interrupted. Please try again.", "Test Canceled");
        }

        // Timeout the app session
        // Waits until the user has returned from being idle, and cancels the test session
        protected async void TimeoutTest()
        {
            if (App.TimeoutTimer == null) return; //user navigated away from test, no popup is necessary

            // HasTimedOut is set before any waiting, so InvalidatedTest will not stack its own
            // popup on top of the timeout alert.
            App.HasTimedOut = true;
            App.StopTimeoutTimer();

            await Task.Delay(100); // need to give StopTimeoutTimer's BeginInvokeOnMainThread precedence.
            await App.WaitForUnlockAsync();

            //Give the user a second to realize they have been timed out
            await Task.Delay(1000);

            await Dialogs.AlertAsync("Your test session was canceled because it was not completed within the allotted time.", "Test Session Timeout");
            // Cancels without the confirmation dialog, because the user has already been told the
            // session timed out.
            await CancelTestSession(false, false);
        }
        #endregion

        /// <summary>
        /// Utility method that briefly turns on the flashlight for 500ms to indicate certain action in certain tests
        /// </summary>
        protected async void FlashLight()
        {
            // The flash runs only if camera permission is already granted; this method never asks
            // for it. Being async void, callers continue without waiting for the 500 ms flash.
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (cameraStatus == PermissionStatus.Granted)
            {
                await DeviceManager.TurnOnFlashlight();
                await Task.Delay(500);
                await DeviceManager.TurnOffFlashlight();
            }
        }

        /// <summary>
        /// checks if the given score is outside the value of threshold from the baseline score
        /// </summary>
        /// <returns></returns>
        public bool IsTestOutsideThreshold(double? score, WebAverageValue pastAverages, int threshold)
        {
            // Requires a score and a consistent baseline, and the threshold bounds are inclusive.
            // With a baseline of 50 and a threshold of 10, 38 returns true and 60 returns false.
            return score != null && pastAverages.IsBaselineConsistent &&
            (score < pastAverages.Score - threshold || score > pastAverages.Score + threshold);
        }

        public void PlaySound(SoundType soundType)
        {
            DeviceManager.PlaySound(soundType);
        }

        /// <summary>
        /// Pair with HideLoading, which dismisses the HUD and clears the flag; ResetTest and
        /// InvalidatedTest call it.
        /// </summary>
        public void ShowTestingHud()
        {
            Hud.Show("Testing...", true);
            IsTestingHudShowing = true;
        }

        public override void HideLoading()
        {
            Hud.Dismiss();
            IsTestingHudShowing = false;
        }

        /// <summary>
        /// Adds nothing to the base behaviour; the pause and resume subscriptions are removed in
        /// TestClosing, not here.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
        }
    }
}

/*
 * Runs a cued Stroop colour test as a chain of trials over StimulusSequence, one stimulus per
 * trial. TestStarting stamps StartedOn and creates fresh test and trial cancellation tokens, and
 * TestStarted waits, reveals the stimulus, stamps AppearedOn and then waits for a timeout. A
 * colour command ends the trial through ButtonPressed, or the timeout ends it, and
 * IsTestFinishedCalled lets only one of them run TestFinished per trial. TestFinished records a
 * CuedStroopTrialData and starts the next trial through StartNextTrial; after the last stimulus it
 * serializes every trial into TrialData.Data and calls CompleteTest.
 */
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestData;
using System.Threading;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class CuedStroopTouchTestViewModel : TestViewModel
    {
        /// <summary>
        /// Starts in the ShowInstructions state with auto-start off. Stimulus is the first entry of
        /// stimulusSequence, or null when that list is empty.
        /// </summary>
        public CuedStroopTouchTestViewModel(Tests testType, List<CuedStroopStimulus> stimulusSequence, int regulationMeasureId, int setNumber)
            : base(testType, regulationMeasureId)
        {
            Logger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor<CuedStroopTouchTestViewModel>();

            //should display in portrait mode at all times
            IsDisplayedPortrait = true;
            IsFlashlightEnabled = false;

            BlueButtonCommand = new MvxAsyncCommand(BlueButtonPressed);
            RedButtonCommand = new MvxAsyncCommand(RedButtonPressed);
            GreenButtonCommand = new MvxAsyncCommand(GreenButtonPressed);
            YellowButtonCommand = new MvxAsyncCommand(YellowButtonPressed);

            ShouldAutoStartTrial = false;
            TestState = TestStateEnum.ShowInstructions;

            StimulusSequence = stimulusSequence;
            Stimulus = stimulusSequence.FirstOrDefault();
            SetNumber = setNumber;

            HasVueInstructions = true;
        }

        public override Task Initialize()
        {
            HasGuideTwo = true;
            return base.Initialize();
        }

        async Task ButtonPressed(CuedStroopColor color)
        {
            // Taps before the stimulus is shown, or after this trial was already answered, are
            // ignored; clearing the flag below is what blocks a second tap.
            if (!IsShowingStimulus) return; //wait for the stimulus to appear

            IsShowingStimulus = false;
            //End the timer
            if (CompletedOn != null)
            {
                // A response time already exists, so this only makes sure the trial is finished
                // once and records nothing new.
                if (!IsTestFinishedCalled)
                {
                    IsTestFinishedCalled = true;
                    await TestFinished();
                }
                return;
            }
                        
            // CompletedOn is stamped before anything else, so TestFinished measures reaction time
            // up to the tap.
            CompletedOn = DateTime.UtcNow;
            
            Stimulus.ColorResponse = color;

            // IsFailure is true for any colour other than Stimulus.ColorAnswer. The tapped colour
            // is also stored on the stimulus, which TestFinished puts into the trial record.
            if (color == Stimulus.ColorAnswer)
            {
                IsFailure = false;
            }
            else
            {
                IsFailure = true;
            }

            // The timeout in TestStarted checks the same flag, so whichever of tap or timeout gets
            // here first finishes the trial.
            if (!IsTestFinishedCalled)
            {
                IsTestFinishedCalled = true;
                await TestFinished();
                return;
            }
        }
        private DateTime StartedOn { get; set; }
        public DateTime AppearedOn { get; set; }
        /// <summary>
        /// Null while a trial is unanswered. Raising IsTesting here keeps views bound to it current
        /// when a response is recorded or cleared.
        /// </summary>
        public DateTime? CompletedOn
        {
            get => _completedOn;
            protected set
            {
                SetProperty(ref _completedOn, value);
                RaisePropertyChanged("IsTesting");
            }
        }

        DateTime? _completedOn;

        /// <summary>
        /// IsTesting is also re-raised on every test state change.
        /// </summary>
        protected override void OnTestStateChanged(TestStateEnum value)
        {
            base.OnTestStateChanged(value);
            RaisePropertyChanged("IsTesting");
        }

        /// <summary>
        /// True only between the reveal in TestStarted and the first tap or finish; ButtonPressed
        /// ignores input while it is false.
        /// </summary>
        public bool IsShowingStimulus
        {
            get => _isShowingStimulus;
            set
            {
                SetProperty(ref _isShowingStimulus, value);
                RaisePropertyChanged("IsTesting");
            }
        }

        bool _isShowingStimulus;

        public CuedStroopStimulus Stimulus
        {
            get => _stimulus;
            set
            {
                SetProperty(ref _stimulus, value);
                RaisePropertyChanged("Stimulus");
            }
        }

        CuedStroopStimulus _stimulus;
        public bool IsFailure { get; set; }

        private MvvmCross.Logging.IMvxLog Logger { get; }


        public List<CuedStroopStimulus> StimulusSequence { get; set; }
        public List<CuedStroopTrialData> AllTrialsData { get; set; } = new List<CuedStroopTrialData>();

        /// <summary>
        /// Index of the next stimulus to run. It only advances when a trial is recorded, so an
        /// excluded trial repeats the same stimulus.
        /// </summary>
        public int CurrentStimulusNumber { get; set; } = 0;
        public int SetNumber { get; set; }
        /// <summary>
        /// Set by whichever of ButtonPressed or the TestStarted timeout finishes the trial first,
        /// and cleared again by StartNextTrial.
        /// </summary>
        public bool IsTestFinishedCalled { get; set; }

        /// <summary>
        /// Cancelled by StartNextTrial and ResetTest to abort the pending timeout wait in
        /// TestStarted; TestStarting replaces it with a fresh source.
        /// </summary>
        public CancellationTokenSource EndTrialToken { set; get; }

        public IMvxCommand BlueButtonCommand { get; }
        public IMvxCommand RedButtonCommand { get; }
        public IMvxCommand GreenButtonCommand { get; }
        public IMvxCommand YellowButtonCommand { get; }
        bool LeftBtnClicked = false;
        bool RightBtnClicked = false;

        /// <summary>
        /// Closes the current trial. It records the trial unless the trial is excluded, then either
        /// schedules the next trial or finishes the whole test.
        /// </summary>
        protected async Task TestFinished()
        {
            CancellationTokenSource endTestToken = EndTestToken;
            var isTestCancellationRequested = endTestToken == null ? false : endTestToken.IsCancellationRequested;

            CancellationTokenSource endTrialToken = EndTrialToken;
            var isTrialCancellationRequested = endTrialToken == null ? false : endTrialToken.IsCancellationRequested;

            // Returns without recording when testing has stopped, the app is in the background, or
            // either token was cancelled, so a stale timeout from an aborted trial logs nothing.
            if (!IsTesting || !App.IsAppInForeground || isTestCancellationRequested || isTrialCancellationRequested)
            {
                return;
            }
            
            IsShowingStimulus = false;
            TestState = TestStateEnum.TestComplete;
            HideLoading();

            if (!ShouldExcludeTrial) {
                // A timeout arrives with no CompletedOn, so it is stamped now and the reaction
                // time becomes roughly the full wait.
                if (CompletedOn == null) CompletedOn = DateTime.UtcNow;

                // Seconds from reveal to response. For example, AppearedOn at 12:00:00.000 and
                // CompletedOn at 12:00:00.750 gives 0.75.
                double reactionTime = (CompletedOn.Value - AppearedOn).TotalSeconds;

                //With the new reaction time graph the CuedStroopTrialData has to be used instead of CuedStroopTestData so that we could have access to each individual reaction time value per test
                CuedStroopTrialData stroopData = new CuedStroopTrialData()
                {
                    StartedOn = StartedOn,
                    AppearedOn = AppearedOn,
                    CompletedOn = CompletedOn,
                    ReactionTime = reactionTime,
                    IsFailure = IsFailure,
                    Stimulus = Stimulus
                };

                AllTrialsData.Add(stroopData);

                CurrentStimulusNumber++;
            }
            //move on to the next stimulus, or finish when the final one is done
            if (CurrentStimulusNumber < StimulusSequence.Count)
            {
                // Runs StartNextTrial in the background so TestFinished returns without waiting
                // out its 300 ms pause. For example, with 3 stimuli, after the third is recorded
                // the count is 3 and the else branch completes the test instead.
                _ = Task.Run(async () => {
                    await StartNextTrial();
                });
            }
            else //its done, lets finish this test 
            {
                // All trials are serialized together as one CuedStroopTestData object into
                // TrialData.Data before CompleteTest runs.
                TrialData.Data = JsonConvert.SerializeObject(new CuedStroopTestData()
                {
                    Trials = AllTrialsData,
                });
                await CompleteTest();
            }

        }

        /// <summary>
        /// Cancels the old trial token so a pending timeout from the previous trial returns
        /// silently. It then clears per-trial timing and flags, loads the stimulus at
        /// CurrentStimulusNumber, and restarts after a 300 ms pause.
        /// </summary>
        protected async Task StartNextTrial()
        {
            if (EndTrialToken != null)
            {
                EndTrialToken.Cancel();
            }
            CompletedOn = null;
            AppearedOn = default(DateTime);
            IsShowingStimulus = false;
            IsTestFinishedCalled = false;
            Stimulus = StimulusSequence[CurrentStimulusNumber];
            await Task.Delay(300);
            StartTest();
        }

        async Task BlueButtonPressed()
        {
            await ButtonPressed(CuedStroopColor.Blue);
        }
        async Task RedButtonPressed()
        {
            await ButtonPressed(CuedStroopColor.Red);
        }
        async Task GreenButtonPressed()
        {
            await ButtonPressed(CuedStroopColor.Green);
        }
        async Task YellowButtonPressed()
        {

            await ButtonPressed(CuedStroopColor.Yellow);
        }

        /// <summary>
        /// Cancelling both tokens makes the waits in TestStarted throw TaskCanceledException, so
        /// neither a delayed reveal nor a timeout fires after the reset.
        /// </summary>
        protected override void ResetTest()
        {
            
            if (EndTestToken != null) {
                EndTestToken.Cancel();    
            }
            if (EndTrialToken != null)
            {
                EndTrialToken.Cancel();
            }
            CompletedOn = null;
            IsShowingStimulus = false;
            
            base.ResetTest();
        }

        /// <summary>
        /// Returns to the instructions state 300 ms after the reveal wait is cancelled.
        /// </summary>
        async Task OnTaskCancelledException()
        {
            await Task.Delay(300);
            TestState = TestStateEnum.ShowInstructions;
        }

        /// <summary>
        /// TestStarted reads EndTestToken.Token and EndTrialToken.Token, so both sources must be
        /// created here before it runs.
        /// </summary>
        protected override async Task TestStarting()
        {
            // Marks the app as foreground so the foreground check in TestFinished passes for this
            // run.
            App.IsAppInForeground = true;
            StartedOn = DateTime.UtcNow;
            CompletedOn = null;
            AppearedOn = default(DateTime);
            IsShowingStimulus = false;
            EndTestToken = new CancellationTokenSource();
            EndTrialToken = new CancellationTokenSource();
        }

        protected override async Task TestStarted()
        {
            CompletedOn = null;
            if (Constants.IsDevMode)
            {
                await Task.Delay(100);
            }
            else
            {
                try
                {
                    // Reveal delay of 1500 ms; the 100 ms dev-mode delay cannot be cancelled.
                    // Cancelling EndTestToken during this wait sends the view back to
                    // instructions.
                    await Task.Delay(1500, EndTestToken.Token);
                }
                catch (TaskCanceledException)
                {
                    await OnTaskCancelledException();
                    return;
                }
            }

            // The test may have stopped during the delay, in which case the stimulus is never
            // shown.
            if (!IsTesting)
            {
                return;
            }

            IsShowingStimulus = true;

            //start timing the reaction
            AppearedOn = DateTime.UtcNow;

            //start timing the end of test if button not pressed
            int TimeToWait = Constants.IsDevMode ? 300 : 10000;
            // Waits 10 s (300 ms in dev mode) for a tap. When a tap leads to StartNextTrial, or a
            // reset cancels EndTrialToken, the wait ends silently.
            try
            {
                await Task.Delay(TimeToWait, EndTrialToken.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            // On timeout, finishes the trial on the main thread unless a tap already did;
            // TestFinished then stamps CompletedOn itself.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (!IsTestFinishedCalled)
                {
                    IsTestFinishedCalled = true;
                    await TestFinished();
                }

            });
        }

        /// <summary>
        /// Event-handler adapters that let a view's Clicked events run the matching colour command.
        /// </summary>
        public void RedButtonClicked(object sender, EventArgs e)
        {
            RedButtonCommand.Execute();
        }
        public void BlueButtonClicked(object sender, EventArgs e)
        {
            BlueButtonCommand.Execute();
        }
        public void GreenButtonClicked(object sender, EventArgs e)
        {
            GreenButtonCommand.Execute();
        }
        public void YellowButtonClicked(object sender, EventArgs e)
        {
            YellowButtonCommand.Execute();
        }
    }
}

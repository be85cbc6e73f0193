/*
 * Runs one trial of a multiple-object-tracking test: it picks target circles, flashes them orange,
 * lets the circles move, records which circles the user taps, scores the answer and queues the
 * next trial at an adjusted difficulty. Initialize maps DifficulutyLevel to a target count and
 * speed. TestStarted then builds Sequence, highlights the targets, sets ShouldCirclesMove and
 * polls until the answer is complete or 60 seconds pass with no tap. MovementFinished enables
 * input, the circle commands feed EnterDigit, and TestStarted ends with FlashCorrectCircles and
 * TestFinished, which stores the trial data and chains a new instance as NextViewModel. The
 * polling loop and EnterDigit share UserSequence, EndWorkingMemory and CurrentWorkingMemoryPassed,
 * while the public coordinate helpers build random movement paths and per-segment timings.
 */
using System;

using MvvmCross.Commands;
using System.Threading.Tasks;
using System.Linq;
using Ixvabex.Common.Libraries.Enums;
using System.Collections.Generic;
using Ixvabex.Mobile.Core.Entities;
using MvvmCross.ViewModels;

namespace Ixvabex.Mobile.Core.ViewModels
{
	/// <summary>
	/// The view model logic to perform a multiple object tracking test.
	/// </summary>
	public class MultipleObjectTrackingTestViewModel : TestViewModel
    {
        /// <summary>
        /// Target circle numbers as a string of distinct digits, for example "37"; TestStarted
        /// builds it and EnterDigit, FlashCorrectCircles and TestFinished read it.
        /// </summary>
        private string _sequence;
        public string Sequence
        {
            // Null falls back to empty, so Contains and Length calls on Sequence never see null
            // before TestStarted fills it.
            get => _sequence ?? "";
            private set
            {
                SetProperty(ref _sequence, value);
            }
        }

        public string DelayedRecallString { get; set; } = "";

        /// <summary>
        /// Circle numbers the user has tapped, in tap order and without repeats; EnterDigit appends
        /// and BackspacePressed trims the last one.
        /// </summary>
        public string UserSequence { get; set; } = "";

        private bool _isStep1Complete;
        public bool IsStep1Complete
        {
            get => _isStep1Complete;
            private set
            {
                SetProperty(ref _isStep1Complete, value);
                // Each step flag setter also raises NextButtonText, because that text is computed
                // from the flags and has no field of its own to notify.
                RaisePropertyChanged(() => NextButtonText);
            }
        }

        private bool _isStep2Complete;
        public bool IsStep2Complete
        {
            get => _isStep2Complete;
            private set
            {
                SetProperty(ref _isStep2Complete, value);
                RaisePropertyChanged(() => NextButtonText);
            }
        }

        private bool _isStep3Complete;
        public bool IsStep3Complete
        {
            get => _isStep3Complete;
            private set
            {
                SetProperty(ref _isStep3Complete, value);
                RaisePropertyChanged(() => NextButtonText);
            }
        }

        private bool _isStep4Complete;
        public bool IsStep4Complete
        {
            get => _isStep4Complete;
            private set
            {
                SetProperty(ref _isStep4Complete, value);
                RaisePropertyChanged(() => NextButtonText);
            }
        }
        public string NextButtonText
        {
            get
            {
                // Only steps 1 and 4 decide the label; steps 2 and 3 don't affect it. For example,
                // step 1 done and step 4 not done gives "Begin Next Test".
                if (!IsStep1Complete)
                    return "Begin First Test";
                else if (!IsStep4Complete)
                    return "Begin Next Test";
                else
                    return "I'm Done";
            }
        }

        private string _delayedRecallText1;
        public string DelayedRecallText1
        {
            get => _delayedRecallText1;
            private set
            {
                SetProperty(ref _delayedRecallText1, value);
                RaisePropertyChanged(() => DelayedRecallText1);
            }
        }

        private string _delayedRecallText2;
        public string DelayedRecallText2
        {
            get => _delayedRecallText2;
            private set
            {
                SetProperty(ref _delayedRecallText2, value);
                RaisePropertyChanged(() => DelayedRecallText2);
            }
        }


        private string _delayedRecallText3;
        public string DelayedRecallText3
        {
            get => _delayedRecallText3;
            private set
            {
                SetProperty(ref _delayedRecallText3, value);
                RaisePropertyChanged(() => DelayedRecallText3);
            }
        }

        private string _circle1Image;

        public string Circle1Image
        {
            get => _circle1Image;
            private set
            {
                SetProperty(ref _circle1Image, value);
                RaisePropertyChanged(() => Circle1Image);
            }
        }

        private string _circle2Image;

        public string Circle2Image
        {
            get => _circle2Image;
            private set
            {
                SetProperty(ref _circle2Image, value);
                RaisePropertyChanged(() => Circle2Image);
            }
        }

        private string _circle3Image;

        public string Circle3Image
        {
            get => _circle3Image;
            private set
            {
                SetProperty(ref _circle3Image, value);
                RaisePropertyChanged(() => Circle3Image);
            }
        }

        private string _circle4Image;

        public string Circle4Image
        {
            get => _circle4Image;
            private set
            {
                SetProperty(ref _circle4Image, value);
                RaisePropertyChanged(() => Circle4Image);
            }
        }

        private string _circle5Image;

        public string Circle5Image
        {
            get => _circle5Image;
            private set
            {
                SetProperty(ref _circle5Image, value);
                RaisePropertyChanged(() => Circle5Image);
            }
        }

        private string _circle6Image;

        public string Circle6Image
        {
            get => _circle6Image;
            private set
            {
                SetProperty(ref _circle6Image, value);
                RaisePropertyChanged(() => Circle6Image);
            }
        }

        private string _circle7Image;

        public string Circle7Image
        {
            get => _circle7Image;
            private set
            {
                SetProperty(ref _circle7Image, value);
                RaisePropertyChanged(() => Circle7Image);
            }
        }

        private string _circle8Image;

        public string Circle8Image
        {
            get => _circle8Image;
            private set
            {
                SetProperty(ref _circle8Image, value);
                RaisePropertyChanged(() => Circle8Image);
            }
        }

        private bool _shouldCirclesMove;

        public bool ShouldCirclesMove
        {
            get => _shouldCirclesMove;
            private set
            {
                SetProperty(ref _shouldCirclesMove, value);
                RaisePropertyChanged(() => ShouldCirclesMove);
            }
        }

        private bool _workingMemoryShown;
        public bool WorkingMemoryShown
        {
            get => _workingMemoryShown;
            private set
            {
                SetProperty(ref _workingMemoryShown, value);
                RaisePropertyChanged(() => WorkingMemoryShown);
            }
        }

        private bool _workingMemoryEnabled;
        /// <summary>
        /// False while the targets are highlighted; only MovementFinished turns it on.
        /// </summary>
        public bool WorkingMemoryEnabled
        {
            get => _workingMemoryEnabled;
            private set
            {
                SetProperty(ref _workingMemoryEnabled, value);
                RaisePropertyChanged(() => WorkingMemoryEnabled);
            }
        }

        private string _delayedRecallLabelName;
        public string DelayedRecallLabelName
        {
            get => _delayedRecallLabelName;
            private set
            {
                SetProperty(ref _delayedRecallLabelName, value);
                RaisePropertyChanged(() => DelayedRecallLabelName);
            }
        }

        /// <summary>
        /// Idle deadline for the answer phase. TestStarted sets it 60 seconds ahead and EnterDigit
        /// pushes it forward on every accepted tap, so the wait ends 60 seconds after the last tap,
        /// not after the phase began.
        /// </summary>
        public DateTime EndWorkingMemory { get; set; }

        private bool _actionButtonShown;
        public bool ActionButtonShown {
            get => _actionButtonShown;
            private set
            {
                SetProperty(ref _actionButtonShown, value);
                RaisePropertyChanged(() => ActionButtonShown);
            }
        }

		/// <summary>
		/// Count of target circles, set by Initialize; TestStarted draws this many distinct digits
		/// and TestFinished needs this many correct taps for allCorrect.
		/// </summary>
		public int NumberOfStimulusObjects { get; set; } = 0;

		int numberOfSecondsToMove = 0;
		/// <summary>
		/// Initialize sets this to 8 at every difficulty, and it is stored as the trial's
		/// "duration".
		/// </summary>
		public int NumberOfSecondsToMove
        {
            get
            {
                return numberOfSecondsToMove;
            }
			set
            {
                numberOfSecondsToMove = value;
            }
		}

		int speedLevel = 0;
		/// <summary>
		/// Set per difficulty by Initialize; GetRandomCoordinates adds it to both movement-count
		/// bounds, so a higher value gives each circle more waypoints.
		/// </summary>
		public int SpeedLevel {
            get{ return speedLevel; }
            set
            {
                speedLevel = value;
            }
		}

		/// <summary>
		/// One list per circle of (x, y) waypoints, the same shape GetRandomCoordinates returns.
		/// </summary>
		public List<List<Tuple<int, int>>> RandomCoordinates { get; set; }

        public bool IsInitialCode { get; set; }

        /// <summary>
        /// EnterDigit sets this once the answer has as many taps as there are targets; the polling
        /// loop in TestStarted stops when it sees it.
        /// </summary>
        public bool CurrentWorkingMemoryPassed { get; set; } = false;

        /// <summary>
        /// True when this trial repeats a level after a miss; a correct answer while it is set ends
        /// the sequence in TestFinished.
        /// </summary>
        public bool IsRetryingDifficulty { get; set; } = false;

        /// <summary>
        /// Chosen difficulty from the constructor; Initialize reads it, so it must be set before
        /// Initialize runs.
        /// </summary>
        public int DifficulutyLevel { get; set; } = 0;

        /// <summary>
        /// Each circle command forwards its own number to EnterDigit.
        /// </summary>
        public IMvxCommand Circle1Command { get; }
        public IMvxCommand Circle2Command { get; }
        public IMvxCommand Circle3Command { get; }
        public IMvxCommand Circle4Command { get; }
        public IMvxCommand Circle5Command { get; }
        public IMvxCommand Circle6Command { get; }
        public IMvxCommand Circle7Command { get; }
        public IMvxCommand Circle8Command { get; }
        public IMvxCommand BackspaceCommand { get; }
        public IMvxCommand ActionBtnCommand { get; }

        /// <summary>
        /// Shared generator used by RandomString and RandomDoubleBetween; the other methods create
        /// their own Random instances.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// Creates a new instance of a view model to record a multiple object tracking test.
        /// </summary>
        public MultipleObjectTrackingTestViewModel(Tests testType, int regulationMeasureId, int difficultyLevel = 1, bool isRetryingDifficulty = false) : base(testType, regulationMeasureId)
        {
            Circle1Command = new MvxAsyncCommand(Circle1Pressed);
            Circle2Command = new MvxAsyncCommand(Circle2Pressed);
            Circle3Command = new MvxAsyncCommand(Circle3Pressed);
            Circle4Command = new MvxAsyncCommand(Circle4Pressed);
            Circle5Command = new MvxAsyncCommand(Circle5Pressed);
            Circle6Command = new MvxAsyncCommand(Circle6Pressed);
            Circle7Command = new MvxAsyncCommand(Circle7Pressed);
            Circle8Command = new MvxAsyncCommand(Circle8Pressed);
            BackspaceCommand = new MvxCommand(BackspacePressed);
            ActionBtnCommand = new MvxCommand(ActionButtonPressed);
            IsDisplayedPortrait = false;
            // Initialize reads this later to pick the target count and speed.
            DifficulutyLevel = difficultyLevel;
            IsRetryingDifficulty = isRetryingDifficulty;
            HasVueInstructions = true;
        }

        public override Task Initialize()
        {
            // Maps the level to target count, seconds and speed. Levels 3, 5 and 6 keep the target
            // count of the level below and raise only the speed; for example, level 5 gives four
            // targets at speed 2.
            switch (DifficulutyLevel)
            {
                case 1:
                    NumberOfStimulusObjects = 1;
                    NumberOfSecondsToMove = 8;
                    SpeedLevel = 1;
                    break;
                case 2:
                    NumberOfStimulusObjects = 2;
                    NumberOfSecondsToMove = 8;
                    SpeedLevel = 1;
                    break;
                case 3:
                    NumberOfStimulusObjects = 2;
                    NumberOfSecondsToMove = 8;
                    SpeedLevel = 2;
                    break;
                case 4:
                    NumberOfStimulusObjects = 4;
                    NumberOfSecondsToMove = 8;
                    SpeedLevel = 1;
                    break;
                case 5:
                    NumberOfStimulusObjects = 4;
                    NumberOfSecondsToMove = 8;
                    SpeedLevel = 2;
                    break;
                case 6:
                    NumberOfStimulusObjects = 4;
                    NumberOfSecondsToMove = 8;
                    SpeedLevel = 3;
                    break;
                // Any level outside 1 to 6 gets level 1's settings. This includes the 0 or below
                // that TestFinished can produce after repeated misses.
                default:
                    NumberOfStimulusObjects = 1;
                    NumberOfSecondsToMove = 8;
                    SpeedLevel = 1;
                    break;
            }
            return base.Initialize();
        }

        protected override async Task TestStarting()
        {
        }

        private async void ActionButtonPressed() { return; }

        protected override async Task TestStarted()
        {
            // Nothing runs unless the base test is actually testing.
            if (!IsTesting)
                return;

            // Input is switched off and any earlier pass cleared before the targets are shown.
            WorkingMemoryEnabled = false;
            CurrentWorkingMemoryPassed = false;

            int counter = 0;
            Random r = new Random();

            while (counter < NumberOfStimulusObjects)
            {
                // Random.Next's upper bound is exclusive, so this draws 1 through 7 and targets
                // come only from circles 1 to 7.
                int randomNumber = r.Next(1, 8);
                // A digit already in Sequence is redrawn, so the loop stops only after
                // NumberOfStimulusObjects distinct digits; that count must stay at most seven for
                // the loop to end. Digits are appended to whatever Sequence already holds, which
                // is empty on a fresh instance.
                if (string.IsNullOrEmpty(Sequence) || !Sequence.Contains(randomNumber.ToString()))
                {
                    Sequence += randomNumber.ToString();
                    counter += 1;
                }
            }

            char[] charArr = Sequence.ToCharArray();

            //show the circles orange for this number of milliseconds
            int msToShowOrange = 500;

            // One-second pause before the targets start flashing.
            await Task.Delay(1000);

            //show the working memory circles
            counter = 0;
            // Three cycles of 500 ms orange then 500 ms blue, so the highlight lasts about three
            // seconds after the one-second pause.
            while (counter < 3)
            {
                foreach (char character in charArr)
                {
                    switch (character)
                    {
                        case '1':
                            Circle1Image = "CircleOrange";
                            break;
                        case '2':
                            Circle2Image = "CircleOrange";
                            break;
                        case '3':
                            Circle3Image = "CircleOrange";
                            break;
                        case '4':
                            Circle4Image = "CircleOrange";
                            break;
                        case '5':
                            Circle5Image = "CircleOrange";
                            break;
                        case '6':
                            Circle6Image = "CircleOrange";
                            break;
                        case '7':
                            Circle7Image = "CircleOrange";
                            break;
                        case '8':
                            Circle8Image = "CircleOrange";
                            break;
                    }
                }

                await Task.Delay(msToShowOrange);

                // Returning every circle to blue clears the orange targets for the off half of
                // each cycle.
                await SetAllWorkingMemoryCirclesBlue();

                await Task.Delay(msToShowOrange);

                counter += 1;
            }

            // Signals that the circles may start moving; input is enabled separately through
            // MovementFinished.
            ShouldCirclesMove = true;

            // Polls every 20 ms rather than awaiting an event. The loop ends when the deadline
            // passes or EnterDigit reports a full answer, whichever comes first.
            EndWorkingMemory = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                await Task.Delay(20);
                if (EndWorkingMemory < DateTime.UtcNow || CurrentWorkingMemoryPassed)
                    break;
            }

            // Whether the user answered or timed out, the targets are shown green before scoring.
            await FlashCorrectCircles();

            await TestFinished();
        }

        protected async Task TestFinished()
        {
            // Skips scoring and chaining when testing has stopped or the app is not in the
            // foreground.
            if (!IsTesting || !App.IsAppInForeground)
                return;
            bool isMotComplete = false;
            bool allCorrect = false;

            // An excluded trial records nothing and leaves allCorrect false, so the chaining below
            // treats it as a miss.
            if(!ShouldExcludeTrial)
            {
                TestState = TestViewModel.TestStateEnum.TestComplete;

                // Counts tapped circles that are targets; EnterDigit refuses repeats, so each
                // target counts at most once. Example: Sequence "37" with UserSequence "73" gives
                // 2, while "35" gives 1.
                int correctTargets = 0;
                foreach(char character in UserSequence)
                {
                    if (Sequence.Contains(character))
                    {
                        correctTargets += 1;
                    }

                }
                // Correct only when the found count equals the target count, for example 2 of 2; a
                // timeout with fewer taps can't reach it.
                if (correctTargets == NumberOfStimulusObjects)
                    allCorrect = true;

                var dict = new Dictionary<string, object>
                {
                    { "allCorrect",  allCorrect }
                };

                dict.Add("targets", Sequence);
                dict.Add("numberOfObjects", NumberOfStimulusObjects);
                dict.Add("speedLevel", SpeedLevel);
                dict.Add("duration", NumberOfSecondsToMove);
                dict.Add("difficultyLevel", DifficulutyLevel);
                dict.Add("isRetryingDifficulty", IsRetryingDifficulty);
                dict.Add("userSelectedTargets", UserSequence);
                dict.Add("correctTargets", correctTargets);

                // Score is the number of targets found, from 0 up to NumberOfStimulusObjects.
                TrialData.Score = correctTargets;
                TrialData.DataDict = dict;
            }

            // The sequence ends on a correct answer either on a retry or at level 6. Here & on
            // bools evaluates both sides and binds tighter than ||.
            if (IsRetryingDifficulty & allCorrect || DifficulutyLevel == 6 & allCorrect)
            {
                isMotComplete = true;
            }

            if(isMotComplete == false)
            {
                int newDifficultyLevel = 0;
                bool newIsRetryingDifficulty = false;
                // A first miss at a level retries the same level. A miss while already retrying
                // drops one level and stays in retry mode; for example, a miss at 4 gives a retry
                // at 4, and a second miss gives a retry at 3.
                if(!allCorrect)
                {
                    if(!IsRetryingDifficulty)
                    {
                        newDifficultyLevel = DifficulutyLevel;
                        newIsRetryingDifficulty = true;
                    }
                    else
                    {
                        // From level 1 this reaches 0, which Initialize treats with level 1's
                        // settings.
                        newDifficultyLevel = DifficulutyLevel - 1;
                        newIsRetryingDifficulty = true;
                    }
                }
                else
                {
                    // On a correct first try the level rises, with 1 jumping straight to 3. Level
                    // 6 never gets here because it ends the sequence, and a level outside 1 to 5
                    // leaves newDifficultyLevel at 0.
                    switch(DifficulutyLevel)
                    {
                        case 1:
                            newDifficultyLevel = 3;
                            break;
                        case 2:
                            newDifficultyLevel = 3;
                            break;
                        case 3:
                            newDifficultyLevel = 4;
                            break;
                        case 4:
                            newDifficultyLevel = 5;
                            break;
                        case 5:
                            newDifficultyLevel = 6;
                            break;
                    }
                }

                // The next trial is a fresh instance with empty Sequence and UserSequence. It is
                // placed ahead of whatever came next, so the rest of the test chain still follows
                // it.
                var newMOTViewModel = new MultipleObjectTrackingTestViewModel(Test, RegulationMeasureId, newDifficultyLevel, newIsRetryingDifficulty);

                newMOTViewModel.TestNumber = TestNumber;
                newMOTViewModel.TotalTests = TotalTests;
                // Each trial gets its own TrialDataModel, so this trial's recorded data isn't
                // shared with the next.
                newMOTViewModel.TrialData = new TrialDataModel { TestId = (int)newMOTViewModel.Test, RegulationMeasureId = newMOTViewModel.RegulationMeasureId };
                newMOTViewModel.TestBlueprint = TestBlueprint;
                if (NextViewModel != null)
                {
                    newMOTViewModel.NextViewModel = NextViewModel;
                }

                // Post-increment: the new trial gets the current speed and only this instance's
                // SpeedLevel grows by one; for example, 2 is copied and this trial keeps 3.
                // Initialize on the new trial replaces the value from its own level table whenever
                // it runs.
                newMOTViewModel.SpeedLevel = SpeedLevel++;

                this.NextViewModel = newMOTViewModel;
            }

            // Completion runs on every path past the guard, including the last trial, where no
            // next instance is made.
            await CompleteTest();
        }

        /// <summary>
        /// Only the tapped list is trimmed; the circle keeps its green or red colour, and one more
        /// tap is then needed to reach the target count.
        /// </summary>
        private void BackspacePressed()
        {
            // This trims the user's answer in UserSequence.
            if (UserSequence.Length > 0)
                UserSequence = UserSequence.Remove(UserSequence.Length - 1);
        }

        private async Task SetAllWorkingMemoryCirclesBlue()
        {
            // The eight assignments run inside a thread-pool task that is awaited, so callers
            // continue only after every circle is blue.
            await Task.Run(() =>
            {
                Circle1Image = "CircleBlue";
                Circle2Image = "CircleBlue";
                Circle3Image = "CircleBlue";
                Circle4Image = "CircleBlue";
                Circle5Image = "CircleBlue";
                Circle6Image = "CircleBlue";
                Circle7Image = "CircleBlue";
                Circle8Image = "CircleBlue";
            });
        }

        private async Task FlashCorrectCircles()
        {
            // A 400 ms blue pause followed by three flashes of 400 ms green and 400 ms blue takes
            // about 2.8 seconds.
            int numberOfFlashes = 3;
            int msToFlash = 400;

            int counter = 0;

            // Clears the user's green and red marks so only targets light up.
            await SetAllWorkingMemoryCirclesBlue();
            await Task.Delay(msToFlash);

            //flash them green
            while (counter < numberOfFlashes)
            {

                foreach (char character in Sequence.ToCharArray())
                {
                    switch (character)
                    {
                        case '1':
                            Circle1Image = "CircleGreen";
                            break;
                        case '2':
                            Circle2Image = "CircleGreen";
                            break;
                        case '3':
                            Circle3Image = "CircleGreen";
                            break;
                        case '4':
                            Circle4Image = "CircleGreen";
                            break;
                        case '5':
                            Circle5Image = "CircleGreen";
                            break;
                        case '6':
                            Circle6Image = "CircleGreen";
                            break;
                        case '7':
                            Circle7Image = "CircleGreen";
                            break;
                        case '8':
                            Circle8Image = "CircleGreen";
                            break;
                    }
                }

                await Task.Delay(msToFlash);

                await SetAllWorkingMemoryCirclesBlue(); ;

                await Task.Delay(msToFlash);

                counter += 1;
            }
        }

        public async Task MovementFinished()
        {
            // Public hook that allows answering once the movement phase is over; nothing else in
            // this class sets WorkingMemoryEnabled to true.
            WorkingMemoryEnabled = true;
        }

        /// <summary>
        /// Builds a string of length uppercase letters, each picked independently from the shared
        /// generator. A length of 0 gives an empty string, and a negative length makes
        /// Enumerable.Repeat throw.
        /// </summary>
        public static string RandomString(int length)
        {
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ", length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        private async Task EnterDigit(int code)
        {
            // A circle already tapped is ignored, so each number appears at most once in
            // UserSequence.
            if (UserSequence.Contains(code.ToString()))
            {
                return;
            }
            UserSequence += code.ToString();
            // Every accepted tap restarts the 60-second idle deadline polled in TestStarted.
            EndWorkingMemory = DateTime.UtcNow.AddSeconds(60);
            // The tapped circle turns green when it is a target and red otherwise.
            if (Sequence.Contains(code.ToString()))
            {
                switch (code)
                {
                    case 1: Circle1Image = "CircleGreen"; break;
                    case 2: Circle2Image = "CircleGreen"; break;
                    case 3: Circle3Image = "CircleGreen"; break;
                    case 4: Circle4Image = "CircleGreen"; break;
                    case 5: Circle5Image = "CircleGreen"; break;
                    case 6: Circle6Image = "CircleGreen"; break;
                    case 7: Circle7Image = "CircleGreen"; break;
                    case 8: Circle8Image = "CircleGreen"; break;
                }
            }
            else
            {
                switch (code)
                {
                    case 1: Circle1Image = "CircleRed"; break;
                    case 2: Circle2Image = "CircleRed"; break;
                    case 3: Circle3Image = "CircleRed"; break;
                    case 4: Circle4Image = "CircleRed"; break;
                    case 5: Circle5Image = "CircleRed"; break;
                    case 6: Circle6Image = "CircleRed"; break;
                    case 7: Circle7Image = "CircleRed"; break;
                    case 8: Circle8Image = "CircleRed"; break;
                }
            }

            // Counts all taps, right or wrong, so the answer ends after as many taps as there are
            // targets. Example: with targets "37", taps 3 then 5 finish the answer with one
            // correct.
            if (UserSequence.Length == Sequence.Length)
            {
                // The half-second pause leaves the last colour visible before the polling loop
                // moves on to the green flash.
                await Task.Delay(500);
                CurrentWorkingMemoryPassed = true;
            }
        }

        private async Task Circle1Pressed() { await EnterDigit(1); }

        private async Task Circle2Pressed() { await EnterDigit(2); }

        private async Task Circle3Pressed() { await EnterDigit(3); }
        private async Task Circle4Pressed() { await EnterDigit(4); }
        private async Task Circle5Pressed() { await EnterDigit(5); }
        private async Task Circle6Pressed() { await EnterDigit(6); }
        private async Task Circle7Pressed() { await EnterDigit(7); }
        private async Task Circle8Pressed() { await EnterDigit(8); }

		/// <summary>
		/// Builds a waypoint path for each circle inside the box minX to maxX by minY to maxY.
		/// Every waypoint but the last sits on one edge of the box, and each step changes both x
		/// and y and lands at least 200 units from the point before. The final point is kept out of
		/// a 60-unit square around every earlier circle's final point.
		/// </summary>
		public List<List<Tuple<int, int>>> GetRandomCoordinates(int minNumberOfMovements, int maxNumberOfMovements, int numberOfCircles, int minX = 100, int maxX = 500, int minY = 25, int maxY = 250)
		{
			// Speed raises both bounds; for example, 3 to 6 movements at speed 2 becomes 5 to 8.
			minNumberOfMovements += SpeedLevel;
			maxNumberOfMovements += SpeedLevel;

			//the first number is the x axis, second number is the y
			List<List<Tuple<int, int>>> coordinates = new List<List<Tuple<int, int>>>();

            Random randomCount = new Random();

			for (int circleCounter = 0; circleCounter < numberOfCircles; circleCounter += 1)
			{
				// The upper bound is exclusive: with bounds 5 and 8, a circle gets 5, 6 or 7
				// movements.
				int numberOfMovements = randomCount.Next(minNumberOfMovements, maxNumberOfMovements);

				List<Tuple<int, int>> coordinatesForTheCircle = new List<Tuple<int, int>> { };

				// The bound is inclusive here because numberOfMovements movements need
				// numberOfMovements + 1 points.
				for (int j = 0; j <= numberOfMovements; j += 1)
				{
					// Draws candidates until one passes; if the box is too small for a point 200
					// units from the previous one, this loop never ends.
					while (true)
					{
						//(range of longitude)
						int randomLongitude = randomCount.Next(minX, maxX);

						//max latitude needs to be below the curve
						int randomLatitude = randomCount.Next(minY, maxY);

                        //now, apply the last coordinate to force movement into randomly selected X or Y (but not BOTH)
                        if(j != numberOfMovements)
                        {
                            // Snaps one axis to a box edge chosen from four cases. Snapped values
                            // can equal maxX or maxY, which the random draw above never returns.
                            int randomIndex = randomCount.Next(0, 4);
                            switch(randomIndex)
                            {
                                case 0:
                                    {
                                        randomLongitude = minX;
                                        break;
                                    }
                                case 1:
                                    {
                                        randomLongitude = maxX;
                                        break;
                                    }
                                case 2:
                                    {
                                        randomLatitude = minY;
                                        break;
                                    }
                                case 3:
                                    {
                                        randomLatitude = maxY;
                                        break;
                                    }
                            }
                        }


						Tuple<int, int> coordinate = new Tuple<int, int>(randomLongitude, randomLatitude);

						// Later points are checked against the previous point; the first point has
						// no predecessor.
						if (j > 0)
						{

							//R)check against the previous to see if it's too close
							int prevLongitude = coordinatesForTheCircle[j - 1].Item1;
							int prevLatitude = coordinatesForTheCircle[j - 1].Item2;

                            //prevent movement into only longitude or only latitude lines
                            if (prevLongitude == randomLongitude || prevLatitude == randomLatitude)
                            {
                                continue;
                            }

                            //this is now based on previous coordinate because we specified we want the object to move into either X or Y
                            bool isTooCloseToLast = AreCoordinatesTooCloseToPrevious(prevLongitude, prevLatitude, randomLongitude, randomLatitude, 200);

                            // Compared against the last point of every circle already built; only
                            // the final point uses this result.
                            bool isTooCloseToFirst = AreCoordinatesTooCloseToOthersLast(coordinates, coordinate, 60);

                            if (!isTooCloseToLast)
                            {
                                // Intermediate points only need distance from the previous point,
                                // while the final point must also clear the other circles' end
                                // points.
                                if(j < numberOfMovements || (j == numberOfMovements && !isTooCloseToFirst))
                                {
                                    coordinatesForTheCircle.Add(coordinate);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            //S) check against all the last positions of each circle to see if it's an acceptable distance from those
                            bool isTooCloseToLast = AreCoordinatesTooCloseToOthersLast(coordinates, coordinate, 60);

                            // The first point is accepted at once unless it is also the final
                            // point, which happens only with zero movements.
                            if (j < numberOfMovements || (j == numberOfMovements && !isTooCloseToLast))
                            {
                                coordinatesForTheCircle.Add(coordinate);
                                break;
                            }
                        }
                    }
				}

				// Each finished list has at least one point, which
				// AreCoordinatesTooCloseToOthersLast relies on when it calls Last.
				coordinates.Add(coordinatesForTheCircle);
			}

			return coordinates;
		}

		/// <summary>
		/// True when any existing point lies strictly inside an open square of half-width
		/// allowedDifference around the new point. Example: with 60, (200,100) against (259,159) is
		/// too close, while (260,100) is not.
		/// </summary>
		public bool AreCoordinatesTooCloseToOthers(List<Tuple<int, int>> existingCoords, Tuple<int, int> newCoords, int allowedDifference)
		{
            foreach (Tuple<int, int> previousCoordinate in existingCoords)
            {
                if (((previousCoordinate.Item1 - allowedDifference < newCoords.Item1) && newCoords.Item1 < (previousCoordinate.Item1 + allowedDifference))
                    && ((previousCoordinate.Item2 - allowedDifference < newCoords.Item2) && newCoords.Item2 < (previousCoordinate.Item2 + allowedDifference)))
                {
                    return true;
                }
            }

            return false;
		}

        /// <summary>
        /// Same open-square test as AreCoordinatesTooCloseToOthers, but only against the last point
        /// of each list; an empty outer list gives false.
        /// </summary>
        public bool AreCoordinatesTooCloseToOthersLast(List<List<Tuple<int, int>>> existingCoords, Tuple<int, int> newCoords, int allowedDifference)
        {
            if (existingCoords.Count() == 0)
                return false;
            foreach (List<Tuple<int, int>> coords in existingCoords)
            {
                // Last throws on an empty inner list, so every list passed in needs at least one
                // point.
                Tuple<int, int> previousCoordinate = coords.Last();
                if (((previousCoordinate.Item1 - allowedDifference < newCoords.Item1) && newCoords.Item1 < (previousCoordinate.Item1 + allowedDifference))
                    && ((previousCoordinate.Item2 - allowedDifference < newCoords.Item2) && newCoords.Item2 < (previousCoordinate.Item2 + allowedDifference)))
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// A Euclidean distance strictly below allowedDifference counts as too close, while an
		/// equal distance passes. The first argument pair is one point and the second pair the
		/// other, whatever axis names they carry.
		/// </summary>
		public bool AreCoordinatesTooCloseToPrevious(int latitude, int longitude, int otherLatitude, int otherLongitude, int allowedDifference)
		{
            double difference = DistanceBetweenCoordinates(latitude, longitude, otherLatitude, otherLongitude);

            return difference < allowedDifference;
		}

		public double DistanceBetweenCoordinates(int latitude, int longitude, int otherLatitude, int otherLongitude)
		{
            // Example: (100,50) to (400,450) gives dx 300 and dy 400, so the distance is 500.
            double difference = Math.Sqrt(((latitude - otherLatitude) * (latitude - otherLatitude)) + ((longitude - otherLongitude) * (longitude - otherLongitude)));

            return difference;
		}

        /// <summary>
        /// Fills numbers[i] with the share of totalTime for the segment from point i to point i+1,
        /// in proportion to its length. numbers needs at least Count - 1 slots; fewer than two
        /// points writes nothing.
        /// </summary>
        public void GetSpeedsForCircle(double[] numbers, List<Tuple<int, int>> coordsForBall, double totalTime)
        {
            //get distance from each coordinate so we know what percentage of the distance we're using
            double totalLeftPath = 0;
            // The first pass sums the full path length so the second pass can take each segment's
            // share.
            for (int index = 0; index < coordsForBall.Count; index++)
            {
                if (index + 1 >= coordsForBall.Count)
                {
                    break;
                }

                double leftDistance = DistanceBetweenCoordinates(coordsForBall[index].Item1, coordsForBall[index].Item2, coordsForBall[index + 1].Item1, coordsForBall[index + 1].Item2);

                totalLeftPath += leftDistance;
            }

            for (int index = 0; index < coordsForBall.Count; index++)
            {
                if (index + 1 >= coordsForBall.Count)
                {
                    return;
                }

                double leftDistance = DistanceBetweenCoordinates(coordsForBall[index].Item1, coordsForBall[index].Item2, coordsForBall[index + 1].Item1, coordsForBall[index + 1].Item2);

                // Example: segments of 100 and 300 with totalTime 8000 get 0.25 and 0.75, so 2000
                // and 6000. If all points coincide, the path length is 0 and 0 divided by 0 gives
                // NaN.
                double percentageOfTotalDistance = leftDistance / totalLeftPath;

                //get the total anticipated miliseconds for this section, based on the percentage of distance of the full path
                double totalTimeForLeft = totalTime * percentageOfTotalDistance;

                numbers[index] = totalTimeForLeft;
            }
        }

        /// <summary>
        /// Recursively fills numbers from index onward with random values that add up to sum, the
        /// last slot taking whatever remains.
        /// </summary>
        public void RandomNumbersToSum(double[] numbers, int index, double lowerBound, double upperBound, double sum)
        {
            int nextIndex = index + 1;

            // The final slot takes the leftover sum without a random draw, so a one-element array
            // just gets sum.
            if (nextIndex == numbers.Count())
            {
                numbers[index] = sum;
                return;
            }

            // Narrows this slot's range so the remaining slots can still reach the sum within the
            // bounds; max holds the low end of that range and min the high end.
            int numbersLeft = numbers.Count() - nextIndex;
            double minForRemaining = lowerBound * numbersLeft;
            double maxForRemaining = upperBound * numbersLeft;

            // Example: three slots with bounds 1 and 5 and sum 9. Two slots are left, giving 2 and
            // 10, so this slot's range is Max(1, -1) = 1 to Min(5, 7) = 5. Picking 3 leaves 6, the
            // next call picks from 1 to 5, say 4, and the last slot gets 2.
            double max = Math.Max(lowerBound, sum - maxForRemaining);
            double min = Math.Min(upperBound, sum - minForRemaining);
            Random rnd = new Random();

            numbers[index] = RandomDoubleBetween(max, min);

            // The next slot inherits this slot's range as its bounds, along with the sum still to
            // be filled.
            RandomNumbersToSum(numbers, nextIndex, max, min, sum - numbers[index]);
        }

        private static double RandomDoubleBetween(double minValue, double maxValue)
        {
            var next = random.NextDouble();

            // Scales a draw in [0, 1) onto the span from minValue up to but not including
            // maxValue; equal bounds return minValue.
            return minValue + (next * (maxValue - minValue));
        }

        /// <summary>
        /// Adds the values in order; an empty list gives 0.
        /// </summary>
        public double sum(List<double> numbers)
        {
            double currentSum = 0;
            for (int i = 0; i < numbers.Count; i++)
            {
                currentSum += numbers[i];
            }
            return currentSum;
        }
    }
}

/*
 * Runs a two-part memory test: three consonants are shown for three seconds to be recalled later,
 * then a growing sequence of lit squares must be repeated, then a score is built.
 * ActionButtonPressed drives the flow, with each press advancing one step chosen by the IsStep
 * flags, while the eight square commands feed taps into EnterDigit. EnterDigit and the wait loop
 * in ActionButtonPressed share Sequence, UserSequence, EndWorkingMemory and
 * CurrentWorkingMemoryPassed. Taps extend or cut the deadline and flag success, and the loop polls
 * those fields. TestFinished compares the recall fields with DelayedRecallString, stores counts
 * and score in TrialData and then calls CompleteTest.
 */
using System;
using System.Linq;
using Plugin.LocalNotifications;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestCalculation;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class MemoryTestViewModel : TestViewModel
    {
        /// <summary>
        /// Target letters for recall, set in Initialize to three distinct consonants; step one and
        /// TestFinished index positions 0 to 2, so it must hold at least three characters.
        /// </summary>
        public string DelayedRecallString { get; set; } = "";
        /// <summary>
        /// Set by EnterDigit once UserSequence equals Sequence; the step-two loop reads it both to
        /// stop waiting early and to decide whether to play another, longer round.
        /// </summary>
        public bool CurrentWorkingMemoryPassed { get; set; } = false;
        /// <summary>
        /// Digits tapped in the current round, one appended per tap by EnterDigit and cleared
        /// before each round's playback.
        /// </summary>
        public string UserSequence { get; set; } = "";
        public string BeginTestText => "Begin Test";
        public string SubmitText => "Submit";
        /// <summary>
        /// Seconds allowed after playback ends, and again after each correct tap, before the wait
        /// loop gives up on the round.
        /// </summary>
        private readonly int SecondsAllowedForWorkingMemory = 5;
        string _sequence;
        /// <summary>
        /// Digits 1 to 8 naming the squares played so far, one added per round; the getter turns
        /// null into "" so Length, Count and Substring work before the first round.
        /// </summary>
        public string Sequence
        {
            get => _sequence ?? "";
            private set
            {
                SetProperty(ref _sequence, value);
            }
        }

        bool _isStep1Complete;
        public bool IsStep1Complete
        {
            get => _isStep1Complete;
            private set
            {
                SetProperty(ref _isStep1Complete, value);
                // NextButtonText is derived from the step flags, so each step setter also raises
                // its change.
                RaisePropertyChanged("NextButtonText");
            }
        }

        bool _isStep2Complete;
        public bool IsStep2Complete
        {
            get => _isStep2Complete;
            private set
            {
                SetProperty(ref _isStep2Complete, value);
                RaisePropertyChanged("NextButtonText");
            }
        }

        bool _isStep3Complete;
        public bool IsStep3Complete
        {
            get => _isStep3Complete;
            private set
            {
                SetProperty(ref _isStep3Complete, value);
                RaisePropertyChanged("NextButtonText");
            }
        }
        bool _isStep4Complete;
        public bool IsStep4Complete
        {
            get => _isStep4Complete;
            private set
            {
                SetProperty(ref _isStep4Complete, value);
                RaisePropertyChanged("NextButtonText");
            }
        }

        public string NextButtonText
        {
            get
            {
                if (!IsStep1Complete)
                    return "Begin First Test";

                if (!IsStep4Complete)
                    return "Begin Next Test";

                return "I'm Done";
            }
        }

        string _delayedRecallText1;
        /// <summary>
        /// The three recall fields serve both directions: step one fills them from
        /// DelayedRecallString for display and then blanks them, and TestFinished reads them back
        /// as the user's answer, comparing each with its own position.
        /// </summary>
        public string DelayedRecallText1
        {
            get => _delayedRecallText1;
            private set
            {
                SetProperty(ref _delayedRecallText1, value);
                RaisePropertyChanged("DelayedRecallText1");
            }
        }
        string _delayedRecallText2;
        public string DelayedRecallText2
        {
            get => _delayedRecallText2;
            private set
            {
                SetProperty(ref _delayedRecallText2, value);
                RaisePropertyChanged("DelayedRecallText2");
            }
        }
        string _delayedRecallText3;
        public string DelayedRecallText3
        {
            get => _delayedRecallText3;
            private set
            {
                SetProperty(ref _delayedRecallText3, value);
                RaisePropertyChanged("DelayedRecallText3");
            }
        }
        string _square1Image;
        public string Square1Image
        {
            get => _square1Image;
            private set
            {
                SetProperty(ref _square1Image, value);
                RaisePropertyChanged("Square1Image");
                // Square1ImageLower is derived from Square1Image, so its change is raised here for
                // bindings to refresh.
                RaisePropertyChanged("Square1ImageLower");
            }
        }
        /// <summary>
        /// Calls ToLower on Square1Image, so it needs that value set;
        /// SetAllWorkingMemorySquaresGrey sets it at the start of each round.
        /// </summary>
        public string Square1ImageLower
        {
            get
            {
                return Square1Image.ToLower();
            }
        }
        string _square2Image;
        public string Square2Image
        {
            get => _square2Image;
            private set
            {
                SetProperty(ref _square2Image, value);
                RaisePropertyChanged("Square2Image");
                RaisePropertyChanged("Square2ImageLower");
            }
        }
        public string Square2ImageLower
        {
            get
            {
                return Square2Image.ToLower();
            }
        }
        string _square3Image;
        public string Square3Image
        {
            get => _square3Image;
            private set
            {
                SetProperty(ref _square3Image, value);
                RaisePropertyChanged("Square3Image");
                RaisePropertyChanged("Square3ImageLower");
            }
        }
        public string Square3ImageLower
        {
            get
            {
                return Square3Image.ToLower();
            }
        }
        string _square4Image;
        public string Square4Image
        {
            get => _square4Image;
            private set
            {
                SetProperty(ref _square4Image, value);
                RaisePropertyChanged("Square4Image");
                RaisePropertyChanged("Square4ImageLower");
            }
        }
        public string Square4ImageLower
        {
            get
            {
                return Square4Image.ToLower();
            }
        }
        string _square5Image;
        public string Square5Image
        {
            get => _square5Image;
            private set
            {
                SetProperty(ref _square5Image, value);
                RaisePropertyChanged("Square5Image");
            }
        }
        string _square6Image;
        public string Square6Image
        {
            get => _square6Image;
            private set
            {
                SetProperty(ref _square6Image, value);
                RaisePropertyChanged("Square6Image");
            }
        }
        string _square7Image;
        public string Square7Image
        {
            get => _square7Image;
            private set
            {
                SetProperty(ref _square7Image, value);
                RaisePropertyChanged("Square7Image");
            }
        }
        string _square8Image;
        public string Square8Image
        {
            get => _square8Image;
            private set
            {
                SetProperty(ref _square8Image, value);
                RaisePropertyChanged("Square8Image");
            }
        }

        /// <summary>
        /// The letter panel is shown when the test starts, hidden during the square rounds and
        /// shown again after them for entering the letters.
        /// </summary>
        bool _delayedRecallShown;
        public bool DelayedRecallShown
        {
            get => _delayedRecallShown;
            private set
            {
                SetProperty(ref _delayedRecallShown, value);
                RaisePropertyChanged("DelayedRecallShown");
            }
        }

        bool _workingMemoryShown;
        public bool WorkingMemoryShown
        {
            get => _workingMemoryShown;
            private set
            {
                SetProperty(ref _workingMemoryShown, value);
                RaisePropertyChanged("WorkingMemoryShown");
            }
        }

        /// <summary>
        /// Set false while a sequence plays back and true once the user is asked to repeat it.
        /// </summary>
        bool _workingMemoryEnabled;
        public bool WorkingMemoryEnabled
        {
            get => _workingMemoryEnabled;
            private set
            {
                SetProperty(ref _workingMemoryEnabled, value);
                RaisePropertyChanged("WorkingMemoryEnabled");
            }
        }

        /// <summary>
        /// Names the instruction label for the current phase, moving through DelayedRecall1,
        /// WorkingMemoryLabel, WorkingMemoryWatch, WorkingMemoryRepeat and DelayedRecall2; it is
        /// null before the test starts and after invalidation.
        /// </summary>
        string _delayedRecallLabelName;
        public string DelayedRecallLabelName
        {
            get => _delayedRecallLabelName;
            private set
            {
                SetProperty(ref _delayedRecallLabelName, value);
                RaisePropertyChanged("DelayedRecallLabelName");
            }
        }

        bool _actionButtonShown;
        public bool ActionButtonShown
        {
            get => _actionButtonShown;
            private set
            {
                SetProperty(ref _actionButtonShown, value);
                RaisePropertyChanged("ActionButtonShown");
            }
        }

        /// <summary>
        /// Deadline for the current round's input: each correct tap moves it forward, and a wrong
        /// tap moves it a day into the past so the wait loop exits on its next poll.
        /// </summary>
        public DateTime EndWorkingMemory { get; set; }

        /// <summary>
        /// Sequence length minus one: after a failed round on "352" it is 2, the length of the last
        /// passed sequence, and with an empty Sequence it is -1.
        /// </summary>
        public int WorkingMemoryCount
        {
            get
            {
                return Sequence.Count() - 1;
            }
        }

        /// <summary>
        /// The step-two loop stops starting new rounds once WorkingMemoryCount reaches this value.
        /// </summary>
        public int WorkingMemoryMax { get; set; }

        public bool IsInitialCode { get; set; }

        // Commands
        public IMvxCommand Square1Command { get; }
        public IMvxCommand Square2Command { get; }
        public IMvxCommand Square3Command { get; }
        public IMvxCommand Square4Command { get; }
        public IMvxCommand Square5Command { get; }
        public IMvxCommand Square6Command { get; }
        public IMvxCommand Square7Command { get; }
        public IMvxCommand Square8Command { get; }
        public IMvxAsyncCommand ActionBtnCommand { get; }
        /// <summary>
        /// Binds each square command to EnterDigit with that square's number and the action button
        /// to ActionButtonPressed.
        /// </summary>
        public MemoryTestViewModel(Tests testType, int regulationMeasureId) : base(testType, regulationMeasureId)
        {
            Square1Command = new MvxAsyncCommand(Square1Pressed);
            Square2Command = new MvxAsyncCommand(Square2Pressed);
            Square3Command = new MvxAsyncCommand(Square3Pressed);
            Square4Command = new MvxAsyncCommand(Square4Pressed);
            Square5Command = new MvxAsyncCommand(Square5Pressed);
            Square6Command = new MvxAsyncCommand(Square6Pressed);
            Square7Command = new MvxAsyncCommand(Square7Pressed);
            Square8Command = new MvxAsyncCommand(Square8Pressed);
            ActionBtnCommand = new MvxAsyncCommand(ActionButtonPressed);

            IsDisplayedPortrait = true;
            HasVueInstructions = true;
        }

        /// <summary>
        /// Resets the run's state and picks new recall letters before the base initialization. The
        /// recall texts become "" rather than null because TestFinished calls Equals on them.
        /// </summary>
        public override async Task Initialize()
        {
            DelayedRecallString = RandomString(3, false);
            TestState = TestStateEnum.ShowInstructions;
            DelayedRecallShown = false;
            WorkingMemoryShown = false;
            ActionButtonShown = false;
            DelayedRecallText1 = "";
            DelayedRecallText2 = "";
            DelayedRecallText3 = "";
            DelayedRecallLabelName = null;
            IsStep1Complete = false;
            IsStep2Complete = false;
            IsStep3Complete = false;
            IsStep4Complete = false;
            Sequence = "";
            UserSequence = "";

            await base.Initialize();

        }

        /// <summary>
        /// When the view returns from a memory pause and the app is not locked, a test already past
        /// its instructions is invalidated and restarted. While the app is locked the flag stays
        /// set, so the check runs again on a later appearance.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (IsReturningFromMemoryPause && !App.IsLocked)
            {
                if (!IsShowingInstructions)
                    InvalidatingTest();

                IsReturningFromMemoryPause = false;
            }
        }

        protected override async Task TestStarting()
        {
        }

        /// <summary>
        /// Reveals the letter panel and the action button, so the first press after starting shows
        /// the letters.
        /// </summary>
        protected override async Task TestStarted()
        {
            DelayedRecallShown = true;
            ActionButtonShown = true;
            DelayedRecallLabelName = "DelayedRecall1";
        }

        /// <summary>
        /// Advances the test one step per press. Before the test is started a press only starts it.
        /// After that, the first press shows the letters, the second runs the square rounds and the
        /// third finishes. The step flags choose the branch, and the first two branches hide the
        /// button while they run.
        /// </summary>
        async Task ActionButtonPressed()
        {
            if (TestState != TestStateEnum.TestStarted)
            {
                StartTest();
                return;
            }

            ResetTestTimer();

            if (!IsStep1Complete)
            {
                ActionButtonShown = false;

                // Shows one letter per field for three seconds, then blanks them and switches the
                // view to the squares.
                DelayedRecallText1 = DelayedRecallString[0].ToString();
                DelayedRecallText2 = DelayedRecallString[1].ToString();
                DelayedRecallText3 = DelayedRecallString[2].ToString();
                await Task.Delay(3000);
                DelayedRecallText1 = "";
                DelayedRecallText2 = "";
                DelayedRecallText3 = "";
                DelayedRecallShown = false;
                WorkingMemoryShown = true;
                WorkingMemoryEnabled = false;
                DelayedRecallLabelName = "WorkingMemoryLabel";
                ActionButtonShown = true;
                IsStep1Complete = true;


            }
            else if (!IsStep2Complete)
            {
                ActionButtonShown = false;

                // Starts true so the first round runs. Each round resets it to false, and
                // EnterDigit on a full match or the first-round special case sets it back to true.
                CurrentWorkingMemoryPassed = true;
                Random r = new Random();
                // Each iteration adds one square, plays the whole sequence and waits for input.
                // The loop ends on a failed round or once WorkingMemoryCount reaches
                // WorkingMemoryMax. With a max of 5, the round with six squares lifts the count to
                // 5 and, if passed, ends the loop.
                while (CurrentWorkingMemoryPassed && WorkingMemoryCount < WorkingMemoryMax)
                {
                    // choose random square
                    CurrentWorkingMemoryPassed = false;
                    SetAllWorkingMemorySquaresGrey();
                    WorkingMemoryEnabled = false;

                    int randomNumber;

                    // Next(1, 9) gives 1 to 8 because its upper bound is exclusive. The draw
                    // repeats while it matches the last square, so the same square never lights
                    // twice in a row.
                    while (true)
                    {
                        randomNumber = r.Next(1, 9);

                        if (string.IsNullOrEmpty(Sequence))
                        {
                            break;
                        }
                        else
                        {
                            string lastChar = Sequence.Substring(Sequence.Length - 1);

                            if (randomNumber.ToString() == lastChar)
                                continue;
                            else
                                break;
                        }
                    }

                    Sequence += randomNumber.ToString();

                    UserSequence = "";

                    char[] charArr = Sequence.ToCharArray();

                    // Each square gets a 500 ms gap and then 500 ms lit, so playing a sequence of
                    // n squares takes about n seconds.
                    var msToShowOrange = 500;

                    foreach (var t in charArr)
                    {
                        DelayedRecallLabelName = "WorkingMemoryWatch";
                        WorkingMemoryEnabled = false;
                        await Task.Delay(msToShowOrange);
                        WorkingMemoryEnabled = false;

                        switch (t)
                        {
                            case '1':
                                Square1Image = "SquareOrange";
                                await Task.Delay(msToShowOrange);
                                Square1Image = "SquareGrey";
                                break;

                            case '2':
                                Square2Image = "SquareOrange";
                                await Task.Delay(msToShowOrange);
                                Square2Image = "SquareGrey";
                                break;

                            case '3':
                                Square3Image = "SquareOrange";
                                await Task.Delay(msToShowOrange);
                                Square3Image = "SquareGrey";
                                break;

                            case '4':
                                Square4Image = "SquareOrange";
                                await Task.Delay(msToShowOrange);
                                Square4Image = "SquareGrey";
                                break;

                            case '5':
                                Square5Image = "SquareOrange";
                                await Task.Delay(msToShowOrange);
                                Square5Image = "SquareGrey";
                                break;

                            case '6':
                                Square6Image = "SquareOrange";
                                await Task.Delay(msToShowOrange);
                                Square6Image = "SquareGrey";
                                break;

                            case '7':
                                Square7Image = "SquareOrange";
                                await Task.Delay(msToShowOrange);
                                Square7Image = "SquareGrey";
                                break;

                            case '8':
                                Square8Image = "SquareOrange";
                                await Task.Delay(msToShowOrange);
                                Square8Image = "SquareGrey";
                                break;
                        }
                    }


                    // show user message
                    WorkingMemoryEnabled = true;
                    DelayedRecallLabelName = "WorkingMemoryRepeat";
                    // The input window opens only after playback ends, and each correct tap in
                    // EnterDigit restarts it.
                    EndWorkingMemory = DateTime.UtcNow.AddSeconds(SecondsAllowedForWorkingMemory);

                    // wait message

                    while (true)
                    {
                        // Polls every 20 ms. EnterDigit ends the wait either by setting
                        // CurrentWorkingMemoryPassed or by moving EndWorkingMemory into the past.
                        await Task.Delay(20);
                        if ((EndWorkingMemory < DateTime.UtcNow) || CurrentWorkingMemoryPassed)
                        {
                            break;
                        }
                    }

                    // A timeout or a wrong tap leaves UserSequence different from Sequence and
                    // ends the rounds. With no tap at all in the first round, Sequence is cleared
                    // and the pass flag kept true, so after the alert the loop plays a fresh
                    // single square.
                    if (UserSequence != Sequence)
                    {
                        // special case - they were shown instructions and have only mistaked on first try
                        if (Sequence.Length == 1 && UserSequence.Length == 0 && TestState == TestStateEnum.TestStarted)
                        {
                            CurrentWorkingMemoryPassed = true;
                            Sequence = "";
                            await Dialogs.AlertAsync("Watch the sequence until it is complete, then repeat the sequence. It will start with just one square.", "Repeat Sequence");
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // Returns to the letter panel for entering the recalled letters; the next press
                // goes to TestFinished.
                DelayedRecallLabelName = "DelayedRecall2";
                DelayedRecallShown = true;
                ActionButtonShown = true;
                IsStep2Complete = true;
                WorkingMemoryShown = false;
            }
            else if (!IsStep3Complete)
            {
                await TestFinished();
            }
        }

        /// <summary>
        /// Scores only when the trial is not excluded, but calls CompleteTest in both cases. Each
        /// field is compared with its letter ignoring case, and success needs the joined input to
        /// equal the whole string. For "BKT" with input "b", "k", "x" the count is 2 and success is
        /// false.
        /// </summary>
        protected async Task TestFinished()
        {
            if (!IsTesting)
                return;

            if (!ShouldExcludeTrial)
            {
                TestState = TestStateEnum.TestComplete;
                bool delayedRecallSuccess = false;
                string userInputDelayedRecall = DelayedRecallText1 + DelayedRecallText2 + DelayedRecallText3;
                int correctDelayedRecallLetters = 0;

                if (DelayedRecallText1.Equals(DelayedRecallString[0].ToString(), StringComparison.InvariantCultureIgnoreCase))
                    correctDelayedRecallLetters++;

                if (DelayedRecallText2.Equals(DelayedRecallString[1].ToString(), StringComparison.InvariantCultureIgnoreCase))
                    correctDelayedRecallLetters++;

                if (DelayedRecallText3.Equals(DelayedRecallString[2].ToString(), StringComparison.InvariantCultureIgnoreCase))
                    correctDelayedRecallLetters++;

                if (userInputDelayedRecall.Equals(DelayedRecallString, StringComparison.InvariantCultureIgnoreCase))
                    delayedRecallSuccess = true;

                var dict = new Dictionary<string, object>
                {
                    { "delayedRecallSuccess", delayedRecallSuccess },
                    { "correctDelayedRecallCount", correctDelayedRecallLetters },
                    { "workingMemoryCount", WorkingMemoryCount },
                    { "delayedRecallString", DelayedRecallString },
                    { "delayedRecallUserInput", userInputDelayedRecall }
                };

                double score;
                // Memory_Old uses its own formula and every other test type the new one, both fed
                // the same two counts.
                if (Test == Tests.Memory_Old)
                    score = MemoryCalculation.CalculateOldMemoryScore(WorkingMemoryCount, correctDelayedRecallLetters);
                else
                    score = MemoryCalculation.CalculateNewMemoryScore(WorkingMemoryCount, correctDelayedRecallLetters);

                TrialData.Score = score;
                TrialData.DataDict = dict;
            }

            await CompleteTest(false);
        }

        /// <summary>
        /// Puts the panels back to the instruction state, then blocks on RestartCurrentTestType
        /// because this override is synchronous.
        /// </summary>
        protected override void InvalidatingTest()
        {
            TestState = TestStateEnum.ShowInstructions;
            DelayedRecallShown = false;
            ActionButtonShown = false;
            DelayedRecallLabelName = null;
            RestartCurrentTestType(true, false).Wait();
        }

        /// <summary>
        /// Clears any highlight before each round's playback. It is also the first place the image
        /// fields get values, which the Lower getters need.
        /// </summary>
        void SetAllWorkingMemorySquaresGrey()
        {
            Square1Image = "SquareGrey";
            Square2Image = "SquareGrey";
            Square3Image = "SquareGrey";
            Square4Image = "SquareGrey";
            Square5Image = "SquareGrey";
            Square6Image = "SquareGrey";
            Square7Image = "SquareGrey";
            Square8Image = "SquareGrey";
        }

        /// <summary>
        /// Handles one tap by appending its digit and checking that UserSequence is still a prefix
        /// of Sequence. A correct tap flashes a green border for 500 ms and restarts the input
        /// window. A wrong tap flashes red and moves the deadline back. With Sequence "352", taps 3
        /// then 5 stay prefixes and 2 completes it, while a 4 at any point fails.
        /// </summary>
        async Task EnterDigit(int code)
        {
            // Appending the int adds its decimal digit, so tapping 5 after "3" gives "35".
            UserSequence += code;

            var msToShowBorder = 500;

            ResetTestTimer();

            if (Sequence.StartsWith(UserSequence, StringComparison.Ordinal))
            {
                EndWorkingMemory = DateTime.UtcNow.AddSeconds(SecondsAllowedForWorkingMemory);

                switch (UserSequence.Last())
                {
                    case '1':
                        Square1Image = "SquareGreenBorder";
                        await Task.Delay(msToShowBorder);
                        Square1Image = "SquareGrey";
                        break;

                    case '2':
                        Square2Image = "SquareGreenBorder";
                        await Task.Delay(msToShowBorder);
                        Square2Image = "SquareGrey";
                        break;

                    case '3':
                        Square3Image = "SquareGreenBorder";
                        await Task.Delay(msToShowBorder);
                        Square3Image = "SquareGrey";
                        break;

                    case '4':
                        Square4Image = "SquareGreenBorder";
                        await Task.Delay(msToShowBorder);
                        Square4Image = "SquareGrey";
                        break;

                    case '5':
                        Square5Image = "SquareGreenBorder";
                        await Task.Delay(msToShowBorder);
                        Square5Image = "SquareGrey";
                        break;

                    case '6':
                        Square6Image = "SquareGreenBorder";
                        await Task.Delay(msToShowBorder);
                        Square6Image = "SquareGrey";
                        break;

                    case '7':
                        Square7Image = "SquareGreenBorder";
                        await Task.Delay(msToShowBorder);
                        Square7Image = "SquareGrey";
                        break;

                    case '8':
                        Square8Image = "SquareGreenBorder";
                        await Task.Delay(msToShowBorder);
                        Square8Image = "SquareGrey";
                        break;
                }
            }
            else
            {
                switch (UserSequence.Last())
                {
                    case '1':
                        Square1Image = "SquareRedBorder";
                        await Task.Delay(msToShowBorder);
                        Square1Image = "SquareGrey";
                        break;

                    case '2':
                        Square2Image = "SquareRedBorder";
                        await Task.Delay(msToShowBorder);
                        Square2Image = "SquareGrey";
                        break;

                    case '3':
                        Square3Image = "SquareRedBorder";
                        await Task.Delay(msToShowBorder);
                        Square3Image = "SquareGrey";
                        break;

                    case '4':
                        Square4Image = "SquareRedBorder";
                        await Task.Delay(msToShowBorder);
                        Square4Image = "SquareGrey";
                        break;

                    case '5':
                        Square5Image = "SquareRedBorder";
                        await Task.Delay(msToShowBorder);
                        Square5Image = "SquareGrey";
                        break;

                    case '6':
                        Square6Image = "SquareRedBorder";
                        await Task.Delay(msToShowBorder);
                        Square6Image = "SquareGrey";
                        break;

                    case '7':
                        Square7Image = "SquareRedBorder";
                        await Task.Delay(msToShowBorder);
                        Square7Image = "SquareGrey";
                        break;

                    case '8':
                        Square8Image = "SquareRedBorder";
                        await Task.Delay(msToShowBorder);
                        Square8Image = "SquareGrey";
                        break;
                }

                // Set only after the red flash's delay, so the wait loop sees the failure about
                // 500 ms after the tap.
                EndWorkingMemory = DateTime.UtcNow.AddDays(-1);
            }

            // Checked after the border flash, so the final correct tap shows its full highlight
            // before the round counts as passed.
            if (UserSequence == Sequence)
            {
                CurrentWorkingMemoryPassed = true;
            }
        }


        /// <summary>
        /// Each square handler forwards its fixed number to EnterDigit.
        /// </summary>
        async Task Square1Pressed()
        {
            await EnterDigit(1);
        }

        async Task Square2Pressed()
        {
            await EnterDigit(2);
        }

        async Task Square3Pressed()
        {
            await EnterDigit(3);
        }

        async Task Square4Pressed()
        {
            await EnterDigit(4);
        }

        async Task Square5Pressed()
        {
            await EnterDigit(5);
        }

        async Task Square6Pressed()
        {
            await EnterDigit(6);
        }

        async Task Square7Pressed()
        {
            await EnterDigit(7);
        }

        async Task Square8Pressed()
        {
            await EnterDigit(8);
        }

        /// <summary>
        /// Shared by every call to RandomString across all instances.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// Shuffles the letters by ordering them on random keys and takes the first length, so no
        /// letter repeats. Asking for more than are available returns them all. Without vowels the
        /// set is 20 consonants, leaving out A, E, I, O, U and Y.
        /// </summary>
        public static string RandomString(int length, bool includeVowels = true)
        {
            var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            if (!includeVowels)
            {
                chars = "BCDFGHJKLMNPQRSTVWXZ";
            }

            return new string(chars.OrderBy(x => random.Next()).Take(length).ToArray());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestCalculation;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Models;
using TrialDataModel = Ixvabex.Mobile.Core.Entities.TrialDataModel;

namespace Ixvabex.Mobile.Core.ViewModels {
    /// <summary>
    /// Handles the reaction tests and impulse control tests including auto trial creation for premature reaction and wrong tap
    /// </summary>
    public class ReactionTestViewModel : TestViewModel {
        
        #region Properties

        /// <summary>
        /// Create Mvx logger
        /// </summary>
        private IMvxLog Logger { get; }
        private DateTime? _completedOn = null;
        private bool _isShowingStimulus = false;
        private bool _isPrematureReaction = false;
        private string _actionImageName;
        private bool IsExpeditedPractice;

        /// <summary>
        /// Access motion manager for accelerometer/gyroscope information
        /// </summary>
        private IMotionManager_Original Motion { get; }

        /// <summary>
        /// The previous motion data
        /// </summary>
        private MotionData PrevMotionData { get; set; }
        /// <summary>
        /// List of motion data from the accelerometer
        /// </summary>
        private List<MotionData> MotionData { get; set; }

        /// <summary>
        /// The last motion data for the previous gyro
        /// </summary>
        private MotionData PrevGyroData { get; set; }
        /// <summary>
        /// List of motion data from the gyroscope
        /// </summary>
        private List<MotionData> GyroData { get; set; }

        /// <summary>
        /// The quaternion data.
        /// </summary>
        private List<QuaternionData> QuaternionData { get; set; }

        /// <summary>
        /// Random number between time in between start and visualization of stimulus
        /// </summary>
        private double RandomNumber { get; set; }

        /// <summary>
        /// Date and time that the test was started
        /// </summary>
        private DateTime StartedOn { get; set; }

        /// <summary>
        /// Date and time that the visual stimulus appeared
        /// </summary>
        public DateTime AppearedOn { get; set; }

        /// <summary>
        /// Date and time the stimulus appears (unix milliseconds)
        /// </summary>
        public double StimulusAppearedOnMs { get; set; }

        /// <summary>
        /// The number of motion data points
        /// </summary>
        private int NumberOfMotionData { get; set; }
        /// <summary>
        /// The number of gyroscope data points
        /// </summary>
        private int NumberOfGyroData { get; set; }
        public int NumberOfFramesSinceFirstStimShown { get; set; }

        /// <summary>
        /// Expected Accelerometer Threshold
        /// </summary>
        private double AccelThreshold { get; set; }
        /// <summary>
        /// Expected gyroscope threshold
        /// </summary>
        private double GyroThreshold { get; set; }

        /// <summary>
        /// Did pass Accelerometer threshold
        /// </summary>
        private bool DidPassAccelThreshold { get; set; }
        /// <summary>
        /// Did pass gyroscope threshold
        /// </summary>
        private bool DidPassGyroThreshold { get; set; }

        /// <summary>
        /// The accelerometer data value that passed the threshold
        /// </summary>
        private double ThresholdPassedValue { get; set; }
        /// <summary>
        /// The gyroscope data value that passed the threshold
        /// </summary>
        private double GyroThresholdPassedValue { get; set; }

        private bool IsFiftyMsBetweenMotionData { get; set; }

        /// <summary>
        /// The frame count the stimulus should appear on
        /// </summary>
        public int FrameCount { get; set; }

        public int AccelerometerChanged { get; set; }

        /// <summary>
        /// Value for when the stimulus was supposed to appear, but was instead delayed until the next frame refresh,
        /// used to recalculate reaction time when the stimulus actually appears
        /// </summary>
        public bool CurrentTrialRefreshCaptured { get; set; } = false;
        /// <summary>
        /// Used to calculate reaction time when stimulus is delayed (not typically used)
        /// </summary>
        public double CurrentTrialRefreshAdjustmentMs { get; set; } = 0;

        /// <summary>
        /// Number of frames the stimulus is shown for on Inspection Time tests
        /// </summary>
        public int StimulusNumberOfFrames { get; set; } = 0;

        public PreviousViewModelData PreviousViewModel { get; set; }

        /// <summary>
        /// Date and time the test was completed or canceled
        /// </summary>
        public DateTime? CompletedOn {
            get => _completedOn;
            protected set {
                SetProperty(ref _completedOn, value);
                RaisePropertyChanged(nameof(OrangeAppeared));
                RaisePropertyChanged(nameof(ActionImageAppeared));
                RaisePropertyChanged(nameof(IsInactiveViewShown));
            }
        }
        #endregion

        #region Observable Properties

        protected override void OnTestStateChanged(TestStateEnum value)
        {
            base.OnTestStateChanged(value);
            RaisePropertyChanged(nameof(IsInactiveViewShown));
        }

        public bool IsShowingStimulus {
            get => _isShowingStimulus;
            set {
                SetProperty(ref _isShowingStimulus, value);
                RaisePropertyChanged(nameof(OrangeAppeared));
                RaisePropertyChanged(nameof(ActionImageAppeared));
                RaisePropertyChanged(nameof(IsInactiveViewShown));
            }
        }

        private bool IsPrematureReaction {
            get => _isPrematureReaction;
            set {
                SetProperty(ref _isPrematureReaction, value);
                RaisePropertyChanged(nameof(OrangeAppeared));
                RaisePropertyChanged(nameof(ActionImageAppeared));
            }
        }

        public string ActionImageName {
            set {
                _actionImageName = value;
                RaisePropertyChanged(nameof(ActionImageName));
                RaisePropertyChanged(nameof(ActionImageNameLower));
            }
            get => _actionImageName;
        }

        /// <summary>
        /// Should the empty inactive view be shown?
        /// </summary>
        public bool IsInactiveViewShown {
            get => IsTesting && !IsShowingStimulus && !CompletedOn.HasValue;
        }

        public string ActionImageNameLower {
            get => ActionImageName.ToLower();
        }

        public bool ActionImageAppeared {
            get => ((IsShowingStimulus || CompletedOn.HasValue) && !Test.IsReaction() && !IsPrematureReaction);
        }

        public bool OrangeAppeared {
            get => ((IsShowingStimulus || CompletedOn.HasValue) && Test.IsReaction() && !IsPrematureReaction);
        }
        #endregion

        /// <summary>
        /// Should the go actions show, otherwise the no-go actions will appear on Impulse Control tests
        /// </summary>
        public bool IsGo { get; set; }

        #region Inspection Time

        /// <summary>
        /// Is showing stimulus on the left side for Inspection Time tests
        /// </summary>
        private bool IsLeft { get; set; }
        public IMvxCommand LeftBtnCommand { get; }
        public IMvxCommand RightBtnCommand { get; }
        #endregion

        private bool LeftBtnClicked = false;
        private bool RightBtnClicked = false;

        public ReactionTestViewModel(Tests testType, bool autoStartTest, int regulationMeasureId, bool isExpeditedPractice = false, bool isGo = false) : base(testType, regulationMeasureId) {

            // set up new MvvmCross logger for this view alone
            var logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
            Logger = logProvider.GetLogFor<ReactionTestViewModel>();
            Motion = Mvx.IoCProvider.Resolve<IMotionManager_Original>();
            LeftBtnCommand = new MvxAsyncCommand(async () => await InspectionTimeButtonClicked("left"));
            RightBtnCommand = new MvxAsyncCommand(async () => await InspectionTimeButtonClicked("right"));
            IsDisplayedPortrait = false;
            IsFlashlightEnabled = false;
            // This is the sensor update interval passed to the motion manager. The handlers
            // compare sample gaps against 17 and 50 ms.
            UpdateInterval = 0.001;
            ShouldAutoStartTrial = autoStartTest;
            if (autoStartTest) TestState = TestStateEnum.TestStarted;
            else TestState = TestStateEnum.ShowInstructions;
            IsPracticeTrial = false;
            IsExpeditedPractice = isExpeditedPractice;
            IsGo = isGo;
            HasVueInstructions = true;
        }

        #region Event Handlers

        public async Task InspectionTimeButtonClicked(string direction)
        {
            try {
                if (Test.IsInspectionTime() && !LeftBtnClicked && !RightBtnClicked) {
                    switch(direction) {
                        case "left":
                            LeftBtnClicked = true;
                            break;
                        case "right":
                            RightBtnClicked = true;
                            break;
                    }
                    await TestFinished();
                }
            } catch (Exception e) {
                Logger.Error(e.Message);
            }
            
        }
        #endregion

        public override Task Initialize() {

            HasGuideTwo = true;
            AccelThreshold = 0.1;
            GyroThreshold = 1.0;

            if (Test.IsImpulseControl()) {
                AccelThreshold = 0.1;
                ActionImageName = IsGo ? "ImpulseControlGreen" : "ImpulseControlRed";
            } else if (Test.IsInspectionTime()) {
                AccelThreshold = 0.2;
                // NextDouble over [0,1) gives about even odds for left and right.
                IsLeft = GetRandomNumber(0, 1) <= 0.5;
                ActionImageName = IsLeft ? "InspectionTimeLeft" : "InspectionTimeRight";
                // An unset count (0) or a count above 40 starts at 6 frames, or at 30 for
                // expedited practice. Counts passed in from the previous trial are kept.
                if (StimulusNumberOfFrames == 0 || StimulusNumberOfFrames > 40) {
                    StimulusNumberOfFrames = IsExpeditedPractice ? 30 : 6;
                }
            }
            return base.Initialize();
        }

        /// <summary>
        /// Accelerometer Data Changed Handler
        /// </summary>
        /// <param name="data"></param>
        private async void OnAccelerometerDataChanged(object sender, MotionData data) {
            if (Test.IsInspectionTime()) return;
            
            // Assigning the property to itself only raises change notifications for the bound
            // views. The value is left unchanged.
            IsShowingStimulus = IsShowingStimulus;
            if (!IsTesting || CompletedOn.HasValue || DidPassAccelThreshold || DidPassGyroThreshold) return;

            // The lock covers only the Add. Count, the indexer and Insert below run without it.
            lock (MotionData) {
                MotionData.Add(data);
            }

            // Store the first X amount of data
            if (MotionData.Count > 0 && MotionData.Count < 100) {
                PrevMotionData = data;
                return;
            }

            double x = data.AccelerationX;
            double y = data.AccelerationY;
            double z = data.AccelerationZ;

            // Do you want to check this axis for a motion threshold
            var checkX = true;
            var checkY = true;
            var checkZ = true;

            // Acceleration is judged by the change from the previous sample, not by its absolute
            // value. Before any previous sample exists the change is zero.
            var xChange = x - (PrevMotionData?.AccelerationX ?? x);
            var yChange = y - (PrevMotionData?.AccelerationY ?? y);
            var zChange = z - (PrevMotionData?.AccelerationZ ?? z);

            var isXThresholdPassed = checkX && Math.Abs(xChange) > AccelThreshold;
            var isYThresholdPassed = checkY && Math.Abs(yChange) > AccelThreshold;
            var isZThresholdPassed = checkZ && Math.Abs(zChange) > AccelThreshold;

            // Did any axis pass the threshold?
            if (!isXThresholdPassed && !isYThresholdPassed && !isZThresholdPassed) {

                // Keep track of the previous motion data for when we need to store a bunch of extra data
                // to track the back tracking after the threshold is passed
                PrevMotionData = data;
                return;
            }
            
            // This flag is set before the backtrack so that samples still arriving are rejected by
            // the guard above while the walk runs.
            DidPassAccelThreshold = true;

            // Stop motion updates since we're done
            StopMotionUpdates();

            var isPositive = true;

            double? previousAxisValue = null;
            DateTime previousOccurredOn = default(DateTime);

            // Several axes can pass at once. The later checks overwrite the earlier ones, so Z
            // wins over Y and Y wins over X, and any passing axis with a negative change makes the
            // direction negative.
            if (checkX && isXThresholdPassed) {
                if (xChange < 0) isPositive = false;
                ThresholdPassedValue = xChange;
            }
            if (checkY && isYThresholdPassed) {
                if (yChange < 0) isPositive = false;
                ThresholdPassedValue = yChange;
            }
            if (checkZ && isZThresholdPassed) {
                if (zChange < 0) isPositive = false;
                ThresholdPassedValue = zChange;
            }

            // Go back through all the data that was collected to see
            // when the motion started backtracking
            var i = MotionData.Count - 1;
            while (i >= 0) {
                var accel = MotionData[i];

                // Find the axis
                var currentOccuredOn = accel.OccurredOn;
                var currentAxisValue = 0.0;
                var backtrackThreshold = 0.01;
                var currentAxisValueType = "none"; // for adding to MotionData if necessary

                if (checkX && isXThresholdPassed) {
                    currentAxisValue = accel.AccelerationX;
                    backtrackThreshold = 0.01;
                    currentAxisValueType = "x";
                }
                if (checkY && isYThresholdPassed) {
                    currentAxisValue = accel.AccelerationY;
                    backtrackThreshold = 0.01;
                    currentAxisValueType = "y";
                }
                if (checkZ && isZThresholdPassed) {
                    currentAxisValue = accel.AccelerationZ;
                    backtrackThreshold = 0.01;
                    currentAxisValueType = "z";
                }

                // Set the original value to the exceeded threshold data
                if (!previousAxisValue.HasValue) {
                    previousAxisValue = currentAxisValue;
                    previousOccurredOn = currentOccuredOn;

                } else {
                    // Check if times are skipping more than 50 ms - restarts automated tests
                    int msDifference = (previousOccurredOn - currentOccuredOn).Milliseconds;
                    if (msDifference > 50) {
                        IsFiftyMsBetweenMotionData = true;
                        ShouldRestartTrial = true;
                    }

                    // If there's a jump greater than the minimum refresh rate, 
                    // then add a fake data point where we estimate
                    // the pattern of the data to continue
                    if (msDifference > 17) {
                        // The synthetic point sits halfway back in time. For example, a 30 ms gap
                        // puts it 15 ms after the older sample. The integer division drops half a
                        // millisecond on odd gaps.
                        currentOccuredOn = currentOccuredOn.AddMilliseconds(msDifference / 2);
                        if (isPositive) {
                            var delta = previousAxisValue.Value - currentAxisValue;
                            // The value is the midpoint of the two samples. For example, a
                            // previous value of 0.5 and a current value of 0.3 give 0.4. Both
                            // branches come to the same midpoint whatever the sign.
                            currentAxisValue = currentAxisValue + (delta / 2);
                        } else {
                            var delta = currentAxisValue - previousAxisValue.Value;
                            currentAxisValue = currentAxisValue - (delta / 2);
                        }

                        var newGyroData = new MotionData() {
                            AccelerationX = accel.AccelerationX,
                            AccelerationY = accel.AccelerationY,
                            AccelerationZ = accel.AccelerationZ,
                            RotationX = accel.RotationX,
                            RotationY = accel.RotationY,
                            RotationZ = accel.RotationZ,
                            OccurredOn = currentOccuredOn
                        };

                        switch (currentAxisValueType)
                        {
                            case "x":
                                newGyroData.AccelerationX = currentAxisValue;
                                break;
                            case "z":
                                newGyroData.AccelerationZ = currentAxisValue;
                                break;
                            case "y":
                                newGyroData.AccelerationY = currentAxisValue;
                                break;
                        }

                        // The point is inserted above the current index and i is moved onto it.
                        // The next i-- then lands back on the real sample, so each real sample is
                        // compared against the synthetic one.
                        MotionData.Insert(i + 1, newGyroData);
                        i++;
                    }

                    // in a positive motion, as soon as the last numbers go from "increasing" to "decreasing"
                    // then we'll know we've found the maximum point
                    if (isPositive) {
                        // Allow a little bit of decreasing in the data
                        // (instead of being max threshold, it's max - 0.01)
                        // This is because the hand is retreating
                        if (previousAxisValue.Value - currentAxisValue < backtrackThreshold ||
                            currentOccuredOn <= AppearedOn) {
                            CompletedOn = previousOccurredOn;
                            // NumberOfMotionData counts samples up to and including index i.
                            // Synthetic points inserted during the walk are included in that
                            // count.
                            NumberOfMotionData = i + 1;
                            break;
                        }
                    } else {
                        if (currentAxisValue - previousAxisValue.Value < backtrackThreshold ||
                            currentOccuredOn <= AppearedOn) {
                            CompletedOn = previousOccurredOn;
                            NumberOfMotionData = i + 1;
                            break;
                        }
                    }

                    previousAxisValue = currentAxisValue;
                    previousOccurredOn = currentOccuredOn;

                }

                i--;
            }

            await TestFinished();
        }

        /// <summary>
        /// Gyroscope data changed handler
        /// </summary>
        /// <param name="data"></param>
        private async void OnGyroDataChanged(object sender, MotionData data) {
            if (Test.IsInspectionTime()) return;

            IsShowingStimulus = IsShowingStimulus;
            if (!IsTesting || CompletedOn.HasValue || DidPassAccelThreshold || DidPassGyroThreshold) return;

            lock (GyroData) {
                GyroData.Add(data);
            }

            // Store the first X amount of data
            if (GyroData.Count > 0 && GyroData.Count < 100) {
                PrevGyroData = data;
                return;
            }

            double rotx = data.RotationX;
            double roty = data.RotationY;
            double rotz = data.RotationZ;

            // Do you want to check this axis for a motion threshold
            var checkrotX = true;
            var checkrotY = true;
            var checkrotZ = true;

            // The gyroscope is tested on absolute rotation rate, not on the change between samples
            // as the accelerometer is. The threshold is 1.0 in every test type.
            var isRotXThresholdPassed = checkrotX && Math.Abs(rotx) > GyroThreshold;
            var isRotYThresholdPassed = checkrotY && Math.Abs(roty) > GyroThreshold;
            var isRotZThresholdPassed = checkrotZ && Math.Abs(rotz) > GyroThreshold;

            // Did any axis pass the threshold?
            if (!isRotXThresholdPassed && !isRotYThresholdPassed && !isRotZThresholdPassed) {

                // Keep track of the previous motion data for when we need to store a bunch of extra data
                // to track the back tracking after the threshold is passed
                PrevGyroData = data;
                return;
            }

            DidPassGyroThreshold = true;
            StopMotionUpdates();

            // Track if values are increasing (true) or decreasing (false)
            bool isPositive = true;

            double? previousAxisValue = null;
            DateTime previousOccurredOn = default(DateTime);

            // The checks run in the order X, Z, Y, so Y takes priority when more than one rotation
            // axis passes. The backtrack below must use the same order so that it follows the same
            // axis.
            if (checkrotX && isRotXThresholdPassed) {
                if (rotx < 0) isPositive = false;
                GyroThresholdPassedValue = rotx;
            }

            if (checkrotZ && isRotZThresholdPassed) {
                if (rotz < 0) isPositive = false;
                GyroThresholdPassedValue = rotz;
            }
            if (checkrotY && isRotYThresholdPassed) {
                if (roty < 0) isPositive = false;
                GyroThresholdPassedValue = roty;
            }

            // Go back through all the data that was collected to see
            // when the motion started backtracking
            var i = GyroData.Count - 1;
            while (i >= 0) {
                var thisGyro = GyroData[i];

                // Find the axis
                var currentOccuredOn = thisGyro.OccurredOn;
                var currentAxisValue = 0.0;
                var backtrackThreshold = 0.01;
                var currentAxisValueType = "none"; // for adding to MotionData if necessary

                if (checkrotX && isRotXThresholdPassed) {
                    currentAxisValue = thisGyro.RotationX;
                    backtrackThreshold = 0.03;
                    currentAxisValueType = "rotx";
                }

                if (checkrotZ && isRotZThresholdPassed) {
                    currentAxisValue = thisGyro.RotationZ;
                    backtrackThreshold = 0.03;
                    currentAxisValueType = "rotz";
                }
                if (checkrotY && isRotYThresholdPassed) {
                    currentAxisValue = thisGyro.RotationY;
                    backtrackThreshold = 0.03;
                    currentAxisValueType = "roty";
                }

                // Set the original value to the exceeded threshold data
                if (!previousAxisValue.HasValue) {
                    previousAxisValue = currentAxisValue;
                    previousOccurredOn = currentOccuredOn;

                } else {
                    // Check if times are skipping more than 50 ms - restarts automated tests
                    int msDifference = (previousOccurredOn - currentOccuredOn).Milliseconds;
                    if (msDifference > 50)
                    {
                        IsFiftyMsBetweenMotionData = true;
                        ShouldRestartTrial = true;
                    }

                    // if there's a jump greater than 17 ms, 
                    // then add a fake data point where we estimate
                    // the pattern of the data to continue
                    if (msDifference > 17)
                    {
                        currentOccuredOn = currentOccuredOn.AddMilliseconds(msDifference / 2);
                        if (isPositive) {
                            var delta = previousAxisValue.Value - currentAxisValue;
                            currentAxisValue = currentAxisValue + (delta / 2);
                        } else {
                            var delta = currentAxisValue - previousAxisValue.Value;
                            currentAxisValue = currentAxisValue - (delta / 2);
                        }

                        var newGyroData = new MotionData() {
                            AccelerationX = thisGyro.AccelerationX,
                            AccelerationY = thisGyro.AccelerationY,
                            AccelerationZ = thisGyro.AccelerationZ,
                            RotationX = thisGyro.RotationX,
                            RotationY = thisGyro.RotationY,
                            RotationZ = thisGyro.RotationZ,
                            OccurredOn = currentOccuredOn
                        };

                        switch (currentAxisValueType)
                        {
                            case "rotx":
                                newGyroData.RotationX = currentAxisValue;
                                break;
                            case "rotz":
                                newGyroData.RotationZ = currentAxisValue;
                                break;
                            case "roty":
                                newGyroData.RotationY = currentAxisValue;
                                break;
                        }

                        GyroData.Insert(i + 1, newGyroData);
                        i++;
                    }
                    
                    // in a positive motion, as soon as the last numbers go from "increasing" to "decreasing"
                    // then we'll know we've found the maximum point
                    if (isPositive)
                    {
                        var delta = previousAxisValue.Value - currentAxisValue;
                        // This also stops on any rise toward the peak (delta < 0). With a
                        // threshold of 0.03, a drop of 0.02 already ends the walk.
                        if (delta < 0 || delta < backtrackThreshold || currentOccuredOn <= AppearedOn)
                        {
                            CompletedOn = previousOccurredOn;
                            NumberOfGyroData = i + 1;
                            break;
                        }
                    }
                    else
                    {
                        var delta = currentAxisValue - previousAxisValue.Value;
                        if (delta < 0 || delta < backtrackThreshold || currentOccuredOn <= AppearedOn)
                        {
                            CompletedOn = previousOccurredOn;
                            NumberOfGyroData = i + 1;
                            break;
                        }
                    }

                    previousAxisValue = currentAxisValue;
                    previousOccurredOn = currentOccuredOn;

                }

                i--;
            }

            await TestFinished();
        }

        /// <summary>
        /// Quaternion samples are only collected, never analysed. The first one that arrives
        /// outside testing stops every motion subscription.
        /// </summary>
        private void OnQuatDataChanged(object sender, QuaternionData data)
        {
            if (!IsTesting)
            {
                StopMotionUpdates();
            }
            else
            {
                QuaternionData.Add(data);
            }
        }

        #region Helpers

        /// <summary>
        /// Per-trial state is reset here before TestStarted runs. The motion buffers are replaced
        /// rather than cleared, so any earlier references still hold the old data.
        /// </summary>
        protected override async Task TestStarting() {

            PrevMotionData = null;
            MotionData = new List<MotionData>();
            PrevGyroData = null;
            GyroData = new List<MotionData>();
            QuaternionData = new List<QuaternionData>();

            if (Constants.IsDevMode) {
                RandomNumber = 0.1;
            }
            else {
                if (Test.IsInspectionTime()) {
                    RandomNumber = 1.5;
                } else {
                    // The delay before the stimulus is a random 2-4 s for motion tests and a fixed
                    // 1.5 s for Inspection Time. Dev mode uses 0.1 s, but TestStarted waits a
                    // fixed 1 s in that case anyway.
                    RandomNumber = GetRandomNumber(2, 4);
                }
            }
            
            App.IsAppInForeground = true;
            NumberOfMotionData = 0;
            NumberOfGyroData = 0;
            NumberOfFramesSinceFirstStimShown = 0;
            StartedOn = DateTime.UtcNow;
            CompletedOn = null;
            AppearedOn = default(DateTime);
            DidPassAccelThreshold = false;
            DidPassGyroThreshold = false;
            IsShowingStimulus = false;
            IsPrematureReaction = false;
            IsFiftyMsBetweenMotionData = false;
            // A new token is created for each trial, so a cancel from an earlier trial cannot end
            // this one.
            EndTestToken = new CancellationTokenSource();
            LeftBtnClicked = false;
            RightBtnClicked = false;
        }

        protected override async Task TestStarted() {
            CurrentTrialRefreshCaptured = false;
            CurrentTrialRefreshAdjustmentMs = 0;
            NumberOfFramesSinceFirstStimShown = 0;

            // Start accelerometer and gryoscope updates
            StartMotionUpdates();

            // Wait for the pre-determined time
            // wait 1 second if dev mode
            if (Constants.IsDevMode) {
                await Task.Delay(1000);
            } else {
                try {
                    // Cancelling during the wait aborts the trial before the stimulus is shown.
                    // Dev mode's 1 s wait cannot be cancelled.
                    await Task.Delay((int)(RandomNumber * 1000), EndTestToken.Token);
                }
                catch (TaskCanceledException) {
                    await OnTaskCancelledException();
                    return;
                }
            }

            // The test may have been reset or completed during the wait. Checking here keeps a
            // stale stimulus from appearing.
            if (!IsTesting) return;

            // Show the stimulus to the user
            IsShowingStimulus = true;
            // Store the show stimiulus date time
            StimulusAppearedOnMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            AppearedOn = DateTime.UtcNow;           
            // Inspection Time does not finish here. It ends through a button tap or
            // ScheduleInspectionTimeTestToEnd.
            if (!Test.IsInspectionTime()) {
                // dev mode waits 0.3s
                // reaction and impulse control tests wait 2 seconds
                // Otherwise there's a generic 1 second wait time
                if (Constants.IsDevMode) await Task.Delay(300);          
                else await Task.Delay((Test.IsReaction() || Test.IsImpulseControl()) ? 2000 : 1000);
                // Motion tests finish on a timeout when no motion is detected. TestFinished's
                // guards make this a no-op if a motion handler has already finished the trial.
                await TestFinished();
            }
        }

        /// <summary>
        /// Actions after the test has completed
        /// </summary>
        protected async Task TestFinished()
        {
            var cancelled = EndTestToken?.IsCancellationRequested ?? false;
            // These guards make repeat calls harmless. After the first call TestState is
            // TestComplete, so IsTesting is presumably false and later callers return early.
            if (!IsTesting || !App.IsAppInForeground || cancelled) return;
            if (MotionData is null) MotionData = new List<MotionData>();
            if (GyroData is null) GyroData = new List<MotionData>();

            // This must run before TestState changes, because CheckIfPrematureReaction returns
            // false once the test is no longer testing.
            CheckIfPrematureReaction();
            
            TestState = TestStateEnum.TestComplete;
            IsShowingStimulus = false;
            HideLoading();
           
            if (Test.IsInspectionTime()) App.StopTimeoutTimer();
            StopMotionUpdates();

            // Create the test results
            if (!ShouldExcludeTrial) {
                if (!CompletedOn.HasValue) CompletedOn = DateTime.UtcNow;
                if (NumberOfMotionData == 0) NumberOfMotionData = MotionData.Count;
                if (NumberOfGyroData == 0) NumberOfGyroData = GyroData.Count;

                // The stimulus time is moved forward by any frame-refresh delay before the
                // reaction time is computed from it.
                AppearedOn = AppearedOn.AddMilliseconds(CurrentTrialRefreshAdjustmentMs);

                var motionDataToStore = MotionData;
                var gyroDataToStore = GyroData;

                // Invalid reason 1 means premature, 3 means movement on red and 2 means a sensor
                // gap over 50 ms. The order gives that same precedence.
                var invalidReasonId = IsPrematureReaction ? (int?)1 : MovementOnRed ? 3 : IsFiftyMsBetweenMotionData ? 2 : default(int?);

                // The reaction time is in seconds, rounded to microseconds. For example, a
                // stimulus at 10.000 s and completion at 10.3124567 s give 0.312457.
                var reactionTime = Math.Round((CompletedOn.Value - AppearedOn).TotalSeconds, 6);
                var dict = new Dictionary<string, object>
                {
                    {"startedOn", StartedOn},
                    {"appearedOn", AppearedOn},
                    {"completedOn", CompletedOn},

                    {"randomNum", RandomNumber},
                    {"reactionTime", reactionTime},

                    {"numMotionData", NumberOfMotionData},
                    {"numGyroData", NumberOfGyroData},

                    {"motionThreshold", AccelThreshold},
                    {"passedThreshold", DidPassAccelThreshold || DidPassGyroThreshold},

                    {"refreshRateAdjustmentMs", CurrentTrialRefreshAdjustmentMs},

                    {"invalidReasonId", invalidReasonId},
                    {"motionData", motionDataToStore},
                    {"gyroData", gyroDataToStore},
                    {"quatData", QuaternionData},
                };

                var trialDisplayData = new ReactionTimeDisplayTrialData()
                {
                    CompletedOn = CompletedOn,
                    ReactionTime = reactionTime,
                    DidPassAccelThreshold = DidPassAccelThreshold,
                    DidPassGyroThreshold = DidPassGyroThreshold,
                    InvalidReasonId = invalidReasonId
                };

                if (TrialData == null)
                {
                    TrialData = new TrialDataModel()
                    {
                        TestId = (int) Test,
                        RegulationMeasureId = RegulationMeasureId,
                    };
                }

                if (TrialData != null) TrialData.Score = reactionTime;
                if (TestBlueprint?.MeasureBlueprint?.MeasureRepeatNumber != null && TrialData != null) {
                    TrialData.MeasureRepeatNumber = TestBlueprint?.MeasureBlueprint?.MeasureRepeatNumber;
                }

                if (Test.IsImpulseControl()) {
                    trialDisplayData.IsGo = IsGo;
                    dict.Add("isGo", IsGo);
                } else if (Test.IsInspectionTime()) {
                    trialDisplayData.IsLeft = IsLeft;
                    dict["isLeft"] = IsLeft;
                    
                    // Frames are turned into seconds at 0.017 s per frame. For example, 6 frames
                    // give 0.102.
                    trialDisplayData.Score = Math.Round(StimulusNumberOfFrames * 0.017, 4);
                    var isSuccess = (IsLeft && LeftBtnClicked) || (!IsLeft && RightBtnClicked);

                    // force success for dev testing (to skip any Inspection Time tests)
                    if (Constants.IsDevMode) isSuccess = true;

                    trialDisplayData.IsFailure = !isSuccess;
                    dict["isFailure"] = !isSuccess;

                    // Create the next test regardless of what the determination is

                    // *Calculate new number of frames
                    bool isInspectionTimeComplete;
                    int newStimulusFrames;

                    // Practice tests create test algorithm a little differently (use only one number, not two)
                    if (IsExpeditedPractice) {
                        var calculator = new InspectionTimeCalculation();
                        var newFrames = calculator.GetNextTestFrameCount_Practice(new InspectionTimeTrialData {
                            FrameCount = StimulusNumberOfFrames
                        });
                        isInspectionTimeComplete = !newFrames.HasValue;
                        // The fallback of 30 is used only when the practice run is complete, and
                        // in that case no next view model is created.
                        newStimulusFrames = newFrames ?? 30; // if it's null, then this code won't execute anyway
                    }
                    else {
                        var minimumFrames = 0;
                        isInspectionTimeComplete = false;
                        double? previousFrames = null;
                        var previousResultIsSuccess = true;
                        newStimulusFrames = 1;

                        // Get the previous number of frames
                        try {
                            if (PreviousViewModel?.ViewModelType == typeof(ReactionTestViewModel)) {
                                previousFrames = PreviousViewModel.StimulusNumberOfFrames;
                                // With no previous Inspection Time view model, the previous result
                                // counts as a success.
                                previousResultIsSuccess = !PreviousViewModel.IsFailure ?? false;
                            }
                        }
                        catch (Exception e) {
                            DebugHelper.DebugException(e);
                        }

                        if (App.CurrentTest == null) {
                            throw new Exception("App.CurrentTest is null in TestFinished method");
                        }

                        if (App.CurrentTest?.TrialDataList == null) {
                            App.CurrentTest.TrialDataList = new List<TrialDataModel>();
                        }

                        var inspectionTimeResults = App.CurrentTest.TrialDataList.Where(x => x.Test.IsInspectionTime());
                        if (TestBlueprint?.MeasureBlueprint?.MeasureRepeatNumber != null) {
                            inspectionTimeResults = inspectionTimeResults.Where(x =>
                                x.MeasureRepeatNumber == TestBlueprint.MeasureBlueprint.MeasureRepeatNumber);
                        }

                        var failuresGroupedByScore = inspectionTimeResults
                            .Where(x => (bool) x.DataDict.GetValueOrFallback("isFailure", (object) false))
                            .GroupBy(x => x.Score);
                        var scoresWithTwoWrong = failuresGroupedByScore.Where(x => x.Count() >= 2);
                        // This is the highest frame count already failed at least twice.
                        // Score/0.017 turns it back into frames, and the int cast truncates, so
                        // 0.102/0.017 can come out as 5 rather than 6.
                        if (scoresWithTwoWrong.Any()) minimumFrames = (int) (scoresWithTwoWrong.Max(x => x.Key) / 0.017);

                        //
                        // Stop the test once 20 trials have been done
                        //
                        if (inspectionTimeResults.Count() >= 20) {
                            isInspectionTimeComplete = true;
                        }

                        else if (isSuccess && previousResultIsSuccess) {

                            //
                            // They've passed a single frame twice
                            //
                            if (previousFrames == 1) {
                                var previousPreviousFrames = PreviousViewModel?.PreviousStimulusNumberOfFrames;

                                if (previousPreviousFrames == 1) {
                                    isInspectionTimeComplete = true;
                                } else {
                                    newStimulusFrames = StimulusNumberOfFrames;
                                }
                            }

                            //
                            // When they reach the frame count they've already failed twice, stop once it's passed twice
                            //
                            else if (StimulusNumberOfFrames - 1 <= minimumFrames) {
                                if (StimulusNumberOfFrames == previousFrames) {
                                    isInspectionTimeComplete = true;
                                } else {
                                    newStimulusFrames = StimulusNumberOfFrames;
                                }
                            }

                            //
                            // Standard algorithm for success
                            //
                            else {
                                // After a success the count goes down by one frame, and after a
                                // failure it goes up by one. It is always kept within 1-40, which
                                // matches Initialize resetting values above 40.
                                newStimulusFrames = Math.Min(40, Math.Max(1, StimulusNumberOfFrames - 1));
                            }
                        }

                        //
                        // Success after a failure keeps the same frame count
                        //
                        else if (isSuccess && !previousResultIsSuccess) {
                            newStimulusFrames = StimulusNumberOfFrames;
                        }

                        //
                        // Standard algorithm for failure
                        //
                        else {
                            // Any failure takes this branch, including a failure that follows an
                            // earlier failure.
                            newStimulusFrames = Math.Min(40, Math.Max(1, StimulusNumberOfFrames + 1));
                        }
                    }

                    // Create a new test automatically
                    if (!isInspectionTimeComplete) {
                        var newViewModel = new ReactionTestViewModel(Test, true, RegulationMeasureId, IsExpeditedPractice,
                            false);

                        // The DataDict is attached before the new view model copies this one's
                        // state. SetDataToPassToNextViewModel reads isFailure from it.
                        TrialData.DataDict = dict;

                        newViewModel.ProtocolId = ProtocolId;
                        newViewModel.SetDataToPassToNextViewModel(this);
                        newViewModel.TestNumber = TestNumber;
                        newViewModel.TotalTests = TotalTests;
                        newViewModel.TrialData = new TrialDataModel()
                        {
                            TestId = (int) newViewModel.Test,
                            RegulationMeasureId = newViewModel.RegulationMeasureId,
                        };

                        if (NextViewModel != null) {
                            newViewModel.NextViewModel = NextViewModel;
                        }

                        newViewModel.StimulusNumberOfFrames = newStimulusFrames;

                        newViewModel.TestBlueprint = TestBlueprint;
                        NextViewModel = newViewModel;
                    }

                    // This overwrites the reaction-time score set above. For Inspection Time the
                    // score is the unrounded stimulus duration in seconds.
                    TrialData.Score = StimulusNumberOfFrames * 0.017;

                    if (isSuccess) {
                        if (IsLeft) ActionImageName = "InspectionTimeLeftCorrect";
                        else ActionImageName = "InspectionTimeRightCorrect";
                    } else {
                        if (IsLeft) ActionImageName = "InspectionTimeLeftIncorrect";
                        else ActionImageName = "InspectionTimeRightIncorrect";
                    }

                    try {
                        // This holds the correct or incorrect image on screen for 1 s before
                        // completing. Cancelling in this window skips saving the display data.
                        await Task.Delay(1000, EndTestToken.Token);
                    }
                    catch (TaskCanceledException) {
                        await OnTaskCancelledException();
                        return;
                    }
                }

                TrialData.DisplayData = JsonConvert.SerializeObject(trialDisplayData);
                TrialData.DataDict = dict;
            }

            await CompleteTest();
        }

        /// <summary>
        /// Schedule time
        /// </summary>
        public async Task ScheduleInspectionTimeTestToEnd() {
            // Inspection Time ends on its own 3 s after this method is called, or after 0.3 s in
            // dev mode. The 2 s default applies to other tests.
            var timeToWaitAfterStimulus = 2000;

            if (Constants.IsDevMode) {
                timeToWaitAfterStimulus = 300;
            } else if (Test.IsInspectionTime()) {
                timeToWaitAfterStimulus = 3000;
            }

            try {
                await Task.Delay(timeToWaitAfterStimulus, EndTestToken.Token);
            } catch (TaskCanceledException e) {
                DebugHelper.DebugException(e);
                return;
            }

            await TestFinished();
        }

        /// <summary>
        /// Was this trial a premature reaction?
        /// </summary>
        private bool CheckIfPrematureReaction() {
            // Premature means the trial is finishing while AppearedOn still holds
            // default(DateTime), i.e. before the stimulus was shown. ResetTestAndShowMessage also
            // puts AppearedOn back to default, so a trial ending after that reset is flagged as
            // premature too.
            if (!(default(DateTime) == AppearedOn) || !IsTesting) return false;
            IsPrematureReaction = true;

            return true;
        }

        /// <summary>
        /// Reset the test and show an error alert
        /// </summary>
        private void ResetTestAndShowMessage(string message, string title = "Test Failed") {
            StopMotionUpdates();
            if (Test.IsInspectionTime()) ActionImageName = IsLeft ? "InspectionTimeLeft" : "InspectionTimeRight";
            AppearedOn = default(DateTime);
            IsShowingStimulus = false;
            ResetTest();
            Dialogs.Alert(message, title, "OK");
        }

        /// <summary>
        /// Resets the test by setting the test status back to connected and setting all parameters back to their default values
        /// </summary>
        protected override void ResetTest() {
            StopMotionUpdates();
            // Cancelling the token aborts any pending delay in TestStarted, TestFinished or
            // ScheduleInspectionTimeTestToEnd.
            EndTestToken?.Cancel();
            if (Test.IsInspectionTime()) ActionImageName = IsLeft ? "InspectionTimeLeft" : "InspectionTimeRight";
            CompletedOn = null;
            IsShowingStimulus = false;
            base.ResetTest();
        }

        protected override async Task<bool> HandleRestartTrial() {
            var shouldAutoStart = true;

            // A premature trial is retried without auto-start, so the user gets the instructions
            // again.
            if (IsPrematureReaction) {
                ErrorOnTest = true;
                shouldAutoStart = false;
                ShouldRestartTrial = true;
                await Dialogs.AlertAsync("You reacted prematurely. Please try again!", "Test Failed");
            }

            if (ShouldRestartTrial && ((Test.IsReaction() || Test.IsImpulseControl()) || Test == Tests.K30Reaction)) {
                var newViewModel = new ReactionTestViewModel(Test, shouldAutoStart, RegulationMeasureId, IsExpeditedPractice, false);

                // The retried trial keeps the same go or no-go condition, so the user repeats the
                // same kind of trial.
                if (Test.IsImpulseControl() && this is ReactionTestViewModel currentView) newViewModel.IsGo = currentView.IsGo;

                newViewModel.TestNumber = TestNumber;
                newViewModel.TotalTests = TotalTests;
                newViewModel.TestBlueprint = TestBlueprint;
                newViewModel.TrialData = new TrialDataModel()
                {
                    TestId = (int)newViewModel.Test,
                    RegulationMeasureId = newViewModel.RegulationMeasureId,
                };
                if (NextViewModel != null) newViewModel.NextViewModel = NextViewModel;

                await NavigateToTest(newViewModel);
                return true;
            }

            if (Test.IsImpulseControl()) {
                // On a no-go trial any movement that passed a threshold counts as a failure. A go
                // trial never fails here.
                var isFailure = (DidPassAccelThreshold || DidPassGyroThreshold) && !IsGo;
                if (isFailure) {
                    ErrorOnTest = true;
                    MovementOnRed = true;
                    await Dialogs.AlertAsync("Your test was canceled because of an incorrect answer. Please try again.", "Test Canceled");
                    await RestartCurrentTestType();
                    return true;
                }
            }

            return false;
        }

        public void SetDataToPassToNextViewModel(ReactionTestViewModel previousViewModel) {

            var s = new PreviousViewModelData() {
                ViewModelType = previousViewModel.GetType(),
                Test = previousViewModel.Test,
                StimulusNumberOfFrames = previousViewModel.StimulusNumberOfFrames,
                PreviousStimulusNumberOfFrames = previousViewModel.PreviousViewModel?.StimulusNumberOfFrames
            };

            // isFailure is read only when the serialized data looks like JSON. Anything else
            // counts as a success.
            s.IsFailure = previousViewModel?.TrialData?.Data?.StartsWith("{") == true
                ? (bool?) previousViewModel?.TrialData?.DataDict?.GetValueOrFallback("isFailure", (object) false)
                : false;

            PreviousViewModel = s;
        }

        /// <summary>
        /// Start accelerometer and gyroscope motion updates
        /// </summary>
        private void StartMotionUpdates() {
            if (!Test.IsInspectionTime()) {
                // Stopping first removes any earlier handler subscriptions, so the handlers are
                // never attached twice.
                StopMotionUpdates();
                Motion.AccelDataChanged += OnAccelerometerDataChanged;
                Motion.GyroDataChanged += OnGyroDataChanged;
                Motion.QuaternionChanged += OnQuatDataChanged;
                Motion.StartAccelMotionUpdates(UpdateInterval);
                Motion.StartGyroMotionUpdates(UpdateInterval);
                Motion.StartQuaternionUpdates(UpdateInterval);
            }
        }

        /// <summary>
        /// Stop accelerometer and gyroscope motion updates
        /// </summary>
        private void StopMotionUpdates() {
            Motion.AccelDataChanged -= OnAccelerometerDataChanged;
            Motion.GyroDataChanged -= OnGyroDataChanged;
            Motion.QuaternionChanged -= OnQuatDataChanged;
            Motion.StopMotionUpdates();
        }

        /// <summary>
        /// Get a random number between the given parameters
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private double GetRandomNumber(double min, double max) {
            // A new Random is created on each call. On .NET Framework, calls made close together
            // can share a seed.
            return Math.Round(new Random().NextDouble() * (max - min) + min, 8);
        }

        private async Task OnTaskCancelledException() {
            // A premature reaction already has its own alert and restart path, so no state change
            // happens here.
            if (IsPrematureReaction) return;

            // Update the display data we show the user, use a delay to correctly show the message
            await Task.Delay(300);
            // The 300 ms delay lets the cancellation settle before the view goes back to the
            // instructions.
            TestState = TestStateEnum.ShowInstructions;
        }
        #endregion

        #region Data Classes
        public class PreviousViewModelData
        {
            public Type ViewModelType { get; set; }
            public Tests Test { get; set; }
            public int? StimulusNumberOfFrames { get; set; }
            public int? PreviousStimulusNumberOfFrames { get; set; }
            public bool? IsFailure { get; set; }
        }
        #endregion
    }
}

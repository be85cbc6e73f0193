/*
 * Runs one timed shape-tracing trial. TestStarting clears the sample lists and timestamps.
 * TestStarted subscribes to the motion manager and records when the shape appears. Done, or the
 * timed end in ScheduleInspectionTimeTestToEnd, leads to TestFinished. While IsTesting holds, the
 * three sensor handlers append accelerometer, gyroscope and quaternion samples, and any sample
 * arriving after that stops the updates. TestFinished stops the sensors, works out the trace time
 * from the refresh-adjusted appearance time, stores it as the score with every sample serialized
 * as JSON in TrialData, and calls CompleteTest; ResetTest stops the sensors and cancels the
 * pending timed end.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Managers;
using TrialDataModel = Ixvabex.Mobile.Core.Entities.TrialDataModel;

namespace Ixvabex.Mobile.Core.ViewModels
{
    /// <summary>
    /// Neuromotor shape test (triangle, square or circle): the shape is shown and traced with the
    /// device while the motion samples are recorded, and Done ends it. The triangle is traced in
    /// two steps, the first Done showing its second half.
    /// </summary>
    public class NeuromotorTestViewModel : TestViewModel
    {
        private string _shapeImageName;
        private bool _isShowingStimulus;
        private bool _triangleStep1Complete;

        /// <summary>
        /// Resolved once from the MvvmCross container in the constructor and shared by
        /// StartMotionUpdates and StopMotionUpdates.
        /// </summary>
        private IMotionManager Motion { get; }
        /// <summary>
        /// These three lists are null until TestStarting replaces them, so the handlers rely on
        /// TestStarting running before StartMotionUpdates.
        /// </summary>
        private List<MotionData> AccelData { get; set; }
        private List<MotionData> GyroData { get; set; }
        private List<QuaternionData> QuaternionData { get; set; }
        private DateTime StartedOn { get; set; }
        /// <summary>
        /// UTC time taken in TestStarted just after the shape is shown; TestFinished shifts it by
        /// CurrentTrialRefreshAdjustmentMs before measuring.
        /// </summary>
        private DateTime AppearedOn { get; set; }
        /// <summary>
        /// Stays null for squares and circles, and for a triangle whose first Done never came; it
        /// is serialized as is.
        /// </summary>
        private DateTime? TriangleStep1CompletedOn { get; set; }

        public IMvxAsyncCommand DoneCommand { get; }

        public string ShapeImageName
        {
            get => _shapeImageName;
            set => SetProperty(ref _shapeImageName, value);
        }

        public bool TriangleStep1Complete
        {
            get => _triangleStep1Complete;
            set => SetProperty(ref _triangleStep1Complete, value);
        }

        public bool IsShowingStimulus
        {
            get => _isShowingStimulus;
            set
            {
                SetProperty(ref _isShowingStimulus, value);
                // ActionImageAppeared is computed from this flag, so its change is raised here as
                // well.
                RaisePropertyChanged(nameof(ActionImageAppeared));
            }
        }

        /// <summary>
        /// The shape is the stimulus; no orange flash is used here.
        /// </summary>
        public bool ActionImageAppeared => IsShowingStimulus;
        public bool OrangeAppeared => false;

        /// <summary>
        /// Date and time the shape appears (unix milliseconds)
        /// </summary>
        public double StimulusAppearedOnMs { get; set; }
        /// <summary>
        /// Set by the view on the first refresh after the shape appears; TestStarting puts all
        /// three back to their defaults for each trial.
        /// </summary>
        public bool CurrentTrialRefreshCaptured { get; set; } = false;
        public double CurrentTrialRefreshAdjustmentMs { get; set; } = 0;
        public int NumberOfFramesSinceFirstStimShown { get; set; }

        /// <summary>
        /// One frame: the view captures the refresh that first drew the shape.
        /// </summary>
        public int StimulusNumberOfFrames { get; set; } = 1;

        /// <summary>
        /// Any test type other than square or circle gets the first triangle image, so the triangle
        /// is the fallback shape.
        /// </summary>
        public NeuromotorTestViewModel(Tests testType, int regulationMeasureId) : base(testType, regulationMeasureId)
        {
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();
            DoneCommand = new MvxAsyncCommand(Done);
            HasVueInstructions = true;
            // The same interval is passed to all three sensor starts in StartMotionUpdates.
            NeuromotorGyroUpdateInterval = 0.01;

            if (testType == Tests.NeuromotorSquare) ShapeImageName = "NeuroSquare";
            else if (testType == Tests.NeuromotorCircle) ShapeImageName = "NeuroCircle";
            else ShapeImageName = "NeuroTriangle1";
        }

        protected override async Task TestStarting()
        {
            AccelData = new List<MotionData>();
            GyroData = new List<MotionData>();
            QuaternionData = new List<QuaternionData>();
            TriangleStep1Complete = false;
            TriangleStep1CompletedOn = null;
            CurrentTrialRefreshCaptured = false;
            CurrentTrialRefreshAdjustmentMs = 0;
            NumberOfFramesSinceFirstStimShown = 0;
            StartedOn = DateTime.UtcNow;
            // A new source each trial, because ResetTest cancels the previous one and a cancelled
            // source cannot be reused for the timed end.
            EndTestToken = new CancellationTokenSource();
        }

        protected override async Task TestStarted()
        {
            // Sensors start before the shape is shown so the samples cover the whole trace from
            // its appearance.
            StartMotionUpdates();
            IsShowingStimulus = true;
            // Local unix milliseconds for the view, while AppearedOn below is the UTC time used
            // for the score.
            StimulusAppearedOnMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            AppearedOn = DateTime.UtcNow;
        }

        /// <summary>
        /// Done ends the trace; on the triangle the first Done only completes its first step.
        /// </summary>
        public async Task Done()
        {
            // Taps after the trial has ended or before it started are ignored.
            if (!IsTesting) return;

            // The first triangle Done only stamps the step time and raises TriangleStep1Complete;
            // the trial keeps recording until the next Done.
            if (Test == Tests.NeuromotorTriangle && !TriangleStep1Complete)
            {
                TriangleStep1CompletedOn = DateTime.UtcNow;
                TriangleStep1Complete = true;
                return;
            }

            await TestFinished();
        }

        /// <summary>
        /// Ends the trial after 2 s (0.3 s in dev mode) unless it was reset first.
        /// </summary>
        public async Task ScheduleInspectionTimeTestToEnd()
        {
            try
            {
                // Cancelling EndTestToken in ResetTest raises TaskCanceledException here, which
                // skips the finish.
                await Task.Delay(Constants.IsDevMode ? 300 : 2000, EndTestToken.Token);
            }
            catch (TaskCanceledException e)
            {
                DebugHelper.DebugException(e);
                return;
            }

            await TestFinished();
        }

        private async Task TestFinished()
        {
            // Done and the timed end can both reach here; only the first call while testing
            // produces a result.
            if (!IsTesting) return;
            StopMotionUpdates();
            TestState = TestStateEnum.TestComplete;
            IsShowingStimulus = false;

            var completedOn = DateTime.UtcNow;
            // The shape counts as shown from the refresh that drew it.
            var appearedOn = AppearedOn.AddMilliseconds(CurrentTrialRefreshAdjustmentMs);
            // For example, appearance at 10:00:00.000 with a 16 ms adjustment counts from
            // 10:00:00.016; completion at 10:00:05.516 gives 5.5 s.
            var timeToComplete = Math.Round((completedOn - appearedOn).TotalSeconds, 6);
            var data = new Dictionary<string, object>
            {
                { "startedOn", StartedOn },
                { "appearedOn", appearedOn },
                { "triangleStep1CompletedOn", TriangleStep1CompletedOn },
                { "completedOn", completedOn },
                { "timeToComplete", timeToComplete },
                { "refreshRateAdjustmentMs", CurrentTrialRefreshAdjustmentMs },
                { "motionData", AccelData },
                { "gyroData", GyroData },
                { "quaternionData", QuaternionData },
            };

            // An existing TrialData, such as one handed in on a retry, is kept and only its score
            // and data are overwritten.
            if (TrialData == null)
            {
                TrialData = new TrialDataModel
                {
                    TestId = (int)Test,
                    RegulationMeasureId = RegulationMeasureId,
                };
            }

            // The score is the time taken to trace the shape, in seconds.
            TrialData.Score = timeToComplete;
            TrialData.Data = JsonConvert.SerializeObject(data);
            await CompleteTest();
        }

        protected override void ResetTest()
        {
            // Unsubscribes and stops sensors before the base reset, so no sample is added to lists
            // of a trial being cleared.
            StopMotionUpdates();
            EndTestToken?.Cancel();
            IsShowingStimulus = false;
            base.ResetTest();
        }

        private void AccelDataChanged(object sender, MotionData data)
        {
            // A sample that arrives after the test ends detaches all handlers instead of being
            // recorded.
            if (!IsTesting) { StopMotionUpdates(); return; }
            AccelData.Add(data);
        }

        private void GyroDataChanged(object sender, MotionData data)
        {
            if (!IsTesting) { StopMotionUpdates(); return; }
            GyroData.Add(data);
        }

        private void QuaternionChanged(object sender, QuaternionData data)
        {
            if (!IsTesting) { StopMotionUpdates(); return; }
            QuaternionData.Add(data);
        }

        private void StartMotionUpdates()
        {
            // Removing handlers first keeps a second start from subscribing them twice; removing a
            // handler that is not attached does nothing.
            StopMotionUpdates();
            Motion.AccelDataChanged += AccelDataChanged;
            Motion.GyroDataChanged += GyroDataChanged;
            Motion.QuaternionChanged += QuaternionChanged;
            Motion.StartAccelMotionUpdates(NeuromotorGyroUpdateInterval);
            Motion.StartGyroMotionUpdates(NeuromotorGyroUpdateInterval);
            Motion.StartQuaternionUpdates(NeuromotorGyroUpdateInterval);
        }

        private void StopMotionUpdates()
        {
            Motion.AccelDataChanged -= AccelDataChanged;
            Motion.GyroDataChanged -= GyroDataChanged;
            Motion.QuaternionChanged -= QuaternionChanged;
            // Called after the three unsubscriptions, so a late event already queued finds
            // IsTesting false or no handler.
            Motion.StopMotionUpdates();
        }
    }
}

/*
 * Tests the motion hardware by recording three seconds of accelerometer, gyroscope and quaternion
 * samples, then passes or fails it on how steady the readings were. StartTest drives the flow: a
 * countdown, then the capture, then the acceleration check and, only if that passes, the position
 * check. Bindable flags report each outcome. ShowNextButton is derived from IsVerifying and
 * IsCountingDown, so the setters of those two raise its change notification. After a pass, the
 * same command closes the page instead of running the test again.
 */
using MvvmCross;
using MvvmCross.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class HardwareVerificationViewModel : BaseViewModel
    {
        public string Title { get; } = "Hardware Verification";

        const int TestDuration = 3;
        /// <summary>
        /// Serves both as the sensor update interval and as the per-axis acceleration jump limit in
        /// IsAccelVerificationSuccessful.
        /// </summary>
        const double UpdateInterval = 0.1;
        /// <summary>
        /// Because this is a double, MotionData.Count / NumDataPoints divides without integer
        /// truncation.
        /// </summary>
        const double NumDataPoints = 30;

        bool _showInstructions = true;
        bool _hasSucceeded;
        bool _hasAccelFailed;
        bool _hasPositionFailed;
        string _countdownDisplay;
        bool _isCountingDown;
        bool _isVerifying;
        string _nextButtonText = "Run Verification";
        float _progressAmount;

        IMotionManager Motion { get; }

        List<MotionData> MotionData { get; set; }
        List<MotionData> GyroData { get; set; }
        List<QuaternionData> QuatData { get; set; }

        public bool ShowInstructions
        {
            get => _showInstructions;
            private set => SetProperty(ref _showInstructions, value);
        }

        public bool HasSucceeded
        {
            get => _hasSucceeded;
            private set
            {
                SetProperty(ref _hasSucceeded, value);
                RaisePropertyChanged(nameof(ShowNextButton));
            }
        }

        public bool HasAccelFailed
        {
            get => _hasAccelFailed;
            private set => SetProperty(ref _hasAccelFailed, value);
        }

        public bool HasPositionFailed
        {
            get => _hasPositionFailed;
            private set => SetProperty(ref _hasPositionFailed, value);
        }

        public bool ShowNextButton => !IsVerifying && !IsCountingDown;

        public string NextButtonText
        {
            get => _nextButtonText;
            private set => SetProperty(ref _nextButtonText, value);
        }

        public IMvxAsyncCommand RunVerificationCommand { get; }
        public IMvxAsyncCommand CancelCommand { get; }

        public string CountdownDisplay
        {
            get => _countdownDisplay;
            private set => SetProperty(ref _countdownDisplay, value);
        }

        public bool IsCountingDown
        {
            get => _isCountingDown;
            private set
            {
                SetProperty(ref _isCountingDown, value);
                RaisePropertyChanged(nameof(ShowNextButton));
            }
        }

        public bool IsVerifying
        {
            get => _isVerifying;
            private set
            {
                SetProperty(ref _isVerifying, value);
                RaisePropertyChanged(nameof(ShowNextButton));
            }
        }

        public float ProgressAmount
        {
            get => _progressAmount;
            private set => SetProperty(ref _progressAmount, value);
        }

        public HardwareVerificationViewModel()
        {
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();

            RunVerificationCommand = new MvxAsyncCommand(StartTest);
            CancelCommand = new MvxAsyncCommand(() => Navigation.Close(this));
        }

        async Task StartTest()
        {
            // After a pass the button reads Finish, so the command closes the page instead of
            // testing again.
            if (HasSucceeded)
            {
                await Navigation.Close(this);
                return;
            }

            // The lists are replaced before the countdown, while the result flags are cleared only
            // after it.
            MotionData = new List<MotionData>();
            GyroData = new List<MotionData>();
            QuatData = new List<QuaternionData>();

            await CountdownAsync();

            ShowInstructions = false;

            HasSucceeded = false;
            HasAccelFailed = false;
            HasPositionFailed = false;

            IsVerifying = true;
            StartMotionUpdates();
            // A fixed capture window of 3000 ms between subscribing and detaching.
            await Task.Delay(3000);
            StopMotionUpdates();
            IsVerifying = false;

            HasAccelFailed = !IsAccelVerificationSuccessful();
            // The position check runs only when the acceleration check passes; otherwise
            // HasPositionFailed keeps the false value set above.
            if(!HasAccelFailed) HasPositionFailed = !IsPositionVerificationSuccessful();
            HasSucceeded = !HasAccelFailed && !HasPositionFailed;

            if (HasSucceeded)
                NextButtonText = "Finish";
        }

        bool IsAccelVerificationSuccessful()
        {

            // The device passes this stage when the mean of -AccelerationZ lies strictly between
            // 0.95 and 1.05 and the balance score is exactly 100. For example, Z samples of -0.99,
            // -1.00 and -1.01 give a mean of 1.00, which is inside the bound.
            double zTotal = 0;
            foreach (MotionData data in MotionData)
                zTotal += -data.AccelerationZ;

            // With no samples the mean is NaN, which fails the range test below.
            double zAvgValue = zTotal / MotionData.Count;

            var balanceScore = MotionData.GetBalanceScore();

            bool hasPositionChanged = zAvgValue > 0.95 && zAvgValue < 1.05 && balanceScore == 100;

            if (!hasPositionChanged) return hasPositionChanged;

            // Next, any jump of more than 0.1 on one axis between consecutive samples fails the
            // check. The first sample is compared with itself, so it never fails. For example, Z
            // going from -1.00 to -0.85 differs by 0.15 and fails.
            MotionData previous = null;
            foreach (MotionData current in MotionData)
            {
                var curX = current.AccelerationX;
                var curY = current.AccelerationY;
                var curZ = current.AccelerationZ;
                var previousX = previous?.AccelerationX ?? curX;
                var previousY = previous?.AccelerationY ?? curY;
                var previousZ = previous?.AccelerationZ ?? curZ;
                var isChangedByX = Math.Abs(curX - previousX) > UpdateInterval;
                var isChangedByY = Math.Abs(curY - previousY) > UpdateInterval;
                var isChangedByZ = Math.Abs(curZ - previousZ) > UpdateInterval;

                if (isChangedByX || isChangedByY || isChangedByZ)
                    return false;

                previous = current;
            }

            return true;
        }

        bool IsPositionVerificationSuccessful()
        {
            // Applies the same consecutive-sample test to the Rotation values with a limit of 1,
            // so 0.4 followed by 1.6 fails. The quaternion stream must also have delivered at
            // least two samples.
            MotionData previous = null;
            foreach (MotionData current in MotionData)
            {
                var curX = current.RotationX;
                var curY = current.RotationY;
                var curZ = current.RotationZ;
                var previousX = previous?.RotationX ?? curX;
                var previousY = previous?.RotationY ?? curY;
                var previousZ = previous?.RotationZ ?? curZ;
                var isChangedByX = Math.Abs(curX - previousX) > 1;
                var isChangedByY = Math.Abs(curY - previousY) > 1;
                var isChangedByZ = Math.Abs(curZ - previousZ) > 1;

                if (isChangedByX || isChangedByY || isChangedByZ)
                    return false;

                previous = current;
            }

            if (QuatData.Count <= 1)
                return false;

            return true;
        }

        void OnAccelerometerDataChanged(object sender, MotionData data)
        {
            MotionData.Add(data);
            // For example, 15 samples give 0.5, and more than 30 samples push the value above 1.
            ProgressAmount = (float)(MotionData.Count / NumDataPoints);
        }

        void OnGyroDataChanged(object sender, MotionData data)
        {
            GyroData.Add(data);
        }

        void OnQuatDataChanged(object sender, QuaternionData data)
        {
            QuatData.Add(data);
        }

        void StartMotionUpdates()
        {
            // Detaching first keeps each handler subscribed only once when the test is run again.
            StopMotionUpdates();
            Motion.AccelDataChanged += OnAccelerometerDataChanged;
            Motion.GyroDataChanged += OnGyroDataChanged;
            Motion.QuaternionChanged += OnQuatDataChanged;
            Motion.StartAccelMotionUpdates(UpdateInterval);
            Motion.StartGyroMotionUpdates(UpdateInterval);
            Motion.StartQuaternionUpdates(UpdateInterval);
        }

        void StopMotionUpdates()
        {
            Motion.AccelDataChanged -= OnAccelerometerDataChanged;
            Motion.GyroDataChanged -= OnGyroDataChanged;
            Motion.QuaternionChanged -= OnQuatDataChanged;
            Motion.StopMotionUpdates();
        }

        /// <summary>
        /// Counts down one second per step; with seconds = 3 it shows "3", "2" and "1", and the
        /// next button stays hidden while IsCountingDown is true.
        /// </summary>
        async Task CountdownAsync(int seconds = 3)
        {
            IsCountingDown = true;
            for (int i = seconds; i > 0; i--)
            {
                CountdownDisplay = $"{i}";
                await Task.Delay(1000);
            }
            IsCountingDown = false;
        }
    }
}

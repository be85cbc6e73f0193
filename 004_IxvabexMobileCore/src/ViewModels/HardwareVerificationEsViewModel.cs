/*
 * Runs a three-second hardware check with Spanish labels. After a countdown it records
 * accelerometer, gyroscope and quaternion samples from the IMotionManager and then judges them.
 * StartTest drives the flow: it attaches handlers that fill three lists, waits, detaches them,
 * runs the accelerometer check and, only if that passes, the position check. The flags
 * HasAccelFailed, HasPositionFailed and HasSucceeded carry the outcome to the view. Once the check
 * has succeeded, RunVerificationCommand closes the view instead of running again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Ixvabex.Common.Libraries;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class HardwareVerificationEsViewModel : BaseViewModel
    {
        public string Title { get; } = "Verificación de Hardware";
        public string CancelButtonLabel = "Cancelar";

        const int TestDuration = 3;
        const double UpdateInterval = 0.1;
        /// <summary>
        /// Expected sample count for a full run, equal to TestDuration / UpdateInterval = 3 / 0.1;
        /// ProgressAmount divides by it.
        /// </summary>
        const double NumDataPoints = 30;

        bool _showInstructions = true;
        bool _hasSucceeded;
        bool _hasAccelFailed;
        bool _hasPositionFailed;
        string _nextButtonText = "Iniciar verificación";
        string _countdownDisplay;
        bool _isCountingDown;
        bool _isVerifying;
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
                RaisePropertyChanged("ShowNextButton");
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

        /// <summary>
        /// Computed from IsVerifying and IsCountingDown and raises no change event of its own, so
        /// those setters (and HasSucceeded's) raise "ShowNextButton" by hand.
        /// </summary>
        public bool ShowNextButton
        {
            get => !IsVerifying && !IsCountingDown;
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            private set => SetProperty(ref _nextButtonText, value);
        }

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
                RaisePropertyChanged("ShowNextButton");
            }
        }

        public bool IsVerifying
        {
            get => _isVerifying;
            private set
            {
                SetProperty(ref _isVerifying, value);
                RaisePropertyChanged("ShowNextButton");
            }
        }

        public float ProgressAmount
        {
            get => _progressAmount;
            private set => SetProperty(ref _progressAmount, value);
        }
        
        public IMvxAsyncCommand RunVerificationCommand { get; }
        public IMvxAsyncCommand CancelCommand { get; }

        public HardwareVerificationEsViewModel()
        {
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();
            RunVerificationCommand = new MvxAsyncCommand(StartTest);
            CancelCommand = new MvxAsyncCommand(() => Navigation.Close(this));
        }

        async Task StartTest()
        {
            // If the verification already succeeded, close
            if (HasSucceeded)
            {
                await Navigation.Close(this);
                return;
            }

            // Fresh lists for each run, so samples from an earlier failed attempt never mix into
            // the new check.
            MotionData = new List<MotionData>();
            GyroData = new List<MotionData>();
            QuatData = new List<QuaternionData>();

            // Show the countdown
            await CountdownAsync();

            // Show the data screen
            ShowInstructions = false;
            // The flags are reset only after the countdown, so the previous result stays visible
            // while the numbers count down.
            HasSucceeded = false;
            HasAccelFailed = false;
            HasPositionFailed = false;

            // Indicate we're running
            IsVerifying = true;

            // Start collecting data
            StartMotionUpdates();

            // The handlers fill the three lists while this waits three seconds.
            await Task.Delay(TestDuration * 1000);

            // Detach before judging: adding to a List while a foreach iterates it would throw
            // InvalidOperationException.
            StopMotionUpdates();

            // Done verifying...
            IsVerifying = false;

            // Check the collected data
            HasAccelFailed = !IsAccelVerificationSuccessful();

            if (!HasAccelFailed)
            {
                // Position is judged only when the accelerometer passed; otherwise
                // HasPositionFailed stays false from the reset above.
                HasPositionFailed = !IsPositionVerificationSuccessful();
            }

            // Show success/fail
            HasSucceeded = !HasAccelFailed && !HasPositionFailed;

            if (HasSucceeded)
            {
                // With HasSucceeded true, the next tap of RunVerificationCommand closes the view,
                // so the label switches to a finish wording.
                NextButtonText = "Terminar";
            }
        }

        bool IsAccelVerificationSuccessful()
        {
            var totalRate = 0.0;

            // Merge all accelerometer readings
            foreach (var result in MotionData)
            {
                // Z is negated so that readings of about -1 on Z give an average near 1. With no
                // samples, 0.0 / 0 is NaN, every comparison below is false, and the check fails.
                totalRate += -result.AccelerationZ;
            }

            // Find the average acceleration
            var averageRate = totalRate / MotionData.Count;

            // Also calculate the AP score
            var score = MotionData.GetBalanceScore();

            // Should be approximately 1
            if (!(averageRate > 0.95 && averageRate < 1.05))
            {
                return false;
            }

            // The balance score from the extension must be exactly 100 for the check to pass.
            if (score != 100)
            {
                return false;
            }

            MotionData prevData = null;

            // Make sure the data isn't significantly different from the last data point
            foreach (var item in MotionData)
            {
                var accelX = item.AccelerationX;
                var accelY = item.AccelerationY;
                var accelZ = item.AccelerationZ;

                // The first sample has no predecessor and is compared with itself, so it never
                // fails. A later step such as Z going from -1.00 to -1.15 differs by 0.15, which
                // is more than 0.1, and fails the check.
                var isAccelXFailed = Math.Abs(accelX - (prevData?.AccelerationX ?? accelX)) > UpdateInterval;
                var isAccelYFailed = Math.Abs(accelY - (prevData?.AccelerationY ?? accelY)) > UpdateInterval;
                var isAccelZFailed = Math.Abs(accelZ - (prevData?.AccelerationZ ?? accelZ)) > UpdateInterval;

                if (isAccelXFailed || isAccelYFailed || isAccelZFailed)
                {
                    return false;
                }

                prevData = item;
            }

            return true;
        }

        bool IsPositionVerificationSuccessful()
        {
            MotionData prevData = null;

            // Make sure the data isn't significantly different from the last data point
            foreach (var item in GyroData)
            {
                var posX = item.RotationX;
                var posY = item.RotationY;
                var posZ = item.RotationZ;

                // Consecutive gyroscope samples may differ by at most 1 on each axis; RotationY
                // moving from 0.2 to 1.4 (a difference of 1.2) fails.
                var isPosXFailed = Math.Abs(posX - (prevData?.RotationX ?? posX)) > 1;
                var isPosYFailed = Math.Abs(posY - (prevData?.RotationY ?? posY)) > 1;
                var isPosZFailed = Math.Abs(posZ - (prevData?.RotationZ ?? posZ)) > 1;

                if (isPosXFailed || isPosYFailed || isPosZFailed)
                {
                    return false;
                }

                prevData = item;
            }

            // This runs after the gyro loop, so steady rotation still fails when zero or one
            // quaternion sample arrived; an empty GyroData passes the loop itself.
            if (QuatData.Count <= 1)
            {
                return false;
            }

            return true;
        }

        void OnAccelerometerDataChanged(object sender, MotionData data)
        {
            MotionData.Add(data);
            // Progress is the sample count over 30; for example, 15 samples give 0.5.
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
            // Detaching first keeps a handler from being attached twice when updates restart,
            // which would add every sample twice.
            StopMotionUpdates();

            Motion.AccelDataChanged += OnAccelerometerDataChanged;
            Motion.GyroDataChanged += OnGyroDataChanged;
            Motion.QuaternionChanged += OnQuatDataChanged;

            // All three streams are requested at the 0.1 interval that NumDataPoints assumes.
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

        async Task CountdownAsync(int seconds = 3)
        {
            IsCountingDown = true;

            // With the default of 3 the display shows "3", "2", "1", one second each; a value of 0
            // or less shows nothing but still toggles IsCountingDown.
            for (int count = seconds; count > 0; count--)
            {
                CountdownDisplay = $"{count}";
                await Task.Delay(1000);
            }

            IsCountingDown = false;
        }
    }
}

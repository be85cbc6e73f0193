/*
 * Runs a balance trial by recording accelerometer and gyroscope samples from the motion manager
 * until a set number of accelerometer samples is reached. A gyroscope sample that looks like the
 * user turning the phone to look at it ends the trial early as invalid: the user is signalled and
 * alerted, detection is turned off for the retry, and the test is invalidated. A completed trial
 * scores the accelerometer samples and stores both sample lists as JSON in TrialData before
 * CompleteTest runs. In dev mode the trial finishes after half a second with no motion data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.Enums;
using System.Collections.Concurrent;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Enums;
using Newtonsoft.Json;
using System.Linq;
using Ixvabex.Mobile.Core.Extensions;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class BalanceTestViewModel : TestViewModel
    {
        public int NumberOfPoints { get; set; }
        private IMotionManager Motion { get; }
        private List<MotionData> AccelData { get; set; }
        private List<MotionData> GyroData { get; set; }

        private Boolean SkipLookedAtPhoneDetection { get; set; }
        private Boolean LookedAtPhone { get; set; }

        public BalanceTestViewModel(Tests testType, int regulationMeasureId) : base(testType, regulationMeasureId) {
            Motion = MvvmCross.Mvx.IoCProvider.Resolve<IMotionManager>();
            HasVueInstructions = true;
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }

        protected async override Task TestStarted() {
            AccelData = new List<MotionData>();
            GyroData = new List<MotionData>();

            ShowTestingHud();

            if (Constants.IsDevMode)
            {
                await Task.Delay(500);
                await TestFinished();
                return;
            }
            StartMotionUpdates();
        }

        private async Task TestFinished()
        {
            // Either sensor handler can reach this, so a finished test returns at once.
            if (IsTestComplete) return;

            HideLoading();
            StopMotionUpdates();

            if (LookedAtPhone)
            {
                ErrorOnTest = true;
                DeviceManager.Vibrate();
                FlashLight();
                DeviceManager.PlaySound(SoundType.TestFinished);
                await Dialogs.AlertAsync("Oops! Let's try that again. Please keep the device against your chest until the end of the trial is signaled.", null, null, null);
                // Detection stays off for the retry; nothing here sets it back to false.
                SkipLookedAtPhoneDetection = true;
                LookedAtPhone = false;
                InvalidatingTest();
                return;
            }

            TestState = TestStateEnum.TestComplete;    
            TrialData.Score = AccelData.GetBalanceScore();
            var data = new {
                AccelRecords = AccelData, GyroRecords = GyroData
            };
            TrialData.Data = JsonConvert.SerializeObject(data);

            await CompleteTest(false);
        }


        private async void AccelDataChanged(object sender, MotionData data)
        {
            if (IsTestComplete) return;
            if (IsShowingInstructions) { StopMotionUpdates(); return; }

            // Samples are kept until NumberOfPoints are stored; the next one ends the trial and is
            // not stored, so exactly NumberOfPoints reach the score. With NumberOfPoints at 0, the
            // first sample ends the trial with an empty list.
            if (AccelData.Count < NumberOfPoints)
            {
                AccelData.Add(data);
                return;
            }
            else if (AccelData.Count == NumberOfPoints)
            {
                StopMotionUpdates();
                await TestFinished();
            }
        }

        private async void GyroDataChanged(object sender, MotionData data)
        {
            if (IsTestComplete) return;
            if (IsShowingInstructions) { StopMotionUpdates(); return; }

            GyroData.Add(data);
            if (DidLookAtPhone(data))
            {
                LookedAtPhone = true;
                StopMotionUpdates();
                await TestFinished();
            }
        }

        private void StartMotionUpdates() {
            // Unsubscribing first keeps each handler attached once, since C# events accept the
            // same handler twice and would then fire it twice.
            StopMotionUpdates();
            Motion.AccelDataChanged += AccelDataChanged;
            Motion.GyroDataChanged += GyroDataChanged;
            Motion.StartAccelMotionUpdates(UpdateInterval);
            Motion.StartGyroMotionUpdates(UpdateInterval);
        }

        private void StopMotionUpdates() {
            Motion.AccelDataChanged -= AccelDataChanged;
            Motion.GyroDataChanged -= GyroDataChanged;
            Motion.StopMotionUpdates();
        }

        private Boolean DidLookAtPhone(MotionData gyroPoint)
        {
            if (SkipLookedAtPhoneDetection) return false;

            var rps = Math.Sqrt(Math.Pow(gyroPoint.RotationX, 2) + Math.Pow(gyroPoint.RotationY, 2) + Math.Pow(gyroPoint.RotationZ, 2)); // total magnitude of rotation in any direction
            var xRps = Math.Abs(gyroPoint.RotationX);
            var zProportion = (rps - Math.Abs(gyroPoint.RotationZ)) / rps;   // estimate how much of this motion was in the X-Y plane. (nose pointing towards ceiling and phone going down to head would be XZ)

            // Example: rotation (2, 0.5, 0.1) gives a magnitude of about 2.06 and a proportion of
            // about 0.95, so it counts; (2, 0, 0.5) gives 0.76 and does not. Zero rotation makes
            // the proportion NaN, which fails the comparison and returns false.
            if (rps > 1.5 && xRps > 1.5 && zProportion > .85)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

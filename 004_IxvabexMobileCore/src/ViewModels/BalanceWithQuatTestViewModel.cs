/*
 * Runs a ten-second balance trial that scores accelerometer data and also stores gyroscope and
 * quaternion samples, which it gets through the QuaternionTestViewModel base. TestStarting clears
 * the three lists and counts down. TestStarted begins sensor updates and starts a cancellable
 * timer. TestFinished either scores and serializes the trial or, when LookedAtPhone is set, alerts
 * the user and invalidates the trial. CheckForLookAtPhone writes LookedAtPhone and also sets the
 * base StopMotion flag so the base handlers end the trial early. In dev mode the sensors are
 * skipped and the trial finishes after 300 ms.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.ViewModels
{
	public class BalanceWithQuatTestViewModel : QuaternionTestViewModel
    {
        private const int TestTimeMs = 10000;

        /// <summary>
        /// Set after a look-at-phone failure so that CheckForLookAtPhone reports false on every
        /// later call, which lets the retried trial finish.
        /// </summary>
        private bool SkipLookedAtPhoneDetection { get; set; }
        private bool LookedAtPhone { get; set; }


        /// <summary>
        /// Resampling step in milliseconds and point count used by TestFinished; 100 points at 100
        /// ms span 10000 ms, the same as TestTimeMs.
        /// </summary>
        private double calcInterval = 100;
        private int calcNumberOfPoints = 100;



        #region Constructors

        public BalanceWithQuatTestViewModel(Tests testType, int regulationMeasureId) : 
			base(testType, regulationMeasureId)
		{
            IsDisplayedPortrait = true;
            HasVueInstructions = true;
		}

		#endregion

		#region Methods

		public override Task Initialize()
		{
			return base.Initialize();
		}

		protected override async Task TestStarting()
		{
			AccelData = new List<MotionData>();
			GyroData = new List<MotionData>();
			QuaternionData = new List<QuaternionData>();

            if (Constants.IsDevMode)
            {
                await CountdownAsync(1, checkForDownsampling: false);
            }
            else
            {
                await CountdownAsync(3, checkForDownsampling: false);
            }

			DeviceManager.Vibrate();
			FlashLight();
			DeviceManager.PlaySound(SoundType.TestPing);
		}

		protected override async Task TestStarted()
		{
			if (IsTestComplete ||
				IsShowingInstructions)
			{
				return;
			}

			TestState = TestStateEnum.TestStarted;

			ShowTestingHud();

            if (Constants.IsDevMode)
            {
                await Task.Delay(300);
                await TestFinished();
            }
            else
            {
                StartMotionUpdates();
                await StartTimer();
            }
        }

        private async Task StartTimer()
        {
            var isCancelled = false;

            try
            {
                // ResetTest in the base cancels this token, which throws TaskCanceledException
                // here; the catch swallows it so a reset trial never reaches TestFinished.
                await Task.Delay(TestTimeMs, TestCancelToken.Token);
            }
            catch (TaskCanceledException)
            {
                isCancelled = true;
            }

            if (!isCancelled)
            {
                await TestFinished();
            }
        }

        protected override async Task TestFinished()
		{
			if (IsTestComplete)
			{
				return;
			}

			HideLoading();

            StopMotionUpdates();

            if (LookedAtPhone)
            {
                ErrorOnTest = true;

                DeviceManager.Vibrate();
                FlashLight();
                DeviceManager.PlaySound(SoundType.TestFinished);

                await Dialogs.AlertAsync("Oops! Let's try that again. Please keep the device against your chest until the end of the trial is signaled.");

                // From here on, detection is off, so the user's next attempt cannot be flagged
                // again.
                SkipLookedAtPhoneDetection = true;
                LookedAtPhone = false;

                InvalidatingTest();
            }
            else
            {
                TestState = TestStateEnum.TestComplete;

                // When AccelData is empty, this raw-data score is the one kept; otherwise it is
                // replaced below.
                TrialData.Score = CalculationExtensions.GetBalanceScore(AccelData);

                if (AccelData.Any())
                {
                    // Resamples at 100 ms steps between the first and last sensor timestamps and
                    // keeps at most the first 100 points before scoring.
                    var cleanedAccelData = AccelData.GetEvenlySpacedData(calcInterval, AccelData.First().SensorTimestampMs, AccelData.Last().SensorTimestampMs).Take(calcNumberOfPoints).ToList();
                    TrialData.Score = CalculationExtensions.GetBalanceScore(cleanedAccelData);
                }

                var data = new
                {
                    Accel = AccelData,
                    Gyro = GyroData,
                    Quat = QuaternionData
                };

                TrialData.Data = JsonConvert.SerializeObject(data);

                await CompleteTest();
            }

		}

        private void CheckForLookAtPhone(MotionData gyroPoint)
        {
            if (SkipLookedAtPhoneDetection)
            {
                LookedAtPhone = false;
                return;
            }

            var magGyro = Math.Sqrt(Math.Pow(gyroPoint.RotationX, 2) + Math.Pow(gyroPoint.RotationY, 2) + Math.Pow(gyroPoint.RotationZ, 2));
            var flip = Math.Abs(gyroPoint.RotationX);
            // This is the share of the rotation magnitude that does not come from Z. For X=2,
            // Y=0.5, Z=0.1 the magnitude is about 2.064 and the share about 0.95, so all three
            // tests below pass and the trial is flagged. A zero magnitude gives NaN here, but it
            // already fails the first test.
            var percentRotateZInRange = (magGyro - Math.Abs(gyroPoint.RotationZ)) / magGyro;

            if (magGyro > 1.50 && flip > 1.50 && percentRotateZInRange > 0.85)
            {
                LookedAtPhone = true;
                // The base gyro or accel handler then stops updates and calls TestFinished on its
                // next sample.
                StopMotion = true;
            }
            else
            {
                LookedAtPhone = false;
            }
        }
        #endregion
    }
}

/*
 * Runs a timed head-rotation trial. After it starts, it records gyroscope, accelerometer and
 * quaternion samples from the motion manager while a metronome beeps 40 times, 500 ms apart.
 * TestStarted creates the three sample lists, subscribes the sensor handlers and starts the
 * metronome, and each handler appends to its list until TimesUp is set. The metronome's last step,
 * or a handler that sees TimesUp, calls TestFinished. TestFinished turns the accelerometer samples
 * into a balance score and serializes the lists and the beep times into TrialData.Data. In dev
 * mode no sensors run and the trial finishes after 500 ms.
 */
using MvvmCross;
using MvvmCross.Navigation;
using System;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Common.Libraries.Enums;
using Xamarin.Essentials;
using Ixvabex.Common.Libraries.TestData;
using System.Collections.Generic;
using Ixvabex.Mobile.Core.Managers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Common.Libraries.Extensions;
using System.Linq;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class CobaltHeadRotationTestViewModel : TestViewModel
    {
        private IMotionManager Motion { get; }
        private List<MotionData> GyroData { get; set; }
        private List<MotionData> AccelData { get; set; }
        private List<QuaternionData> QuaternionData { get; set; }
        private int NumberOfBeeps { get; set; } = 0;
        /// <summary>
        /// Set after the last beep; from then on the sensor handlers stop collecting samples and
        /// end the test.
        /// </summary>
        private bool TimesUp { get; set; } = false;
        /// <summary>
        /// Resampling step for GetEvenlySpacedData. With 200 points the scored window spans 100 ×
        /// 200 = 20,000 timestamp units, which matches the 40 × 500 ms metronome if those units are
        /// milliseconds.
        /// </summary>
        private double calcInterval = 100;
        private int calcNumberOfPoints = 200;
        private List<DateTime> BeepTimeStamps { get; set; } = new List<DateTime>();

        public CobaltHeadRotationTestViewModel(Tests testType, int regulationMeasureId) : base(testType, regulationMeasureId)
        {
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();

            HasVueInstructions = true;

            UpdateInterval = 0.010; // android doesnt support 1 ms refresh time
        }

        /// <summary>
        /// Plays one beep and then awaits itself after 500 ms, so 40 beeps take about 20 s. The
        /// sound is started on the thread pool without being awaited, so the 500 ms wait begins at
        /// once. The 41st call ends the test.
        /// </summary>
        private async Task StartMetronome()
        {
            if (NumberOfBeeps < 40)
            {
                NumberOfBeeps++;
                BeepTimeStamps.Add(DateTime.UtcNow);
                Task.Run(PlaySound);
                await Task.Delay(500);
                await StartMetronome();
            }
            else
            {
                TimesUp = true;
                StopMotionUpdates();
                await TestFinished();
            }
        }

        private async Task PlaySound()
        {
            DeviceManager.PlaySound(SoundType.Tink);
        }

        protected override async Task TestStarted()
        {
            AccelData = new List<MotionData>();
            GyroData = new List<MotionData>();
            QuaternionData = new List<QuaternionData>();

            ShowTestingHud();

            if (Constants.IsDevMode)
            {
                await Task.Delay(500);
                await TestFinished();
            }
            else
            {
                StartMotionUpdates();
                await StartMetronome();
            }
        }

        /// <summary>
        /// Returns early when the test is already complete, because both the metronome and the
        /// accel and gyro handlers can call it.
        /// </summary>
        private async Task TestFinished()
        {
            if (IsTestComplete) return;

            StopMotionUpdates();
            HideLoading();
            TestState = TestStateEnum.TestComplete;

            if (AccelData.Any())
            {
                // Resamples at calcInterval steps between the first and last sensor timestamps,
                // then scores only the first calcNumberOfPoints. With no accelerometer samples the
                // Score is left unset.
                var evenlySpacedData = AccelData.GetEvenlySpacedData(calcInterval, AccelData.First().SensorTimestampMs, AccelData.Last().SensorTimestampMs, true);
                var pointsToAssess = evenlySpacedData.Take(calcNumberOfPoints).ToList();
                TrialData.Score = pointsToAssess.GetBalanceScore();
            }

            var data = new CobaltArmsExtendedTestData()
            {
                MotionData = AccelData,
                GyroData = GyroData,
                QuaternionData = QuaternionData,
                BeepTimeStamps = BeepTimeStamps,
            };

            TrialData.Data = JsonConvert.SerializeObject(data);

            await CompleteTest();
        }

        /// <summary>
        /// Detaches if instructions are showing. After TimesUp the next sample ends the test;
        /// otherwise the sample is stored.
        /// </summary>
        private async void GyroDataChanged(object sender, MotionData data)
        {
            if (IsShowingInstructions)
            {
                StopMotionUpdates();
                return;
            }

            if (TimesUp)
            {
                StopMotionUpdates();
                await TestFinished();
            }
            else
            {
                GyroData.Add(data);
            }
        }

        private async void AccelDataChanged(object sender, MotionData data)
        {
            if (IsShowingInstructions)
            {
                StopMotionUpdates();
                return;
            }

            if (TimesUp)
            {
                StopMotionUpdates();
                await TestFinished();
            }
            else
            {
                AccelData.Add(data);
            }
        }

        /// <summary>
        /// Gated like the other handlers, but after TimesUp it only stops updates and does not call
        /// TestFinished.
        /// </summary>
        private void QuaternionChanged(object sender, QuaternionData data)
        {
            if (IsShowingInstructions)
            {
                StopMotionUpdates();
                return;
            }

            if (TimesUp)
            {
                StopMotionUpdates();
                return;
            }
            else
            {
                QuaternionData.Add(data);
            }
        }

        private void StartMotionUpdates()
        {
            // Detaches first, so starting twice does not subscribe each handler twice.
            StopMotionUpdates();

            Motion.GyroDataChanged += GyroDataChanged;
            Motion.AccelDataChanged += AccelDataChanged;
            Motion.QuaternionChanged += QuaternionChanged;

            Motion.StartGyroMotionUpdates(0.001);
            Motion.StartAccelMotionUpdates(0.001

);
            Motion.StartQuaternionUpdates(0.001);
        }

        private void StopMotionUpdates()
        {
            Motion.GyroDataChanged -= GyroDataChanged;
            Motion.AccelDataChanged -= AccelDataChanged;
            Motion.QuaternionChanged -= QuaternionChanged;

            Motion.StopMotionUpdates();
        }
    }
}

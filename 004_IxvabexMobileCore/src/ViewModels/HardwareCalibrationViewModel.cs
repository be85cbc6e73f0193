/*
 * Checks whether the orientation sensor reports high accuracy and, if it does not, runs a longer
 * calibration before moving on to the supplied next view model. When the view appears, a
 * one-second pre-calibration runs; if the sixth quaternion sample reports high accuracy, the
 * status becomes Calibrated and navigation continues on its own. Otherwise the status becomes
 * Uncalibrated, and StartCalibration waits up to ten seconds for any high-accuracy sample.
 * SensorCalibrationStatus is the state shared by the timed methods and the sample handler, and
 * each timed method overwrites it only if the handler has not already moved it on.
 */
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class HardwareCalibrationViewModel : BaseChainableViewModel
    {
        public enum CalibrationStatus { Uncalibrated = 1, PreCalibrating, Calibrating, Calibrated, CalibrationFailed }


        private List<QuaternionData> CalibrationData;
        private CalibrationStatus _sensorCalibrationStatus;

        private IMotionManager Motion { get; }

        public HardwareCalibrationViewModel(BaseChainableViewModel nextViewModel)
        {
            NextViewModel = nextViewModel;
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();
        }

        public CalibrationStatus SensorCalibrationStatus
        {
            get => _sensorCalibrationStatus;
            set
            {
                SetProperty(ref _sensorCalibrationStatus, value);
                // Raises the notification again even when SetProperty found no change.
                RaisePropertyChanged(nameof(SensorCalibrationStatus));
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Not awaited, so the pre-calibration runs in the background while the view is shown.
            StartPreCalibration();
        }

        public async Task OkayClicked()
        {
            await Navigation.Navigate(NextViewModel, new MvvmCross.ViewModels.MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeAppear" } }));
        }
        /// <summary>
        /// This will do a quick calibration check, to see if we're already calibrated
        /// </summary>
        public async Task StartPreCalibration()
        {
            SensorCalibrationStatus = CalibrationStatus.PreCalibrating;
            CalibrationData = new List<QuaternionData>();
            StartCalibrationMotionUpdates();

            await Task.Delay(1000); // Precalibration shouldn't take more than 1 second

            StopCalibrationMotionUpdates();
            // The status is downgraded only if the handler has not already resolved it, for
            // example to Calibrated on the sixth sample.
            if(SensorCalibrationStatus == CalibrationStatus.PreCalibrating) SensorCalibrationStatus = CalibrationStatus.Uncalibrated;
        }
        /// <summary>
        /// Calibration is needed.
        /// </summary>
        public async Task StartCalibration()
        {
            SensorCalibrationStatus = CalibrationStatus.Calibrating;
            CalibrationData = new List<QuaternionData>();
            StartCalibrationMotionUpdates();

            await Task.Delay(10000);

            StopCalibrationMotionUpdates();
            // After 10000 ms with no high-accuracy sample the status is still Calibrating, so it
            // becomes CalibrationFailed.
            if (SensorCalibrationStatus == CalibrationStatus.Calibrating) SensorCalibrationStatus = CalibrationStatus.CalibrationFailed;
        }


        private void OnCalibrationDataChanged(object sender, QuaternionData data)
        {
            CalibrationData.Add(data);
            // The count is checked after Add, so the decision falls on the first call with six
            // samples; earlier pre-calibration samples fall through to the 10000-sample check.
            if (SensorCalibrationStatus == CalibrationStatus.PreCalibrating && CalibrationData.Count > 5)
            {
                StopCalibrationMotionUpdates();
                // If we pre-calibrate to 3, we don't have to recalibrate
                if(data.Accuracy == SensorAccuracy.High)
                {
                    SensorCalibrationStatus = CalibrationStatus.Calibrated;
                    // Not awaited, so navigation starts from inside the event handler.
                    OkayClicked(); // Automatically goes to next page
                }
                else if (SensorCalibrationStatus == CalibrationStatus.PreCalibrating)
                {
                    SensorCalibrationStatus = CalibrationStatus.Uncalibrated;
                }
            }
            else if (SensorCalibrationStatus == CalibrationStatus.Calibrating && data.Accuracy == SensorAccuracy.High)
            {
                StopCalibrationMotionUpdates();
                SensorCalibrationStatus = CalibrationStatus.Calibrated;
            }
            else if (CalibrationData.Count > 10000) // it should calibrated long before now, time for failure (0.01 * 10000 =  100 seconds)
            {
                StopCalibrationMotionUpdates();
                SensorCalibrationStatus = CalibrationStatus.CalibrationFailed;
            }
        }

        private void StartCalibrationMotionUpdates()
        {
            // Detaching first prevents a double subscription when pre-calibration is followed by
            // calibration.
            StopCalibrationMotionUpdates();
            Motion.QuaternionChanged += OnCalibrationDataChanged;
            Motion.StartQuaternionUpdates(0.01);
        }

        private void StopCalibrationMotionUpdates()
        {
            Motion.QuaternionChanged -= OnCalibrationDataChanged;
            Motion.StopMotionUpdates();
        }
    }
}

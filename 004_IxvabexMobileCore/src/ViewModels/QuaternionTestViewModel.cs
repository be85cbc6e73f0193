/*
 * Serves as the abstract base for sensor-driven tests. It resolves an IMotionManager, routes its
 * gyroscope, accelerometer and quaternion events into three lists, and leaves TestFinished to
 * subclasses. Subclasses create the lists, call StartMotionUpdates to begin collecting, and set
 * StopMotion to end a trial early, after which the next gyro or accel event stops updates and
 * calls TestFinished. Any event that arrives while instructions are shown stops updates without
 * storing data. ResetTest cancels and replaces TestCancelToken so timers waiting on the old token
 * end.
 */
using MvvmCross;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public abstract class QuaternionTestViewModel : TestViewModel
    {
        #region Abstract Methods

        protected abstract Task TestFinished();

        #endregion

        #region Properties

        protected IMotionManager Motion { get; }

        protected List<MotionData> GyroData { get; set; }

        protected List<MotionData> AccelData { get; set; }

        protected List<QuaternionData> QuaternionData { get; set; }

        /// <summary>
        /// Optional per-sample hooks invoked after each sample is stored; when null, nothing extra
        /// runs.
        /// </summary>
        protected Action<MotionData> OnGyroDataAdded { get; set; }

        protected Action<MotionData> OnAccelDataAdded { get; set; }

        protected Action<QuaternionData> OnQuaternionDataAdded { get; set; }

        protected bool StopMotion { get; set; } = false;

        /// <summary>
        /// Replaced in ResetTest right after cancelling, so each trial waits on a token that has
        /// not been cancelled yet.
        /// </summary>
        protected CancellationTokenSource TestCancelToken { get; set; } = new CancellationTokenSource();

        #endregion

        #region Constructors

        public QuaternionTestViewModel(Tests testType,
                                       int regulationMeasureId)
            : base(testType, regulationMeasureId)
        {
            Motion = Mvx.IoCProvider.Resolve<IMotionManager>();
            HasVueInstructions = true;
            UpdateInterval = 0.01;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Being async void, the manager's event raise does not wait for TestFinished. Both this
        /// handler and AccelDataChanged can reach TestFinished once StopMotion is set, so an
        /// override has to cope with more than one call.
        /// </summary>
        async void GyroDataChanged(object sender, MotionData data)
        {
            // Ignore data while showing instructions
            if (IsShowingInstructions)
            {
                StopMotionUpdates();
                return;
            }

            if (StopMotion)
            {
                StopMotionUpdates();
                await TestFinished();
            }
            else
            {
                GyroData.Add(data);
                OnGyroDataAdded?.Invoke(data);
            }
        }

        async void AccelDataChanged(object sender, MotionData data)
        {
            // Ignore data while showing instructions
            if (IsShowingInstructions)
            {
                StopMotionUpdates();
                return;
            }

            if (StopMotion)
            {
                StopMotionUpdates();
                await TestFinished();
            }
            else
            {
                AccelData.Add(data);
                OnAccelDataAdded?.Invoke(data);
            }
        }

        void QuaternionChanged(object sender, QuaternionData data)
        {
            // Ignore data while showing instructions
            if (IsShowingInstructions)
            {
                StopMotionUpdates();
                return;
            }

            if (StopMotion)
            {
                // Unlike the gyro and accel handlers, this one stops updates without calling
                // TestFinished.
                StopMotionUpdates();
            }
            else
            {
                QuaternionData.Add(data);
                OnQuaternionDataAdded?.Invoke(data);
            }
        }

        #endregion

        #region Methods

        protected override void ResetTest()
        {
            // If the test is in play... pause it
            if (TestState != TestStateEnum.ShowInstructions)
            {
                TestState = TestStateEnum.ShowInstructions;
            }

            // Make sure to cancel any test timers that may be running
            TestCancelToken.Cancel();
            // A cancelled source cannot be un-cancelled, so the next trial's timer needs a new
            // one.
            TestCancelToken = new CancellationTokenSource();

            base.ResetTest();
        }

        protected void StartMotionUpdates()
        {
            // Stop first in case we're already listening
            StopMotionUpdates();

            // Handlers are attached after the stop call, so repeated starts never subscribe twice.
            Motion.GyroDataChanged += GyroDataChanged;
            Motion.AccelDataChanged += AccelDataChanged;
            Motion.QuaternionChanged += QuaternionChanged;

            // Each stream is requested at 0.001, independent of the UpdateInterval set in the
            // constructor.
            Motion.StartGyroMotionUpdates(0.001);
            Motion.StartAccelMotionUpdates(0.001);
            Motion.StartQuaternionUpdates(0.001);
        }

        protected void StopMotionUpdates()
        {
            Motion.GyroDataChanged -= GyroDataChanged;
            Motion.AccelDataChanged -= AccelDataChanged;
            Motion.QuaternionChanged -= QuaternionChanged;

            Motion.StopMotionUpdates();
        }

      #endregion
    }
}

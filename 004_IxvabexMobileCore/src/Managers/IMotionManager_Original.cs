/*
 * Declares the same four motion events and start and stop methods as IMotionManager, with the same
 * 0.01-second (100 per second) default intervals. It has no GetSystemClockElapsedMs, so its
 * implementers need not provide a clock.
 */
using System;
using Ixvabex.Common.Libraries.TestData;

namespace Ixvabex.Mobile.Core.Managers
{
    public interface IMotionManager_Original
    {
        event EventHandler<MotionData> AccelDataChanged;

        event EventHandler<MotionData> GyroDataChanged;

        event EventHandler<MotionData> LinearAccelChanged;

        event EventHandler<QuaternionData> QuaternionChanged;

        void StartAccelMotionUpdates(double accelUpdateIntervalInSeconds = 0.01);

        void StartGyroMotionUpdates(double gyroUpdateIntervalInSeconds = 0.01);

        void StartLinearMotionUpdates(double linearUpdateIntervalInSeconds = 0.01);

        void StartQuaternionUpdates(double yprUpdateIntervalInSeconds = 0.01);

        void StopMotionUpdates();
    }
}

/*
 * Streams motion sensor readings through four events, each started by its own method with an
 * interval in seconds. The 0.01 default means 100 updates per second. StopMotionUpdates takes no
 * sensor argument, and GetSystemClockElapsedMs reports elapsed time in milliseconds.
 */
using System;
using Ixvabex.Common.Libraries.TestData;

namespace Ixvabex.Mobile.Core.Managers
{
    public interface IMotionManager
    {
        event EventHandler<MotionData> AccelDataChanged;

        event EventHandler<MotionData> GyroDataChanged;

        event EventHandler<MotionData> LinearAccelChanged;

        event EventHandler<QuaternionData> QuaternionChanged;

        void StartAccelMotionUpdates(double accelUpdateIntervalInSeconds = 0.01);

        void StartGyroMotionUpdates(double gyroUpdateIntervalInSeconds = 0.01);

        void StartLinearMotionUpdates(double linearUpdateIntervalInSeconds = 0.01);

        void StartQuaternionUpdates(double yprUpdateIntervalInSeconds = 0.01);

        double GetSystemClockElapsedMs();

        void StopMotionUpdates();
    }
}

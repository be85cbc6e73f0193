using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.TestCalculation;
using Ixvabex.Common.Libraries.TestData;
using Xunit;

namespace Ixvabex.Tests.Common
{
    public class ReactionTimeCalculationTests
    {
        [Fact]
        public void RecordedGyroSpike_IsFoundAtItsMillisecond()
        {
            // One reading per ms for 1 s: the phone lies flat and still (1 g down, identity
            // quaternion) and starts turning at 10 rad/s from 600 ms on.
            var times = Enumerable.Range(0, 1000).ToList();
            var accel = times.Select(t => new MotionData { SensorTimestampMs = t, AccelerationX = 0, AccelerationY = 0, AccelerationZ = -1 }).ToList();
            var gyro = times.Select(t => new MotionData { SensorTimestampMs = t, RotationX = t >= 600 ? 10 : 0, RotationY = 0, RotationZ = 0 }).ToList();
            var quaternions = times.Select(t => new QuaternionData { SensorTimestampMs = t, QW = 1, QX = 0, QY = 0, QZ = 0 }).ToList();
            var calculation = new ReactionTimeCalculation_New(accel, gyro, quaternions, 0);

            calculation.RunAsIncrements();

            // The resampled stream has one point per ms from 1 ms on, so sample n is the reading
            // at n ms. The baseline before the turn is 0 with no spread: the first sample above
            // 0 + 5 is at 600 ms, the last one within 0 + 0.5 is at 599 ms.
            Assert.True(calculation.ShouldTerminateStream);
            Assert.Equal(600, calculation.GyroSubstantialMs);
            Assert.Equal(599, calculation.GyroSignificantMs);
            Assert.Equal(10, calculation.GyroMax);
            Assert.Equal(0, calculation.GyroWobble);
            // Still and level, the linear acceleration is 0 throughout, so accel finds nothing.
            Assert.Equal(0, calculation.AccelSubstantialMs);
        }
    }
}

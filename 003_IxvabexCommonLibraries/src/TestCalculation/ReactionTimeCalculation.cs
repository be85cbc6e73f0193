/*
 * Finds, for each trial of a reaction test, the moment movement began. It does this by spotting
 * the first motion sample that jumps, then walking back in time through the earlier samples.
 * AssessReactionTime deserializes the result's JSON and each trial's JSON, then runs three
 * separate scans per trial: per-axis acceleration, acceleration vector length and absolute
 * rotation. Each scan hands a sample, its predecessor and all earlier samples to a detector, and
 * the first non-null time ends that scan. The detectors step backwards while the signal keeps
 * changing by at least a backtrack threshold and samples lie after AppearedOn, then return the
 * last sample reached.
 */
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.TestData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    public class ReactionTimeCalculation
    {
        /// <summary>
        /// These are trigger levels. A movement counts only when the sample-to-sample acceleration
        /// change exceeds 0.1 (per axis, or as vector length in the _New variant) or when the
        /// absolute rotation exceeds 1.0.
        /// </summary>
        const double AccelThreshold = 0.1;
        const double GyroThreshold = 1.0;
        /// <summary>
        /// These are the smallest step-to-step changes that keep a backward walk going; a smaller
        /// step ends the walk.
        /// </summary>
        const double BacktrackAccelThreshold = 0.01;
        const double BacktrackGyroThreshold = 0.03;
        /// <summary>
        /// Only result.Data is read and nothing is written back to result, so the detected times
        /// leave this method only through the console line.
        /// </summary>
        public async Task AssessReactionTime(ProfileTestResult result)
        {
            var data = JsonConvert.DeserializeObject<ReactionTestData>(result.Data);
            foreach(var trial in data.Trials)
            {
                // Each trial carries its own JSON payload, which holds the accel and gyro sample
                // lists and AppearedOn.
                var trialData = JsonConvert.DeserializeObject<ReactionTrialDataData>(trial.Data);
                //retrieve the accel completed time using the existing one
                DateTime accelTime = DateTime.MinValue;
                MotionData accelPrevious = null;
                for (var i = 0; i < trialData.AccelData.Count; i++)
                {
                    var dataItem = trialData.AccelData[i];
                    // Index 0 only seeds accelPrevious, because every detector call needs a
                    // predecessor sample.
                    if (accelPrevious == null)
                    {
                        accelPrevious = dataItem;
                    }
                    else
                    {
                        // Take(i) holds samples 0..i-1, so its last element is accelPrevious; the
                        // detector's backward walk starts there, never at dataItem.
                        var pastTests = trialData.AccelData.Take(i).ToList();
                        var endTest = GetAccelCompletedOn(dataItem, accelPrevious, pastTests, (DateTimeOffset)trialData.AppearedOn);
                        if (endTest != null)
                        {
                            accelTime = endTest.Value;
                            // The first sample that yields a time ends the scan, and any later
                            // jumps in the same trial are ignored.
                            break;
                        }
                        else
                        {
                            accelPrevious = dataItem;
                        }

                    }
                }
                //retrieve using new method
                DateTime accelTime2 = DateTime.MinValue;
                MotionData accelPrevious2 = null;
                for (var i = 0; i < trialData.AccelData.Count; i++)
                {
                    var dataItem = trialData.AccelData[i];
                    if (accelPrevious2 == null)
                    {
                        accelPrevious2 = dataItem;
                    }
                    else
                    {
                        var pastTests = trialData.AccelData.Take(i).ToList();
                        // This is the same scan, but the jump and each backward step are judged by
                        // vector length rather than by one axis.
                        var endTest = GetAccelCompletedOn_New(dataItem, accelPrevious2, pastTests, (DateTimeOffset)trialData.AppearedOn);
                        if (endTest != null)
                        {
                            accelTime2 = endTest.Value;
                            break;
                        }
                        else
                        {
                            accelPrevious2 = dataItem;
                        }
                    }
                }

                DateTime gyroTime = DateTime.MinValue;
                MotionData gyroPrevious = null;
                for (var i = 0; i < trialData.GyroData.Count; i++)
                {
                    var d = trialData.GyroData[i];
                    if(gyroPrevious == null)
                    {
                        gyroPrevious = d;
                    }else
                    {
                        var pastTests = trialData.GyroData.Take(i).ToList();
                        // gyroPrevious only makes the scan start at index 1, since
                        // GetGyroCompletedOn judges d by its absolute rotation, not by its change
                        // from the previous sample.
                        var endTest = GetGyroCompletedOn(d, gyroPrevious, pastTests, (DateTimeOffset)trialData.AppearedOn);
                        if(endTest != null)
                        {
                            gyroTime = endTest.Value;
                            break;
                        }else
                        {
                            gyroPrevious = d;
                        }

                    }
                }
                // A scan that finds nothing leaves DateTime.MinValue. That prints as
                // 12:00:00.0000000, because MinValue is midnight and "hh" is the 12-hour clock
                // field.
                Console.WriteLine(accelTime.ToString("hh:mm:ss.fffffff") + " " + gyroTime.ToString("hh:mm:ss.fffffff") + " " + accelTime2.ToString("hh:mm:ss.fffffff"));

                accelPrevious = null;
                accelPrevious2 = null;
                gyroPrevious = null;
            }
        }
        /// <summary>
        /// Returns null unless some axis changed by more than AccelThreshold from previous to
        /// current, or when the backward walk runs out of samples. Otherwise it returns the time of
        /// the earliest sample still in a steady rise (or fall) on the chosen axis. With a null
        /// previous every delta is 0, so the result is null.
        /// </summary>
        public DateTime? GetAccelCompletedOn(MotionData current, MotionData previous, List<MotionData> motion, DateTimeOffset appearedOn)
        {
            var x = current.AccelerationX;
            var y = current.AccelerationY;
            var z = current.AccelerationZ;

            var deltaX = x - (previous?.AccelerationX ?? x);
            var deltaY = y - (previous?.AccelerationY ?? y);
            var deltaZ = z - (previous?.AccelerationZ ?? z);

            //calculate +/- threshold
            var accelX = Math.Abs(deltaX) > AccelThreshold;
            var accelY = Math.Abs(deltaY) > AccelThreshold;
            var accelZ = Math.Abs(deltaZ) > AccelThreshold;

            if (!accelX && !accelY && !accelZ)
            {
                return null;
            }

            bool incrementing = true;
            bool positive = true;
            double? lastValue = null;
            DateTime lastTime = DateTime.MinValue;

            double newest = 0.0;
            // When several axes cross the threshold, the later checks win, so Z takes priority
            // over Y, and Y over X. The delta of the winning axis sets the direction.
            if (accelX) 
            {
                positive = deltaX >= 0.0;
                newest = deltaX;
            }
            if (accelY) 
            {
                positive = deltaY >= 0.0;
                newest = deltaY;
            }
            if (accelZ) 
            {
                positive = deltaZ >= 0.0;
                newest = deltaZ;
            }


            // The walk runs over motion from newest to oldest. Take a positive walk on Z with
            // values 0.50, 0.45 and 0.445: 0.50 only seeds, 0.50 - 0.45 = 0.05 continues with
            // lastTime at the 0.45 sample, and 0.45 - 0.445 = 0.005 < 0.01 returns that time. A
            // one-element list only seeds and returns null.
            for(int i = motion.Count - 1; i >= 0; i--)
            {


                var x2 = motion[i];
                var date = x2.OccurredOn;

                double value = 0.0;
                double backtrackThreshold = BacktrackAccelThreshold;
                string axis = "none";
                if (accelX)
                {
                    value = x2.AccelerationX;
                    backtrackThreshold = BacktrackAccelThreshold;
                    axis = "x";
                }
                if (accelY)
                {
                    value = x2.AccelerationY;
                    backtrackThreshold = BacktrackAccelThreshold;
                    axis = "y";
                }
                if (accelZ)
                {
                    value = x2.AccelerationZ;
                    backtrackThreshold = BacktrackAccelThreshold;
                    axis = "z";
                }
                if (lastValue == null)
                {
                    lastValue = value;
                    lastTime = date;
                    continue;
                }
                if (positive)
                {
                    if (lastValue.Value - value < backtrackThreshold) return lastTime;
                    // The step check runs before the date check, so a sample at or before
                    // appearedOn ends the walk with the later sample's time, never its own; date
                    // converts implicitly to DateTimeOffset here.
                    if (date <= appearedOn) return lastTime;
                    lastValue = value;
                    lastTime = date;
                }
                else
                {
                    // This mirrors the positive case: each older sample must be at least 0.01
                    // above the later one for the fall to continue.
                    if (value - lastValue.Value < backtrackThreshold) return lastTime;
                    if (date <= appearedOn) return lastTime;
                    lastValue = value;
                    lastTime = date;
                }

            }
            return null;
        }

        /// <summary>
        /// The trigger is the current sample's absolute rotation on any axis above GyroThreshold,
        /// and previous is not read. When several axes trigger, Y beats Z and Z beats X, following
        /// the order of the checks below.
        /// </summary>
        private DateTime? GetGyroCompletedOn(MotionData current, MotionData previous, List<MotionData> motion, DateTimeOffset appearedOn)
        {
            var x = current.RotationX;
            var y = current.RotationY;
            var z = current.RotationZ;

            //calculate +/- threshold
            var accelX = Math.Abs(x) > GyroThreshold;
            var accelY = Math.Abs(y) > GyroThreshold;
            var accelZ = Math.Abs(z) > GyroThreshold;

            if (!accelX && !accelY && !accelZ)
            {
                return null;
            }

            bool incrementing = true;
            bool positive = true;
            double? lastValue = null;
            DateTime lastTime = DateTime.MinValue;

            double newest = 0.0;
            if (accelX)
            {
                positive = x >= 0.0;
                newest = x;
            }
            if (accelZ)
            {
                positive = z >= 0.0;
                newest = z;
            }
            if (accelY)
            {
                positive = y >= 0.0;
                newest = y;
            }


            for (int i = motion.Count - 1; i >= 0; i--)
            {


                var x2 = motion[i];
                var date = x2.OccurredOn;

                double value = 0.0;
                // At least one axis flag is true here, so BacktrackGyroThreshold always replaces
                // this default.
                double backtrackThreshold = BacktrackAccelThreshold;
                string axis = "none";
                if (accelX)
                {
                    value = x2.RotationX;
                    backtrackThreshold = BacktrackGyroThreshold;
                    axis = "rotx";
                }
                if (accelZ)
                {
                    value = x2.RotationZ;
                    backtrackThreshold = BacktrackGyroThreshold;
                    axis = "rotz";
                }
                if (accelY)
                {
                    value = x2.RotationY;
                    backtrackThreshold = BacktrackGyroThreshold;
                    axis = "roty";
                }
                if (lastValue == null)
                {
                    lastValue = value;
                    lastTime = date;
                    continue;
                }
                // Take a positive Y walk with values 2.0, 1.9 and 1.89: 2.0 seeds, 2.0 - 1.9 = 0.1
                // continues, and 1.9 - 1.89 = 0.01 < 0.03 returns the time of the 1.9 sample. A
                // negative diff is already below the threshold, so any reversal also stops the
                // walk.
                if (positive)
                {
                    var diff = lastValue.Value - value;
                    if (diff < 0.0 || diff < backtrackThreshold) return lastTime;
                    if (date <= appearedOn) return lastTime;
                    lastValue = value;
                    lastTime = date;
                }
                else
                {
                    var diff = value - lastValue.Value;
                    if (diff < 0.0 || diff < backtrackThreshold) return lastTime;
                    if (date <= appearedOn) return lastTime;
                    lastValue = value;
                    lastTime = date;
                }

            }
            return null;
        }
        /// <summary>
        /// Triggers on the Euclidean length of the change from previous to current, so direction is
        /// ignored, and the walk continues while consecutive samples differ by at least 0.01 in
        /// vector length. For example, a delta of (0.3, 0.4, 0) gives 0.5 and triggers, while
        /// (0.06, 0.08, 0) gives exactly 0.1, which is not above the threshold, so the result is
        /// null.
        /// </summary>
        public DateTime? GetAccelCompletedOn_New(MotionData current, MotionData previous, List<MotionData> motion, DateTimeOffset appearedOn)
        {
            var x = current.AccelerationX;
            var y = current.AccelerationY;
            var z = current.AccelerationZ;

            var deltaX = x - (previous?.AccelerationX ?? x);
            var deltaY = y - (previous?.AccelerationY ?? y);
            var deltaZ = z - (previous?.AccelerationZ ?? z);

            var newest = Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);
            //calculate +/- threshold
            var accelDelta = newest > AccelThreshold;
            if (!accelDelta)
            {
                return null;
            }

            bool incrementing = true;
            bool positive = true;
            double? lastValue = null;
            DateTime lastTime = DateTime.MinValue;

            double newest2 = 0.0;

            MotionData lastData = null;
            //start from newest back in time until appeared
            for (int i = motion.Count - 1; i >= 0; i--)
            {
                var motionDateTime = motion[i];
                var date = motionDateTime.OccurredOn;

                // lastData starts at the newest earlier sample, and each older sample is
                // measured against the sample one step later.
                if(lastData == null)
                {
                    lastData = motionDateTime;
                    lastTime = date;
                    continue;
                }
                double value = 0.0;
                double backtrackThreshold = BacktrackAccelThreshold;
                string axis = "none";
                var diffX = motionDateTime.AccelerationX - lastData.AccelerationX;
                var diffY = motionDateTime.AccelerationY - lastData.AccelerationY;
                var diffZ = motionDateTime.AccelerationZ - lastData.AccelerationZ;
                var currentMagnitude = Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);
                // If the first comparison already stops the walk, lastTime is the time of the
                // newest earlier sample.
                if(currentMagnitude < backtrackThreshold || date <= appearedOn)
                {
                    return lastTime;
                }
                lastTime = date;
                lastData = motionDateTime;


            }
            // This is reached when every step changed enough and every sample lies after
            // appearedOn; the caller then tries the next sample.
            return null;
        }
    }
}

/*
 * Turns raw test measurements into scores clamped to 0–100: motion samples for balance, arrays of
 * per-trial scores for reaction and cued Stroop, and summary figures for the ocular tests. Each
 * method is a stateless extension that works on its own. The last three map a NaN result to 0
 * before clamping.
 */
using Ixvabex.Common.Libraries;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvabex.Mobile.Core.Extensions
{
    public static class CalculationExtensions
    {
        /// <summary>
        /// Scores steadiness from sample-to-sample changes in acceleration on each axis, so larger
        /// and more uneven jumps lower the score.
        /// </summary>
        public static double GetBalanceScore(this IReadOnlyCollection<MotionData> data)
        {
            // The lowest possible score is returned when there is nothing to measure.
            if (data == null || data.Count == 0)
                return 0;

            MotionData prev = null;

            var curNoEffectDiffX = new List<double>();
            var curNoEffectDiffY = new List<double>();
            var curNoEffectDiffZ = new List<double>();

            // Each sample is compared with the one before it, so n samples give n-1 differences
            // per axis.
            foreach (var accel in data)
            {
                if (prev == null)
                {
                    prev = accel;
                }
                else
                {
                    var diffX = Math.Abs(accel.AccelerationX - prev.AccelerationX);
                    var diffY = Math.Abs(accel.AccelerationY - prev.AccelerationY);
                    var diffZ = Math.Abs(accel.AccelerationZ - prev.AccelerationZ);

                    const double CUR_NO_EFFECT = 0.02D;

                    // Changes up to 0.02 are ignored as noise and larger ones count only above
                    // that, so a jump of 0.05 adds 0.03 and a jump of 0.01 adds 0.
                    var diffX2 = Math.Max(diffX - CUR_NO_EFFECT, 0.0D);
                    var diffY2 = Math.Max(diffY - CUR_NO_EFFECT, 0.0D);
                    var diffZ2 = Math.Max(diffZ - CUR_NO_EFFECT, 0.0D);

                    curNoEffectDiffX.Add(diffX2);
                    curNoEffectDiffY.Add(diffY2);
                    curNoEffectDiffZ.Add(diffZ2);

                    prev = accel;
                }
            }

            var stdDevX = curNoEffectDiffX.StdDev();
            var stdDevY = curNoEffectDiffY.StdDev();
            var stdDevZ = curNoEffectDiffZ.StdDev();

            var sumCurNoEffectDiffX = curNoEffectDiffX.Sum();
            var sumCurNoEffectDiffY = curNoEffectDiffY.Sum();
            var sumCurNoEffectDiffZ = curNoEffectDiffZ.Sum();

            var sumCurNoEffectDiffXYZ = sumCurNoEffectDiffX + sumCurNoEffectDiffY + sumCurNoEffectDiffZ;

            // The summed excess is scaled by 5 and made heavier by the spread on each axis: a
            // total of 2 with standard deviations adding to 0.5 gives 100 - 10 * 1.5 = 85.
            var score = 100.0 - (sumCurNoEffectDiffXYZ * 5) * (1 + stdDevX + stdDevY + stdDevZ);
            score = Math.Min(100.0, Math.Max(0.0, score));

            return score;
        }

        /// <summary>
        /// With k as the average and sd as the spread, 100 / (k / .125 - k) equals 100 / (7k), so
        /// the score is 10 * sqrt((1.125 - k(1 - sd)) * 100 / (7k)).
        /// </summary>
        public static double GetReactionScore(this double[] finalScores)
        {
            if (finalScores.Length == 0)
                return 0;

            var k = finalScores.Average();
            var sd = finalScores.StdDev();

            // For k = 0.5 and sd = 0 this is 10 * sqrt(0.625 * 28.57) ≈ 42.3. An average of 0
            // divides by zero and gives infinity, which the clamp below turns into 100.
            var result = 10 * Math.Sqrt((1.125 - k * (1 - sd)) * (100 / (k / .125 - k)));
            // A negative term under the square root yields NaN, which becomes a score of 0.
            if (double.IsNaN(result))
                result = 0;

            // keep the score between 0 and 100
            result = Math.Max(0.0, Math.Min(100.0, result));
            return result;
        }

        public static double GetCuedStroopScore(this double[] finalScores, int errorCount)
        {
            var average = finalScores.AverageOrZero();
            var sum = finalScores.Sum();
            var stdDev = finalScores.StdDev();

            var rawScore = 101.3365;
            // When sum is not zero, this reduces to 101.3365 - 2.14 * (2/15) * errorCount^2.76 -
            // 2.14 * sum^2.1 / 240. For example, errorCount 1 and sum 10 give about 101.34 - 0.29
            // - 1.12 ≈ 99.93. A sum of 0 makes the first term 0/0, which is NaN, so the score
            // becomes 0.
            rawScore = rawScore - ((sum * 24) / (sum / Math.Pow(errorCount, 2.1)) / 180 * 100 * ((Math.Pow(errorCount, 0.66)) / -100) - Math.Pow(sum, 2.1) / 240) * -2.14;

            if (double.IsNaN(rawScore) || rawScore < 0.0)
                rawScore = 0;

            if (rawScore > 100.0)
                rawScore = 100.0;

            return rawScore;
        }

        /// <summary>
        /// Only NumberCounting and GroupInteraction produce a score; any other test type returns 0.
        /// </summary>
        public static double GetOcularScore(this Tests testType, float score, float mean, float stdDev)
        {
            var result = 0.0;
            if (testType == Tests.NumberCounting)
            {
                var newMean = mean / 1000.0;
                var newStd = stdDev / 1000.0;
                // Mean and stdDev are divided by 1000 before use. A mean of 200 with stdDev 0
                // gives 10 * sqrt(0.525 * 100 / 1.4) ≈ 61.2. A mean of 500 makes the first factor
                // negative, so the result is NaN and the score is 0.
                result = 10 * Math.Sqrt((1.125 - newMean * ((1 - newStd) * 3)) * (100 / (newMean / .125 - newMean)));
            }
            else if (testType == Tests.GroupInteraction)
            {
                // A score of 0.75 becomes 75. Anything above 1 is capped at 100 below.
                result = score * 100f;
            }

            if (double.IsNaN(result))
                result = 0;

            // keep the score between 0 and 100
            result = Math.Max(0.0, Math.Min(100.0, result));

            return result;
        }
    }
}

/*
 * Turns a sequence of scores into a value clamped to 0..100 from their mean and StdDev, with NaN
 * mapped to 0; an empty sequence makes Average throw.
 */
using Ixvabex.Common.Libraries.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    public static class ReactionCalcExtensions
    {
        public static double GetReactionScore(this IEnumerable<double> finalScores)
        {
            var averageProb = finalScores.Average();
            var stdDev = finalScores.StdDev();
            // For example, mean 0.5 and StdDev 0 give 10 * sqrt(0.625 * 100 / 3.5), which is about
            // 42.3.
            var score = 10.0 * Math.Sqrt((1.125 - averageProb * (1.0 - stdDev)) * (100 / (averageProb / 0.125 - averageProb)));
            if (double.IsNaN(score))
            {
                score = 0.0;
            }
            score = Math.Max(0.0, Math.Min(100.0, score));
            return score;
        }
    }
}

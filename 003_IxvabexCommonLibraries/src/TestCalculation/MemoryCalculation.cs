/*
 * Two stateless formulas turn a working-memory count and a count of correctly recalled delayed
 * letters into a memory score.
 */
using System;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    public class MemoryCalculation
    {
        public static int CalculateOldMemoryScore(int workingMemoryCount, int correctDelayedRecallLetters)
        {
            int mscore;
            switch (workingMemoryCount) {
                case 0: mscore = 0; break;
                case 1: mscore = 25; break;
                case 2: mscore = 50; break;
                // From 3 upward the score is 55 plus 3 per item, capped at 100: 3 gives 64, and 15
                // gives 100.
                default: mscore = Math.Min(100, Math.Max(0, 55 + workingMemoryCount * 3)); break;
            }

            // Recalling 0, 1 or 2 letters subtracts 9, 6 or 3, so 0 items with 0 letters gives -9.
            // Any other letter count leaves the score unchanged.
            switch (correctDelayedRecallLetters) {
                case 0: mscore -= 9; break;
                case 1: mscore -= 6; break;
                case 2: mscore -= 3; break;
            }

            return mscore;
        }
        public static double CalculateNewMemoryScore(int workingMemoryCount, int correctDelayedRecallLetters)
        {
            double score = workingMemoryCount * 5.833;
            score = score + correctDelayedRecallLetters * 10;
            // The result is clamped to 0–100: 6 items and 2 letters give 34.998 + 20 = 54.998.
            score = (score > 100) ? 100 : (score < 0) ? 0 : score;
            return score;
        }
    }
}

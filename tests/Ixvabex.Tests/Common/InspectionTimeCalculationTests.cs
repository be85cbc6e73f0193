using System.Collections.Generic;
using Ixvabex.Common.Libraries.TestCalculation;
using Ixvabex.Common.Libraries.TestData;
using Xunit;

namespace Ixvabex.Tests.Common
{
    public class InspectionTimeCalculationTests
    {
        private readonly InspectionTimeCalculation _calculation = new InspectionTimeCalculation();
        private readonly List<InspectionTimeTrialData> _trials = new List<InspectionTimeTrialData>();

        // Adds answers at one frame count; each char is 'c' (correct) or 'x' (miss).
        private void Add(int frameCount, string answers)
        {
            foreach (var answer in answers)
            {
                _trials.Add(new InspectionTimeTrialData
                {
                    TrialNumber = _trials.Count + 1,
                    FrameCount = frameCount,
                    IsFailure = answer == 'x'
                });
            }
        }

        [Fact]
        public void NextFrame_StartsAtNine()
        {
            Assert.Equal(9, _calculation.GetNextTestFrameCount_New(_trials));
        }

        [Fact]
        public void NextFrame_FiveCorrectAtNine_StepsDownToFive()
        {
            Add(9, "ccccc");
            Assert.Equal(5, _calculation.GetNextTestFrameCount_New(_trials));
        }

        [Fact]
        public void NextFrame_MissAtNine_StepsUpToSeventeenAtOnce()
        {
            // The tier is not full yet, but a miss ends it early.
            Add(9, "ccx");
            Assert.Equal(17, _calculation.GetNextTestFrameCount_New(_trials));
        }

        [Fact]
        public void NextFrame_MissAtTwentyNine_Ends()
        {
            Add(29, "x");
            Assert.Null(_calculation.GetNextTestFrameCount_New(_trials));
        }

        [Fact]
        public void Score_FitsTheFiveTiersBelowTheCeiling()
        {
            Add(7, "cxxx");   // 25 %
            Add(8, "ccxx");   // 50 %
            Add(9, "ccccx");  // 80 %
            Add(10, "cccc");  // 100 %
            Add(11, "cccc");  // 100 %
            // Tiers 10 and 11 are full and all correct, so the ceiling is 11; tier 6 is empty,
            // so five tiers are fitted. With x = 1..5 for tiers 11..7 and y = percent correct:
            // mean x = 3, mean y = 71, Sxy = -200, Sxx = 10, slope = -20, intercept = 131.
            // The line meets 66 % at x = (66 - 131) / -20 = 3.25, so the score is
            // (11 - 3.25 + 1) * 17 = 148.75.
            Assert.Equal(148.75, _calculation.GetScore_New(_trials), 9);
        }

        [Fact]
        public void Score_SixFullTiersAllCorrect_UseTheFlatLineRule()
        {
            for (var frameCount = 6; frameCount <= 11; frameCount++) Add(frameCount, "cccc");
            // Six full tiers give the max ceiling 11. The line is flat, so geeZero is
            // (24 - 2 × 0 wrong) / 24 × 6 = 6 and the score is (11 - 6 + 1) × 17 = 102.
            Assert.Equal(102, _calculation.GetScore_New(_trials), 9);
        }

        [Fact]
        public void Score_MissAtTwentyNine_IsTheMaximum()
        {
            Add(29, "x");
            Assert.Equal(493, _calculation.GetScore_New(_trials));
        }

        [Fact]
        public void Score_WithoutCeiling_IsZero()
        {
            Add(9, "ccccc");
            Assert.Equal(0, _calculation.GetScore_New(_trials));
        }
    }
}

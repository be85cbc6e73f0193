using System;
using Ixvabex.Common.Libraries.TestCalculation;
using Ixvabex.Common.Libraries.TestData;
using Xunit;

namespace Ixvabex.Tests.Common
{
    public class CuedStroopCalculationTests
    {
        [Fact]
        public void Score_WithErrors()
        {
            // With e errors and a sum s of the scores the formula reduces to
            // 101.3365 - 2.14 * (e^2.76 * 2 / 15 + s^2.1 / 240); here e = 1 and s = 10.
            var expected = 101.3365 - 2.14 * (2.0 / 15 + Math.Pow(10, 2.1) / 240);
            var score = CuedStroopCalculation.GetCuedStroopScore(new double[] { 4, 6 }, 1);
            Assert.Equal(expected, (double)score, 6);
        }

        [Theory]
        // No errors leave 101.3365 - 2.14 * 10^2.1 / 240 = 100.21, capped at 100.
        [InlineData(new double[] { 4, 6 }, 0, 100)]
        // A sum of 100 gives 101.3365 - 2.14 * (2 / 15 + 100^2.1 / 240) < 0, raised to 0.
        [InlineData(new double[] { 50, 50 }, 1, 0)]
        // An empty set without errors is 0 / 0, which scores 0.
        [InlineData(new double[0], 0, 0)]
        public void Score_StaysWithinZeroToHundred(double[] scores, int errors, double expected)
        {
            Assert.Equal(expected, (double)CuedStroopCalculation.GetCuedStroopScore(scores, errors));
        }

        private static CuedStroopTrialData Trial(CuedStroopSimulusType type, double seconds, bool failed = false) =>
            new CuedStroopTrialData
            {
                Stimulus = new CuedStroopStimulus { StimulusType = type },
                ReactionTime = seconds,
                IsFailure = failed
            };

        [Fact]
        public void DisplayData_AveragesEachStimulusTypeInMilliseconds()
        {
            var data = new CuedStroopTestData
            {
                CuedStroopSetNumber = 2,
                Trials = new System.Collections.Generic.List<CuedStroopTrialData>
                {
                    Trial(CuedStroopSimulusType.WordCongruent, 0.4),
                    Trial(CuedStroopSimulusType.WordCongruent, 0.6),
                    Trial(CuedStroopSimulusType.ColorIncongruent, 0.8, failed: true),
                    Trial(CuedStroopSimulusType.ColorNeutralDrug, 1.0, failed: true)
                }
            };

            var display = CuedStroopCalculation.GetCuedStroopDisplayData(data);

            // The overall average leaves the drug cue out: (0.4 + 0.6 + 0.8) / 3 = 0.6 s.
            Assert.Equal(600, display.AverageReactionTime, 9);
            Assert.Equal(500, display.AverageWordCongruentTime, 9);
            Assert.Equal(800, display.AverageColorIncongruentTime, 9);
            Assert.Equal(0, display.AverageWordNeutralTime);
            Assert.Equal(1000, display.AverageDrugNeutral.Value, 9);
            // Errors count every failed trial, the drug cue included.
            Assert.Equal(2, display.Errors);
            Assert.Equal(1, display.ErrorsDrugNeutral);
            Assert.Null(display.ErrorsFatigueNeutral);
            Assert.Equal(2, display.CuedStroopSetNumber);
        }
    }
}

/*
 * Checks how NormativeDataHelper turns a raw score into a percentile from one measure line (mean
 * 70, deviation 7.5, range 10 to 100) and one norm line for women aged 30. Each test builds a
 * fresh helper through Helper, changing only the inverse flag, method and coefficients, then
 * compares GetPercentile with a worked value.
 */
using System.Collections.Generic;
using Ixvabex.Common.Libraries.Helpers;
using Xunit;

namespace Ixvabex.Tests.Common
{
    public class NormativeDataHelperTests
    {
        private const int Measure = 64;

        /// <summary>
        /// The coefficients go into Parameters as given; the method 1 cases read them highest power
        /// first, so 0, 0.25, 0.5 means 0.25z + 0.5.
        /// </summary>
        private static NormativeDataHelper Helper(bool isInverse, int method, params double[] parameters) =>
            new NormativeDataHelper(new NormativeStatsModel
            {
                MeasureLines = new List<MeasureNormStats>
                {
                    new MeasureNormStats { RegulationMeasureId = Measure, MeanScore = 70, StdDev = 7.5, MinScore = 10, MaxScore = 100, IsInverse = isInverse }
                },
                AgeGenderLines = new List<AgeGenderNormStats>
                {
                    new AgeGenderNormStats { RegulationMeasureId = Measure, Gender = "F", Age = 30, CalculationMethod = method, Parameters = new List<double>(parameters) }
                }
            });

        [Fact]
        public void Percentile_RunsTheZScoreThroughThePolynomial()
        {
            // z = (77.5 - 70) / 7.5 = 1; 0 * 1^2 + 0.25 * 1 + 0.5 = 0.75.
            Assert.Equal(75, Helper(false, 1, 0, 0.25, 0.5).GetPercentile(Measure, "F", 30, 77.5));
        }

        [Fact]
        public void Percentile_IsFlippedForInverseMeasures()
        {
            // The same curve gives 0.75 here, and the inverse flag turns it into 100 - 75 = 25.
            Assert.Equal(25, Helper(true, 1, 0, 0.25, 0.5).GetPercentile(Measure, "F", 30, 77.5));
        }

        [Fact]
        public void Percentile_MethodTwoUsesTheRawScore()
        {
            // 0.01 * 40 = 0.4.
            Assert.Equal(40, Helper(false, 2, 0.01, 0).GetPercentile(Measure, "F", 30, 40));
        }

        [Theory]
        // Above the measure's maximum the result is pinned to 99 (1 when inverse).
        [InlineData(false, 120, 99.0)]
        [InlineData(true, 120, 1.0)]
        // z = 3 gives 1.25, clamped to 1.
        [InlineData(false, 92.5, 100.0)]
        // z = -8 gives -1.5, a very poor result: clamped to the bottom, not the top.
        [InlineData(false, 10, 0.0)]
        public void Percentile_IsPinnedAndClamped(bool isInverse, double score, double expected)
        {
            // Two coefficients make a straight line in z, 0.25z + 0.5.
            Assert.Equal(expected, Helper(isInverse, 1, 0.25, 0.5).GetPercentile(Measure, "F", 30, score));
        }

        [Fact]
        public void Percentile_WithoutMatchingNorms_IsNull()
        {
            var helper = Helper(false, 1, 0.25, 0.5);
            // Norms exist only for F at age 30, so M finds no line.
            Assert.Null(helper.GetPercentile(Measure, "M", 30, 77.5));
            // A missing score gives null as well.
            Assert.Null(helper.GetPercentile(Measure, "F", 30, null));
        }
    }
}

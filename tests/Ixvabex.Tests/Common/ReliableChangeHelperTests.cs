/*
 * These tests look up entries in ReliableChangeHelper's red/yellow list by regulation measure. For
 * each measure they check the score type and the red and yellow change thresholds it carries.
 */
using System.Linq;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Helpers;
using Xunit;

namespace Ixvabex.Tests.Common
{
    public class ReliableChangeHelperTests
    {
        /// <summary>
        /// Single throws when a measure has no entry or more than one, so each measure tested here
        /// must appear in the list exactly once.
        /// </summary>
        private static RedYellowMeasureDifference For(RegulationMeasures measure) =>
            ReliableChangeHelper.GetRedYellowTestDifferencesList().Single(x => x.RegulationMeasureId == (int)measure);

        [Fact]
        public void TimedMeasures_TakeTheMillisecondConfidenceIntervals()
        {
            // Reaction time: .80 CI is ±46.67 ms (red), .70 CI is ±37.92 ms (yellow).
            var reaction = For(RegulationMeasures.MotionReaction);
            // Timed measures are score type 2, with thresholds in milliseconds.
            Assert.Equal(2, reaction.ScoreTypeId);
            Assert.Equal(46.67, reaction.RedChange);
            Assert.Equal(37.92, reaction.YellowChange);
        }

        [Theory]
        // Balance ids 1..58 and 87..93 are score type 1, number counting type 3, others type 4.
        [InlineData(RegulationMeasures.SingleLegECL, 1, 15, 10)]
        [InlineData(RegulationMeasures.TandemEyesClosedHeadTurn, 1, 15, 10)]
        [InlineData(RegulationMeasures.NumberCounting, 3, 7, 4)]
        [InlineData(RegulationMeasures.SitToStand, 4, 15, 10)]
        public void OtherMeasures_FallIntoTheirScoreType(RegulationMeasures measure, int scoreType, double red, double yellow)
        {
            // Each row of data checks one sample from its id range; both balance rows use the same
            // 15/10 thresholds as sit-to-stand.
            var entry = For(measure);
            Assert.Equal(scoreType, entry.ScoreTypeId);
            Assert.Equal(red, entry.RedChange);
            Assert.Equal(yellow, entry.YellowChange);
        }

    }
}

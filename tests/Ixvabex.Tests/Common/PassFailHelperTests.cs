/*
 * These tests check how PassFailHelper.GetPassFailStatus judges a single reaction result against
 * averages that WebProfileBuilder builds from earlier reaction tests. Each test first calls
 * Baseline to get a profile and its averages, and only then judges one result against them. The
 * cases cover the edges of the passing band, a baseline that is one test short, a result already
 * marked Skipped, and a memory result for which the baseline holds no tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Helpers;
using Ixvabex.Common.Libraries.WebViews;
using Xunit;

namespace Ixvabex.Tests.Common
{
    public class PassFailHelperTests
    {
        /// <summary>
        /// The measure id links each built result to the averages entry that the tests read back.
        /// </summary>
        private const int MotionReaction = (int)RegulationMeasures.MotionReaction;

        /// <summary>
        /// A null status leaves PassFailStatusId empty, so the result still has to be judged; the
        /// cast stores the enum as the short the entity holds.
        /// </summary>
        private static ProfileTestResult Reaction(string display, PassFailStatus? status = null) => new ProfileTestResult
        {
            TestId = (int)Ixvabex.Common.Libraries.Enums.Tests.SimpleReactionMotion,
            Display = display,
            RegulationMeasureId = MotionReaction,
            PassFailStatusId = (short?)status
        };

        // Builds the profile's averages from baseline reaction tests with the given times.
        private static (Profile, WebAveragesContainer) Baseline(params int[] times)
        {
            var profile = new Profile { Id = 1, Gender = "F", BirthDate = new DateTimeOffset(1990, 1, 1, 0, 0, 0, TimeSpan.Zero) };
            // Only BuildWebAverages is used here: the normative helper gets an empty stats model,
            // and the other two constructor arguments are null.
            var builder = new WebProfileBuilder(new NormativeDataHelper(new NormativeStatsModel()), null, null)
            {
                Profile = profile,
                Measures = new[] { new RegulationMeasure { RegulationMeasureId = MotionReaction, Name = "Reaction" } },
                ProfileTests = times.Select((time, i) => new ProfileTest
                {
                    Id = i + 1,
                    CompletedOn = DateTimeOffset.UtcNow.AddDays(-i - 1),
                    Results = new List<ProfileTestResult> { Reaction(time + " ms") }
                }).ToList()
            };
            return (profile, builder.BuildWebAverages());
        }

        [Theory]
        // Nine baseline times averaging 300 ms; the 90 % band is 22 %, i.e. 234..366 ms.
        [InlineData("300 ms", PassFailStatus.Passed)]
        [InlineData("366 ms", PassFailStatus.Passed)]
        [InlineData("367 ms", PassFailStatus.Failed_TooHigh)]
        [InlineData("233 ms", PassFailStatus.Failed_TooLow)]
        public void ReactionTime_IsJudgedAgainstTheBaselineAverage(string display, PassFailStatus expected)
        {
            var (profile, averages) = Baseline(260, 270, 280, 290, 300, 310, 320, 330, 340);
            // This checks the premise of the band: the nine times sum to 2700, and 2700 / 9 = 300.
            Assert.Equal(300, averages.AllAverages[MotionReaction].Score);
            Assert.Equal(expected, PassFailHelper.GetPassFailStatus(Reaction(display), profile, averages));
        }

        [Fact]
        public void FewerThanNineBaselineTests_IsInconsistent()
        {
            // These are eight times, one short of the nine that a consistent baseline needs.
            var (profile, averages) = Baseline(260, 270, 280, 290, 300, 310, 320, 330);
            Assert.Equal(PassFailStatus.InconsistentBaseline, PassFailHelper.GetPassFailStatus(Reaction("500 ms"), profile, averages));
        }

        [Fact]
        public void SkippedAndUntimedResults_AreNotJudged()
        {
            var (profile, averages) = Baseline(300, 300, 300, 300, 300, 300, 300, 300, 300);
            // A result already marked Skipped keeps that status, even at 900 ms, which is far
            // outside the band.
            Assert.Equal(PassFailStatus.Skipped, PassFailHelper.GetPassFailStatus(Reaction("900 ms", PassFailStatus.Skipped), profile, averages));
            var memory = new ProfileTestResult { TestId = (int)Ixvabex.Common.Libraries.Enums.Tests.Memory, Display = "80" };
            Assert.Equal(PassFailStatus.InconsistentBaseline, PassFailHelper.GetPassFailStatus(memory, profile, averages));
        }
    }
}

using Ixvabex.Common.Libraries.TestCalculation;
using Xunit;

namespace Ixvabex.Tests.Common
{
    public class MemoryCalculationTests
    {
        [Theory]
        // 3 items: 55 + 3 * 3 = 64; 1 recalled letter costs 6.
        [InlineData(3, 1, 58)]
        // Below 3 items the fixed table applies: 1 item is 25; no letters cost 9.
        [InlineData(1, 0, 16)]
        // 20 items would be 115, capped at 100; 3 letters cost nothing.
        [InlineData(20, 3, 100)]
        public void OldScore_FollowsTableAndPenalty(int workingMemory, int letters, int expected)
        {
            Assert.Equal(expected, MemoryCalculation.CalculateOldMemoryScore(workingMemory, letters));
        }

        [Fact]
        public void NewScore_WeighsItemsAndLetters()
        {
            // 6 * 5.833 = 34.998, plus 3 * 10.
            Assert.Equal(64.998, MemoryCalculation.CalculateNewMemoryScore(6, 3), 9);
        }

        [Fact]
        public void NewScore_IsCappedAt100()
        {
            // 12 * 5.833 + 50 = 119.996.
            Assert.Equal(100, MemoryCalculation.CalculateNewMemoryScore(12, 5));
        }
    }
}

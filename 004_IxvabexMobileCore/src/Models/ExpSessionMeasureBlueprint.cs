/*
 * Represents one run of a measure within a session as a list of test results, linked up to its
 * repeater and through it to the profile test blueprint. Completion and score are worked out from
 * the children on every read, so after ClearMeasureTestData the measure reads as incomplete at
 * once.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Ixvabex.Mobile.Core.Entities;
    using Ixvabex.Mobile.Core.Enums;
    using Ixvabex.Mobile.Core.Extensions;

    public class ExpSessionMeasureBlueprint : IMeasureBlueprint
    {
        public List<ExpSessionTestResultBlueprint> TestResults { get; } = new List<ExpSessionTestResultBlueprint>();

        public ExpSessionMeasureBlueprint(ExpSessionMeasureRepeater parent)
        {
            Parent = parent;
        }

        public IProfileTestBlueprint ProfileTestBlueprint => Parent.Parent;
        public ExpSessionMeasureRepeater Parent { get; }

        public short MeasureRepeatNumber { get; set; }
        public bool IsPracticeSequence { get; set; }
        public RegulationMeasure MeasureEntity { get; set; }
        /// <summary>
        /// All is true on an empty list, so a measure with no test results counts as complete.
        /// </summary>
        public bool IsComplete => TestResults.All(x => x.TestResultEntity != null || x.IsSymptomsComplete);
        /// <summary>
        /// Average over double? skips null scores and gives null if none has a value; scores 4,
        /// null and 6 give 5.
        /// </summary>
        public double? Score => IsComplete ? TestResults.Average(x => x.Score) : null;
        public IEnumerable<ITestResultBlueprint> GetTestResults()
        {
            return TestResults;
        }

        public TestDataModel GetTestData()
        {
            return Parent?.Parent?.TestData;
        }

        public void ClearMeasureTestData()
        {
            foreach (var testResult in TestResults)
            {
                testResult.ClearTestData();
            }
        }
    }
}

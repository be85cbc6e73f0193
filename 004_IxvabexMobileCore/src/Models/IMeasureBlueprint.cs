/*
 * One measure in a test plan, with its parent profile test, measure entity, repeat number and
 * practice flag. It also gives access to its results and test data and a way to clear them.
 */
using System.Collections.Generic;
using Ixvabex.Mobile.Core.Entities;

namespace Ixvabex.Mobile.Core.Models
{
    public interface IMeasureBlueprint
    {
        IProfileTestBlueprint ProfileTestBlueprint { get; }

        RegulationMeasure MeasureEntity { get; set; }

        short MeasureRepeatNumber { get; set; }

        bool IsPracticeSequence { get; set; }

        IEnumerable<ITestResultBlueprint> GetTestResults();

        TestDataModel GetTestData();

        void ClearMeasureTestData();
    }
}

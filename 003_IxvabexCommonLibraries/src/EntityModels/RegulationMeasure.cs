/*
 * Defines a measure as a named set of tests. Each test entry carries its order and optional point
 * count and interval; ProfileTestResult.RegulationMeasureId refers to the measure's id.
 */
using System.Collections.Generic;

namespace Ixvabex.Common.Libraries.EntityModels
{
    public class RegulationMeasure
    {
        public int RegulationMeasureId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public IList<RegulationMeasureTest> Tests { get; set; }
    }

    public class RegulationMeasureTest
    {
        public int RegulationMeasureTestId { get; set; }

        public int TestId { get; set; }

        /// <summary>
        /// Gives the test's sequence within the measure; the order of the list itself is not relied
        /// on here.
        /// </summary>
        public int TestOrder { get; set; }

        public int? NumPoints { get; set; }

        public double? Interval { get; set; }
    }
}

/*
 * Measure-level counterpart keyed by a required RegulationMeasureId, with optional session test
 * and trial counts and error and completion flags.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public class MeasureInstructionsJsonModel
    {
        public int RegulationMeasureId { get; set; }
        public int? SessionExpectedTests { get; set; }
        public int? SessionCompletedTests { get; set; }
        public int? SessionExpectedTrials { get; set; }
        public int? SessionCompletedTrials { get; set; }
        public bool ErrorOnTest { get; set; }
        public bool HasCompletedInstructions { get; set; }
    }
}

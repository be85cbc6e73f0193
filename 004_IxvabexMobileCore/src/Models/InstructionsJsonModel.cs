/*
 * Flat payload of a test id, optional session test and trial counts, an optional measure id, error
 * and movement flags, completion state and a fallback test name.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public class InstructionsJsonModel
    {
        public int TestId { get; set; }
        public int? SessionExpectedTests { get; set; }
        public int? SessionCompletedTests { get; set; }
        public int? SessionExpectedTrials { get; set; }
        public int? SessionCompletedTrials { get; set; }
        public int? RegulationMeasureId { get; set; }
        public bool ErrorOnTest { get; set; }
        public bool MovementOnRed { get; set; }
        public bool HasCompletedInstructions { get; set; }
        public string FallbackTestName { get; set; }
    }
}

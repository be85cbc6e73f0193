/*
 * Holds the outcome of a single test within a measure run: trial data, score, display text, the
 * saved result entity and symptoms-only state, with a back-reference to its measure.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System.Collections.Generic;
    using Ixvabex.Mobile.Core.Entities;

    public class ExpSessionTestResultBlueprint : ITestResultBlueprint
    {
        public ExpSessionTestResultBlueprint(ExpSessionMeasureBlueprint parent)
        {
            Parent = parent;
        }

        public List<TrialDataModel> TrialData { get; set; } = new List<TrialDataModel>();
        public IMeasureBlueprint MeasureBlueprint => Parent;
        public ExpSessionMeasureBlueprint Parent { get; }
        /// <summary>
        /// A missing test type and a TestId of zero both count as symptoms-only.
        /// </summary>
        public bool IsSymptomsOnly => TestType == null || TestType.TestId == 0; // 0 for back compat
        public RegulationMeasureTest TestType { get; set; }
        public double? Score { get; set; }
        public string DisplayData { get; set; }
        public ProfileTestResult TestResultEntity { get; set; }
        public bool IsSymptomsComplete { get; set; }
        public string SymptomsOnlyData { get; set; }
        public int? CuedStroopSetNumber { get; set; }
        public bool IncludePracticeDemo { get; set; }
        /// <summary>
        /// Resets the outcome fields only; TestType, the set number and the practice-demo flag
        /// survive, and TrialData gets a new list rather than being emptied in place.
        /// </summary>
        public void ClearTestData()
        {
            IsSymptomsComplete = false;
            SymptomsOnlyData = null;
            TrialData = new List<TrialDataModel>();
            TestResultEntity = null;
            DisplayData = null;
            Score = null;
        }
    }
}

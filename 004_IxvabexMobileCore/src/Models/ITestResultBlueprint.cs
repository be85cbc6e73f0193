/*
 * Result of one test inside a measure: the test type, per-trial data, a nullable score and display
 * text, and the stored result entity. It also holds symptom fields, a Cued Stroop set number, a
 * practice option, and ClearTestData to reset it.
 */
using System.Collections.Generic;
using Ixvabex.Mobile.Core.Entities;

namespace Ixvabex.Mobile.Core.Models
{
    public interface ITestResultBlueprint
    {
        IMeasureBlueprint MeasureBlueprint { get; }

        RegulationMeasureTest TestType { get; set; }

        List<TrialDataModel> TrialData { get; set; }

        double? Score { get; set; }

        string DisplayData { get; set; }

        ProfileTestResult TestResultEntity { get; set; }

        bool IsSymptomsComplete { get; set; }

        string SymptomsOnlyData { get; set; }

        int? CuedStroopSetNumber { get; set; }

        bool IncludePracticeDemo { get; set; }

        void ClearTestData();
    }
}

/*
 * Groups the repeated runs of one regulation measure and decides when enough of them are done.
 * Completed test and trial counts are computed live from the Measures list. IsSequenceComplete
 * compares the completed count with ExpectedTestsRequired, which depends on the parent's
 * assessment flag and on PracticeTestCount. For some measure ids it can also end the sequence
 * early after two scored runs, using normative statistics from the settings service.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using MvvmCross;
    using Ixvabex.Common.Libraries.Helpers;
    using Ixvabex.Mobile.Core.Entities;
    using Ixvabex.Mobile.Core.Enums;
    using Ixvabex.Mobile.Core.Extensions;
    using Ixvabex.Mobile.Core.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ExpSessionMeasureRepeater
    {
        public List<ExpSessionMeasureBlueprint> Measures { get; } = new List<ExpSessionMeasureBlueprint>();

        public ExpSessionMeasureRepeater(ExpSessionProfileTestBlueprint parent)
        {
            Parent = parent;
        }

        public ExpSessionProfileTestBlueprint Parent { get; }
        public int PracticeTestCount { get; set; }
        public bool IsAssessment => Parent.IsAssessment;
        public RegulationMeasure MeasureEntity { get; set; }

        /// <summary>
        /// Complete as soon as enough measures are complete; otherwise event sessions stay
        /// incomplete, and only the listed measure ids can finish early.
        /// </summary>
        public bool IsSequenceComplete()
        {
            var testResults = Measures.Where(x => x.IsComplete).ToList();
            var countMet = testResults.Count >= ExpectedTestsRequired;
            if (countMet) return true;
            if (Parent.IsEvent) return false;
            if (MeasureEntity.RegulationMeasureId == 1001 ||
                MeasureEntity.RegulationMeasureId == 1002 ||
                MeasureEntity.RegulationMeasureId == 1003 ||
                MeasureEntity.RegulationMeasureId == 1004 ||
                MeasureEntity.RegulationMeasureId == 64)
            {
                // Only completed, non-practice measures that have a score count here; any count
                // other than two or more than three leaves the sequence incomplete.
                var scores = testResults
                    .Where(x => x.Score.HasValue &&
                        !x.IsPracticeSequence)
                    .Select(x => x.Score.Value)
                    .ToList();
                try
                {
                    if (scores.Count > 3) // backdoor check in case the list has more than count trials
                    {
                        return true;
                    }
                    else if (scores.Count == 2)
                    {
                        // Resolved through the MvvmCross container at call time; a null result
                        // falls back to a new SettingsService.
                        var settings = Mvx.IoCProvider.Resolve<SettingsService>() ?? new SettingsService();
                        var normativeDataHelper = new NormativeDataHelper(settings?.CurrentSettings?.NormativeStats);
                        var thirdRound = normativeDataHelper.IsThirdTestRequired(scores, MeasureEntity.RegulationMeasureId, Parent.ProfileGender, Parent.ProfileAge);
                        // With exactly two scores the normative helper decides, and the sequence
                        // is complete only when no third run is needed; any exception counts as
                        // incomplete.
                        return !thirdRound;
                    }
                }
                catch (Exception ex) { return false; }
                return false;
            }
            else return false;
        }

        public int TestsCompleted => Measures.Count(x => x.IsComplete);

        /// <summary>
        /// Counts individual test results, not measures, that have trial data or finished symptoms.
        /// </summary>
        public int TrialsCompleted => Measures
            .SelectMany(x => x.TestResults)
            .Count(x => x.TrialData.Any() || x.IsSymptomsComplete);

        /// <summary>
        /// Example: an assessment of a non-survey measure with one practice test expects 3 + 1 = 4
        /// runs; otherwise the count is 1 + PracticeTestCount.
        /// </summary>
        public int ExpectedTestsRequired => (IsAssessment && !MeasureEntity.IsSurveyMeasure() && MeasureEntity.Id != 9999) &&
            MeasureEntity.Id != 79
            ? 3 + PracticeTestCount
            : 1 + PracticeTestCount;

        /// <summary>
        /// Example: 4 expected tests whose first measure has 3 test results gives 12 trials; with
        /// no measures the multiplier is 1.
        /// </summary>
        public int ExpectedTrialsRequired => ExpectedTestsRequired * (Measures.FirstOrDefault()?.TestResults?.Count ?? 1);

        public IEnumerable<IMeasureBlueprint> GetMeasures()
        {
            return Measures;
        }
    }
}

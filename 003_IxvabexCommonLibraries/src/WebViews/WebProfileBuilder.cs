/*
 * Gathers one profile's tests, demands, organization data and lookup tables, then passes itself to
 * the WebProfileDetail, WebAveragesContainer and WebProfileTest constructors, which read that
 * state back. ProfileTests must be set before any builder call that reads ProfileTestsToUse. It
 * also tags unassigned test results with regulation measure ids, first by test kind and then by
 * matching ordered runs of test ids. Finally, it scores screening answers against configured
 * correct responses, including a free-form temperature check that accepts Fahrenheit or Celsius.
 */
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ixvabex.Common.Libraries.WebViews
{
    public class WebProfileBuilder
    {
        public bool IsBaselineSession { get; set; }
        public Profile Profile { get; set; }
        public IEnumerable<ProfileTest> ProfileTests { private get; set; }
        /// <summary>
        /// Keeps tests that have visible results or at least one symptom, newest CompletedOn first.
        /// A new array is built on every read, and reading it while ProfileTests is null throws.
        /// </summary>
        public IEnumerable<ProfileTest> ProfileTestsToUse => ProfileTests.Where(x => x.GetVisibleResults().Any() || x.Symptoms != null && x.Symptoms.Any()).OrderByDescending(i => i.CompletedOn).ToArray();
        public NormativeDataHelper NormHelper { get; private set; }
        public ProfileTestDemand CovidDemand { get; set; }
        public ProfileTestDemand CognitiveDemand { get; set; }
        public ProfileTestDemand FallRiskDemand { get; set; }
        public IEnumerable<ProfileTestDemand> UpcomingDemands { get; set; }
        public List<CovidCorrectResponseItem> CovidCorrectResponses { get; private set; }
        public bool IsSingleProfileUser { get; set; }
        public IEnumerable<RegulationMeasure> Measures { get; set; }
        public IEnumerable<OrganizationProtocol> Protocols { get; set; }
        public Organization Organization { get; set; }
        public ProfileEvent CurrentEvent { get; set; }
        public List<ProfileEvent> ProfileEvents { get; set; }
        public IEnumerable<OrganizationSurvey> OrganizationSurveys { get; set; }

        /// <summary>
        /// Supplied by the constructor and only read through GetRedYellowMeasureDifference, which
        /// tolerates a null list.
        /// </summary>
        private List<RedYellowMeasureDifference> RedYellowMeasureDifferences;

        public WebProfileBuilder(NormativeDataHelper normHelper, List<CovidCorrectResponseItem> covidResponses, List<RedYellowMeasureDifference> redYellowMeasureDifferences)
        {
            NormHelper = normHelper;
            CovidCorrectResponses = covidResponses;
            RedYellowMeasureDifferences = redYellowMeasureDifferences;
        }


        public WebProfileDetail BuildWebProfileDetail()
        {
            return new WebProfileDetail(this);
        }

        public WebAveragesContainer BuildWebAverages()
        {
            return new WebAveragesContainer(this);
        }

        /// <summary>
        /// If no usable test has this id, the test is null and is passed to WebProfileTest as null.
        /// </summary>
        public WebProfileTest BuildWebProfileTest(int profileTestId, WebAveragesContainer averages = null)
        {
            ProfileTest test = ProfileTestsToUse.FirstOrDefault(x => x.Id == profileTestId);
            return new WebProfileTest(test, averages, this);
        }

        public RedYellowMeasureDifference GetRedYellowMeasureDifference(int regulationMeasureId)
        {
            // Returns null when the list is null or has no entry for the id; with duplicate ids
            // the first entry wins.
            return RedYellowMeasureDifferences?.FirstOrDefault(x => x.RegulationMeasureId == regulationMeasureId);
        }


        /// <summary>
        /// Slides a window as long as the target over the results in order. When the window's
        /// TestIds equal the target, all its results are collected and the window restarts empty,
        /// so matches never overlap; otherwise the oldest result is dropped. For target [5,6] and
        /// TestIds 5,5,6,5,6: [5,5] fails and drops a 5, then [5,6] matches, then [5,6] matches
        /// again, so four results are returned. With an empty target the window is never the right
        /// size, so nothing matches.
        /// </summary>
        private List<ProfileTestResult> ContainsTestSubsequence(IEnumerable<ProfileTestResult> results, IEnumerable<int> target)
        {
            int[] targetArray = target.ToArray();
            LinkedList<ProfileTestResult> sequenceTracker = new LinkedList<ProfileTestResult>();
            List<ProfileTestResult> containingSubsequence = new List<ProfileTestResult>();

            foreach (ProfileTestResult result in results)
            {
                sequenceTracker.AddLast(result);

                if (sequenceTracker.Count == targetArray.Length)
                {
                    if (sequenceTracker.Select(x => x.TestId).SequenceEqual(targetArray))
                    {
                        containingSubsequence.AddRange(sequenceTracker);
                        sequenceTracker = new LinkedList<ProfileTestResult>();
                    }
                    else
                    {
                        // Early values continually removed until comparison is possible 
                        sequenceTracker.RemoveFirst();
                    }
                }
            }

            return containingSubsequence;
        }


        internal void AssignRegulationMeasureIds(IEnumerable<ProfileTestResult> results, IEnumerable<RegulationMeasure> measures)
        {
            // Results that already carry a measure id keep it and are never reconsidered.
            List<ProfileTestResult> unassignedResults = results.Where(x => !x.RegulationMeasureId.HasValue).ToList();
            if (!unassignedResults.Any()) return;

            // Reactions
            List<ProfileTestResult> reactionResults = unassignedResults.Where(x => x.Test.IsReaction()).ToList();
            // Each pass iterates over its own copy, so removing from unassignedResults inside the
            // loop is allowed; removal stops later steps from reassigning the same result.
            foreach (ProfileTestResult result in reactionResults)
            {
                result.RegulationMeasureId = 1002;
                unassignedResults.Remove(result);
            }

            // Impulse Control
            List<ProfileTestResult> impulseControlResults = unassignedResults.Where(x => x.Test.IsImpulseControl()).ToList();
            foreach (ProfileTestResult result in impulseControlResults)
            {
                result.RegulationMeasureId = 1003;
                unassignedResults.Remove(result);
            }

            // Inspection Time
            List<ProfileTestResult> inspectionTimeResults = unassignedResults.Where(x => x.Test.IsInspectionTime()).ToList();
            foreach (ProfileTestResult result in inspectionTimeResults)
            {
                result.RegulationMeasureId = 1004;
                unassignedResults.Remove(result);
            }

            // Condition measure subsequences from most to least specific. 
            List<RegulationMeasure> measuresByCount = measures.OrderByDescending(x => x.Tests.Count()).ToList();

            // Measure #73 is excluded from subsequence matching.
            RegulationMeasure overallPostureRightOnlyMeasure = measuresByCount.FirstOrDefault(x => x.RegulationMeasureId == 73);
            if (overallPostureRightOnlyMeasure != null) measuresByCount.Remove(overallPostureRightOnlyMeasure);

            foreach (RegulationMeasure measure in measuresByCount)
            {
                // Matching runs over unassignedResults in their given order, and results taken by
                // an earlier, longer measure are no longer available. For example, with measures
                // [1,2,3] and [1,2] and results 1,2,3, all three go to the first measure and the
                // second finds nothing.
                List<int> sequenceToSearch = measure.Tests.OrderBy(x => x.TestOrder).Select(x => x.TestId).ToList();
                List<ProfileTestResult> subsequence = ContainsTestSubsequence(unassignedResults, sequenceToSearch);
                if (subsequence.Count == 0)
                {
                    // This reverses the list in place, so a measure's tests also match when they
                    // were taken in the opposite order.
                    sequenceToSearch.Reverse();
                    subsequence = ContainsTestSubsequence(unassignedResults, sequenceToSearch);
                }

                if (subsequence.Count > 0)
                {
                    foreach (ProfileTestResult key in subsequence)
                    {
                        // Every matched window for this measure gets the id, and the caller's
                        // result objects are changed directly.
                        key.RegulationMeasureId = measure.RegulationMeasureId;
                        unassignedResults.Remove(key);
                    }
                }
            }
        }


        /// <summary>
        /// When no correct responses are loaded, the input is logged and returned unscored.
        /// Otherwise each item is scored in place and the materialized list is returned.
        /// </summary>
        internal IEnumerable<OrganizationSurveyItem> SetCovidPassFailStatus(IEnumerable<OrganizationSurveyItem> selectedQuestionsAndAnswers)
        {
            if (CovidCorrectResponses == null)
            {
                StaticLogger.TryLogException(new Exception("No Covid Screening Correct Answers in app settings."));
                return selectedQuestionsAndAnswers;
            }

            List<OrganizationSurveyItem> surveyItems = selectedQuestionsAndAnswers.ToList();
            foreach (OrganizationSurveyItem surveyItem in surveyItems)
            {
                SetCovidPassFailStatus(surveyItem);
            }

            return surveyItems;
        }


        internal OrganizationSurveyItem SetCovidPassFailStatus(OrganizationSurveyItem selectedQuestionAndAnswers)
        {
            if (CovidCorrectResponses == null)
            {
                StaticLogger.TryLogException(new Exception("No Covid Screening Correct Answers in app settings"));
                return selectedQuestionAndAnswers;
            }

            // Passing is the default, so questions with no configured correct entry always pass.
            selectedQuestionAndAnswers.DidPass = true;
            CovidCorrectResponseItem correct = CovidCorrectResponses.FirstOrDefault(x => x.OrganizationSurveyItemId == selectedQuestionAndAnswers.OrganizationSurveyItemId);
            if (correct == null) return selectedQuestionAndAnswers;

            if (correct.CorrectAnswers.Any())
            {
                // A choice question passes if any selected answer id is a correct one, and fails
                // when nothing correct, or nothing at all, is selected.
                if (!correct.CorrectAnswers.Any(x => selectedQuestionAndAnswers.SelectedAnswerIds.Any(y => y == x)))
                {
                    selectedQuestionAndAnswers.DidPass = false;
                }
                return selectedQuestionAndAnswers;
            }

            // A blank free-form answer passes unless the organization flags skipped temperatures.
            if (string.IsNullOrWhiteSpace(selectedQuestionAndAnswers.FreeFormAnswer))
            {
                selectedQuestionAndAnswers.DidPass = Organization == null || !Organization.FlagTestOnCovidTemperatureSkip;
                return selectedQuestionAndAnswers;
            }

            // Commas are treated as decimal separators; only digits and periods are kept before parsing.
            string l = selectedQuestionAndAnswers.FreeFormAnswer.Replace(@",", @".");
            string parseString = "";

            // For example, "99,5 F" becomes "99.5 F" and then "99.5". An answer with no digits
            // leaves an empty string, which fails to parse.
            foreach (object match in Regex.Matches(l, @"[\d.]"))
            {
                parseString += match?.ToString();
            }

            // A value with more than one decimal point cannot be parsed and fails the check.
            if (decimal.TryParse(parseString, NumberStyles.Any, new CultureInfo("en-US"), out decimal safe))
            {
                // With no configured threshold, 100.4 is used.
                decimal threshold = correct.CovidMinimumFlagTemperature ?? 100.4m;

                // Readings below 90 are treated as Celsius and compared with the converted
                // threshold; 100.4 becomes (100.4 - 32) * 5/9 = 38. So 38.5 fails and 37 passes.
                if (safe < 90)
                {
                    decimal converted = (threshold - 32) * (5m / 9);
                    // Celsius values below 32 fail regardless of threshold.
                    if (safe > converted || safe < 32) selectedQuestionAndAnswers.DidPass = false;
                }
                else if (safe >= threshold)
                {
                    selectedQuestionAndAnswers.DidPass = false;
                }
            }
            else
            {
                selectedQuestionAndAnswers.DidPass = false;
            }

            return selectedQuestionAndAnswers;
        }

    }
}

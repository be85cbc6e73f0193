/*
 * Builds the per-test view shown on a profile's detail screen from one ProfileTest, the shared
 * averages and the builder. The constructor copies the test's fields, looks up its organization
 * protocol name, assigns regulation measure ids to its visible results and groups them into one
 * WebProfileTestResults per measure. It then parses the stored symptom JSON. For events or failed
 * tests, it fills each measure's percent and score change against the averages, building a fresh
 * averages container from the builder when none is passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;

namespace Ixvabex.Common.Libraries.WebViews
{
    public class WebProfileTest
    {
        #region PublicProperties

        public int Id { get; }
        public string Name { get; set; }

        public bool HideResults { get; }

        public bool IsMobileView { get; } = true;
        public bool CanEditProfile { get; } = false;
        public bool IsCovidView { get; } = false;

        public DateTime CompletedOn { get; }
        public bool IsEvent { get; }
        
        public bool IsFail { get; }
        public bool IsAfterTest { get; }
        public bool IsBaselineSession { get; }
        public bool IsIncomplete { get; }

        public string Note { get; }
        public string Metadata { get; }

        public bool IsExcluded { get; }
        public bool IsNonBaseline { get; }

        public DemandStatus? CognitiveDemandStatus { get; }
        public DemandStatus? CovidDemandStatus { get; }

        public string AdministeredAccountEmail { get; set; }
        public string AdministeredCode { get; set; }
        public int? AdministeredCodeId { get; set; }
        public string OrganizationProtocolName { get; }

        public bool HasGraphableData { get; }

        public bool HasDuplicateTests { get; }

        /// <summary>
        /// Key is the regulation measure Id
        /// </summary>
        public Dictionary<int, WebProfileTestResults> MeasureResults { get; }

        public WebProfileTestResults Symptoms { get; }

        #endregion

        internal WebProfileTest(ProfileTest test, WebAveragesContainer averages, WebProfileBuilder builder)
        {
            // A null test or builder leaves every property at its default.
            if (test == null || builder == null)
                return;

            var measures = builder.Measures;
            var protocols = builder.Protocols;
            var profile = builder.Profile;
            var testsToUse = builder.ProfileTestsToUse;
            var organization = builder.Organization;

            Id = test.Id;
            Name = test.Name;
            // A missing completion time falls back to default(DateTimeOffset) instead of failing.
            CompletedOn = test.CompletedOn.GetValueOrDefault().LocalDateTime;
            IsEvent = test.IsEvent;
            IsIncomplete = test.IsIncomplete;
            Note = test.Note;
            Metadata = test.Metadata;
            IsNonBaseline = test.IsNonBaseline;
            IsExcluded = test.IsExcluded;
            HasGraphableData = test.HasGraphableData();
            AdministeredAccountEmail = test.AdministeredAccountEmail;
            AdministeredCode = test.AdministeredCode;
            AdministeredCodeId = test.AdministeredCodeId;

            // The protocol name stays null when the test has no protocol id, no protocols are
            // loaded, or no protocol id matches.
            if (test.OrganizationProtocolId != null && protocols != null && protocols.Any())
            {
                var orgProtocol = protocols.FirstOrDefault(x => x.OrganizationProtocolId == test.OrganizationProtocolId);

                if (orgProtocol != null)
                {
                    OrganizationProtocolName = orgProtocol.Name;
                }
            }

            IsBaselineSession = builder.IsBaselineSession;
            var results = test.GetVisibleResults().ToList();

            // Measure ids must be on the results before the grouping below, because results are
            // grouped by RegulationMeasureId.
            builder.AssignRegulationMeasureIds(results, measures);

            // Any single failing visible result marks the whole test as failed.
            IsFail = results.Any(i => i.IsFail);

            var groupedResults = results.GroupBy(x => x.RegulationMeasureId);


            MeasureResults = new Dictionary<int, WebProfileTestResults>();

            foreach (var resultsGroupedByMeasure in groupedResults)
            {
                // Results without a measure id, and ids with no entry in the builder's measures,
                // are left out of MeasureResults.
                if (resultsGroupedByMeasure?.Key == null)
                    continue;

                var measure = measures.FirstOrDefault(x => x.RegulationMeasureId == resultsGroupedByMeasure.Key);

                if (measure == null)
                    continue;

                var webTestResults =
                       new WebProfileTestResults(test, measure, resultsGroupedByMeasure.ToList(), builder);

                if (MeasureResults.ContainsKey(resultsGroupedByMeasure.Key.Value))
                    continue;

                MeasureResults.Add(resultsGroupedByMeasure.Key.Value, webTestResults);
            }

            // True when any measure's results report duplicate tests.
            HasDuplicateTests = MeasureResults.Any(x => x.Value.HasDuplicateTests);

            if (test.Symptoms != null)
            {
                // Bad symptom JSON is logged and swallowed, so Symptoms stays null while the rest
                // of the view is still built.
                try
                {
                    var symptomsContainerFromDb =
                        JsonConvert.DeserializeObject<SymptomsContainer>(test.Symptoms);
                    var filledOutContainer = symptomsContainerFromDb.FillOutContainer();
                    Symptoms = new WebProfileTestResults(filledOutContainer);
                }
                catch (Exception ex)
                {
                    StaticLogger.TryLogException(ex);
                }

            }
            // With no averages passed in, one is built from the builder. If the builder has no
            // tests to use, the constructor returns here and no score changes are filled in.
            if (averages == null)
            {
                if (testsToUse == null)
                    return;

                averages = new WebAveragesContainer(builder);
            }

            // Changes against the average are computed only for events and failed tests.
            if (IsEvent || IsFail)
            {
                foreach (var item in MeasureResults)
                {
                    if (item.Value == null)
                        continue;

                    if (averages.AllAverages.ContainsKey(item.Key))
                    {
                        var average = averages.AllAverages[item.Key].Score;
                        // Averages of zero or below are skipped, which keeps the division from
                        // using a zero denominator. Example: a score of 120 against an average of
                        // 100 gives a PercentChange of 0.2 and a ScoreChange of 20, each rounded
                        // to two decimals.
                        if (average > 0)
                        {
                            item.Value.PercentChange =
                                (item.Value.Score / averages.AllAverages[item.Key].Score) - 1;
                            item.Value.ScoreChange =
                                item.Value.Score - averages.AllAverages[item.Key].Score;

                            if (item.Value.PercentChange != null)
                                item.Value.PercentChange = Math.Round(item.Value.PercentChange.Value, 2);

                            if (item.Value.ScoreChange != null)
                                item.Value.ScoreChange = Math.Round(item.Value.ScoreChange.Value, 2);
                        }

                    }
                }
            }
        }
    }
}

/*
 * Builds the read-only view model for one profile's detail screen from a WebProfileBuilder. The
 * constructor reads the builder's profile, tests and latest COVID-19, cognitive and stability
 * demands, and turns each demand into an image id and a message. It then works out the current
 * scheduled end date or the next upcoming demand window. After that it assigns regulation measure
 * ids to every test's visible results, builds the profile, averages and per-test views, and
 * derives snooze, baseline and graphable-data flags. Apart from the IsMobileView field and
 * AvailableMeasures, every value is set once here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.Extensions;

namespace Ixvabex.Common.Libraries.WebViews
{
    public class WebProfileDetail
    {
        #region PublicProperties

        public bool IsMobileView = true;

        public DateTime? EventStartedOn { get; }

        public int? CovidDemandStatusImageId { get; }
        public string CovidDemandStatusString { get; }

        public int? CognitiveDemandStatusImageId { get; }
        public string CognitiveDemandStatusString { get; }

        public int? FallRiskDemandStatusImageId { get; }
        public string FallRiskDemandStatusString { get; }

        public bool HasTestsWithGraphableData { get; }

        public bool HasRelevantStatuses { get; }

        public WebProfile Profile { get; }
        public WebAveragesContainer Averages { get; }
        public List<WebProfileTest> Tests { get; }

        public List<ProfileEvent> ProfileEvents { get; }

        /// <summary>
        /// We need this indicated through prop because in the web controller we sometimes do a check to see what profiles match
        /// a user, and this needs to be excluded when creating the list of test tuples from the app
        /// </summary>
        public bool IsSingleProfileUser { get; }

        public bool IsSnoozed { get; }

        public int BaselineTestCount { get; }

        public bool HasMultipleDemandTypes { get; }
        public string CurrentStatusTitle { get; }
        public string CurrentStatusDescription { get; }
        public DateTimeOffset? CurrentScheduledDemandEndDate { get; }
        public DateTimeOffset? NextScheduledDemandStartDate { get; }
        public DateTimeOffset? NextScheduledDemandEndDate { get; }
        public string NextDemandTypeString { get; }

        public List<RegulationMeasure> AvailableMeasures { get; set; }

        public bool AreTestsConsistent
        {
            get
            {
                // True only when every average marked as included in the protocol is baseline
                // consistent. A null Averages or AllAverages gives false. A container with no
                // included averages gives true, since All over an empty sequence is true.
                return Averages?.AllAverages?.Where(x => x.Value.IncludedInProtocol)?.All(x => x.Value.IsBaselineConsistent) ?? false;
            }
        }

        #endregion

        internal WebProfileDetail(WebProfileBuilder builder)
        {
            // With no builder, every property keeps its default, so callers get an empty view
            // rather than an exception.
            if (builder == null)
                return;

            var profile = builder.Profile;
            var tests = builder.ProfileTestsToUse?.ToList();
            var latestCovidDemand = builder.CovidDemand;
            var latestCognitiveDemand = builder.CognitiveDemand;
            var latestFallRiskDemand = builder.FallRiskDemand;
            var isSingleProfileUser = builder.IsSingleProfileUser;
            var measures = builder.Measures?.ToList();
            var protocols = builder.Protocols;
            var organization = builder.Organization;

            // Events and measures are copied before the profile and tests check below, so they are
            // still set when the rest of the view is left empty.
            ProfileEvents = builder.ProfileEvents;
            AvailableMeasures = measures;

            if (profile == null || tests == null)
                return;

            EventStartedOn = builder.CurrentEvent?.StartedOn.LocalDateTime;

            var latestDemandList = new List<ProfileTestDemand>();

            // Each demand type goes through the same ordered checks, and the first match wins:
            // status id 4 first, then missed, scheduled and passed-or-dismissed. A demand that
            // matches none still counts in latestDemandList but leaves its image id and string
            // null.
            if (latestCovidDemand != null)
            {
                latestDemandList.Add(latestCovidDemand);

                if (latestCovidDemand.DemandStatusId == 4)
                {
                    CovidDemandStatusImageId = 1;
                    CovidDemandStatusString = "Your COVID-19 symptom screening indicated a possible concern.";
                }
                else if (latestCovidDemand.IsMissed())
                {
                    CovidDemandStatusImageId = 2;
                    CovidDemandStatusString = "You missed your scheduled COVID-19 symptom screening.";
                }
                else if (latestCovidDemand.IsScheduled())
                {
                    CovidDemandStatusImageId = 3;
                    CovidDemandStatusString = "Tap Take Test below to begin your COVID-19 symptom screening.";
                }
                else if (latestCovidDemand.IsPassedOrDismissed())
                {
                    CovidDemandStatusImageId = 4;
                    CovidDemandStatusString = "No further COVID-19 symptom screenings required for now.";
                }
            }

            if (latestCognitiveDemand != null)
            {
                latestDemandList.Add(latestCognitiveDemand);

                if (latestCognitiveDemand.DemandStatusId == 4)
                {
                    CognitiveDemandStatusImageId = 1;
                    CognitiveDemandStatusString = "Your cognitive check indicated a possible concern.";
                }
                else if (latestCognitiveDemand.IsMissed())
                {
                    CognitiveDemandStatusImageId = 2;
                    CognitiveDemandStatusString = "You missed your scheduled cognitive check.";
                }
                else if (latestCognitiveDemand.IsScheduled())
                {
                    CognitiveDemandStatusImageId = 3;
                    CognitiveDemandStatusString = "Tap Take Test below to begin your cognitive check.";
                }
                else if (latestCognitiveDemand.IsPassedOrDismissed())
                {
                    CognitiveDemandStatusImageId = 4;
                    CognitiveDemandStatusString = "No further cognitive checks required for now.";
                }
            }

            if (latestFallRiskDemand != null)
            {
                latestDemandList.Add(latestFallRiskDemand);

                if (latestFallRiskDemand.DemandStatusId == 4)
                {
                    FallRiskDemandStatusImageId = 1;
                    FallRiskDemandStatusString = "Your stability check indicated a possible concern.";
                }
                else if (latestFallRiskDemand.IsMissed())
                {
                    FallRiskDemandStatusImageId = 2;
                    FallRiskDemandStatusString = "You missed your scheduled stability check.";
                }
                else if (latestFallRiskDemand.IsScheduled())
                {
                    FallRiskDemandStatusImageId = 3;
                    FallRiskDemandStatusString = "Tap Take Test below to begin your stability check.";
                }
                else if (latestFallRiskDemand.IsPassedOrDismissed())
                {
                    FallRiskDemandStatusImageId = 4;
                    FallRiskDemandStatusString = "No further stability checks required for now.";
                }
            }

            // Example: a COVID-19 and a cognitive demand give a count of 2, so the flag is set; a
            // single demand leaves it false.
            if (latestDemandList.Count > 1)
                HasMultipleDemandTypes = true;

            // Earliest end date among the latest demands that are still scheduled. Min over an
            // empty sequence of nullable values returns null, and that null is what sends control
            // into the upcoming-demand branch.
            CurrentScheduledDemandEndDate = latestDemandList.Where(x => x.IsScheduled()).Min(x => x.DemandEndDate);

            // Only reached when no latest demand is currently scheduled, so the next dates
            // describe the following window rather than the current one.
            if (CurrentScheduledDemandEndDate == null && builder.UpcomingDemands != null)
            {
                var allDemands = builder.UpcomingDemands.ToList();
                // get the next upcoming date in the future that's not one of the latest, and is scheduled
                var nextRelevantFutureDemand =
                    allDemands.OrderBy(x => x.DemandStartDate).FirstOrDefault(x => latestDemandList.All(y => y.ProfileTestDemandId != x.ProfileTestDemandId) && x.DemandStatusId == 1);

                // nextRelevantFutureDemand is null when no upcoming demand qualifies. Both next
                // dates then stay null and the type string below is skipped.
                NextScheduledDemandStartDate = nextRelevantFutureDemand?.DemandStartDate;
                NextScheduledDemandEndDate = nextRelevantFutureDemand?.DemandEndDate;

                if (NextScheduledDemandStartDate != null)
                {

                    // get all types that match the next scheduled start dates
                    var afterDemandTypes = allDemands.Where(x => x.DemandStartDate == NextScheduledDemandStartDate).Select(x => x.DemandTypeId);
                    

                    // Every upcoming demand that shares that exact start date is listed, including
                    // ones already in latestDemandList, so types due together read as "COVID-19,
                    // Cognitive". Type ids outside 1 to 3 map to null, which string.Join writes as
                    // an empty entry.
                    NextDemandTypeString = string.Join(", ", afterDemandTypes.Select(x =>
                    {
                        switch (x)
                        {
                            case 1:
                                return "COVID-19";
                            case 2:
                                return "Cognitive";
                            case 3:
                                return "Stability";
                            default:
                                return null;
                        }
                    }));

                }

                // Either a latest or an upcoming demand makes the statuses relevant; only when
                // both lists are empty does it stay false.
                if (!latestDemandList.Any() && !allDemands.Any())
                {
                    HasRelevantStatuses = false;
                }
                else
                {
                    HasRelevantStatuses = true;
                }
            }

            // This runs after the upcoming-demand branch and keeps a true result from it, so
            // upcoming demands still count when no latest demand exists.
            if (!latestDemandList.Any() && !HasRelevantStatuses)
            {
                HasRelevantStatuses = false;
            }
            else
            {
                HasRelevantStatuses = true;
            }
           
            // Assigns regulation measure ids to each test's visible results before the profile,
            // averages and test views below are built from the builder.
            foreach (var test in tests)
            {
                var visibleResults = test.GetVisibleResults().ToList();
                builder.AssignRegulationMeasureIds(visibleResults, measures);
            }

            Profile = new WebProfile(builder);
            // Averages is built before the test views because each WebProfileTest receives it to
            // compute score changes against the averages.
            Averages = new WebAveragesContainer(builder);
            Tests = tests.Select(test => new WebProfileTest(test, Averages, builder)).ToList();

            IsSingleProfileUser = isSingleProfileUser;
            // Snoozed only while now lies strictly between the profile's snooze start and end, and
            // a missing bound means not snoozed. Example: a start of yesterday and an end of
            // tomorrow gives true, and the flag turns false once the end passes.
            IsSnoozed = profile.TestDemandSnoozeStartDate != null && profile.TestDemandSnoozeEndDate != null && profile.TestDemandSnoozeStartDate.Value < DateTime.Now && DateTime.Now < profile.TestDemandSnoozeEndDate.Value;

            // Counts tests that are not flagged non-baseline and whose Id is not -1.
            BaselineTestCount = tests.Count(x => !x.IsNonBaseline && x.Id != -1);

            // The loop stops at the first test with graphable data; an empty test list leaves the
            // flag false.
            HasTestsWithGraphableData = false;
            if (tests.Any())
            {
                foreach (var x in tests)
                {
                    if (x.HasGraphableData())
                    {
                        HasTestsWithGraphableData = true;
                        break;
                    }
                }
            }

        }
    }
}

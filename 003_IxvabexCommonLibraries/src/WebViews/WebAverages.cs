/*
 * Builds, from a WebProfileBuilder, one WebAverageValue per regulation measure that at least one
 * of the builder's tests has results for, keyed by RegulationMeasureId. WebAverageValue keeps the
 * tests completed on or after the profile's baseline start date that are neither events nor
 * excluded, and gathers their non-excluded scores. It asks the builder's NormHelper for an average
 * and a score range, clamps the range to per-measure limits and pads it into a display scale. It
 * then adds fixed RCI values for three measures, an optional fall-risk flag from reference norms,
 * and percentiles when a profile exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;

namespace Ixvabex.Common.Libraries.WebViews
{
    /// <summary>
    /// This represents the averages view model class from the Torso Ixvabex web application
    /// </summary>
    public class WebAveragesContainer
    {
        /// <summary>
        /// This is a cleaner model of the averages and represents the final averages for each
        /// </summary>
        /// <value>The average values.</value>
        public Dictionary<int, WebAverageValue> AllAverages { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebAveragesContainer" /> class.
        /// </summary>
        /// <param name="builder">The builder.</param>
        internal WebAveragesContainer(WebProfileBuilder builder)
        {
            // A null builder or null profile leaves AllAverages null rather than empty, so callers
            // must check for null.
            if (builder == null)
                return;

            var profile = builder.Profile;
            var testsToUse = builder.ProfileTestsToUse;
            var measures = builder.Measures;
            var organization = builder.Organization;

            if (profile == null)
                return;
            AllAverages = new Dictionary<int, WebAverageValue>();

            
            // Ids are assigned for every test's visible results first, so this step is complete
            // before the measure loop below checks and averages anything.
            foreach (var x in testsToUse)
            {
                var visibleResults = x.GetVisibleResults().ToList();
                builder.AssignRegulationMeasureIds(visibleResults, measures);
            }

            foreach (var measure in measures)
            {
                if (testsToUse.HasTestWithMeasureId(measure.RegulationMeasureId))
                {
                    var wedO = new WebAverageValue(builder, measure);
                    // Dictionary.Add throws if measures contains the same RegulationMeasureId
                    // twice.
                    AllAverages.Add(measure.RegulationMeasureId, wedO);
                }
            }
        }
    }

    /// <summary>
    /// This is a view that represents an average value that is shown in the front end.
    /// </summary>
    public class WebAverageValue
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WebAverageValue"/> class.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="measure">The measure.</param>
        internal WebAverageValue(WebProfileBuilder builder, RegulationMeasure measure)
        {
            // Returning here leaves every property at its default, including a null Display and a
            // null MeasureName.
            if (builder == null || builder.NormHelper == null)
            {
                return;
            }

            int regulationMeasureId = measure.RegulationMeasureId;
            MeasureName = measure.Name;

            var profile = builder.Profile;
            var testsToUse = builder.ProfileTestsToUse;
            var organization = builder.Organization;
            
            var normHelper = builder.NormHelper;
            // With no profile, age 0 and gender "Z" are still passed to GetAverageAndRanges below.
            var age = 0;
            var gender = "Z";
            if (profile != null)
            {
                // A profile with no birth date keeps age 0.
                age = profile.BirthDate?.DateTime.GetAgeInYears() ?? 0;
                gender = profile.Gender;
            }

            // Returning here leaves TestCount at 0 and Display null rather than "N/A".
            if (testsToUse == null)
            {
                return;
            }
            // DateTimeOffset.MinValue lets every test pass the date filter. A test with no
            // CompletedOn compares as default(DateTimeOffset), which equals MinValue, so it passes
            // only when there is no start date.
            var startDate = profile?.BaselineStartDate ?? DateTimeOffset.MinValue;

            // Get the combined testing list
            var tests = testsToUse.Where(i => i.HasResultsForMeasure(regulationMeasureId)).ToArray();

            // Counts every test with results for the measure, including events and excluded tests.
            TestCount = tests.Length;

            // Filter by tests completed since the baseline start date
            var baselineTests = tests.Where(i => !i.IsEvent && !i.IsExcluded && i.CompletedOn.GetValueOrDefault() >= startDate).ToArray();

            // Normalize to just the scores
            List<double> baselineScores = new List<double>();
            foreach (var t in baselineTests)
            {
                var scores = t.GetOverallScoresForMeasure(regulationMeasureId);
                foreach (ScoreAndExcluded score in scores)
                {
                    if (score != null && score.Score != null && !score.IsExcluded)
                        baselineScores.Add(score.Score.Value);
                }
                
            }

            // Counts scores, not tests: one baseline test may add several scores or none.
            BaselineTestCount = baselineScores.Count;

            // Only find average if scores exist
            if (baselineScores.Any())
            {
                // Default range and scale padding
                int min = 0;
                // Measures 72, 74 and 75 use 0 to 200 with padding 5, and measures 1002 to 1004
                // use 0 to 2000 with padding 50. All others keep 0 to 100 with padding 10.
                int max = 100;
                int extra = 10;

                // Other types
                switch (regulationMeasureId)
                {
                    case 72:
                    case 74:
                    case 75:
                        min = 0;
                        max = 200;
                        extra = 5;
                        break;
                    case 1002:
                    case 1003:
                    case 1004:
                        min = 0;
                        max = 2000;
                        extra = 50;
                        break;
                }

                var averages = normHelper.GetAverageAndRanges(baselineScores, regulationMeasureId, gender, age);



                Score = averages.AverageScore;

                // The format gives one decimal place, so 45.67 shows as "45.7" and 0.04 as "0.0".
                Display = Score.Value.ToString("##0.0");

                VariabilityType = averages.VariabilityType;

                // Math.Max returns NaN when either argument is NaN, which is why the NaN check
                // follows. A range low of -3 on a default measure is clamped to 0.
                LowScore = Math.Max(min, averages.LowScoreRange);
                if (double.IsNaN(LowScore))
                    LowScore = 0;
                HighScore = Math.Min(max,averages.HighScoreRange);
                if (double.IsNaN(HighScore))
                    HighScore = 0;

                // For example, on a default measure, LowScore 12 and HighScore 95 give LowScale
                // max(0, 2) = 2 and HighScale min(100, 105) = 100.
                LowScale = Math.Max(min, LowScore - extra);

                HighScale = Math.Min(max, HighScore + extra);

                // RciPercentile70 and RciPercentile90 stay null for every measure other than 1002,
                // 1003 and 1004.
                switch (regulationMeasureId)
                {
                    case 1002:
                        RciPercentile70 = 0.14;
                        RciPercentile90 = 0.22;
                        break;
                    case 1003:
                        RciPercentile70 = 0.22;
                        RciPercentile90 = 0.35;
                        break;
                    case 1004:
                        RciPercentile70 = 0.43;
                        RciPercentile90 = 0.68;
                        break;
                }

                if (organization != null)
                {
                    // FallRiskTypeId stays null unless the organization has the stamp enabled and
                    // the age is at least 60.
                    if (profile != null && organization.FallRiskStampEnabled && age >= 60)
                    {
                        // Set using the value
                        if ((regulationMeasureId == 1006 || regulationMeasureId == 79) ||
                            regulationMeasureId == 1002)
                        {
                            // The norm under key 25 is the cutoff. For 1002 a score above it gives
                            // 1, for 1006 and 79 a score below it gives 1, and any other
                            // comparison gives 0. A missing key leaves the flag null.
                            Dictionary<int, double?> rawData = normHelper.GetReferenceNorms(regulationMeasureId,
                                profile.Gender, age);
                            if (rawData != null && rawData.ContainsKey(25))
                            {
                                // They are at risk if they are too high on ixvabex index or on rapid ixvabex
                                if (regulationMeasureId == 1002 &&
                                    Score > rawData[25])
                                {
                                    FallRiskTypeId = 1;
                                }
                                else if (regulationMeasureId != 1002 &&
                                         Score < rawData[25])
                                {
                                    FallRiskTypeId = 1;
                                }
                                else
                                    FallRiskTypeId = 0;
                            }
                        }
                    }
                }

            }
            else
            {
                // LowScore, HighScore and both scales stay 0 in this branch.
                Display = "N/A";
                Score = null;
            }

            if (profile != null)
            {
                // This block also runs when there were no baseline scores, so GetPercentile
                // receives a null Score and low and high scores of 0.
                var percentile = normHelper.GetPercentile(regulationMeasureId, gender, age, Score);
                PercentileDescription = normHelper.GetPercentileDescription(percentile);
                PercentileNumber = percentile;
              
                ReferenceNorms = normHelper.GetReferenceNorms(regulationMeasureId, gender, age);
                BaselineLowPercentile = normHelper.GetPercentile(regulationMeasureId, gender, age, LowScore);
                BaselineHighPercentile = normHelper.GetPercentile(regulationMeasureId, gender, age, HighScore);
            }
        }

        #endregion

        #region Properties

        public double? Score { get; set; }
        public double LowScore { get; set; }
        public double HighScore { get; set; }

        public double LowScale { get; set; }
        public double HighScale { get; set; }
        public double? PercentileNumber { get; set; }
        public string PercentileDescription { get; set; }
        public Dictionary<int, double?> ReferenceNorms { get; set; }

        public double? BaselineLowPercentile { get; set; }
        public double? BaselineHighPercentile { get; set; }

        public int? FallRiskTypeId { get; set; }

        public double Value { get; set; }
        public string Display { get; set; }

        public VariabilityType VariabilityType { get; set; }

        public int TestCount { get; set; }
        public int BaselineTestCount { get; set; }
        public bool IncludedInProtocol { get; set; }

        /// <summary>
        /// True only when there is at least one baseline score and the variability is Consistent or
        /// Moderate. Zero scores give false whatever VariabilityType holds.
        /// </summary>
        public bool IsBaselineConsistent
        {
            get
            {
                return BaselineTestCount > 0 && (VariabilityType == VariabilityType.Consistent ||
                                                 VariabilityType == VariabilityType.Moderate);
            }
        }

        public double? RciPercentile70 { get; set; }
        public double? RciPercentile90 { get; set; }
        /// <summary>
        /// Assigned only in the constructor, so it is null when that constructor returned early on
        /// a missing builder or NormHelper.
        /// </summary>
        public string MeasureName { get; }
        #endregion
    }
}

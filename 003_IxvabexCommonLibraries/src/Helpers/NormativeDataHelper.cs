/*
 * Turns raw test scores into normative results using the NormativeStatsModel given at
 * construction: percentiles, reference norm values, percentile labels, a score band with a
 * variability rating, and whether a third test is needed. Each lookup takes the first measure line
 * with the measure id and the first age-gender line whose id, gender and age match exactly, so
 * gender matching is case-sensitive. GetPercentile's result is meant for GetPercentileDescription,
 * and IsThirdTestRequired calls GetAverageAndRanges for its last check. With null stats no line is
 * ever found.
 */
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.WebViews;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvabex.Common.Libraries.Helpers
{
    public class NormativeDataHelper
    {
        /// <summary>
        /// Assigned only in the constructor, so every call on one instance reads the same norms.
        /// </summary>
        private NormativeStatsModel _stats;
        public NormativeDataHelper(NormativeStatsModel stats)
        {
            _stats = stats;
        }
        /// <summary>
        /// Returns a 1–99 style percentile, or null when the score, the measure line, the
        /// age-gender line or its coefficient list is missing.
        /// </summary>
        public double? GetPercentile(int regulationMeasureId, string gender, int age, double? score)
        {
            if (score == null)
            {
                return null;
            }
            var normativeStatsModel = _stats;
            var measureLine = normativeStatsModel?.MeasureLines?.FirstOrDefault(x => x.RegulationMeasureId == regulationMeasureId);
            if (measureLine == null)
            {
                return null;
            }
            var matchingLine = normativeStatsModel?.AgeGenderLines?.FirstOrDefault(x =>
                    x.RegulationMeasureId == regulationMeasureId
                    && x.Gender == gender
                    && x.Age == age);
            if (matchingLine?.Parameters == null)
            {
                return null;
            }

            // Scores outside the measure's min/max skip the polynomial and are pinned to the
            // extremes, flipped for inverse measures: a non-inverse score above MaxScore gives 99,
            // an inverse one gives 1.
            if (score > measureLine.MaxScore)
            {
                return measureLine.IsInverse ? 1 : 99;
            }

            if (score < measureLine.MinScore)
            {
                return measureLine.IsInverse ? 99 : 1;
            }


            var retVal = 0.0;
            // Calculation method 2 takes the score as already standardised; any other method
            // converts it to a z value. Example: mean 50, std dev 10, score 60 gives z = 1.
            var z = matchingLine.CalculationMethod == 2 ? score.Value : (score.Value - measureLine.MeanScore) / measureLine.StdDev;
            // Evaluates a polynomial in z with coefficients ordered highest power first: for
            // parameters [0.1, 0.5] and z = 1 the sum is 0.1·z + 0.5 = 0.6.
            for (int i = 0; i < matchingLine.Parameters.Count; i++)
            {
                retVal += matchingLine.Parameters[i] * Math.Pow(z, matchingLine.Parameters.Count - 1 - i);
            }
            // Results below 0 become 0, and results above 1 become 1.
            if (retVal < 0) retVal = 0;
            else if (retVal > 1) retVal = 1;

            // The clamped 0–1 value becomes a percentage, reversed for inverse measures: 0.6 gives
            // 60, or 40 if inverse. Math.Round rounds halves to the nearest even number.
            return measureLine.IsInverse ? Math.Round((1 - retVal) * 100) : Math.Round(retVal * 100);
        }
        /// <summary>
        /// Returns the norm values keyed by percentile (10, 25, 50, 75, 90) for one measure, gender
        /// and age.
        /// </summary>
        public Dictionary<int, double?> GetReferenceNorms(int regulationMeasureId, string gender, int age)
        {
            var normativeStatsModel = _stats;
            var matchingLine = normativeStatsModel?.AgeGenderLines?.FirstOrDefault(x =>
                    x.RegulationMeasureId == regulationMeasureId
                    && x.Gender == gender
                    && x.Age == age);
            // Only Norm10 decides whether a result exists; the other four entries can still be
            // null in the returned dictionary.
            if (matchingLine?.Norm10 == null)
            {
                return null;
            }
            return new Dictionary<int, double?>
            {
                [10] = matchingLine.Norm10,
                [25] = matchingLine.Norm25,
                [50] = matchingLine.Norm50,
                [75] = matchingLine.Norm75,
                [90] = matchingLine.Norm90
            };
        }
        /// <summary>
        /// Maps a percentile to a label with lower bounds inclusive: 9.9 is "Very Low", 10 is
        /// "Low", 50 is "High Average", 90 and above is "Very High".
        /// </summary>
        public string GetPercentileDescription(double? percentile)
        {
            if (percentile == null)
            {
                return "– –";
            }
            else if (percentile < 10)
            {
                return "Very Low";
            }
            else if (percentile < 25)
            {
                return "Low";
            }
            else if (percentile < 50)
            {
                return "Low Average";
            }
            else if (percentile < 75)
            {
                return "High Average";
            }
            else if (percentile < 90)
            {
                return "High";
            }
            return "Very High";
        }
        /// <summary>
        /// Builds the mean of the scores, a band around it and a variability rating. The list must
        /// not be empty, since LINQ Average throws on an empty sequence.
        /// </summary>
        public AverageRangeData GetAverageAndRanges(List<double> testScores, int regulationMeasureId, string gender, int age)
        {
            var averageRangeData = new AverageRangeData();

            var normativeStatsModel = _stats;
            var average = testScores.Average();
            var stdDev = testScores.StdDev();
            // A 95% confidence half-width of the mean, 1.96·sd/√n; for sd 4 and 4 scores it is
            // 1.96·2 = 3.92. A single score gets 0.
            var confidenceRange = testScores.Count > 1 ? 1.96 * (stdDev / Math.Sqrt(testScores.Count)) : 0;
            var matchingLine = normativeStatsModel?.AgeGenderLines?.FirstOrDefault(x =>
                x.RegulationMeasureId == regulationMeasureId
                && x.Gender == gender
                && x.Age == age);
            double? minRange;
            double range;
            // A non-null StdDevVariabilityMinimum only switches rating to the line's green/yellow
            // sd thresholds; its value is not read. Otherwise the confidence half-width is rated
            // against fixed cut-offs 2.5 and 5.
            if (matchingLine?.StdDevVariabilityMinimum != null)
            {
                // If a threshold is null the lifted comparison is false, so a missing green falls
                // through to yellow and a missing yellow gives High.
                if (stdDev < matchingLine.StdDevVariabilityGreen)
                {
                    averageRangeData.VariabilityType = VariabilityType.Consistent;
                }
                else if (stdDev < matchingLine.StdDevVariabilityYellow)
                {
                    averageRangeData.VariabilityType = VariabilityType.Moderate;
                }
                else
                {
                    averageRangeData.VariabilityType = VariabilityType.High;
                }
                // Fewer than two scores always rate High, whatever the thresholds gave.
                if (testScores.Count < 2)
                {
                    averageRangeData.VariabilityType = VariabilityType.High;
                }
            }
            else
            {
                if (confidenceRange < 2.5)
                {
                    averageRangeData.VariabilityType = VariabilityType.Consistent;
                }
                else if (confidenceRange < 5)
                {
                    averageRangeData.VariabilityType = VariabilityType.Moderate;
                }
                else
                {
                    averageRangeData.VariabilityType = VariabilityType.High;
                }
                if (testScores.Count < 2)
                {
                    averageRangeData.VariabilityType = VariabilityType.High;
                }
            }
            // Half the line's minimum baseline range sets the narrowest allowed half-band; it is
            // null when no age-gender line or value exists.
            minRange = matchingLine?.MinimumBaselineRange / 2;
            if (minRange == null)
            {
                var measureLine = normativeStatsModel?.MeasureLines?.FirstOrDefault(x => x.RegulationMeasureId == regulationMeasureId);
                // Fallback half-band: 25 for inverse measures, 2.5 otherwise, including when no
                // measure line exists.
                minRange = measureLine?.IsInverse == true ? 25 : 2.5;
            }

            // The half-band is the larger of the sd and the minimum. Example: mean 70, sd 3,
            // baseline range 10 gives half-band 5, so the band is 65–75.
            range = Math.Max(stdDev, minRange.Value);
            averageRangeData.AverageScore = average;
            averageRangeData.LowScoreRange = average - range;
            averageRangeData.HighScoreRange = average + range;
            return averageRangeData;
        }
        /// <summary>
        /// Decides whether more testing is needed. Fewer than two scores always need it; more than
        /// two never do; exactly two are checked against the age-gender line.
        /// </summary>
        public bool IsThirdTestRequired(List<double> testScores, int regulationMeasureId, string gender, int age)
        {
            if (testScores.Count < 2)
            {
                return true;
            }
            else if (testScores.Count == 2)
            {
                var normativeStatsModel = _stats;
                var matchingLine = normativeStatsModel?.AgeGenderLines?.FirstOrDefault(x =>
                        x.RegulationMeasureId == regulationMeasureId
                        && x.Gender == gender
                        && x.Age == age);
                // Without the line or its score threshold two tests can't be judged, so a third is
                // required.
                if (matchingLine == null || matchingLine.TwoTestScoreTooBad == null)
                {
                    return true;
                }
                var measureLine = normativeStatsModel?.MeasureLines?.FirstOrDefault(x => x.RegulationMeasureId == regulationMeasureId);
                // if low score is better, like reaction time
                if (measureLine?.IsInverse == true)
                {
                    // For inverse measures, lower is better, so any score above the limit needs a
                    // third test.
                    if (testScores.Any(x => x > matchingLine.TwoTestScoreTooBad))
                    {
                        return true;
                    }
                    // Signed difference, second minus first. It must lie within [TooGood, TooBad];
                    // e.g. limits −40 and 40 accept 250 then 280 (difference 30). A null limit
                    // never triggers its comparison.
                    var range = testScores[1] - testScores[0];
                    if (range > matchingLine.TwoTestDifferenceTooBad || range < matchingLine.TwoTestDifferenceTooGood)
                    {
                        return true;
                    }
                }
                // if high score is better, like number count
                else
                {
                    if (testScores.Any(x => x < matchingLine.TwoTestScoreTooBad))
                    {
                        return true;
                    }
                    // For non-inverse measures the roles swap: the difference must lie within
                    // [TooBad, TooGood].
                    var range = testScores[1] - testScores[0];
                    if (range < matchingLine.TwoTestDifferenceTooBad || range > matchingLine.TwoTestDifferenceTooGood)
                    {
                        return true;
                    }
                }
                // Last check: two scores that pass the limits still need a third test if their
                // variability rates High.
                var averages = GetAverageAndRanges(testScores, regulationMeasureId, gender, age);
                if (averages.VariabilityType == VariabilityType.High)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Result of GetAverageAndRanges: the mean, the band ends at mean ± half-band, and the
    /// variability rating.
    /// </summary>
    public class AverageRangeData
    {
        public double AverageScore { get; set; }
        public double HighScoreRange { get; set; }
        public double LowScoreRange { get; set; }
        public VariabilityType VariabilityType { get; set; }
    }
}

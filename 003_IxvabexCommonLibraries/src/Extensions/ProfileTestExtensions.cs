/*
 * Derives display and scoring values from a ProfileTest and its results. Results are first
 * filtered, dropping practice results and keeping one measure's results. They are then grouped by
 * MeasureRepeatNumber, and each group is reduced to one average through GetScore, which takes each
 * result's number from GetIxvabexOrTimeScore or from a fixed substitute for skipped tests. All
 * methods read test.Results directly, so it must be non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.Utils;

namespace Ixvabex.Common.Libraries.Extensions
{
    public static class ProfileTestExtensions
    {
        public static List<ProfileTestResult> GetVisibleResults(this ProfileTest test) => test.Results.Where(x => !x.IsPractice).ToList();

        public static List<ProfileTestResult> GetResultsForMeasure(this ProfileTest test, int regulationMeasureId) => GetVisibleResults(test).Where(i => i.RegulationMeasureId == regulationMeasureId).ToList();

        /// <summary>
        /// Unlike GetResultsForMeasure, this also counts practice results.
        /// </summary>
        public static bool HasResultsForMeasure(this ProfileTest test, int regulationMeasureId) => test.Results.Any(x => x.RegulationMeasureId == regulationMeasureId);

        /// <summary>
        /// True if any result, practice ones included, has a TestId other than 73.
        /// </summary>
        public static bool HasGraphableData(this ProfileTest test) => test.Results.Any(x => x.TestId != 73);

        /// <summary>
        /// Returns one ScoreAndExcluded per distinct MeasureRepeatNumber, null forming its own
        /// group, in order of first appearance; no matching results gives an empty list.
        /// </summary>
        public static List<ScoreAndExcluded> GetOverallScoresForMeasure(this ProfileTest test, int regulationMeasureId)
        {
            var scores = new List<ScoreAndExcluded>();
            var measureResults = test.GetResultsForMeasure(regulationMeasureId).ToArray();
            if (!measureResults.Any()) return scores;

            var repeatedResults = measureResults.GroupBy(x => x.MeasureRepeatNumber);

            foreach (var result in repeatedResults)
            {
                scores.Add(GetScore(result, regulationMeasureId));
            }
            return scores;
        }

        /// <summary>
        /// Averages the usable scores of one repeat group. Excluded results are skipped unless
        /// every result is excluded, in which case all are used. Example: excluded 200 and included
        /// 500 give 500, while both excluded give 350 with IsExcluded true. Null scores are
        /// dropped, and if none remain the score is null.
        /// </summary>
        static ScoreAndExcluded GetScore(IEnumerable<ProfileTestResult> results, int regulationMeasureId)
        {
            var allResults = results.ToList();
            var overallScores = new List<double>();
            var allExcluded = allResults.All(x => x.IsExcluded);
            foreach (var measureResult in allResults)
            {
                double? measureScore;
                // Skipped results get a fixed value per test kind, e.g. a skipped reaction plus a
                // scored 400 averages to 700.
                if (measureResult.PassFailStatusId == (short)PassFailStatus.Skipped)
                {
                    if (measureResult.Test.IsReaction())
                    {
                        measureScore = 1000;
                    }
                    else if (measureResult.Test.IsImpulseControl())
                    {
                        measureScore = 1500;
                    }
                    else if (measureResult.Test.IsInspectionTime())
                    {
                        measureScore = 300;
                    }
                    else if (measureResult.Test.IsNumberCounting())
                    {
                        measureScore = 45;
                    }
                    else
                    {
                        measureScore = 0;
                    }
                }
                else
                {
                    measureScore = measureResult.GetIxvabexOrTimeScore();
                }
                if (!measureResult.IsExcluded || allExcluded)
                {
                    if (measureScore.HasValue)
                    {
                        overallScores.Add(measureScore.Value);
                    }
                }
            }

            if (!overallScores.Any())
                return new ScoreAndExcluded(null, allExcluded);

            return new ScoreAndExcluded(overallScores.Average(), allExcluded);
        }

        /// <summary>
        /// All on an empty sequence returns true, so a test with only practice results counts as
        /// excluded.
        /// </summary>
        public static bool AreResultsExcluded(this ProfileTest test) => GetVisibleResults(test).All(x => x.IsExcluded);

        /// <summary>
        /// Formats CompletedOn in local time, e.g. "03/7/2024 2:05 PM"; a null CompletedOn gives
        /// null.
        /// </summary>
        public static string GetDateDisplay(this ProfileTest test)
        {
            string date = null;

            if (test.Id != ProfileTest.Covid19TestListFakeId)
            {
                date = test.CompletedOn?.LocalDateTime.ToString("MM/d/yyyy h:mm tt");
            }
            else
            {
                date = "COVID-19 SCREENINGS";
            }
            return date;
        }

        /// <summary>
        /// Chooses the score source by test kind: digits parsed from Display for reaction, impulse
        /// control and inspection time tests, and seconds from Data for number counting. Every
        /// other kind returns the stored Score.
        /// </summary>
        public static double? GetIxvabexOrTimeScore(this ProfileTestResult result)
        {
            if (result.Test.IsReaction() || result.Test.IsImpulseControl() || result.Test.IsInspectionTime())
            {
                if (!string.IsNullOrEmpty(result.Display))
                {
                    // Keeps only digit characters, so "245 ms" becomes "245" and parses to 245; a
                    // Display with no digits gives null.
                    var numeric = new string(result.Display.Where(char.IsDigit).ToArray());
                    if (double.TryParse(numeric, out double numericReactionTime))
                    {
                        return numericReactionTime;
                    }
                }

                return null;
            }
            else if (result.Test.IsNumberCounting())
            {
                if (!string.IsNullOrEmpty(result.Data))
                {
                    NumberCountingTestData data = null;
                    try
                    {
                        // A parse failure is logged and leaves data null, so the method then
                        // returns 0 rather than null.
                        data = Utilities.DeserializeSnakeOrPascal<NumberCountingTestData>(result.Data);
                    }
                    catch (Exception error)
                    {
                        StaticLogger.TryLogException(error);
                    }

                    double millisecondsToCompleteData = data?.MillisecondsToComplete ?? 0;
                    double durationInSeconds = millisecondsToCompleteData / 1000;

                    // Rounds through decimal using the default to-even midpoint rule, so 12345 ms
                    // becomes 12.345 s and then 12.34.
                    return (double)Math.Round((decimal)durationInSeconds, 2);
                }
                else
                {
                    return null;
                }
            }

            return result.Score;
        }
    }
}

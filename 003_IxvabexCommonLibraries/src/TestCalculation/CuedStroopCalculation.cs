/*
 * Scores Cued Stroop results and builds their display summary. GetCuedStroopScore turns an array
 * of trial scores and an error count into a score clamped to 0–100. GetCuedStroopDisplayData sorts
 * a set's trials by reaction time and counts errors per stimulus type. It also collects reaction
 * times per stimulus type and averages each group, scaled by 1000. The two methods share no state
 * and can be called in any order.
 */
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.TestData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvabex.Common.Libraries.TestCalculation
{
    /// <summary>
    /// Performs calculations specifically needed for Cued Stroop
    /// </summary>
    public class CuedStroopCalculation
    {
        /// <summary>
        /// Converts cued stroop trial set into a result
        /// </summary>
        public static decimal GetCuedStroopScore(double[] finalScores, int errorCount)
        {
            var avg = finalScores.AverageOrZero();
            var sum = finalScores.Sum();
            var stdev = finalScores.StdDev();
            var error = (double)errorCount;
            // For nonzero sum and errors e, the first term reduces to -(2/15)·e^2.76, so result =
            // 101.3365 - 2.14·((2/15)·e^2.76 + sum^2.1/240); more errors or a larger sum lowers
            // the score. With errorCount 0 and sum greater than 0, sum/0 is Infinity and the error
            // term becomes 0, giving 101.3365 - 2.14·sum^2.1/240. With sum 0, the division 0/0
            // yields NaN.
            var result = 101.3365 - ((sum * 24) / (sum / Math.Pow(error, 2.1)) / 180 * 100 * (Math.Pow(error, 0.66) / -100) - Math.Pow(sum, 2.1) / 240) * -2.14;

            // NaN arises when sum is 0 (0/0) or negative (a fractional power of a negative
            // number), so those inputs score 0.
            if (double.IsNaN(result) || result < 0)
            {
                result = 0;
            }
            // Caps the result at 100, because a small sum with zero errors gives up to 101.3365.
            if(result > 100)
            {
                result = 100;
            }

            return Convert.ToDecimal(result);
        }
        public static CuedStroopTestDisplayData GetCuedStroopDisplayData(CuedStroopTestData cuedStroopResults)
        {
            var result = new CuedStroopTestDisplayData();
            result.CuedStroopSetNumber = cuedStroopResults.CuedStroopSetNumber;
            // Sorting ascending means every per-type list below, and the combined trialList, holds
            // reaction times from fastest to slowest within each type.
            var trialDataRanked = cuedStroopResults.Trials.OrderBy(i => i.ReactionTime).ToList();
            var trialList = new List<double>();
            var wordCongruentList = new List<double>();
            var wordIncongruentList = new List<double>();
            var wordNeutralList = new List<double>();
            var colorCongruentList = new List<double>();
            var colorIncongruentList = new List<double>();
            var colorNeutralList = new List<double>();
            var colorNeutralFatigueList = new List<double>();
            var colorNeutralAlcoholList = new List<double>();
            var colorNeutralDrugList = new List<double>();
            foreach (var trial in trialDataRanked)
            {
                try
                {
                    var trialType = trial.Stimulus.StimulusType;
                    var isTrialError = trial.IsFailure;
                    // The overall error count includes every stimulus type, including fatigue,
                    // alcohol and drug trials, even though those are left out of
                    // AverageReactionTime.
                    if (isTrialError) result.Errors++;
                    switch (trialType)
                    {
                        case CuedStroopSimulusType.WordCongruent:
                            if (isTrialError) result.ErrorsWordCongruent++;
                            wordCongruentList.Add(trial.ReactionTime);
                            break;
                        case CuedStroopSimulusType.WordIncongruent:
                            if (isTrialError) result.ErrorsWordIncongruent++;
                            wordIncongruentList.Add(trial.ReactionTime);
                            break;
                        case CuedStroopSimulusType.WordNeutral:
                            if (isTrialError) result.ErrorsWordNeutral++;
                            wordNeutralList.Add(trial.ReactionTime);
                            break;
                        case CuedStroopSimulusType.ColorCongruent:
                            if (isTrialError) result.ErrorsColorCongruent++;
                            colorCongruentList.Add(trial.ReactionTime);
                            break;
                        case CuedStroopSimulusType.ColorIncongruent:
                            if (isTrialError) result.ErrorsColorIncongruent++;
                            colorIncongruentList.Add(trial.ReactionTime);
                            break;
                        case CuedStroopSimulusType.ColorNeutral:
                            if (isTrialError) result.ErrorsColorNeutral++;
                            colorNeutralList.Add(trial.ReactionTime);
                            break;

                        case CuedStroopSimulusType.ColorNeutralFatigue:
                            // These three error counts are set to 0 only when at least one trial
                            // of that type appears. A null count therefore means the set had no
                            // such trials, while 0 means trials were present without errors.
                            if (result.ErrorsFatigueNeutral == null) result.ErrorsFatigueNeutral = 0;
                            if (isTrialError) result.ErrorsFatigueNeutral++;
                            colorNeutralFatigueList.Add(trial.ReactionTime);
                            break;
                        case CuedStroopSimulusType.ColorNeutralAlcohol:
                            if (result.ErrorsAlcoholNeutral == null) result.ErrorsAlcoholNeutral = 0;
                            if (isTrialError) result.ErrorsAlcoholNeutral++;
                            colorNeutralAlcoholList.Add(trial.ReactionTime);
                            break;
                        case (CuedStroopSimulusType.ColorNeutralDrug):
                            if (result.ErrorsDrugNeutral == null) result.ErrorsDrugNeutral = 0;
                            if (isTrialError) result.ErrorsDrugNeutral++;
                            colorNeutralDrugList.Add(trial.ReactionTime);
                            break;

                    }
                }
                catch (Exception)
                {

                }
            }
            // The combined list is built type by type rather than in overall sort order, so it is
            // sorted only within each type's block.
            trialList.AddRange(wordCongruentList);
            trialList.AddRange(wordIncongruentList);
            trialList.AddRange(wordNeutralList);
            trialList.AddRange(colorCongruentList);
            trialList.AddRange(colorIncongruentList);
            trialList.AddRange(colorNeutralList);
            // Only the six word and color types go into this array and into AverageReactionTime;
            // fatigue, alcohol and drug neutral trials are left out.
            result.NonFatigueEtcIncludedTrialScores = trialList.ToArray();
            result.AverageReactionTime = trialList.AverageOrZero() * 1000;
            result.AverageColorCongruentTime = colorCongruentList.AverageOrZero() * 1000;
            result.AverageColorIncongruentTime = colorIncongruentList.AverageOrZero() * 1000;
            result.AverageColorNeutralTime = colorNeutralList.AverageOrZero() * 1000;
            result.AverageWordCongruentTime = wordCongruentList.AverageOrZero() * 1000;
            result.AverageWordIncongruentTime = wordIncongruentList.AverageOrZero() * 1000;
            result.AverageWordNeutralTime = wordNeutralList.AverageOrZero() * 1000;

            // These averages are assigned only for non-empty lists, so for types with no trials
            // the properties keep whatever value a new CuedStroopTestDisplayData gives them.
            if (colorNeutralFatigueList.Count > 0)
            {
                result.AverageFatigueNeutral = colorNeutralFatigueList.AverageOrZero() * 1000;
            }
            if (colorNeutralDrugList.Count > 0)
            {
                result.AverageDrugNeutral = colorNeutralDrugList.AverageOrZero() * 1000;
            }
            if (colorNeutralAlcoholList.Count > 0)
            {
                result.AverageAlcoholNeutral = colorNeutralAlcoholList.AverageOrZero() * 1000;
            }

            return result;
        }
    }
}

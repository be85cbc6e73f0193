/*
 * Classifies one test result against the profile's baseline average for reaction time, impulse
 * control or inspection time. GetPassFailStatus picks the measure from the test type, reads that
 * measure's average and baseline test count, parses the result's displayed text into a number with
 * GetTimeScore, and checks it against a band of ±percentage around the average. A skipped result
 * stays skipped, and anything unsupported or without enough baseline data is reported as an
 * inconsistent baseline.
 */
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.WebViews;
using Ixvabex.Common.Libraries.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvabex.Common.Libraries.Helpers
{
    public static class PassFailHelper
    {
        /// <summary>
        /// The Interval and Percent constants equal the ±CI and CI % columns of the "(ms)" rows in
        /// fullText, e.g. 59.79 and 22% for reaction time at .90.
        /// </summary>
        public const double ReactionTimeInterval70 = 37.92;
        public const double ReactionTimeInterval80 = 46.67;
        public const double ReactionTimeInterval90 = 59.79;

        public const double ImpulseControlInterval70 = 76.61;
        public const double ImpulseControlInterval80 = 94.28;
        public const double ImpulseControlInterval90 = 120.80;

        public const double InspectionTimeInterval70 = 27.54;
        public const double InspectionTimeInterval80 = 33.89;
        public const double InspectionTimeInterval90 = 43.43;

        public const double ReactionTimePercent70 = 0.14;
        public const double ReactionTimePercent80 = 0.17;
        public const double ReactionTimePercent90 = 0.22;

        public const double ImpulseControlPercent70 = 0.22;
        public const double ImpulseControlPercent80 = 0.27;
        public const double ImpulseControlPercent90 = 0.35;

        public const double InspectionTimePercent70 = 0.43;
        public const double InspectionTimePercent80 = 0.53;
        public const double InspectionTimePercent90 = 0.68;

        private const string fullText = @"
M (SD1)	M (SD2)			r	SEM1	SEM2	SEdiff	.70 CI	.80 CI	.90 CI	.70 CI %	.80 CI %	.90 CI %
Reaction Time (ms)	261.19 (48.79)	274.33 (54.17)	267.76	51.48	0.75	24.4	27.09	36.46	±37.92	±46.67	±59.79	14%	17%	22%
Reaction Time (IXVABEX)	70.16 (7.47)	68.24 (7.76)			0.74	3.81	3.96	5.5	±5.72	±7.04	±9.02			
Impulse Control (ms)	352.08 (98.84)	343.08 (61.62)	347.58	80.23	0.6	62.51	38.97	73.66	±76.61	±94.28	±120.80	22%	27%	35%
Impulse Control (IXVABEX)	57.93 (8.23)	58.69 (6.66)			0.76	4.03	3.26	5.18	±5.39	±6.63	±8.50			
Inspection Time (ms)	61.51 (35.76)	66.92 (45.39)	64.215	40.575	0.79	16.39	20.8	26.48	±27.54	±33.89	±43.43	43%	53%	68%
Inspection Time (IXVABEX)	93.45 (5.26)	92.66 (6.68)			0.79	2.41	3.06	3.9	±4.06	±4.99	±6.40			
Working Memory (IXVABEX)	66.97 (17.84)	68.85 (17.91)			0.83	7.36	7.38	10.42	±10.84	±13.34	±17.09			
";

        /// <summary>
        /// Only the .90 percentage decides the outcome here.
        /// </summary>
        public static PassFailStatus GetPassFailStatus(ProfileTestResult testResult, Profile profile, WebAveragesContainer averages)
        {
            double range;
            double percentDecimal;
            double? profileTestScore;
            int baselineTestCount;

            // A result already marked skipped keeps that status before any test type or score is
            // looked at.
            if (testResult.PassFailStatusId.GetValueOrDefault() == (int)PassFailStatus.Skipped)
            {
                return PassFailStatus.Skipped;
            }

            if (testResult.Test.IsReaction())
            {
                range = ReactionTimeInterval90;
                percentDecimal = ReactionTimePercent90;
                // The averages are indexed by the measure's enum value.
                profileTestScore = averages.AllAverages[(int)RegulationMeasures.MotionReaction].Score;
                baselineTestCount = averages.AllAverages[(int)RegulationMeasures.MotionReaction].BaselineTestCount;
            }
            else if (testResult.Test.IsImpulseControl())
            {
                range = ImpulseControlInterval90;
                percentDecimal = ImpulseControlPercent90;
                profileTestScore = averages.AllAverages[(int)RegulationMeasures.ImpulseControl].Score;
                baselineTestCount = averages.AllAverages[(int)RegulationMeasures.ImpulseControl].BaselineTestCount;
            }
            else if (testResult.Test.IsInspectionTime())
            {
                range = InspectionTimeInterval90;
                percentDecimal = InspectionTimePercent90;
                profileTestScore = averages.AllAverages[(int)RegulationMeasures.InspectionTime].Score;
                baselineTestCount = averages.AllAverages[(int)RegulationMeasures.InspectionTime].BaselineTestCount;
            }
            else
            {
                return PassFailStatus.InconsistentBaseline;
            }
            var timeScore = GetTimeScore(testResult);

            // At least 9 baseline tests and a parsed score are needed. Example: baseline 250 with
            // 22% gives a pass band of 195–305, so 310 is Failed_TooHigh and 190 Failed_TooLow;
            // the band ends pass.
            if (timeScore == null || profileTestScore == null || baselineTestCount < 9)
            {
                return PassFailStatus.InconsistentBaseline;
            }
            else if (timeScore > (profileTestScore * (1 + percentDecimal)))
            {
                return PassFailStatus.Failed_TooHigh;
            }
            else if (timeScore < (profileTestScore * (1 - percentDecimal)))
            {
                return PassFailStatus.Failed_TooLow;
            }
            else
            {
                return PassFailStatus.Passed;
            }
        }

        /// <summary>
        /// Returns a number for the three timed test types only, else null.
        /// </summary>
        private static double? GetTimeScore(ProfileTestResult testResult)
        {
            if (testResult.Test.IsReaction() || testResult.Test.IsImpulseControl() || testResult.Test.IsInspectionTime())
            {
                // Every non-digit character is removed, including any decimal point or minus sign:
                // "245 ms" becomes "245". Text with no digits leaves an empty string, which fails
                // to parse and gives null.
                var toParse = new string((testResult.Display.Where(char.IsDigit).ToArray()));

                if (double.TryParse(toParse, out var retVal))
                {
                    return retVal;
                }
            }
            return null;
        }

    }
}

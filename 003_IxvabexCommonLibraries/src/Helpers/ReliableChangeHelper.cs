/*
 * Builds the red and yellow change thresholds for every RegulationMeasures value, each with a
 * score type id. Six measures have explicit values, several of which equal the .80 and .70 CI
 * columns of the table text, e.g. 46.67/37.92 for motion reaction and 13.34/10.84 for memory. All
 * other values get 15/10 and a score type chosen by their numeric range.
 */
using Ixvabex.Common.Libraries.Enums;
using System;
using System.Collections.Generic;

namespace Ixvabex.Common.Libraries.Helpers
{
    public static class ReliableChangeHelper
    {

        /// <summary>
        /// Returns a new list, one entry per value from Enum.GetValues, ordered by the enum's
        /// numeric value.
        /// </summary>
        public static List<RedYellowMeasureDifference> GetRedYellowTestDifferencesList()
        {
            string fullText = @"
M (SD1)	M (SD2)			r	SEM1	SEM2	SEdiff	.70 CI	.80 CI	.90 CI	.70 CI %	.80 CI %	.90 CI %
Reaction Time (ms)	261.19 (48.79)	274.33 (54.17)	267.76	51.48	0.75	24.4	27.09	36.46	±37.92	±46.67	±59.79	14%	17%	22%
Reaction Time (IXVABEX)	70.16 (7.47)	68.24 (7.76)			0.74	3.81	3.96	5.5	±5.72	±7.04	±9.02			
Impulse Control (ms)	352.08 (98.84)	343.08 (61.62)	347.58	80.23	0.6	62.51	38.97	73.66	±76.61	±94.28	±120.80	22%	27%	35%
Impulse Control (IXVABEX)	57.93 (8.23)	58.69 (6.66)			0.76	4.03	3.26	5.18	±5.39	±6.63	±8.50			
Inspection Time (ms)	61.51 (35.76)	66.92 (45.39)	64.215	40.575	0.79	16.39	20.8	26.48	±27.54	±33.89	±43.43	43%	53%	68%
Inspection Time (IXVABEX)	93.45 (5.26)	92.66 (6.68)			0.79	2.41	3.06	3.9	±4.06	±4.99	±6.40			
Working Memory (IXVABEX)	66.97 (17.84)	68.85 (17.91)			0.83	7.36	7.38	10.42	±10.84	±13.34	±17.09			
";

            var output = new List<RedYellowMeasureDifference>();
            foreach (var measureType in Enum.GetValues(typeof(RegulationMeasures)))
            {
                // The loop variable is a boxed object, so the cases are constant patterns that
                // match when the boxed enum value is equal.
                switch (measureType)
                {
                    case RegulationMeasures.mBESS: output.Add(new RedYellowMeasureDifference { RegulationMeasureId = (int)measureType, ScoreTypeId = 1, RedChange = 15, YellowChange = 10 }); break;
                    case RegulationMeasures.MotionReaction: output.Add(new RedYellowMeasureDifference { RegulationMeasureId = (int)measureType, ScoreTypeId = 2, RedChange = 46.67, YellowChange = 37.92 }); break;
                    case RegulationMeasures.ImpulseControl: output.Add(new RedYellowMeasureDifference { RegulationMeasureId = (int)measureType, ScoreTypeId = 2, RedChange = 94.28, YellowChange = 76.61 }); break;
                    case RegulationMeasures.InspectionTime: output.Add(new RedYellowMeasureDifference { RegulationMeasureId = (int)measureType, ScoreTypeId = 2, RedChange = 33.89, YellowChange = 27.54 }); break;
                    case RegulationMeasures.Memory: output.Add(new RedYellowMeasureDifference { RegulationMeasureId = (int)measureType, ScoreTypeId = 1, RedChange = 13.34, YellowChange = 10.84 }); break;
                    case RegulationMeasures.NumberCounting: output.Add(new RedYellowMeasureDifference { RegulationMeasureId = (int)measureType, ScoreTypeId = 3, RedChange = 7, YellowChange = 4 }); break;
                    default:
                        // Values 1–58 and 87–93 get score type 1; every other unlisted value gets
                        // score type 4. Both keep red 15 and yellow 10.
                        if ((int)measureType >= 1 && (int)measureType <= 58 ||
                            ((int)measureType >= 87 && (int)measureType <= 93))
                        {
                            output.Add(new RedYellowMeasureDifference { RegulationMeasureId = (int)measureType, ScoreTypeId = 1, RedChange = 15, YellowChange = 10 });
                        }
                        else output.Add(new RedYellowMeasureDifference { RegulationMeasureId = (int)measureType, ScoreTypeId = 4, RedChange = 15, YellowChange = 10 });
                        break;
                }
            };
            return output;
        }
    }
    /// <summary>
    /// Per-measure change thresholds, the red one larger than the yellow in every entry built
    /// above.
    /// </summary>
    public class RedYellowMeasureDifference
    {
        public int RegulationMeasureId { get; set; }
        public int ScoreTypeId { get; set; }
        public double RedChange { get; set; }
        public double YellowChange { get; set; }
    }
}

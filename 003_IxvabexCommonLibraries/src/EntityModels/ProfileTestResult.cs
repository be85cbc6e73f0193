/*
 * Holds one result inside a ProfileTest and a small score/exclusion pair. Test and IsFail are
 * derived from the stored ids on every read. GetScore in ProfileTestExtensions builds the
 * ScoreAndExcluded pair, and it reads Score, Display or Data through GetIxvabexOrTimeScore
 * depending on Test.
 */
using System;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;

namespace Ixvabex.Common.Libraries.EntityModels
{
    public class ProfileTestResult
    {
        public int Id { get; set; }

        public int TestId { get; set; }

        /// <summary>
        /// A plain cast, so a TestId that has no named Tests member still produces an unnamed enum
        /// value.
        /// </summary>
        public Tests Test => (Tests)TestId;

        public double Score { get; set; }

        public string Display { get; set; }

        public bool IsExcluded { get; set; }

        public string Data { get; set; }

        public string DisplayData { get; set; }

        public short? PassFailStatusId { get; set; }

        /// <summary>
        /// True only for Failed_TooHigh or Failed_TooLow; a null status, or any other status such
        /// as Skipped, gives false.
        /// </summary>
        public bool IsFail => 
            PassFailStatusId == (short) PassFailStatus.Failed_TooHigh || 
            PassFailStatusId == (short) PassFailStatus.Failed_TooLow;

        public DateTimeOffset? CompletedOn { get; set; }

        public int? RegulationMeasureId { get; set; }

        /// <summary>
        /// GetVisibleResults drops results with this flag set.
        /// </summary>
        public bool IsPractice { get; set; }

        public short? MeasureRepeatNumber { get; set; }
    }

    /// <summary>
    /// Score is null when no result in the group yielded a number; IsExcluded is true only when
    /// every result in the group was excluded.
    /// </summary>
    public class ScoreAndExcluded
    {
        public ScoreAndExcluded(double? score, bool isExcluded)
        {
            Score = score;
            IsExcluded = isExcluded;
        }

        public double? Score { get; set; }

        public bool IsExcluded { get; set; }
    }
}

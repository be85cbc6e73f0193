/*
 * Holds one completed test session for a profile: its time, score, flags, text fields and the list
 * of per-test results. The extension methods in ProfileTestExtensions read Results and Id to
 * filter results, score measures and build a date label.
 */
using System;
using System.Collections.Generic;

namespace Ixvabex.Common.Libraries.EntityModels
{
    public class ProfileTest
    {
        public int Id { get; set; }

        public DateTimeOffset? CompletedOn { get; set; }

        public double Score { get; set; }

        public string Note { get; set; }

        public bool IsNonBaseline { get; set; }

        /// <summary>
        /// Read-only alias that always equals IsNonBaseline.
        /// </summary>
        public bool IsEvent => IsNonBaseline;

        public bool IsExcluded { get; set; }

        public string Symptoms { get; set; }

        public string Metadata { get; set; }

        /// <summary>
        /// The ProfileTestExtensions methods enumerate this list directly, so it must be non-null
        /// before any of them are called.
        /// </summary>
        public IList<ProfileTestResult> Results { get; set; }

        public int? OrganizationProtocolId { get; set; }

        public bool IsIncomplete { get; set; }

        /// <summary>
        /// GetDateDisplay shows a fixed "COVID-19 SCREENINGS" label instead of a date for a test
        /// with this Id.
        /// </summary>
        public const int Covid19TestListFakeId = -1;

        public string Name { get; set; }

        public string AdministeredAccountEmail { get; set; }

        public string AdministeredCode { get; set; }

        public int? AdministeredCodeId { get; set; }
    }
}

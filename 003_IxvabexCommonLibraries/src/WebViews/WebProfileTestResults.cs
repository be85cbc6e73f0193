/*
 * Builds the display data for one measure of a profile test. The measure's results are reduced to
 * one rounded average in Score, which then drives the percentile lookup and, for some measures, a
 * fall-risk flag taken from the builder's norm helper. Each raw result is wrapped in a
 * WebProfileTestResult that carries a per-test sequence number. A second constructor fills the
 * same shape straight from a symptoms container.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.Helpers;
using Ixvabex.Common.Libraries.TestData;
using static Ixvabex.Common.Libraries.Enums.Enumerations;
using Tests = Ixvabex.Common.Libraries.Enums.Tests;

namespace Ixvabex.Common.Libraries.WebViews {
    public class WebProfileTestResults {

		#region Properties
		/// <summary>
		/// Backing field for Score, hidden from the debugger view.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double? ld;
        public string MeasureName { get; }
        public string Display { get; }
        public double? Score => this.ld;
        public double? PercentChange { get; set; }
        public double? ScoreChange { get; set; }
        public RedYellowMeasureDifference RedYellowMeasureDifference { get; set; }
        public int? FallRiskTypeId { get; }
        public bool HasDuplicateTests { get; }
        public double? PercentileNumber { get; }
        public string PercentileDescription { get; }
        public List<WebProfileTestResult> Results { get; }
		public bool Skipped { get; } = false;
		#endregion

		#region Constructors
		internal WebProfileTestResults(ProfileTest test, RegulationMeasure measure, IEnumerable<ProfileTestResult> results, WebProfileBuilder builder) {

			// On any null input the constructor returns early, so every property, Results
			// included, stays null and Skipped stays false.
			if (test == null || measure == null || results == null ||
				builder?.NormHelper == null)
				return;
			this.MeasureName = measure.Name;
			var profile = builder.Profile;
			// A missing CompletedOn falls back to the default DateTimeOffset.
			var completedDate = test.CompletedOn.GetValueOrDefault().LocalDateTime;
			var organization = builder.Organization;
			var groupResults = test.GetResultsForMeasure(measure.RegulationMeasureId);
			// True only when every result is excluded; in that case all of them are averaged
			// instead of none.
			var hasExcludedResult = groupResults.All(x => x.IsExcluded);
			var usableNumbers = new List<double>();
			foreach (var groupResult in groupResults) {
				if (!groupResult.IsExcluded || hasExcludedResult) {
					// A failed result adds a fixed value chosen by test type. For example, one
					// failed reaction result (1000) and one passing result scoring 200 average to
					// 600.
					if (groupResult.PassFailStatusId == (short)ResultStatus.Fail)
					{
						if (groupResult.Test.IsReaction())
						{
							usableNumbers.Add(1000);
						}
						else if (groupResult.Test.IsImpulseControl())
                        {
							usableNumbers.Add(1500);
						}
						else if (groupResult.Test.IsInspectionTime())
						{
							usableNumbers.Add(300);
						}
						else if (groupResult.Test.IsNumberCounting())
						{
							usableNumbers.Add(45);
						}
						else
						{
						usableNumbers.Add(0);
						}
					}
					else
					{
						// Passing results with no ixvabex or time score are left out of the average.
						var score = groupResult.GetIxvabexOrTimeScore();
						if (score.HasValue)
							usableNumbers.Add(score.Value);
					}
				}
			}
			// Rounds to two decimals; with no usable numbers, Score is null.
			if (usableNumbers.Any()) {
				this.ld = Math.Round(usableNumbers.Average(), 2);
			} else {
				this.ld = null;
			}
			var normHelper = builder.NormHelper;
			// Without a profile or birth date, age and the percentile stay null.
			int? age = profile?.BirthDate?.DateTime.GetAgeInYears();
			if (age.HasValue)
				this.PercentileNumber = normHelper.GetPercentile(
					measure.RegulationMeasureId,
					profile.Gender,
					age.Value,
					this.Score);
			// Called even when PercentileNumber is null.
			this.PercentileDescription = normHelper.GetPercentileDescription(
				this.PercentileNumber);
			this.RedYellowMeasureDifference = builder.GetRedYellowMeasureDifference(measure.RegulationMeasureId);
			// A null age fails the `>= 60` test, so a profile with no birth date gets no fall-risk
			// value.
			if (organization != null && profile != null && organization.FallRiskStampEnabled && age >= 60) {
				// Fall Risk Stamp Enabled? Set the valid for fall risk.
				if (measure.RegulationMeasureId == (int)Measures.FallRiskTest || 
				    measure.RegulationMeasureId == (int)Measures.NumberCountingSuperSimple ||
				    measure.RegulationMeasureId == (int)Measures.ChairStand ) {
					var norms = normHelper.GetReferenceNorms(
						measure.RegulationMeasureId,
						profile.Gender,
						age.Value);
					// FallRiskTypeId stays null when there are no norms or no entry under key 25.
					// ChairStand is flagged when its score is above that norm, and the other
					// measures when their score is below it. A null Score makes both comparisons
					// false, which gives 0.
					if (norms != null && norms.ContainsKey(25)) {
						// number below is for being valid for fall risk
						if (measure.RegulationMeasureId == (int)Measures.ChairStand && this.Score > norms[25]) 
							this.FallRiskTypeId = 1;
						else if (measure.RegulationMeasureId != (int)Measures.ChairStand && this.Score < norms[25]) 
							this.FallRiskTypeId = 1;
						else
							this.FallRiskTypeId = 0;
					}

				}
			}
			
			// Repeated OrganizationSurvey results alone do not count as duplicates.
			this.HasDuplicateTests = results
				.GroupBy(x => x.Test)
				.Any(x => x.Key != Tests.OrganizationSurvey && x.Count() > 1);
			this.Results = new List<WebProfileTestResult>();
			foreach (var result in results) {
				int? testNumber = null;
				// Numbers each result by how many earlier results share its test. For example,
				// three results with tests A, A, B are numbered 1, 2, 1; without duplicates, every
				// result gets 1.
				if (this.HasDuplicateTests) {
					testNumber = this.Results.Count(x => x.Test == result.Test) + 1;
				} else {
					testNumber = 1;
				}
				this.Results.Add(new WebProfileTestResult(
					result,
					completedDate,
					testNumber,
					builder: builder));
			}
			Display = this.Score?.ToString();
			// True when every result failed, and also when results is empty.
			this.Skipped = results.All(x => x.PassFailStatusId == (int) ResultStatus.Fail);
		}

		/// <summary>
		/// MeasureName, percentile and fall-risk values stay unset here; a null Skipped becomes
		/// false.
		/// </summary>
		internal WebProfileTestResults(SymptomsContainer symptoms) {
			this.ld = symptoms.Score;
			Display = symptoms.Score.ToString();
			this.Results = symptoms.Symptoms.Select(i => new WebProfileTestResult(i)).ToList();
			this.Skipped = symptoms.Skipped.GetValueOrDefault();
		}

		#endregion

	}
}

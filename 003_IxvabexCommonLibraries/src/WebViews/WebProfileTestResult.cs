/*
 * Turns either a symptom score or one stored test result into a read-only web view model with a
 * name, a rounded score, a display string, an optional pass verdict and a list of DetailRow lines.
 * The result constructor chooses one branch by the test kind. A skipped result gets fixed
 * "Skipped" rows. Known tests deserialize their Data or DisplayData payload and emit one row per
 * measure, flagging out-of-range values. Surveys are matched against the builder's
 * OrganizationSurveys to label answers and total PHQ-9 or GAD-7 scores, and any other test gets a
 * single row. DidPass is filled from the result's status last, only when the survey branch left it
 * unset.
 */
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.EntityModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.Utils;
using Ixvabex.Common.Libraries.TestData;

namespace Ixvabex.Common.Libraries.WebViews
{
	/// <summary>
	/// Every property is get-only, so all state is fixed by the two internal constructors and never
	/// changes afterwards.
	/// </summary>
	public class WebProfileTestResult
	{
		#region Properties and Fields

		/// <summary>
		/// Created eagerly, so it is an empty list rather than null when a constructor returns
		/// early.
		/// </summary>
		public List<DetailRow> DetailRows { get; } = new List<DetailRow>();

		public int ProfileTestResultId { get; }

		/// <summary>
		/// Set only in the survey branch, when the survey id is the Covid19 survey.
		/// </summary>
		public bool IsCovid { get; } = false;

		public bool IsPhq9 { get; } = false;

		public bool IsGad7 { get; } = false;

		public bool IsExcluded { get; }

		public string Name { get; }

		public double Score { get; }

		public string Display { get; }

		public DateTime? CompletedOn { get; }

		/// <summary>
		/// Null means no verdict: no COVID survey result and a status other than Passed, Failed or
		/// Abnormal (Skipped included).
		/// </summary>
		public bool? DidPass { get; }

		public bool Skipped { get; } = false;

		/// <summary>
		/// Left at its default value when the instance is built from a Symptom.
		/// </summary>
		public Tests Test { get; }

		/// <summary>
		/// Null unless a PHQ-9 survey was read; it then holds the summed answers of the scored
		/// questions.
		/// </summary>
		public int? Phq9Score { get; }

		public int? Gad7Score { get; }

		#endregion
		#region Builder

		/// <summary>
		/// Uses the three-argument DetailRow with no ordinal number. Test, CompletedOn and DidPass
		/// stay at their defaults, and Display is the score's plain ToString.
		/// </summary>
		internal WebProfileTestResult(Symptom symptom)
		{
			Name = symptom.Name;
			Score = symptom.Score;
			Display = symptom.Score.ToString();

			DetailRows.Add(new DetailRow(Name, Display, null));
		}

		/// <summary>
		/// Initialize from a test result.
		/// </summary>
		internal WebProfileTestResult(ProfileTestResult result, DateTime? completedOn, int? ordinalTestNumber, WebProfileBuilder builder)
		{
			// With no builder the instance stays blank: null Name, zero Score, no rows and no
			// DidPass, without any exception.
			if (builder == null)
				return;

			#region Variables/Support
			// Time tests are renamed "Time" and show result.Display as it is, instead of a number
			// formatted from the score.
			bool isTimeTest = result.Test.IsReaction() || result.Test.IsImpulseControl() || result.Test.IsInspectionTime();
			#endregion

			Test = result.Test;

			// The passed completedOn is only a fallback; the result's own completion time wins
			// when it has one.
			if (result.CompletedOn.HasValue)
			{
				completedOn = result.CompletedOn.Value.DateTime;
			}
			CompletedOn = completedOn;
			ProfileTestResultId = result.Id;
			IsExcluded = result.IsExcluded;
			Name = (isTimeTest) ? "Time" : result.Test.DescriptionAttr();
			// Score prefers the alternate value when GetIxvabexOrTimeScore yields one, and falls
			// back to the raw score. Either way it is rounded to two places, e.g. 12.3456 becomes
			// 12.35.
			var displayValue = result.GetIxvabexOrTimeScore();
			if (!displayValue.HasValue)
			{
				Score = Math.Round(result.Score, 2);
			}
			else
			{
				Score = Math.Round(displayValue.Value, 2);
			}
			// Display is built from the raw result.Score, not the alternate value, so Score and
			// Display can differ. For example, 87.5 shows "87.5" and 90 shows "90".
			Display = (!isTimeTest) ? result.Score.ToString("0.##") : result.Display;

			#region Determine if this was skipped
			int? passFailStatus = result.PassFailStatusId;
			int skippedStatus = (int)PassFailStatus.Skipped;
			// A null status is not equal to Skipped, so it falls through to the other branches.
			if (passFailStatus == skippedStatus)
			{
				Skipped = true;

				// The skipped rows reuse the labels that the result branches below emit, so a
				// skipped test shows the same table with "Skipped" in every value.
				if (result.Test.IsMemory())
				{
					DetailRows.Add(new DetailRow("Working Memory", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Delayed Recall", "Skipped", ordinalTestNumber));
				}
				else if (result.Test.IsCuedStroopTouch())
				{
					DetailRows.Add(new DetailRow("Errors", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Total Time", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Average Reaction Time", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Average Word Congruent", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Word Congruent Errors", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Average Word Incongruent", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Word Incongruent Errors", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Average Word Neutral", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Word Neutral Errors", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Average Color Congruent", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Color Congruent Errors", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Average Color Incongruent", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Color Incongruent Errors", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Average Color Neutral", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Color Neutral Errors", "Skipped", ordinalTestNumber));
				}
				else if (result.Test.IsImpulseControl())
				{
					DetailRows.Add(new DetailRow("Total Errors", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Time", "Skipped", ordinalTestNumber));
				}
				else if (result.Test.IsCobaltArmsExtended())
				{
					DetailRows.Add(new DetailRow("Wobble Score", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Sweep Score", "Skipped", ordinalTestNumber));
				}
				else if (result.Test.IsSitToStand())
				{
					DetailRows.Add(new DetailRow("Mean Power (W)", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Allometric Power (W/m^2)", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Relative Power (W/kg)", "Skipped", ordinalTestNumber));
				}
				else if (result.Test == Tests.NumberCounting15 || result.Test == Tests.NumberCounting20 || result.Test == Tests.NumberCounting24)
				{
					DetailRows.Add(new DetailRow("Errors", "Skipped", ordinalTestNumber));
					DetailRows.Add(new DetailRow("Time to Complete", "Skipped", ordinalTestNumber));
				}
				else
				{
					// Any other skipped test gets one row labelled with Name.
					DetailRows.Add(new DetailRow(Name, "Skipped", ordinalTestNumber));
				}
			}
			#endregion
			#region Non-Skipped Tests
			else if (result.Test.IsMemory() && result.Data != null)
			{
				#region Memory
				MemoryTestData memoryTestData = null;
				memoryTestData = Utilities.TryDeserializeSnakeOrPascal<MemoryTestData>(result.Data);
				// A missing or undeserializable payload counts as 0. Working Memory is flagged at
				// 1 or less (0 and 1 are flagged, 2 is not). Delayed Recall is never flagged.
				int? wmCount = memoryTestData?.WorkingMemoryCount ?? 0;
				DetailRows.Add(new DetailRow("Working Memory", wmCount.ToString(), ordinalTestNumber, wmCount.Value <= 1));

				int? correctDelayedCount = memoryTestData?.CorrectDelayedRecallCount ?? 0;
				DetailRows.Add(new DetailRow("Delayed Recall", correctDelayedCount.ToString(), ordinalTestNumber, false));
				#endregion
			}
			else if ((result.Test == Tests.CuedStroop || result.Test == Tests.CuedStroopTouch) && !string.IsNullOrEmpty(result.DisplayData))
			{
				#region Cued Stroop
				CuedStroopTestDisplayData cariDictionary = null;
				// Cued Stroop reads DisplayData, not Data, unlike the memory and counting
				// branches.
				cariDictionary = Utilities.TryDeserializeSnakeOrPascal<CuedStroopTestDisplayData>(result.DisplayData);

				int timedoutErrors = cariDictionary?.Errors ?? 0;
				DetailRows.Add(new DetailRow("Errors", timedoutErrors.ToString(), ordinalTestNumber, false));

				// A null payload gives a zero TimeSpan. Total seconds show two decimals, e.g. 42.5
				// s becomes "42.50 seconds".
				TimeSpan totalTime = cariDictionary?.TimeToComplete ?? new TimeSpan();
				DetailRows.Add(new DetailRow("Total Time", totalTime.TotalSeconds.ToString("0.00") + " seconds", ordinalTestNumber, false));

				// The per-condition rows go through the helpers at the end of the class, so a
				// missing measure reads "Incomplete" rather than 0.
				DetailRows.Add(CuedStroopAverageDetailRow("Average Reaction Time", cariDictionary?.AverageReactionTime, ordinalTestNumber));

				DetailRows.Add(CuedStroopAverageDetailRow("Average Word Congruent", cariDictionary?.AverageWordCongruentTime, ordinalTestNumber));
				DetailRows.Add(CuedStroopErrorsDetailRow("Word Congruent Errors", cariDictionary?.ErrorsWordCongruent, ordinalTestNumber));

				DetailRows.Add(CuedStroopAverageDetailRow("Average Word Incongruent", cariDictionary?.AverageWordIncongruentTime, ordinalTestNumber));
				DetailRows.Add(CuedStroopErrorsDetailRow("Word Incongruent Errors", cariDictionary?.ErrorsWordIncongruent, ordinalTestNumber));

				DetailRows.Add(CuedStroopAverageDetailRow("Average Word Neutral", cariDictionary?.AverageWordNeutralTime, ordinalTestNumber));
				DetailRows.Add(CuedStroopErrorsDetailRow("Word Neutral Errors", cariDictionary?.ErrorsWordNeutral, ordinalTestNumber));

				DetailRows.Add(CuedStroopAverageDetailRow("Average Color Congruent", cariDictionary?.AverageColorCongruentTime, ordinalTestNumber));
				DetailRows.Add(CuedStroopErrorsDetailRow("Color Congruent Errors", cariDictionary?.ErrorsColorCongruent, ordinalTestNumber));

				DetailRows.Add(CuedStroopAverageDetailRow("Average Color Incongruent", cariDictionary?.AverageColorIncongruentTime, ordinalTestNumber));
				DetailRows.Add(CuedStroopErrorsDetailRow("Color Incongruent Errors", cariDictionary?.ErrorsColorIncongruent, ordinalTestNumber));

				DetailRows.Add(CuedStroopAverageDetailRow("Average Color Neutral", cariDictionary?.AverageColorNeutralTime, ordinalTestNumber));
				DetailRows.Add(CuedStroopErrorsDetailRow("Color Neutral Errors", cariDictionary?.ErrorsColorNeutral, ordinalTestNumber));

				// The fatigue, alcohol and drug pairs are added only when their average exists.
				// The paired errors row can still read "Incomplete" if its count is null.
				if (cariDictionary?.AverageFatigueNeutral != null)
				{
					DetailRows.Add(CuedStroopAverageDetailRow("Average Fatigue Neutral", cariDictionary?.AverageFatigueNeutral, ordinalTestNumber));
					DetailRows.Add(CuedStroopErrorsDetailRow("Fatigue Neutral Errors", cariDictionary?.ErrorsFatigueNeutral, ordinalTestNumber));
				}

				if (cariDictionary?.AverageAlcoholNeutral != null)
				{
					DetailRows.Add(CuedStroopAverageDetailRow("Average Alcohol Neutral", cariDictionary?.AverageAlcoholNeutral, ordinalTestNumber));
					DetailRows.Add(CuedStroopErrorsDetailRow("Alcohol Neutral Errors", cariDictionary?.ErrorsAlcoholNeutral, ordinalTestNumber));
				}

				if (cariDictionary?.AverageDrugNeutral != null)
				{
					DetailRows.Add(CuedStroopAverageDetailRow("Average Drug Neutral", cariDictionary?.AverageDrugNeutral, ordinalTestNumber));
					DetailRows.Add(CuedStroopErrorsDetailRow("Drug Neutral Errors", cariDictionary?.ErrorsDrugNeutral, ordinalTestNumber));
				}
				#endregion
			}
			else if (result.Test.IsCobaltArmsExtended() && !string.IsNullOrEmpty(result.DisplayData))
			{
				#region Cobalt Arms
				CobaltArmsExtendedTestDisplayData ccaeDictionary = null;
				ccaeDictionary = Utilities.TryDeserializeSnakeOrPascal<CobaltArmsExtendedTestDisplayData>(result.DisplayData);
				// Both scores are shown with two decimals and flagged when 0 or below, which
				// includes a missing payload read as 0.
				DetailRows.Add(new DetailRow("Wobble Score", (ccaeDictionary?.WobbleScore ?? 0d).ToString("F2"), ordinalTestNumber, (ccaeDictionary?.WobbleScore ?? 0d) <= 0d));
				DetailRows.Add(new DetailRow("Sweep Score", (ccaeDictionary?.SweepScore ?? 0d).ToString("F2"), ordinalTestNumber, (ccaeDictionary?.SweepScore ?? 0d) <= 0d));
				#endregion
			}
			else if (result.Test == Tests.SitToStand && !string.IsNullOrEmpty(result.DisplayData))
			{
				#region Sit To Stand
				SitToStandDisplayData stsDictionary = null;
				stsDictionary = Utilities.TryDeserializeSnakeOrPascal<SitToStandDisplayData>(result.DisplayData);

				// Each power row is added only when its value exists, so this branch yields zero
				// to three rows; a null payload yields none.
				if (stsDictionary != null)
				{
					if (stsDictionary.StsMeanPower != null)
					{
						DetailRows.Add(new DetailRow("Mean Power (W)", stsDictionary.StsMeanPower?.ToString("0.0"), ordinalTestNumber, false));
					}

					if (stsDictionary.AllometricStsPower != null)
					{
						DetailRows.Add(new DetailRow("Allometric Power (W/m^2)", stsDictionary.AllometricStsPower?.ToString("0.0"), ordinalTestNumber, false));
					}

					if (stsDictionary.RelativeStsPower != null)
					{
						DetailRows.Add(new DetailRow("Relative Power (W/kg)", stsDictionary.RelativeStsPower?.ToString("0.0"), ordinalTestNumber, false));
					}
				}
				#endregion
			}
			else if (result.Test.IsCobaltHeadRotation())
			{
				#region Cobalt Head Rotation
				// One row with the default flag, reusing Name and the Display already computed.
				DetailRows.Add(new DetailRow(Name, Display, ordinalTestNumber));
				#endregion
			}
			else if ((result.Test == Tests.NumberCounting15 || result.Test == Tests.NumberCounting20 || result.Test == Tests.NumberCounting24) && result.Data != null)
			{
				#region Number Counting
				var ncDictionary = Utilities.TryDeserializeSnakeOrPascal<NumberCountingTestData>(result.Data);

				var errors = ncDictionary?.ErrorCount ?? 0;
				// The error count is flagged only above 10, e.g. 11 is flagged and 10 is not.
				DetailRows.Add(new DetailRow("Errors", errors.ToString(), ordinalTestNumber, errors > 10));

				// Milliseconds become seconds, e.g. 45000 becomes 45, flagged only above 60.
				// Display is then overwritten with this seconds value, replacing the score string
				// set earlier.
				var time = ncDictionary?.MillisecondsToComplete ?? 0;
				var timeSeconds = time / 1000;
				var timeSecondsDecimal = Math.Round((decimal)timeSeconds, 2);
				DetailRows.Add(new DetailRow("Time to Complete", string.Format("{0} seconds", timeSecondsDecimal), ordinalTestNumber, timeSeconds > 60));

				Display = timeSecondsDecimal.ToString();
				#endregion
			}
			else if (result.Test == Tests.MultipleObjectTracking && result.Data != null)
			{
				#region MOT
				var motDict = Utilities.TryDeserializeSnakeOrPascal<MultipleObjectTrackingTestData>(result.Data);
				// Sums each trial's "correctTargets" entry after Convert.ToInt32, e.g. trials
				// holding 3, 4 and 2 give 9. No trials or no payload gives 0.
				var correctTargets = 0;

				if (motDict?.Trials != null)
				{
					for (int i = 0; i < motDict?.Trials?.Count; i++)
					{
						var trialCorrectData = motDict?.Trials?[i].DataDict["correctTargets"];
						int trialCorrect = Convert.ToInt32(trialCorrectData);
						correctTargets += trialCorrect;
					}
				}
				DetailRows.Add(new DetailRow("Correct Targets", correctTargets.ToString(), ordinalTestNumber, false));
				#endregion
			}
			else if ((result.Test == Tests.OrganizationSurvey || result.Test.IsVOMS()) && !string.IsNullOrEmpty(result.Data))
			{
				#region OrganizationSurvey and VOMS
				OrganizationSurvey data = null;
				// Uses the throwing deserializer. On failure the error is logged and the
				// constructor returns with no rows, which also skips the DidPass step at the end.
				try
				{
					data = Utilities.DeserializeSnakeOrPascal<OrganizationSurvey>(result.Data);
				}
				catch (Exception ex)
				{
					StaticLogger.TryLogException(ex);
					return;
				}
				// A survey with no matching definition in the builder also returns early, leaving
				// no rows and no DidPass.
				var surveys = builder.OrganizationSurveys.ToList();
				var details = surveys.FirstOrDefault(x => x.OrganizationSurveyId == data.OrganizationSurveyId); //Never use SingleOrDefault!!!
				if (details == null)
					return;

				// The survey definition's name replaces the test description as the row title.
				Name = details.Name;

				var organizationSurveyPassed = true;

				int? questionTotal = null; //only set when questionnaire is PHQ9 or GAD7
				// These flags are set before the answer loop because the loop reads them to choose
				// scoring.
				if (data.OrganizationSurveyId == (int)StandardOrganizationSurveys.Phq9)
				{
					IsPhq9 = true;
				}
				else if (data.OrganizationSurveyId == (int)StandardOrganizationSurveys.Gad7)
				{
					IsGad7 = true;
				}

				foreach (var question in data.Answers)
				{
					// Answers whose item id is not in the definition are skipped. The row label is
					// the item text.
					var survey = details.Items.FirstOrDefault(x => x.OrganizationSurveyItemId == question.OrganizationSurveyItemId);  //Never use SingleOrDefault!!!
					if (survey == null)
						continue;
					var position = survey.Position;
					var value = survey.Text;
					var valueDescription = "";
					var valueDisplay = "";
					// Free text wins. Otherwise the selected options' texts are joined in the
					// order of survey.Items, not the order of selection, e.g. "Yes, Often".
					// Descriptions are joined the same way.
					if (!string.IsNullOrEmpty(question.FreeFormAnswer))
					{
						valueDisplay = question.FreeFormAnswer;
					}
					else
					{
						var rawValues = survey.Items.Where(x => question.SelectedAnswerIds.Contains(x.OrganizationSurveyItemAnswerId)).Select(x => x.Text);
						var rawDescriptions = survey.Items.Where(x => question.SelectedAnswerIds.Contains(x.OrganizationSurveyItemAnswerId)).Select(x => x.Description);
						valueDisplay = string.Join(", ", rawValues);
						valueDescription = string.Join(", ", rawDescriptions);
					}

					var rr = new DetailRow(value, valueDisplay, ordinalTestNumber);

					if (data.OrganizationSurveyId == (int)StandardOrganizationSurveys.Covid19)
					{
						#region COVID-19 questionnaire logic

						// The builder decides each COVID answer. One failing answer makes the
						// whole survey fail.
						OrganizationSurveyItem wosi = builder.SetCovidPassFailStatus(question);
						rr.IsFlagged = !wosi.DidPass;

						if (wosi.DidPass == false)
						{
							organizationSurveyPassed = false;
						}
						#endregion
					}

					if (IsPhq9 || IsGad7)
					{
						#region PHQ9 or GAD7 questionnaire logic
						// The total starts at 0 only for PHQ-9 or GAD-7 and only once an answer
						// matches, so it stays null otherwise.
						if (!questionTotal.HasValue)
							questionTotal = 0;

						rr.ValueDescription = valueDescription;
						try
						{
							// Non-numeric displays, such as free text or several joined options,
							// fail to parse and add nothing. Scored questions are flagged at 2 or
							// more and summed. The last PHQ-9 or GAD-7 item is flagged at 1 or
							// more but is not summed. For example, answers 2 and 1 give a total of
							// 3 and flag only the first.
							var parsed = int.TryParse(valueDisplay, out int valueInt);
							if (parsed == true)
							{
								if (IsPhq9 && position <= (int)Phq9Questions.Nine)
								{
									if (valueInt >= 2)
									{
										rr.IsFlagged = true;
									}
									questionTotal += valueInt;
								}
								else if (IsPhq9 && position == (int)Phq9Questions.Ten && valueInt >= 1)
								{
									rr.IsFlagged = true;
								}
								else if (IsGad7 && position <= (int)Gad7Questions.Seven)
								{
									if (valueInt >= 2)
									{
										rr.IsFlagged = true;
									}
									questionTotal += valueInt;
								}
								else if (IsGad7 && position == (int)Gad7Questions.Eight && valueInt >= 1)
								{
									rr.IsFlagged = true;
								}
							}
						}
						catch (Exception ex)
						{
							StaticLogger.TryLogException(ex);
						}
						#endregion
					}

					// Rows with an empty Value show "Skip".
					if (string.IsNullOrEmpty(rr.Value))
					{
						rr.Value = "Skip";
					}

					DetailRows.Add(rr);
				}

				if (IsPhq9)
				{
					// 0 plus a null total stays null, so a PHQ-9 or GAD-7 survey with no matched
					// answers ends with a null score.
					if (!Phq9Score.HasValue) Phq9Score = 0;
					Phq9Score += questionTotal;
				}
				else if (IsGad7)
				{
					if (!Gad7Score.HasValue) Gad7Score = 0;
					Gad7Score += questionTotal;
				}

				// Setting DidPass here means the status-based step below cannot override the COVID
				// verdict.
				if (data.OrganizationSurveyId == (int)StandardOrganizationSurveys.Covid19)
				{
					IsCovid = true;
					DidPass = organizationSurveyPassed;
				}
				#endregion
			}
			#endregion
			#region Default
			else
			{
				bool isFlagged = false;
				// Both balance tests are flagged below 90, judged on the rounded Score.
				if ((Test == Tests.FeetTogetherEyesClosed || Test == Tests.FeetTogetherEyesOpen) && Score < 90)
				{
					isFlagged = true;
				}
				else if (Test == Tests.SimpleReactionMotion || Test == Tests.ImpulseControl)
				{
					// Impulse control gets its Total Errors row before the main row.
					if (result.DisplayData != null && Test == Tests.ImpulseControl)
					{
						var rtDict = Utilities.TryDeserializeSnakeOrPascal<ReactionTimeDisplayData>(result.DisplayData);
						if (rtDict != null && rtDict.TotalErrors != null)
						{
							DetailRows.Add(new DetailRow("Total Errors", rtDict.TotalErrors.ToString(), ordinalTestNumber, false));
						}
					}
					try
					{
						// The time is parsed from Display after "ms" is stripped, e.g. "1200 ms"
						// gives 1200. That flags simple reaction (above 1000) but not impulse
						// control (above 1500). Displays that are not whole numbers fail
						// conversion and stay unflagged.
						string score = Display.Replace("ms", "").Trim();
						int time = Convert.ToInt32(score);
						if (Test == Tests.SimpleReactionMotion && time > 1000)
							isFlagged = true;
						if (Test == Tests.ImpulseControl && time > 1500)
							isFlagged = true;
					}
					catch (Exception)
					{
						isFlagged = false;
					}
				}


				DetailRows.Add(new DetailRow(Name, Display, ordinalTestNumber, isFlagged));
			}
			#endregion

			#region Set DidPass field.
			// Status only fills a verdict that is still unset: Passed gives true, and Failed or
			// Abnormal gives false.
			if (!DidPass.HasValue && result.PassFailStatusId == (int)PassFailStatus.Passed)
				DidPass = true;

			if (!DidPass.HasValue && (result.PassFailStatusId == (int)PassFailStatus.Failed
				|| result.PassFailStatusId == (int)PassFailStatus.Abnormal))
				DidPass = false;
			#endregion
		}

		#endregion
		#region Methods

		/// <summary>
		/// A null count reads "Incomplete" and is never flagged. Counts above 4 are flagged, e.g. 5
		/// is flagged and 4 is not.
		/// </summary>
		private DetailRow CuedStroopErrorsDetailRow(string rowName, int? value, int? ordinalTestNumber)
		{
			string displayValue = value != null ? value.Value.ToString() : "Incomplete";

			return new DetailRow(rowName, displayValue.ToString(), ordinalTestNumber, value != null && value.Value > 4);
		}

		private DetailRow CuedStroopAverageDetailRow(string rowName, double? value, int? ordinalTestNumber)
		{
			// The "###" format rounds to a whole number, e.g. 512.6 gives "513 ms". A value of 0
			// formats to no digits, so it reads " ms".
			string displayValue = value != null ? value.Value.ToString("###") + " ms" : "Incomplete";

			return new DetailRow(rowName, displayValue.ToString(), ordinalTestNumber);
		}

		#endregion
	}
}

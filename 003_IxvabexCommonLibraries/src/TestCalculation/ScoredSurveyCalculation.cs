/*
 * Scores a filled-in survey response against its reference survey and builds one display row per
 * reference question, plus an optional total. The JSON overload deserializes the response, looks
 * up the reference survey with the same id and passes both to the main overload. The main overload
 * walks the reference questions in order and matches each to a response answer by item id. It
 * builds the answer text and, for surveys 8, 9 and 21, adds row scores to a running total that is
 * then turned into a labelled band.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.Utils;

namespace Ixvabex.Common.Libraries.TestCalculation
{
	/// <summary>
	/// TotalScore and ScoreDescription stay null unless a response is given and the survey id is 8,
	/// 9 or 21.
	/// </summary>
	public class ScoredSurveyResult {
		public int? TotalScore { get; set; }
		public string ScoreDescription { get; set; }
		public int OrganizationSurveyId { get; set; }
		public string SurveyName { get; set; }
		public List<ScoredSurveyRow> Rows = new List<ScoredSurveyRow>();
	}
	public class ScoredSurveyRow
	{
		public string QuestionText { get; set; }
		public string AnswerText { get; set; }
		public string AnswerDescription { get; set; }
		/// <summary>
		/// Stays null when a row is not scored, such as free text or a position outside the scored
		/// range.
		/// </summary>
		public int? RowScore { get; set; }
		/// <summary>
		/// Only ever set to true, so null means the row is not flagged.
		/// </summary>
		public bool? IsFlagged { get; set; }
	}
	public class ScoredSurveyCalculation
	{
		public static ScoredSurveyResult GetScoreResult(List<OrganizationSurvey> allSurveys, string dataJson)
		{
			var data = dataJson.DeserializeSnakeOrPascal<OrganizationSurvey>();
			// Returns null when no reference survey has the response's id.
			var referenceSurvey = allSurveys.FirstOrDefault(x => x.OrganizationSurveyId == data.OrganizationSurveyId);
			if (referenceSurvey == null)
				return null;
			var ret = GetScoreResult(referenceSurvey, data);
			return ret;
		}
		/// <summary>
		/// With a null response nothing is scored, and rows with empty answers are added only when
		/// isForExcel is true.
		/// </summary>
		public static ScoredSurveyResult GetScoreResult(OrganizationSurvey referenceSurvey, OrganizationSurvey surveyResponse, bool isForExcel = false)
		{
			var result = new ScoredSurveyResult() {OrganizationSurveyId = referenceSurvey.OrganizationSurveyId, SurveyName = referenceSurvey.Name};
			int totalScore = 0;
			foreach (var referenceQuestion in referenceSurvey.Items)
			{
				if (surveyResponse == null)
				{
					if (isForExcel)
					{
						result.Rows.Add(new ScoredSurveyRow()
						{
							QuestionText = referenceQuestion.Text,
							AnswerText = ""
						});
					}
					continue;
				}
				// A reference question with no matching answer becomes a "Skip" row and adds
				// nothing to the total.
				var question = surveyResponse.Answers.FirstOrDefault(x => x.OrganizationSurveyItemId == referenceQuestion.OrganizationSurveyItemId);
				if (question == null)
				{
					result.Rows.Add(new ScoredSurveyRow()
					{
						QuestionText = referenceQuestion.Text,
						AnswerText = "Skip"
					});
					continue;
				}
				int? questionPos = referenceQuestion.Position;
				var questionText = referenceQuestion.Text;
				string answerText = "";
				string answerDesc = "";
				List<OrganizationSurveyItemAnswer> selectedAnswers = null;
				// Selected answers are joined with ", " in reference item order, so two selections
				// give text like "1, 2".
				if (string.IsNullOrEmpty(question.FreeFormAnswer))
				{
					// selectedAnswers stays null for free-form answers, so the survey 21 block
					// below leaves those rows unscored.
					selectedAnswers = referenceQuestion.Items.Where(x => question.SelectedAnswerIds.Contains(x.OrganizationSurveyItemAnswerId)).ToList();
					answerText = string.Join(", ", selectedAnswers.Select(x => x.Text));
					answerDesc = string.Join(", ", selectedAnswers.Select(x => x.Description));
				}
				else
				{
					answerText = question.FreeFormAnswer;
				}
				var row = new ScoredSurveyRow()
				{
					QuestionText = questionText,
					AnswerText = answerText
				};
				if (surveyResponse != null && result.OrganizationSurveyId == 8)
				{
					row.AnswerDescription = answerDesc;
					try
					{
						// A row is scored only when its answer text is itself an integer;
						// multi-select or non-numeric text fails TryParse and leaves the row
						// unscored.
						if (int.TryParse(answerText, out var score))
						{
							// Positions up to 9 count toward the total. A score of 2 or more flags
							// the row, and position 9 flags from 1. Position 10 only flags and
							// never scores, and a null position fails every comparison.
							if (questionPos <= 9)
							{
								if (score >= 2)
									row.IsFlagged = true;
								else if (score >= 1 && questionPos == 9)
									row.IsFlagged = true;
								row.RowScore = score;
								totalScore += score;
							}
							else if (questionPos == 10 && score >= 1)
							{
								row.IsFlagged = true;
							}
						}
					}
					catch (System.Exception e)
					{
						StaticLogger.TryLogException(e);
					}
				}

				if (surveyResponse != null && result.OrganizationSurveyId == 9)
				{
					row.AnswerDescription = answerDesc;
					try
					{
						if (int.TryParse(answerText, out var score))
						{
							// Same scheme as survey 8, except positions up to 7 are scored and
							// position 8 only flags.
							if (questionPos <= 7)
							{
								if (score >= 2)
									row.IsFlagged = true;
								row.RowScore = score;
								totalScore += score;
							}
							else if (questionPos == 8 && score >= 1)
							{
								row.IsFlagged = true;
							}
						}
					}
					catch (System.Exception e)
					{
						StaticLogger.TryLogException(e);
					}
				}

				if (surveyResponse != null && result.OrganizationSurveyId == 21 && selectedAnswers != null)
				{
					// The score is the item count minus the first selected answer's position, so 4
					// items with position 1 selected gives 3. With no selection, selpos is null,
					// the subtraction yields null and the score becomes 0.
					int totalitems = referenceQuestion.Items.Count;
					int? selpos = selectedAnswers.FirstOrDefault()?.Position;
					int sscore = (totalitems - selpos) ?? 0;
					row.RowScore = sscore;
					totalScore += sscore;
					if (!selectedAnswers.Any())
						row.AnswerText = "Skip";
					else
						row.AnswerText += $" ({sscore})";
				}


				// An empty answer reads "Skip" unless the question text is exactly "Comments".
				if (string.IsNullOrEmpty(row.AnswerText))
				{
					if (row.QuestionText != "Comments")
					{
						row.AnswerText = "Skip";
					}
				}
				result.Rows.Add(row);
			}
			
			// Each band uses an inclusive upper bound; for survey 8 a total of 12 is above 9 and
			// not above 14, so it gives "12 (Moderate depression)".
			if (surveyResponse != null)
			{
				if (result.OrganizationSurveyId == 8)
				{
					result.TotalScore = totalScore;
					if (result.TotalScore <= 4)
						result.ScoreDescription = $"{result.TotalScore} (Minimal depression)";
					else if (result.TotalScore <= 9)
						result.ScoreDescription = $"{result.TotalScore} (Mild depression)";
					else if (result.TotalScore <= 14)
						result.ScoreDescription = $"{result.TotalScore} (Moderate depression)";
					else if (result.TotalScore <= 19)
						result.ScoreDescription = $"{result.TotalScore} (Moderate severe depression)";
					else
						result.ScoreDescription = $"{result.TotalScore} (Severe depression)";
				}
				else if (result.OrganizationSurveyId == 9)
				{
					result.TotalScore = totalScore;
					if (result.TotalScore <= 4)
						result.ScoreDescription = $"{result.TotalScore} (Minimal anxiety)";
					else if (result.TotalScore <= 9)
						result.ScoreDescription = $"{result.TotalScore} (Mild anxiety)";
					else if (result.TotalScore <= 14)
						result.ScoreDescription = $"{result.TotalScore} (Moderate anxiety)";
					else 
						result.ScoreDescription = $"{result.TotalScore} (Severe anxiety)";
				}
				else if (result.OrganizationSurveyId == 21)
				{
					result.TotalScore = totalScore;
					if (result.TotalScore <= 4)
						result.ScoreDescription = $"{result.TotalScore} (Normal)";
					else if (result.TotalScore <= 7)
						result.ScoreDescription = $"{result.TotalScore} (Mild)";
					else if (result.TotalScore <= 10)
						result.ScoreDescription = $"{result.TotalScore} (Moderate)";
					else
						result.ScoreDescription = $"{result.TotalScore} (Severe)";
				}
			}

			return result;
		}
	}
}

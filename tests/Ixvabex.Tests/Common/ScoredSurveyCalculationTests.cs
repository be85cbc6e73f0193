using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.TestCalculation;
using Newtonsoft.Json;
using Xunit;

namespace Ixvabex.Tests.Common
{
    public class ScoredSurveyCalculationTests
    {
        static ScoredSurveyCalculationTests()
        {
            // The app sets these global defaults at start-up; the JSON helpers build on them.
            JsonConvert.DefaultSettings ??= () => new JsonSerializerSettings();
        }

        // A survey whose items sit at positions 1..count, each with the options "0".."3"
        // (option id = item id * 10 + value).
        private static OrganizationSurvey Survey(int id, int count) => new OrganizationSurvey
        {
            OrganizationSurveyId = id,
            Name = "Survey " + id,
            Items = Enumerable.Range(1, count).Select(position => new OrganizationSurveyItem
            {
                OrganizationSurveyItemId = position,
                Position = position,
                Text = "Question " + position,
                Items = Enumerable.Range(0, 4).Select(value => new OrganizationSurveyItemAnswer
                {
                    OrganizationSurveyItemAnswerId = position * 10 + value,
                    Text = value.ToString(),
                    Position = value + 1
                }).ToList()
            }).ToList()
        };

        // Chooses option values[i] for item i + 1; a negative value leaves the item unanswered.
        private static OrganizationSurvey Response(int id, params int[] values) => new OrganizationSurvey
        {
            OrganizationSurveyId = id,
            Answers = values.Select((value, i) => new OrganizationSurveyItem
            {
                OrganizationSurveyItemId = i + 1,
                SelectedAnswerIds = value < 0 ? new List<int>() : new List<int> { (i + 1) * 10 + value }
            }).ToList()
        };

        [Fact]
        public void Phq9_SumsItemsOneToNineAndFlagsRiskAnswers()
        {
            var json = JsonConvert.SerializeObject(Response(8, 1, 2, 0, 3, 0, 0, 1, 0, 1, 1));

            var result = ScoredSurveyCalculation.GetScoreResult(new List<OrganizationSurvey> { Survey(8, 10) }, json);

            // 1 + 2 + 0 + 3 + 0 + 0 + 1 + 0 + 1 = 8 (item 10 is not added): band 5..9.
            Assert.Equal(8, result.TotalScore);
            Assert.Equal("8 (Mild depression)", result.ScoreDescription);
            // Flagged: answers of 2 or more, item 9 from 1, item 10 from 1.
            var flagged = result.Rows.Select((row, i) => row.IsFlagged == true ? i + 1 : 0).Where(x => x > 0);
            Assert.Equal(new[] { 2, 4, 9, 10 }, flagged);
            Assert.Null(result.Rows[9].RowScore);
        }

        [Fact]
        public void Survey21_ScoresByOptionPosition()
        {
            // Four options each: option position 1 scores 4 - 1 = 3, position 3 scores 1, and
            // an unanswered item scores 0 and reads "Skip".
            var result = ScoredSurveyCalculation.GetScoreResult(Survey(21, 3), Response(21, 0, 2, -1));

            Assert.Equal(new int?[] { 3, 1, 0 }, result.Rows.Select(x => x.RowScore));
            Assert.Equal("0 (3)", result.Rows[0].AnswerText);
            Assert.Equal("Skip", result.Rows[2].AnswerText);
            Assert.Equal("4 (Normal)", result.ScoreDescription);
        }

        [Fact]
        public void UnknownSurvey_GivesNull()
        {
            var json = JsonConvert.SerializeObject(Response(9, 1));
            Assert.Null(ScoredSurveyCalculation.GetScoreResult(new List<OrganizationSurvey> { Survey(8, 1) }, json));
        }
    }
}

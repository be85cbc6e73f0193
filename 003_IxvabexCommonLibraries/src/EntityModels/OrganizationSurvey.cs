/*
 * Models a survey as three levels that are serialized with Newtonsoft.Json: the survey, its
 * questions (OrganizationSurveyItem) and each question's selectable options
 * (OrganizationSurveyItemAnswer). Every property carries a JsonProperty name equal to its own, so
 * the JSON keys stay PascalCase whatever naming settings the serializer uses. A question carries
 * both its option list and the respondent's reply, which is the selected ids, free text and an
 * optional pass flag. The same question type therefore fills both the survey's Items and its
 * Answers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.EntityModels
{
    public class OrganizationSurvey
    {
        [JsonProperty("OrganizationSurveyId")]
        public int OrganizationSurveyId { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Items")]
        public IList<OrganizationSurveyItem> Items { get; set; }

        /// <summary>
        /// A List of the same question type as Items, so answered questions reuse the shape of the
        /// unanswered ones.
        /// </summary>
        [JsonProperty("Answers")]
        public List<OrganizationSurveyItem> Answers { get; set; }
    }

    public class OrganizationSurveyItem
    {
        [JsonProperty("OrganizationSurveyItemId")]
        public int OrganizationSurveyItemId { get; set; }

        [JsonProperty("Position")]
        public int? Position { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }

        /// <summary>
        /// The options offered for this question; Position on each option may be null.
        /// </summary>
        [JsonProperty("Items")]
        public IList<OrganizationSurveyItemAnswer> Items { get; set; }

        [JsonProperty("SelectedAnswerIds")]
        public List<int> SelectedAnswerIds { get; set; }

        [JsonProperty("FreeFormAnswer")]
        public string FreeFormAnswer { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from false.
        /// </summary>
        [JsonProperty("DidPass")]
        public bool? DidPass { get; set; }
    }

    public class OrganizationSurveyItemAnswer
    {
        [JsonProperty("OrganizationSurveyItemAnswerId")]
        public int OrganizationSurveyItemAnswerId { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional ordering of the option within its question.
        /// </summary>
        [JsonProperty("Position")]
        public int? Position { get; set; }
    }
}

using System.Collections.Generic;
using Ixvabex.Common.Libraries.EntityModels;
using System.Linq;

namespace Ixvabex.Common.Libraries.WebViews
{
    /// <summary>
    /// A survey view; Items holds the questions and Answers holds the answered items, both of type
    /// WebOrganizationSurveyItem.
    /// </summary>
    public class WebOrganizationSurvey
    {
        #region Properties

        /// <summary>
        /// Gets or sets the organization survey identifier.
        /// </summary>
        /// <value>The organization survey identifier.</value>
        public int OrganizationSurveyId { get; set; }

        /// <summary>
        /// Gets or sets the organization identifier.
        /// </summary>
        /// <value>The organization identifier.</value>
        public int OrganizationId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets whether the survey can used for editing
        /// </summary>
        /// <value><c>true</c> if the survey is editable; otherwise, <c>false</c>.</value>
        public bool IsEditable { get; set; }

        /// <summary>
        /// This is a list of items in the organization survey
        /// </summary>
        /// <value>The items.</value>
        public List<WebOrganizationSurveyItem> Items { get; set; }

        /// <summary>
        /// Gets or sets the answers.
        /// </summary>
        /// <value>The answers.</value>
        public IList<WebOrganizationSurveyItem> Answers { get; set; }

        #endregion
    }

    /// <summary>
    /// One survey question, with its possible answers in Items and a response in SelectedAnswerIds
    /// or FreeFormAnswer.
    /// </summary>
    public class WebOrganizationSurveyItem
    {
        #region Properties

        /// <summary>
        /// Gets or sets the organization survey item identifier.
        /// </summary>
        /// <value>The organization survey item identifier.</value>
        public int OrganizationSurveyItemId { get; set; }
        /// <summary>
        /// Gets or sets the organization survey identifier.
        /// </summary>
        /// <value>The organization survey identifier.</value>
        public int OrganizationSurveyId { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public int Position { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value><c>true</c> if this instance is deleted; otherwise, <c>false</c>.</value>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// This represents the possible answers for this item
        /// </summary>
        /// <value>The items.</value>
        public List<WebOrganizationSurveyItemAnswer> Items { get; set; }


        /// <summary>
        /// Gets the score for the item that is coming from the answers
        /// </summary>
        /// <value>The score.</value>
        public int? Score { get; set; }

        /// <summary>
        /// Gets or sets the organization survey item type identifier.
        /// </summary>
        /// <value>The organization survey item type identifier.</value>
        public int OrganizationSurveyItemTypeId { get; set; }
        /// <summary>
        /// Gets or sets the selected answers ids for either multichoice or multi answers
        /// </summary>
        /// <value>The selected answers ids.</value>
        public List<int> SelectedAnswerIds { get; set; } = new List<int>();
        /// <summary>
        /// Gets or sets the free form answer for free form questions.
        /// </summary>
        /// <value>The free form answer.</value>
        public string FreeFormAnswer { get; set; } = "";
        #endregion
    }

    /// <summary>
    /// One selectable answer, linked by OrganizationSurveyItemId to its question.
    /// </summary>
    public class WebOrganizationSurveyItemAnswer
    {
        #region Properties

        /// <summary>
        /// Gets or sets the organization survey item answer identifier.
        /// </summary>
        /// <value>The organization survey item answer identifier.</value>
        public int OrganizationSurveyItemAnswerId { get; set; }
        /// <summary>
        /// Gets or sets the organization survey identifier.
        /// </summary>
        /// <value>The organization survey identifier.</value>
        public int OrganizationSurveyId { get; set; }
        /// <summary>
        /// Gets or sets the organization survey item identifier.
        /// </summary>
        /// <value>The organization survey item identifier.</value>
        public int OrganizationSurveyItemId { get; set; }
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public int Position { get; set; }
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        #endregion
    }
}

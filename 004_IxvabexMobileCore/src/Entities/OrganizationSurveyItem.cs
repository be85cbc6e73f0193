/*
 * Realm record of one survey question, linked by an optional OrganizationSurveyId, holding its
 * persisted answer choices in Items. The [Ignored] members hold state while the survey is taken:
 * received answers before copying, selected answer ids, free text and a pass result. None of that
 * state survives reading the record from Realm again.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public class OrganizationSurveyItem : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public OrganizationSurveyItem()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        /// <summary>
        /// Nullable, so an item may belong to no survey.
        /// </summary>
        public int? OrganizationSurveyId { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public string Question { get; set; }

        public int Order { get; set; }

        public int? Position { get; set; }

        public string Text { get; set; }

        public string Description { get; set; }

        public int OrganizationSurveyItemTypeId { get; set; }

        public bool IsActive { get; set; }

        public int OrganizationSurveyItemId { get; set; }

        public bool IsDeleted { get; set; }

        public IList<OrganizationSurveyItemAnswer> Items { get; } = new List<OrganizationSurveyItemAnswer>();

        /// <summary>
        /// Answers as received inside a baseline session; the caller copies them into Items.
        /// </summary>
        [Ignored]
        public List<OrganizationSurveyItemAnswer> ReceivedItems { get; set; } = new List<OrganizationSurveyItemAnswer>();

        /// <summary>
        /// The answer given while taking the survey; runtime only.
        /// </summary>
        [Ignored]
        public List<int> SelectedAnswerIds { get; set; } = new List<int>();

        [Ignored]
        public string FreeFormAnswer { get; set; }

        /// <summary>
        /// Nullable; it stays null until a result is assigned.
        /// </summary>
        [Ignored]
        public bool? DidPass { get; set; }

        #region ISyncEntity

        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
            get => (SyncOperation) SyncOperationId;
            set => SyncOperationId = (int) value;
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.SyncOperation)]
        public int SyncOperationId { get; set; }

        #endregion ISyncEntity

        #region ISyncUpdatable

        public bool NeedsSync { get; set; }

        #endregion ISyncUpdatable
    }
}

/*
 * Realm record of an organization's survey, keyed by Id, with its persisted OrganizationSurveyItem
 * list and sync fields. Two [Ignored] lists are held in memory only. ReceivedItems carries items
 * arriving in a baseline session, and Answers holds the items of a taken survey.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public class OrganizationSurvey : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public OrganizationSurvey()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        public int OrganizationId { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsFallMeasureSurvey { get; set; }

        public bool IsActive { get; set; }

        public int OrganizationSurveyId { get; set; }

        /// <summary>
        /// A getter-only to-many list: fill it with Add; a new instance starts with it empty.
        /// </summary>
        public IList<OrganizationSurveyItem> Items { get; } = new List<OrganizationSurveyItem>();

        /// <summary>
        /// Items as received inside a baseline session; the caller copies them into Items.
        /// </summary>
        [Ignored]
        public List<OrganizationSurveyItem> ReceivedItems { get; set; } = new List<OrganizationSurveyItem>();

        /// <summary>
        /// The answered items of a taken survey, as read back from a result's data.
        /// </summary>
        [Ignored]
        public List<OrganizationSurveyItem> Answers { get; set; }

        #region ISyncEntity

        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
            // A SyncOperationId outside 0 to 3 casts to an unnamed SyncOperation value.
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

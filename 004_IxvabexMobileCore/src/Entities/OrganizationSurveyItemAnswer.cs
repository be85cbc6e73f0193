/*
 * Realm record of one answer choice for a survey item, linked by OrganizationSurveyItemId. It
 * holds display text, order and position, fall-risk, active and default flags, and sync fields.
 */
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    [Preserve(AllMembers = true)]
    public class OrganizationSurveyItemAnswer : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public OrganizationSurveyItemAnswer()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        public int OrganizationSurveyItemId { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public string Answer { get; set; }

        public int Order { get; set; }

        public bool IsFallRisk { get; set; }

        public bool IsActive { get; set; }

        public bool IsDefault { get; set; }

        public int OrganizationSurveyItemAnswerId { get; set; }

        public string Text { get; set; }

        public string Description { get; set; }

        public int Position { get; set; }

        #region ISyncEntity

        /// <summary>
        /// This wrapper is marked [JsonIgnore], so JSON carries only SyncOperationId, which is also
        /// the only form Realm stores.
        /// </summary>
        [Ignored]
        [JsonIgnore]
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

/*
 * Stores one account activity as a Realm record keyed by Id, with the sync fields the entity
 * interfaces require. Each enum-typed property is a view over a stored int column. The enum side
 * is [Ignored] and the int side carries the column name, so the stored column can be called
 * ActivityType without clashing with the C# property of that name.
 */
using System;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    [Preserve(AllMembers = true)]
    public class AccountActivityLog : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public AccountActivityLog()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public string PatientId { get; set; }

        public int? AccountId { get; set; }

        /// <summary>
        /// JSON text of the profile ids the activity concerns.
        /// </summary>
        public string ProfileIds { get; set; }

        /// <summary>
        /// JSON text of any extra details, or null.
        /// </summary>
        public string AdditionalData { get; set; }

        public string Username { get; set; }

        [Ignored]
        [IgnoreDataMember]
        public AccountActivityType ActivityType
        {
            // Any stored int is cast without a check, so 8 reads as ViewTestResult and an unknown
            // number reads as an unnamed enum value.
            get => (AccountActivityType)ActivityTypeId;
            // Aliases share numbers, so setting PatientProfileViewed stores 1, the same as
            // ViewProfile.
            set => ActivityTypeId = (int)value;
        }

        [RealmProperty(PropertyName = "ActivityType")]
        public int ActivityTypeId { get; set; }

        public string System { get; set; }

        public DateTime ActivityDate { get; set; }

        #region ISyncEntity

        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
            get => (SyncOperation)SyncOperationId;
            set => SyncOperationId = (int)value;
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.SyncOperation)]
        public int SyncOperationId { get; set; }

        #endregion ISyncEntity

        #region ISyncUpdatable

        public bool NeedsSync { get; set; }

        #endregion ISyncUpdatable
    }
}

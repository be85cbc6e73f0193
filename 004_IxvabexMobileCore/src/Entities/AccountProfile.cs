/*
 * Realm record tying a profile and a patient to an account, keyed by Id. The related Profile and
 * Account objects and the two dates are [Ignored], so they are not stored. Objects read from Realm
 * have them at their defaults until they are assigned, and only the ids and the sync fields
 * persist.
 */
using System;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;
using Newtonsoft.Json;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public class AccountProfile : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public AccountProfile()
        {
        }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public string EmployeeId { get; set; }

        public string AccountId { get; set; }

        public int ProfileId { get; set; }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        public int PatientId { get; set; }

        /// <summary>
        /// Looked up from ProfileId when read; not stored.
        /// </summary>
        [Realms.Ignored]
        public Profile Profile { get; set; }

        [Realms.Ignored]
        public Account Account { get; set; }

        /// <summary>
        /// Kept out of Realm and marked [IgnoreDataMember]; it holds default(DateTime) until
        /// assigned.
        /// </summary>
        [Realms.Ignored]
        [IgnoreDataMember]
        public DateTime CreateDate { get; set; }

        [Realms.Ignored]
        [IgnoreDataMember]
        public DateTime ModifyDate { get; set; }

        #region ISyncEntity

        [Ignored]
        [JsonIgnore]
        public SyncOperation SyncOperation
        {
            // The cast is unchecked: a SyncOperationId of 0 reads as Unchanged and 1 as Create.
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

/*
 * Realm record linking an account to an organization for a session, with an activation date, an
 * optional deactivation date and the usual sync fields. Enum properties wrap stored int columns.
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
    public class AccountOrganization : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public AccountOrganization()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public Guid SessionId { get; set; }

        public int AccountId { get; set; }

        public int OrganizationId { get; set; }

        public DateTime ActivationDate { get; set; }

        /// <summary>
        /// Nullable; null means no deactivation date has been recorded.
        /// </summary>
        public DateTime? DeactivationDate { get; set; }

        [Realms.Ignored]
        [JsonIgnore]
        public AccountType AccountType
        {
            // Kept out of Realm and JSON, so AccountTypeId is both the stored and the serialized
            // form; an id of 3 reads as Supervisor.
            get => (AccountType)AccountTypeId;
            set => AccountTypeId = (int)value;
        }

        [RealmProperty(PropertyName = "AccountType")]
        public int AccountTypeId { get; set; }

        /// <summary>
        /// Neither stored nor serialized, so it lives only on the in-memory object and is lost when
        /// the record is read again.
        /// </summary>
        [Realms.Ignored]
        [JsonIgnore]
        public string Name { get; set; }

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

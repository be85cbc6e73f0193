/*
 * Realm record of a base protocol, keyed by Id, with a name, a system type id, flags, legacy
 * protocol text, create and modify dates, and sync fields. SystemTypeId is a plain int with no
 * enum wrapper; by the SystemType enum, 1 is Sports and 2 is Impairment.
 */
using System;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public class Protocol : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public Protocol()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public string Name { get; set; }

        public int SystemTypeId { get; set; }

        public bool IsFocusedOnSystem { get; set; }

        public string LegacyProtocol { get; set; }

        public bool IsWorkForceProtocol { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime ModifyDate { get; set; }

        #region ISyncEntity

        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
            // Casts SyncOperationId without a check; 3 reads as Delete.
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

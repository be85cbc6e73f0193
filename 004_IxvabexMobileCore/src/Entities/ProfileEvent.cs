/*
 * Stores a profile event in Realm under a key made on the device, together with the sync
 * bookkeeping SyncService reads: an Id of 0 makes the upload create the event on the server, and
 * NeedsSync makes it send an update.
 */
using System;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// An event (injury, incident) recorded on a profile; a DeletedOn date marks it removed.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ProfileEvent : RealmObject, ISyncEntity, ISyncUpdatable
    {
        /// <summary>
        /// 32 hex digits from a fresh GUID; it lets the row exist before the server assigns Id.
        /// </summary>
        [PrimaryKey]
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");

        public int Id { get; set; }

        public int ProfileId { get; set; }

        public string Name { get; set; }

        public string Note { get; set; }

        public short? EventTypeId { get; set; }

        public DateTimeOffset StartedOn { get; set; }

        public DateTimeOffset? EndedOn { get; set; }

        public DateTimeOffset? DeletedOn { get; set; }

        #region ISyncEntity

        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
            // Realm skips this property; it casts SyncOperationId, the stored column, both ways.
            get => (SyncOperation)SyncOperationId;
            set => SyncOperationId = (int)value;
        }

        public int SyncOperationId { get; set; }

        #endregion ISyncEntity

        #region ISyncUpdatable

        public bool NeedsSync { get; set; }

        #endregion ISyncUpdatable
    }
}

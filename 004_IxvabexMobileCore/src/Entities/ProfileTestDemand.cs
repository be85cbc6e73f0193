/*
 * Stores a test demand in Realm under a key made on the device, with the same sync fields as the
 * other synced entities; SyncService uploads any demand whose Id is 0 or whose NeedsSync is set,
 * through App.SaveDemandToApi.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// A request for a profile to take a test within a date window; DemandStatusId holds a
    /// DemandStatus and DemandTypeId a DemandType.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ProfileTestDemand : RealmObject, ISyncEntity, ISyncUpdatable
    {
        /// <summary>
        /// Kept out of JSON, so the server does not see the device key; a received demand gets a
        /// fresh one, which ProcessSyncEntities swaps for the stored row's key.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey]
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");

        public int Id { get; set; }

        public string UniqueId { get; set; }

        public int ProfileId { get; set; }

        public DateTimeOffset DemandStartDate { get; set; }

        public DateTimeOffset? DemandEndDate { get; set; }

        public int DemandStatusId { get; set; }

        public int? RequestedForGroupId { get; set; }

        public short DemandTypeId { get; set; }

        #region ISyncEntity

        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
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

/*
 * Holds one profile both as a Realm row and as the JSON exchanged with the server. JsonIgnore
 * keeps local-only members out of the JSON, and Ignored keeps computed members out of Realm. The
 * organization list is stored as JSON text behind an ignored accessor, and the sync operation enum
 * is stored as its int, so Realm only keeps simple values. SyncOperationId and NeedsSync carry the
 * sync state that ISyncEntity and ISyncUpdatable expose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// An athlete or patient profile; ClientId is the Realm key and Id the server's identifier.
    /// OrgProtocol and Groups are filled in locally from ProtocolId and GroupIds.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Profile : RealmObject, ISyncEntity, ISyncUpdatable
    {
        /// <summary>
        /// The 'N' format gives 32 hex digits with no hyphens. Because the key is JsonIgnore, every
        /// instance Json.NET creates gets a fresh key of its own.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey]
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");

        public int Id { get; set; }

        public Guid UniqueId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Name { get; set; }

        public DateTimeOffset? BirthDate { get; set; }

        public string Gender { get; set; }

        public float? Height { get; set; }

        public float? Weight { get; set; }

        public string ExternalId { get; set; }

        public int? GraduationYear { get; set; }

        public bool IsInactive { get; set; }

        public int? OrganizationId { get; set; }

        /// <summary>
        /// OrganizationIds as JSON text: CloneToNonRealmObject copies only simple values, and the
        /// dashboard filters detached copies by their organizations.
        /// </summary>
        [JsonIgnore]
        public string OrganizationIdsJson { get; set; }

        /// <summary>
        /// Replace makes Json.NET build a new list and call the setter. Otherwise it would add
        /// items to the list the getter returns, which is a throwaway copy, and the values would be
        /// lost.
        /// </summary>
        [Ignored]
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<int> OrganizationIds
        {
            // Each get deserializes a new list, so calling Add on the result is not stored; assign
            // a whole list instead. For example, [3,7] is stored as "[3,7]". Null text reads as an
            // empty list, so setting null also reads back empty.
            get => OrganizationIdsJson == null ? new List<int>() : JsonConvert.DeserializeObject<List<int>>(OrganizationIdsJson);
            set => OrganizationIdsJson = value == null ? null : JsonConvert.SerializeObject(value);
        }

        public int? ProtocolId { get; set; }

        public int? OrganizationProtocolId { get; set; }

        [JsonIgnore]
        public OrganizationProtocol OrgProtocol { get; set; }

        public List<int> GroupIds { get; set; } = new List<int>();

        [JsonIgnore]
        public IList<Group> Groups { get; } = new List<Group>();

        public DateTimeOffset? TestDemandSnoozeStartDate { get; set; }

        public DateTimeOffset? TestDemandSnoozeEndDate { get; set; }

        public DateTimeOffset? BaselineStartDate { get; set; }

        public DateTimeOffset? LastTestDate { get; set; }

        public string AdditionalData { get; set; }

        public string AccountEmail { get; set; }

        public string AccountPassword { get; set; }

        /// <summary>
        /// A profile the server has not given an Id yet.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public bool IsNew => Id == 0;

        #region ISyncEntity

        /// <summary>
        /// Not stored by Realm itself: reads and writes go through SyncOperationId. An id with no
        /// matching enum member comes back as a bare cast number.
        /// </summary>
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

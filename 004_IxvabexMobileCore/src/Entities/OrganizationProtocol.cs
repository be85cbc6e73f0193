/*
 * Realm record of a protocol as set up for an organization, keyed by Id. It holds its
 * OrganizationProtocolItem list plus flags, dates and sync fields. Items is the persisted to-many
 * list. ReceivedItems is an [Ignored] plain list that only carries items arriving inside a
 * baseline session until the caller copies them over; its contents are never stored.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public class OrganizationProtocol : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public OrganizationProtocol()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        public int OrganizationId { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public int ProtocolId { get; set; }

        public int OrganizationProtocolId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int LegacyProtocolId { get; set; }

        public bool SymptomsEnabled { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// The list is getter-only, so callers add and remove items rather than replacing it; on a
        /// new instance it starts as an empty List.
        /// </summary>
        public IList<OrganizationProtocolItem> Items { get; } = new List<OrganizationProtocolItem>();

        /// <summary>
        /// Items as received inside a baseline session; the caller copies them into Items.
        /// </summary>
        [Ignored]
        public List<OrganizationProtocolItem> ReceivedItems { get; set; } = new List<OrganizationProtocolItem>();

        public bool IsDefault { get; set; }

        public bool IsWorkForceProtocol { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime ModifyDate { get; set; }

        /// <summary>
        /// The column name comes from the shared IsActive constant, the same mapping
        /// OrganizationProtocolItem uses.
        /// </summary>
        [RealmProperty(PropertyName = ConstDbColumnNames.IsActive)]
        public bool IsActive { get; set; }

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

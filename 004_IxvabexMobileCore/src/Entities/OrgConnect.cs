/*
 * Unlike the other entities, this one uses ClientId as the primary key, and Id is a plain int.
 * SystemType and SyncOperation are declared directly as enums, with no int backing columns.
 */
using System;
using System.Security.Principal;
using Realms;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Entities.Interfaces;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// Joins a profile, an account link and an organization; stored in Realm with ClientId as the
    /// key, and holds its own sync fields.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class OrgConnect : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public OrgConnect()
        {
        }

        public int Id { get; set; }

        [PrimaryKey]
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");

        public int ChildOrganizationId { get; set; }

        public string Name { get; set; }

        public int PatientId { get; set; }

        public SystemType SystemType { get; set; }

        public bool IsOngoing { get; set; }

        public bool HasBaseline { get; set; }

        public bool HasBaselineV1 { get; set; }

        public bool HasBaselineV2 { get; set; }

        public DateTime BaselineDate { get; set; }

        public string BaselineDateCurrent { get; set; }

        public DateTime? LastTestDate { get; set; }

        public int? WorkforceLevel { get; set; }

        /// <summary>
        /// These three members are links to other Realm objects; each is null when not set.
        /// </summary>
        public AccountProfile AccountProfile { get; set; }

        public AccountOrganization AccountOrganization { get; set; }

        public Organization Org { get; set; }

        #region ISyncEntity

        public SyncOperation SyncOperation { get; set; }

        #endregion ISyncEntity

        #region ISyncUpdatable

        public bool NeedsSync { get; set; }

        #endregion ISyncUpdatable
    }
}

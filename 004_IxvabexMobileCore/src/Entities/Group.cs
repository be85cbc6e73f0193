/*
 * Realm record for a named, positioned group within an organization, with a supervisor id, an
 * active flag, session counters and sync fields. Membership is not stored on the group. Profiles
 * works it out on each read from every Profile's GroupIds.
 */
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public class Group : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public Group()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        public int OrganizationId { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public string Name { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// The profiles in this group (those whose GroupIds name it), read from the group's realm;
        /// not stored.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public IList<Profile> Profiles => Realm?.All<Profile>().ToList().Where(p => p.GroupIds.Contains(Id)).ToList() ?? new List<Profile>();

        public string SupervisorId { get; set; }

        public bool IsActive { get; set; }

        public int SessionCount { get; set; }

        public DateTime SessionLastDate { get; set; }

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

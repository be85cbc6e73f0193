/*
 * Realm record of per-group boolean settings, linked to its group by GroupId and keyed by its own
 * Id, with the standard sync fields. Every flag is false on a new instance until it is assigned or
 * loaded.
 */
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public class GroupPreferences : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public GroupPreferences()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        public int GroupId { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public bool IsLiveCoach { get; set; }
        public bool IsBaseline { get; set; }
        public bool IsCasualty { get; set; }
        public bool IsSystem { get; set; }
        public bool IsLanguage { get; set; }

        /// <summary>
        /// The class enforces no relation between these four flags, so any combination can be
        /// stored.
        /// </summary>
        public bool IsIdLast2 { get; set; }
        public bool IsIdLast4 { get; set; }
        public bool IsIdDob { get; set; }
        public bool IsIdUnique { get; set; }

        public bool IsAttestationCheck { get; set; }

        #region ISyncEntity

        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
            // Realm stores only the int column under the shared sync column name; this property
            // just casts it.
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

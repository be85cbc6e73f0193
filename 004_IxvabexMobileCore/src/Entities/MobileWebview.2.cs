/*
 * Realm-mapped MobileWebview members: an authentication requirement, creator and modifier names
 * with their dates, and the stored sync columns.
 */
using System;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public partial class MobileWebview : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public MobileWebview()
        {
        }

        public bool RequiresAuthentication { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreateDate { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime ModifyDate { get; set; }

        #region ISyncEntity

        /// <summary>
        /// The sync operation is stored as this int under the shared sync column name; 0
        /// corresponds to SyncOperation.Unchanged.
        /// </summary>
        [RealmProperty(PropertyName = ConstDbColumnNames.SyncOperation)]
        public int SyncOperationId { get; set; }

        #endregion ISyncEntity

        #region ISyncUpdatable

        public bool NeedsSync { get; set; }

        #endregion ISyncUpdatable
    }
}

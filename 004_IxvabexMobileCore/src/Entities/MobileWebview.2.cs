using System;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// A synced web page entry; the app may need to require sign-in before opening Url.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class MobileWebview : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public MobileWebview()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        public string Title { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public string Url { get; set; }

        public bool RequiresAuthentication { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreateDate { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime ModifyDate { get; set; }

        #region ISyncEntity

        /// <summary>
        /// Casts the stored int without checking it, so unknown values become unnamed enum values.
        /// </summary>
        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
            get => (SyncOperation) SyncOperationId;
            set => SyncOperationId = (int) value;
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.SyncOperation)]
        public int SyncOperationId { get; set; }

        #endregion ISyncEntity

        #region ISyncUpdatable

        public bool NeedsSync { get; set; }

        #endregion ISyncUpdatable
    }
}

/*
 * Realm record of one step in an organization protocol, pointing at its protocol, test, measure
 * and optional survey. Three string lists are stored as single comma-joined text columns. Matching
 * [Ignored] array properties split that text on every read and join it again on every write.
 */
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;
using System;
using System.Runtime.Serialization;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public class OrganizationProtocolItem : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public OrganizationProtocolItem()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        [RealmProperty(PropertyName = "AreaCodes")]
        public string JoinedAreaCodes { get; set; }

        [Ignored]
        [IgnoreDataMember]
        public string[] AreaCodes
        {
            // Null or empty text reads as an empty array. Split keeps empty entries and does not
            // trim, so "A1,,B2" gives three elements and "A1, B2" keeps the space. Each read
            // returns a new array, so editing it leaves the stored text unchanged; assign the
            // whole array back instead.
            get => string.IsNullOrEmpty(JoinedAreaCodes) ? Array.Empty<string>() : JoinedAreaCodes.Split(',');
            // Joins with commas, so an element that itself contains a comma reads back as two
            // elements. A null array makes string.Join throw ArgumentNullException, while an empty
            // array stores "".
            set => JoinedAreaCodes = string.Join(",", value);
        }

        [RealmProperty(PropertyName = "Measures")]
        public string JoinedMeasures { get; set; }

        [Ignored]
        [IgnoreDataMember]
        public string[] Measures
        {
            // Same splitting and joining rules as AreaCodes.
            get => string.IsNullOrEmpty(JoinedMeasures) ? Array.Empty<string>() : JoinedMeasures.Split(',');
            set => JoinedMeasures = string.Join(",", value);
        }

        [RealmProperty(PropertyName = "Events")]
        public string JoinedEvents { get; set; }

        [Ignored]
        [IgnoreDataMember]
        public string[] Events
        {
            // Same splitting and joining rules as AreaCodes.
            get => string.IsNullOrEmpty(JoinedEvents) ? Array.Empty<string>() : JoinedEvents.Split(',');
            set => JoinedEvents = string.Join(",", value);
        }

        public string Description { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public int OrganizationProtocolId { get; set; }

        public int ProtocolTestId { get; set; }

        public int OrganizationProtocolItemId { get; set; }

        public int RegulationMeasureId { get; set; }

        public int RegulationMeasureOrder { get; set; }

        public int? OrganizationSurveyId { get; set; }

        public int GroupingId { get; set; }

        public string Timer { get; set; }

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

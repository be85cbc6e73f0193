/*
 * Realm record of a measure, keyed by Id, owning a list of RegulationMeasureTest rows and nullable
 * ints for its begin, instruction and end texts and images. Name, EyesimageName, IsEvent and
 * IsSelected are [Ignored] and [JsonIgnore]. They exist only on the in-memory object and come back
 * at their defaults after the record is read from Realm again or deserialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;
using Newtonsoft.Json;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public class RegulationMeasure : RealmObject, ISyncEntity, ISyncUpdatable
    {
        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id{ get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId{ get; set; }

        [Ignored]
        [JsonIgnore]
        public string Name { get; set; }

        [Ignored]
        [JsonIgnore]
        public string EyesimageName { get; set; }

        [Ignored]
        [JsonIgnore]
        public bool IsEvent { get; set; }

        public int RegulationMeasureId{ get; set; }

        public string Description { get; set; }

        public int OrganizationId { get; set; }

        public int? OrganizationSurveyId { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// Selection state of a picker; runtime only.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public bool IsSelected { get; set; }

        /// <summary>
        /// A getter-only persisted list. ReceivedTests only carries incoming tests, and nothing
        /// placed in it is stored until it is copied here.
        /// </summary>
        public IList<RegulationMeasureTest> Tests { get; } = new List<RegulationMeasureTest>();

        /// <summary>
        /// Tests as received inside a baseline session; the caller copies them into Tests.
        /// </summary>
        [Ignored]
        public List<RegulationMeasureTest> ReceivedTests { get; set; } = new List<RegulationMeasureTest>();

        /// <summary>
        /// Each of these may be null, and nothing here requires them to be set together.
        /// </summary>
        public int? BeginText{ get; set; }

        public int? BeginImage{ get; set; }

        public int? InstructionText{ get; set; }

        public int? InstructionImage{ get; set; }

        public int? EndText{ get; set; }

        public int? EndImage{ get; set; }

        public int? ShortDescription { get; set; }

        /// <summary>
        /// Stored in Realm but left out of JSON, so a deserialized object keeps false until set
        /// locally.
        /// </summary>
        [JsonIgnore]
        public bool IsActive { get; set; }
        [JsonIgnore]
        public bool IsDefault { get; set; }

        [Ignored]
        [IgnoreDataMember]
        public ProtocolTestResultType TestResultType
        {
            // An unknown stored number casts to an unnamed ProtocolTestResultType value rather
            // than failing.
            get => (ProtocolTestResultType) TestResultTypeId;
            set => TestResultTypeId = (int) value;
        }

        [RealmProperty(PropertyName = "TestResultType")]
        public int TestResultTypeId { get; set; }

        #region ISyncEntity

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

/*
 * Stores one evaluation in Realm and shapes it for the API at the same time: Realm persists the
 * plain properties and Results, while the Json attributes hide the local key and sync flags and
 * send results under test_results through ApiTestResults. The wrapper lists parse their text
 * column on every read and serialize on every write. SyncService reads Id, BaselineSessionId,
 * UpSyncReasons and NeedsSync to decide which calls upload the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// One evaluation of a profile, stored in Realm with its results. Fields follow
    /// ProfileTestWithIsFromSync; ClientId is the Realm key and Id the server's identifier (0 until
    /// uploaded). The trial data, up-sync reasons and demand ids are kept as JSON text columns.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ProfileTest : RealmObject, ISyncEntity, ISyncUpdatable
    {
        /// <summary>
        /// Parameterless constructor that Realm and JSON deserialization use to build instances.
        /// </summary>
        public ProfileTest()
        {
        }

        /// <summary>
        /// Starts a test from the data gathered while it was taken; a missing UniqueId keeps the
        /// generated one.
        /// </summary>
        public ProfileTest(TestDataModel testData)
        {
            ProfileId = testData.ProfileId;
            // A new test gets a fresh GUID from the initializer; a TestDataModel that already
            // holds one takes over the saved test's identity, so later measures join it.
            UniqueId = testData.UniqueId ?? UniqueId;
            // The model's IsEvent maps onto IsNonBaseline; IsEvent below reads it back.
            IsNonBaseline = testData.IsEvent;
            OrganizationProtocolId = testData.OrganizationProtocolId;
            SessionTypeId = testData.SessionTypeId;
            Name = testData.Name;
            Symptoms = testData.Symptoms;
            // Serializes the list into TrialDataJson now, so later changes to the model's list do
            // not reach this test unless the list is assigned again.
            TrialDataList = testData.TrialDataList;
        }

        /// <summary>
        /// Device-only key, hidden from JSON; Clone keeps it, so a clone written back replaces the
        /// same row.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey]
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Server identifier; SyncService treats 0 as not yet created and uploads such tests before
        /// anything else.
        /// </summary>
        public int Id { get; set; }

        public int ProfileId { get; set; }

        public int? OrganizationId { get; set; }

        public int? BaselineSessionId { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? CompletedOn { get; set; }

        public string UniqueId { get; set; } = Guid.NewGuid().ToString();

        public double Score { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset StartedOn { get; set; } = DateTimeOffset.UtcNow;

        public string Note { get; set; }

        public bool IsNonBaseline { get; set; }

        public bool IsExcluded { get; set; }

        public string CallbackPhone { get; set; }

        public string Symptoms { get; set; }

        public string Metadata { get; set; }

        public int? AdministeredCodeId { get; set; }

        public string SessionUniqueId { get; set; }

        public string Name { get; set; }

        public string AdministeredCode { get; set; }

        public string AdministeredAccountEmail { get; set; }

        public string AdministeredOrganizationName { get; set; }

        public bool IsPractice { get; set; }

        public int? ProfileTestDemandId { get; set; }

        public string DemandUniqueId { get; set; }

        public int? OrganizationProtocolId { get; set; }

        public int? SessionTypeId { get; set; }

        public bool IsIncomplete { get; set; }

        /// <summary>
        /// The stored results; the API receives them through ApiTestResults.
        /// </summary>
        [JsonIgnore]
        public IList<ProfileTestResult> Results { get; } = new List<ProfileTestResult>();

        /// <summary>
        /// The results as sent to and received from the API under "test_results".
        /// </summary>
        [Ignored]
        [JsonProperty("test_results")]
        public List<ProfileTestResult> ApiTestResults { get; set; } = new List<ProfileTestResult>();

        /// <summary>
        /// The results without practice runs.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public IEnumerable<ProfileTestResult> VisibleResults => Results.Where(x => !x.IsPractice);

        [Ignored]
        [JsonIgnore]
        public bool IsEvent => IsNonBaseline;

        /// <summary>
        /// Converts to device local time before formatting; for example, CompletedOn at 2 PM UTC on
        /// a UTC-5 device shows 09:00 AM.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public string DateDisplay => (CompletedOn ?? StartedOn).LocalDateTime.ToString("MM/dd/yyyy hh:mm tt");

        /// <summary>
        /// Each read builds a new list; assign it back to store a change.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public List<string> UpSyncReasons
        {
            // A null column gives an empty list; assigning null stores the text "null", which
            // reads back as null rather than as an empty list.
            get => UpSyncReasonsJson == null ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(UpSyncReasonsJson);
            set => UpSyncReasonsJson = JsonConvert.SerializeObject(value);
        }

        [JsonIgnore]
        public string UpSyncReasonsJson { get; set; }

        [Ignored]
        [JsonIgnore]
        public List<TrialDataModel> TrialDataList
        {
            // Parsed afresh on each read, so editing the returned list changes nothing stored
            // until the list is assigned back.
            get => TrialDataJson == null ? new List<TrialDataModel>() : JsonConvert.DeserializeObject<List<TrialDataModel>>(TrialDataJson);
            set => TrialDataJson = JsonConvert.SerializeObject(value);
        }

        [JsonIgnore]
        public string TrialDataJson { get; set; }

        [Ignored]
        [JsonIgnore]
        public List<string> ProfileTestDemandUniqueIds
        {
            // Same text-column pattern; a null column reads as an empty list.
            get => ProfileTestDemandUniqueIdsJson == null ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(ProfileTestDemandUniqueIdsJson);
            set => ProfileTestDemandUniqueIdsJson = JsonConvert.SerializeObject(value);
        }

        [JsonIgnore]
        public string ProfileTestDemandUniqueIdsJson { get; set; }

        #region ISyncEntity

        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
            // Realm skips this wrapper; it casts the stored SyncOperationId both ways.
            get => (SyncOperation)SyncOperationId;
            set => SyncOperationId = (int)value;
        }

        public int SyncOperationId { get; set; }

        #endregion ISyncEntity

        #region ISyncUpdatable

        /// <summary>
        /// Hidden from JSON, so the upload state stays local; UploadAsync sends the test-level
        /// up-sync reasons only while it is set.
        /// </summary>
        [JsonIgnore]
        public bool NeedsSync { get; set; }

        #endregion ISyncUpdatable

        /// <summary>
        /// Copies the fields, not the Results, into a new unmanaged test.
        /// </summary>
        public virtual ProfileTest Clone()
        {
            // Shares ClientId and Id with the source; the JSON text columns are copied as strings,
            // so the clone's lists parse independently, and ApiTestResults starts empty.
            return new ProfileTest
            {
                ClientId = ClientId,
                Id = Id,
                ProfileId = ProfileId,
                OrganizationId = OrganizationId,
                BaselineSessionId = BaselineSessionId,
                CompletedOn = CompletedOn,
                UniqueId = UniqueId,
                Score = Score,
                StartedOn = StartedOn,
                Note = Note,
                IsNonBaseline = IsNonBaseline,
                IsExcluded = IsExcluded,
                CallbackPhone = CallbackPhone,
                Symptoms = Symptoms,
                Metadata = Metadata,
                AdministeredCodeId = AdministeredCodeId,
                SessionUniqueId = SessionUniqueId,
                Name = Name,
                AdministeredCode = AdministeredCode,
                AdministeredAccountEmail = AdministeredAccountEmail,
                AdministeredOrganizationName = AdministeredOrganizationName,
                IsPractice = IsPractice,
                ProfileTestDemandId = ProfileTestDemandId,
                DemandUniqueId = DemandUniqueId,
                OrganizationProtocolId = OrganizationProtocolId,
                SessionTypeId = SessionTypeId,
                IsIncomplete = IsIncomplete,
                UpSyncReasonsJson = UpSyncReasonsJson,
                TrialDataJson = TrialDataJson,
                ProfileTestDemandUniqueIdsJson = ProfileTestDemandUniqueIdsJson,
                SyncOperationId = SyncOperationId,
                NeedsSync = NeedsSync
            };
        }
    }
}

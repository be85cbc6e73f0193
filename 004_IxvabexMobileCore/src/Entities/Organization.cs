/*
 * Realm record of an organization: identity, hierarchy path, feature switches, account and parent
 * system types, and sync fields. The members marked [Ignored] and [JsonIgnore] are worked out on
 * each read from stored columns. They are neither stored nor sent in JSON and need no upkeep. Enum
 * properties are casts over int columns, and ParentSystemType keeps null as null.
 */
using Realms;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Models;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Ixvabex.Mobile.Core.Entities
{
    [Realms.Preserve(AllMembers = true)]
    public partial class Organization : RealmObject, ISyncEntity, ISyncUpdatable
    {
        public Organization()
        {
        }

        [RealmProperty(PropertyName = ConstDbColumnNames.Id, PrimaryKey = true)]
        public new int Id { get; set; }

        [RealmProperty(PropertyName = "ClientId")]
        public new string ClientId { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsRoot { get; set; }

        public bool IsSportsFocused { get; set; }

        public bool IsRestricted { get; set; }

        public bool IsSysAdminAccessLevel { get; set; }

        [JsonIgnore]
        [Ignored]
        public bool IsBaselineRestricted => !IsSysAdminAccessLevel && (IsRestricted || IsWorkforceLevel);

        public int? WorkforceLevel { get; set; }

        [JsonIgnore]
        [Ignored]
        public bool IsWorkforceLevel => WorkforceLevel.HasValue && WorkforceLevel.Value > 0;

        [JsonIgnore]
        [Ignored]
        public bool HasWorkforceAssessment => WorkforceLevel.HasValue && (
            WorkforceLevel.Value == (int)BaselineSessionTypes.OldMassBaselineSession ||
            WorkforceLevel.Value == (int)BaselineSessionTypes.OldSymptomSession ||
            WorkforceLevel.Value == (int)BaselineSessionTypes.ExistingProfileSingleTest ||
            WorkforceLevel.Value == (int)BaselineSessionTypes.OldSymptomSessionNewProfile ||
            WorkforceLevel.Value == (int)BaselineSessionTypes.NewProfileSingleTest ||
            WorkforceLevel.Value == (int)BaselineSessionTypes.Covid19SurveySession ||
            WorkforceLevel.Value == (int)BaselineSessionTypes.NewProfileSession
        );

        [JsonIgnore]
        [Ignored]
        public bool IsFocusedOnSys => IsSportsFocused || ParentSystemType == SystemType.Sports;

        public DateTime ActivationDate { get; set; }

        public DateTime? DeactivationDate { get; set; }

        public DateTime CommunicationsModDate { get; set; }

        [Ignored]
        [IgnoreDataMember]
        public AccountType AccountType
        {
            get => (AccountType)AccountTypeId;
            set => AccountTypeId = (int)value;
        }

        [RealmProperty(PropertyName = "AccountType")]
        public int AccountTypeId { get; set; }

        [Ignored]
        [IgnoreDataMember]
        public SystemType? ParentSystemType
        {
            // Null stays null both ways; a stored 2 reads as Impairment.
            get => ParentSystemTypeId.HasValue ? (SystemType)ParentSystemTypeId.Value : default(SystemType?);
            set => ParentSystemTypeId = value.HasValue ? (int?)value.Value : default(int?);
        }

        [RealmProperty(PropertyName = "ParentSystemType")]
        public int? ParentSystemTypeId { get; set; }

        public bool HasDemands { get; set; }

        public DateTime? LastTestDate { get; set; }

        public bool IsFirstProfileOrg { get; set; }

        public bool IsActive { get; set; }

        public bool IsPasscodeEnabled { get; set; }

        public bool IsMetric { get; set; }

        public bool EnableCovid19Screening { get; set; }

        public bool IsSkipTestEnabled { get; set; }

        public bool IsAtHomeTestingEnabled { get; set; }

        public bool IsExpeditedBaselineEnabled { get; set; }

        public bool IsIxvabexVisaEnabled { get; set; }

        public bool DynamicProtocolsEnabled { get; set; }

        public bool EnableCovidContactQuestions { get; set; }

        public bool EnableNewTestViewVisualizations { get; set; }

        public bool EnablePatientAccountCreation { get; set; }

        /// <summary>
        /// A new instance starts true; values loaded from Realm or JSON replace it.
        /// </summary>
        public bool EnableSportsProfileProperties { get; set; } = true;

        public bool FlagTestOnCovidTemperatureSkip { get; set; }

        /// <summary>
        /// A TimeSpan in text form, e.g. "14.00:00:00".
        /// </summary>
        public string ProfileFlagDisplayInterval { get; set; }

        public string MedicalProfessionalName { get; set; }

        public string SupportPhone { get; set; }

        /// <summary>
        /// Either response bound may be null.
        /// </summary>
        public int? MinResponseMins { get; set; }

        public int? MaxResponseMins { get; set; }

        #region ISyncEntity

        [Ignored]
        [IgnoreDataMember]
        public SyncOperation SyncOperation
        {
            // The cast has no range check, like the other enum wrappers.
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

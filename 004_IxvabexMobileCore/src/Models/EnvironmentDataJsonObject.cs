/*
 * Flat set of environment flags plus a status bar height in pixels, an optional account type id
 * and a language code; every bool defaults to false and AccountTypeId to null when not set.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public class EnvironmentDataJsonObject
    {
        public bool IsSingleProfileUser { get; set; }

        public int StatusBarHeightPx { get; set; }

        public bool IsMetric { get; set; }

        public bool IsCovidOrg { get; set; }
        public bool HasMultipleOrgs { get; set; }
        public bool IsAssessment { get; set; }
        public int? AccountTypeId { get; set; }
        public bool IsSafetyCoach { get; set; }
        public bool EnableSportsProfileProperties { get; set; }
        public bool IsIxvabexVisaEnabled { get; set; }
        public bool EnablePatientAccountCreation { get; set; }
        public string LanguageCode { get; set; }
    }
}

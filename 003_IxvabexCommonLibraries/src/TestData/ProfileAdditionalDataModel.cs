/*
 * Profile answers held as nullable enums, so an unanswered item stays null; no member has
 * JsonProperty, so Json.NET uses the camelCase member names as keys.
 */
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.TestData
{
    public class ProfileAdditionalDataModel
    {
        public YesNoUnsure? hasHadConcussion { get; set; }

        public System.DateTime? lastConcussionDate { get; set; }
        public YesNoUnsure? hasAttentionDisorder { get; set; }
        public ProfileRace? race { get; set; }
        public ProfileLanguage? primaryLanguage { get; set; }
        public ProfileLanguage? secondaryLanguage { get; set; }
        public GenderIdentity? genderIdentity { get; set; }
    }
}

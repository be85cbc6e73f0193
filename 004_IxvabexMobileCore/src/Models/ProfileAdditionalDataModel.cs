/*
 * Optional profile answers stored as nullable enums and a date, so null marks an unset value;
 * under default Newtonsoft settings the lowercase property names become the JSON keys unchanged.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System;
    using Newtonsoft.Json;
    using Ixvabex.Mobile.Core.Enums;
    using Ixvabex.Mobile.Core.Extensions;

    public class ProfileAdditionalDataModel
    {
        public YesNoUnsure? hasHadConcussion { get; set; }
        public DateTime? lastConcussionDate { get; set; }
        public YesNoUnsure? hasAttentionDisorder { get; set; }
        public ProfileRace? race { get; set; }
        public ProfileLanguage? primaryLanguage { get; set; }
        public ProfileLanguage? secondaryLanguage { get; set; }
        public GenderIdentity? genderIdentity { get; set; }
    }
}

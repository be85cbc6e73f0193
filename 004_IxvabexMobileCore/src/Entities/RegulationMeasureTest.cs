/*
 * Realm object for one test within a measure, with its order, an optional point count, an interval
 * and a survey id. It has no primary key or sync fields and is reached through
 * RegulationMeasure.Tests. The survey name and description are [Ignored] and [JsonIgnore], so they
 * hold in-memory values only.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace Ixvabex.Mobile.Core.Entities
{
    [Preserve(AllMembers = true, Conditional = false)]
    public class RegulationMeasureTest : RealmObject
    {
        [Realms.Preserve]
        public int RegulationMeasureTestId { get; set; }


        [Realms.Preserve]
        public int TestId { get; set; }


        [Realms.Preserve]      
        public int TestOrder { get; set; }

        [Realms.Preserve]
        public Nullable<int> NumPoints { get; set; }


        [Realms.Preserve]
        public Nullable<double> Interval { get; set; }


        [Realms.Preserve]
        public Nullable<int> OrganizationSurveyId { get; set; }

        [Ignored]
        [JsonIgnore]
        public string OrganizationSurveyName { get; set; }

        [Ignored]
        [JsonIgnore]
        public string OrganizationSurveyDescription { get; set; }
    }
}

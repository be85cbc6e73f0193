using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// A session code as sent to and received from the baseline-sessions endpoints; held in memory
    /// as the current session, not stored in Realm. The received protocol, measures and surveys are
    /// stored by the caller.
    /// </summary>
    public class BaselineSession
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int? BaselineSessionTypeId { get; set; }

        public string SessionUniqueId { get; set; }

        public DateTime StartsOn { get; set; }

        public DateTime EndsOn { get; set; }

        [JsonIgnore]
        public string CodeDisplay => Code;

        [JsonIgnore]
        public string ExpiresDisplay => "Expires " + EndsOn.ToLocalTime().ToString("MM/dd/yyyy");

        public int? OrganizationId { get; set; }

        public Organization Organization { get; set; }

        public int? ProfileId { get; set; }

        public string ProfileName { get; set; }

        public Profile Profile { get; set; }

        public int? GroupId { get; set; }

        public string GroupName { get; set; }

        public Group Group { get; set; }

        public int? ProtocolId { get; set; }

        public string ProtocolName { get; set; }

        public OrganizationProtocol OrganizationProtocol { get; set; }

        public List<RegulationMeasure> RegulationMeasures { get; set; } = new List<RegulationMeasure>();

        public List<OrganizationSurvey> OrganizationSurveys { get; set; } = new List<OrganizationSurvey>();

        public List<ProfileTest> Tests { get; set; } = new List<ProfileTest>();

        public bool? IsNonBaseline { get; set; }

        public bool? ShowResultsAfterSession { get; set; }

        public bool IsAccountCreationEnabled { get; set; }
    }
}

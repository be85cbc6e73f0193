/*
 * State for building a test or a session code: a protocol, mode flags, a name, the current event,
 * a profile, notification settings and a nested code description.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System;
    using System.Collections.Generic;
    using Ixvabex.Mobile.Core.Entities;

    public class TestAndCodeBuilderModel
    {
        public OrganizationProtocol Protocol { get; set; }
        public bool IsCodeBuilder { get; set; }
        public bool IsGroupCode { get; set; }
        public bool IsFullAssessment { get; set; }
        public bool IsNonBaseline { get; set; }
        public string Name { get; set; }
        public ProfileEvent CurrentEvent { get; set; }
        public Profile Profile { get; set; }
        public CodeBuilderModel Code { get; set; }
        public List<BaselineSessionAccountNotificationModel> BaselineSessionAccountNotifications { get; set; }

        /// <summary>
        /// Nested code description with a required group id, end time and account-creation flag;
        /// the protocol, profile, results, baseline type and non-baseline values are nullable and
        /// can stay unset.
        /// </summary>
        public class CodeBuilderModel
        {
            public int GroupId { get; set; }
            public int? ProtocolId { get; set; }
            public DateTime EndsOn { get; set; }
            public int? ProfileId { get; set; }
            public bool? ShowResultsAfterSession { get; set; }
            public int? BaselineSessionTypeId { get; set; }
            public bool? IsNonBaseline { get; set; }
            public bool IsAccountCreationEnabled { get; set; }
        }
    }
}

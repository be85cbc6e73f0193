/*
 * Describes a session by code, start and end timestamps with offsets, group, protocol and
 * organization names and ids, and protocol items. SessionId, ProtocolId, IsNonBaseline and
 * BaselineSessionTypeId are nullable, so null tells unset values apart.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System;
    using System.Collections.Generic;
    using Ixvabex.Mobile.Core.Entities;

    public class SessionModel
    {
        public int? SessionId { get; set; }
        public string Code { get; set; }
        public DateTimeOffset StartsOn { get; set; }
        public DateTimeOffset EndsOn { get; set; }
        public string GroupName { get; set; }
        public int? ProtocolId { get; set; }
        public int OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public List<OrganizationProtocolItemModel> ProtocolItems { get; set; }
        public string ProfileName { get; set; }
        public string ProtocolName { get; set; }
        public bool? IsNonBaseline { get; set; }
        public string Name { get; set; }
        public int? BaselineSessionTypeId { get; set; }
    }
}

/*
 * Holds one test demand placed on a profile, with start and optional end, status and type ids, and
 * an optional target group id.
 */
using System;

namespace Ixvabex.Common.Libraries.EntityModels
{
    public class ProfileTestDemand
    {
        public int ProfileTestDemandId { get; set; }

        public int ProfileId { get; set; }

        public DateTimeOffset DemandStartDate { get; set; }

        public DateTimeOffset? DemandEndDate { get; set; }

        public int DemandStatusId { get; set; }

        public int? RequestedForGroupId { get; set; }

        public short DemandTypeId { get; set; }
    }
}

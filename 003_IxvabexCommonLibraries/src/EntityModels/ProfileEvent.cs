/*
 * Records a timed event on a profile, with an optional end and deletion time and a client-side
 * identifier.
 */
using System;

namespace Ixvabex.Common.Libraries.EntityModels
{
    public class ProfileEvent
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Nullable short id for the event type; null means none was recorded.
        /// </summary>
        public short? EventTypeId { get; set; }

        public int ProfileId { get; set; }

        public DateTimeOffset StartedOn { get; set; }

        public DateTimeOffset? EndedOn { get; set; }

        public DateTimeOffset? DeletedOn { get; set; }

        /// <summary>
        /// Each new instance gets a fresh GUID in "N" format, 32 hex digits without hyphens, unless
        /// a caller overwrites it.
        /// </summary>
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");
    }
}

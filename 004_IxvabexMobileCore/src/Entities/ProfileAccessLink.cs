/*
 * Data carrier for a profile's access link, its unique id and its expiry time. Json.NET reads and
 * writes ExpiresOn as an ISO 8601 string through IsoDateTimeConverter.
 */
using Newtonsoft.Json;
using System;

namespace Ixvabex.Mobile.Core.Entities
{
    public class ProfileAccessLink
    {
        public int ProfileId { get; set; }

        public Guid UniqueId { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTimeOffset ExpiresOn { get; set; }

        public string Link { get; set; }
    }
}

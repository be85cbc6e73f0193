/*
 * Snooze start and end dates, serialized under the camelCase keys snoozeStartDate and
 * snoozeEndDate.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System;
    using Newtonsoft.Json;

    public class UpdateSnoozeDateModel
    {
        [JsonProperty("snoozeStartDate")]
        public DateTime SnoozeStartDate { get; set; }

        [JsonProperty("snoozeEndDate")]
        public DateTime SnoozeEndDate { get; set; }
    }
}

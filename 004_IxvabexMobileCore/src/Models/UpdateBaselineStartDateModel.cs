/*
 * Single start date, serialized under the camelCase key startDate.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System;
    using Newtonsoft.Json;

    public class UpdateBaselineStartDateModel
    {
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }
    }
}

/*
 * Maps one snake_case JSON entry to a measure id, a score type id and red and yellow change
 * amounts; SettingInfo holds a list of these.
 */
using Newtonsoft.Json;

namespace Ixvabex.Mobile.Core.Models
{
    public class RedYellowMeasureDifferenceDTO
    {
        [JsonProperty("regulation_measure_id")]
        public int RegulationMeasureId { get; set; }

        [JsonProperty("score_type_id")]
        public int ScoreTypeId { get; set; }

        [JsonProperty("red_change")]
        public double RedChange { get; set; }

        [JsonProperty("yellow_change")]
        public double YellowChange { get; set; }
    }
}

/*
 * Settings payload and per-test metadata, read with Newtonsoft.Json from the snake_case keys named
 * in the JsonProperty attributes.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using Ixvabex.Common.Libraries.Helpers;
    using System.Collections.Generic;

    /// <summary>
    /// Settings that are grabbed as needed, and stored in User Settings.
    /// </summary>
    public class SettingInfo
    {
        [Newtonsoft.Json.JsonProperty("test_type_metadata")]
        public List<TestTypeMetadata> TestTypeMetadata { get; set; }

        [Newtonsoft.Json.JsonProperty("covid_correct_responses")]
        public List<CovidCorrectResponseItem> CovidCorrectResponses { get; set; }

        [Newtonsoft.Json.JsonProperty("red_yellow_measure_differences")]
        public List<RedYellowMeasureDifferenceDTO> RedYellowMeasureDifferences { get; set; }

        [Newtonsoft.Json.JsonProperty("enable_local_demand_notifications")]
        public bool EnableLocalDemandNotifications { get; set; }

        /// <summary>
        /// ExpSessionMeasureRepeater reads these through SettingsService.CurrentSettings to decide
        /// whether a third run is needed.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("normative_stats")]
        public NormativeStatsModel NormativeStats { get; set; }

        /// <summary>
        /// Bound to the key syn_interval_seconds, which is spelled differently from the property
        /// name; a missing key leaves this null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("syn_interval_seconds")]
        public int? SyncIntervalSeconds { get; set; }

        [Newtonsoft.Json.JsonProperty("settings_sync_interval_seconds")]
        public int? SettingsSyncIntervalSeconds { get; set; }

        [Newtonsoft.Json.JsonProperty("content_v2_base_url")]
        public string ContentV2BaseUrl { get; set; }

        /// <summary>
        /// Nullable, so an absent key stays distinct from an explicit false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_view_appearing_tracking")]
        public bool? EnableViewAppearingTracking { get; set; }
    }

    public class TestTypeMetadata
    {
        [Newtonsoft.Json.JsonProperty("test_id")]
        public int TestId { get; set; }

        /// <summary>
        /// Kept as a string rather than a parsed version.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("minimum_version_number")]
        public string MinimumVersionNumber { get; set; }
    }
}

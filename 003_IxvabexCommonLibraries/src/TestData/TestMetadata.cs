/*
 * Json.NET models for metadata attached to a test: platform, OS, app, device and account
 * identifiers under camelCase keys. A second, two-field model reads the OS and app versions from
 * short keys.
 */
using Newtonsoft.Json;

namespace Ixvabex.Common.Libraries.TestData
{
    public class ProfileTestMetadataModel
    {
        [JsonProperty(PropertyName = "platform")]
        public string Platform { get; set; }

        [JsonProperty(PropertyName = "osVersion")]
        public string OsVersion { get; set; }

        [JsonProperty(PropertyName = "appVersion")]
        public string AppVersion { get; set; }

        [JsonProperty(PropertyName = "appBuild")]
        public string AppBuild { get; set; }

        [JsonProperty(PropertyName = "deviceManufacturer")]
        public string DeviceManufacturer { get; set; }

        [JsonProperty(PropertyName = "deviceModel")]
        public string DeviceModel { get; set; }

        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }

        [JsonProperty(PropertyName = "deviceId")]
        public string DeviceId { get; set; }
    }

    public class OldProfileTestMetadataModel
    {
        /// <summary>
        /// The short keys dv and sv fill OsVersion and AppVersion, so code reading either model
        /// uses the same property names for these two values.
        /// </summary>
        [JsonProperty(PropertyName = "dv")]
        public string OsVersion { get; set; }

        [JsonProperty(PropertyName = "sv")]
        public string AppVersion { get; set; }
    }
}

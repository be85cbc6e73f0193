/*
 * Gives the sports edition's fixed endpoints, flags, timing and tokens through IAppEnvironment as
 * read-only properties with no shared state. Only ApiBaseUrl can change at run time, through the
 * IXVABEX_API_BASE_URL environment variable, and IsTargetingProd is derived from it.
 */
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Services;

namespace Ixvabex.Mobile.Core.Sports.Services
{
    public class SportsEnvironment : IAppEnvironment
    {
        public const string _apiBaseUrl = "https://mobileapi.vendor.example";
        /// <summary>
        /// The variable is read on every access, and ?? falls back to the constant only when it is
        /// unset (null), so any value it is given, even the constant itself, wins.
        /// </summary>
        public string ApiBaseUrl => System.Environment.GetEnvironmentVariable("IXVABEX_API_BASE_URL") ?? _apiBaseUrl;

        /// <summary>
        /// Compares against the constant ApiBaseUrl returns unless the IXVABEX_API_BASE_URL setting
        /// points it elsewhere, so this is true for this edition without that setting.
        /// </summary>
        public bool IsTargetingProd => ApiBaseUrl == _apiBaseUrl;
        public string SamlBaseUrl => "https://portal.vendor.example";

        public string ContentBaseUrl => "https://mobilecontent.vendor.example";
        public string ContentV2BaseUrl => "https://content.vendor.example/mobile";
        public bool IsSports => true;
        public bool IsImpairment => false;
        public SystemType SystemTypeId => SystemType.Sports;

        /// <summary>
        /// The countdown length is given in milliseconds, so 800 means 0.8 seconds.
        /// </summary>
        public int TestCountdownMs => 800;

        public string iOSDevAppCenterToken => "YOUR_IOS_DEV_APPCENTER_TOKEN";
        public string iOSProdAppCenterToken => "YOUR_IOS_PROD_APPCENTER_TOKEN";
        public string AndroidDevAppCenterToken => "YOUR_ANDROID_DEV_APPCENTER_TOKEN";
        public string AndroidProdAppCenterToken => "YOUR_ANDROID_PROD_APPCENTER_TOKEN";

        /// <summary>
        /// The value ends at "baselineCode=", so the code has to be appended to form a complete
        /// link.
        /// </summary>
        public string CodeDeeplinkUrl => "https://portal.vendor.example/gotoapp/takebaseline?baselineCode=";

        public string TermsBaseUrl => "https://portal.vendor.example";
    }
}

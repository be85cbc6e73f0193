/*
 * Supplies the sports app's development endpoints, feature switches and timing values through
 * IAppEnvironment, with the API base URL replaceable at runtime by an environment variable.
 */
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Services;

namespace Ixvabex.Mobile.Core.Sports.Services
{
    public class SportsDevEnvironment : IAppEnvironment
    {
        private const string _apiBaseUrl = "https://dev-api.company.example";
        /// <summary>
        /// When IXVABEX_API_BASE_URL is set, its value replaces the default development API URL.
        /// </summary>
        public string ApiBaseUrl => System.Environment.GetEnvironmentVariable("IXVABEX_API_BASE_URL") ?? _apiBaseUrl;
        
        /// <summary>
        /// True only when the resolved URL equals the production API URL exactly, by case-sensitive
        /// string comparison; the default URL never matches.
        /// </summary>
        public bool IsTargetingProd => ApiBaseUrl == "https://api.company.example";
        public string SamlBaseUrl => "https://dev-portal.company.example";
        public string ContentBaseUrl => "https://content.product.example";
        public string ContentV2BaseUrl => "https://content.company.example/mobile";
        public bool IsSports => true;
        public bool IsImpairment => false;
        public SystemType SystemTypeId => SystemType.Sports;
        public int TestCountdownMs => 800;
        public string iOSDevAppCenterToken => "YOUR_IOS_DEV_APPCENTER_TOKEN";
        public string iOSProdAppCenterToken => "YOUR_IOS_PROD_APPCENTER_TOKEN";
        public string AndroidDevAppCenterToken => "YOUR_ANDROID_DEV_APPCENTER_TOKEN";
        public string AndroidProdAppCenterToken => "YOUR_ANDROID_PROD_APPCENTER_TOKEN";
        public string CodeDeeplinkUrl => "https://dev-portal.company.example/gotoapp/takebaseline?baselineCode=";
        public string TermsBaseUrl => "https://dev-portal.company.example";
    }
}

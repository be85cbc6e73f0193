/*
 * Environment settings for the build: API, content, SAML and deeplink addresses, App Center tokens
 * per platform and target, and whether production is targeted. It also gives the system type with
 * its IsSports and IsImpairment flags, and the test countdown in milliseconds.
 */
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Services
{
    public interface IAppEnvironment
    {
        string ApiBaseUrl { get; }

        bool IsTargetingProd { get; }

        string iOSDevAppCenterToken { get; }

        string iOSProdAppCenterToken { get; }

        string AndroidDevAppCenterToken { get; }

        string AndroidProdAppCenterToken { get; }

        string ContentBaseUrl { get; }

        string ContentV2BaseUrl { get; }

        string SamlBaseUrl { get; }

        string CodeDeeplinkUrl { get; }

        bool IsSports { get; }

        bool IsImpairment { get; }

        SystemType SystemTypeId { get; }

        int TestCountdownMs { get; }
    }
}

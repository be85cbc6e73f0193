/*
 * Names three sign-in sources numbered from 1, so the zero default of this enum matches no member.
 */
namespace Ixvabex.Common.Libraries.Enums
{
    public enum AuthenticationSourceType
    {
        IxvabexUsernamePassword = 1,
        OAuthSso = 2,
        SamlSso = 3
    }
}

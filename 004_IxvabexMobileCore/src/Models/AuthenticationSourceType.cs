namespace Ixvabex.Mobile.Core.Models
{
    /// <summary>
    /// This type allows us to abstract which authentication method logged in.
    /// </summary>
    public enum AuthenticationSourceType
    {
        /// <summary>
        /// Starts at 1, so an unset zero names no sign-in method. Keep the numbers stable.
        /// </summary>
        IxvabexUsernamePassword = 1, // Aka ICN
        OAuthSso = 2,
        SamlSso = 3
    }
}

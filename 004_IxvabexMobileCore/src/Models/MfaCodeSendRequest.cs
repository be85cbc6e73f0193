/*
 * Carries an email, a phone number and the chosen MfaVerificationMethod enum value.
 */
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Models
{
    public class MfaCodeSendRequest
    {
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public MfaVerificationMethod VerificationMethod { get; set; }
    }
}

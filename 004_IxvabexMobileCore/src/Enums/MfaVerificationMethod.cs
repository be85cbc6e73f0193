/*
 * Verification channels; Sms shares 2 with PhoneNumber and has no Description of its own.
 */
using System.ComponentModel;

namespace Ixvabex.Mobile.Core.Enums
{
    public enum MfaVerificationMethod
    {
        [Description("Email")]
        Email = 1,

        [Description("PhoneNumber")]
        PhoneNumber = 2,

        Sms = PhoneNumber
    }
}

/*
 * Names two ways to verify a second factor, and each Description text equals its member name.
 */
using System.ComponentModel;

namespace Ixvabex.Common.Libraries.Enums
{
    public enum MfaVerificationMethod
    {
        [Description("Email")]
        Email = 1,
        [Description("PhoneNumber")]
        PhoneNumber = 2
    }
}

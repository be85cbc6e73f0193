/*
 * Carries a device id and name, a numeric system type id, an email and the MFA code.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public class VerifyMfaCodeRequest
    {
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public int SystemTypeId { get; set; }
        public string Email { get; set; }
        public string MfaCode { get; set; }
    }
}

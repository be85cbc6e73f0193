/*
 * Carries an email, old and new passwords, and the device id and name.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public class UpdatePasswordRequest
    {
        public string Email { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
    }
}

/*
 * Basic account identity: numeric id, email, phone number, and first and last name.
 */
namespace Ixvabex.Mobile.Core.Models
{
    public class SyncAccount
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}

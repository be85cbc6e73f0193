/*
 * Profile id, first and last names, and a completion timestamp with offset.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System;

    public class SessionDetailBasicProfileModel
    {
        public int ProfileId { get; set; }
        public string ProfileFirstName { get; set; }
        public string ProfileLastName { get; set; }
        public DateTimeOffset CompletedOn { get; set; }
    }
}

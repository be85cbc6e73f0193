/*
 * Flat, mutable set of profile fields, with nullable values for optional data, a list of group
 * ids, additional data, and an account email and password.
 */
using System;
using System.Collections.Generic;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public class ManageProfileProfile
    {
        public int? Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTimeOffset? BirthDate { get; set; }
        public string Gender { get; set; }
        public float? Height { get; set; }
        public float? Weight { get; set; }
        public bool IsInactive { get; set; }
        public string ExternalId { get; set; }
        public int? OrganizationId { get; set; }
        public int? DefaultOrganizationProtocolId { get; set; }
        /// <summary>
        /// Starts as an empty list, so adding ids needs no null check unless the property is
        /// reassigned to null.
        /// </summary>
        public List<int> GroupIds { get; set; } = new List<int>();
        public ProfileAdditionalDataModel AdditionalData { get; set; }
        public DateTimeOffset? BaselineStartDate { get; set; }
        public int? GraduationYear { get; set; }
        public string AccountEmail { get; set; }
        public string AccountPassword { get; set; }
    }
}

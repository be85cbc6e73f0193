/*
 * Data bag that ProfileViewModel serializes to JSON for the profile page, holding the profile
 * detail, session codes and the optimized-sync flag.
 */
using System.Collections.Generic;
using Ixvabex.Common.Libraries.WebViews;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class ProfileVueViewModel
    {
        public WebProfileDetail WebProfileDetail { get; set; }

        public List<SessionModel> ProfileCodes { get; set; }
        public List<AccountProfile> AccountProfiles { get; set; }
        public bool IsOptimizedSyncEnabled { get; set; }
    }
}

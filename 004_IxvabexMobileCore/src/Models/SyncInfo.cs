/*
 * Gathers everything a sync returns: lists of profiles, tests, protocols, measures, events,
 * groups, preferences, organizations and related records, plus the account and the account
 * profile. Every list property starts as an empty list. TotalItems sums the counts of twelve of
 * them once and caches the result in a private field. Flags record whether the sync is full or
 * follows a login, next to a validation id and the last sync time.
 */
namespace Ixvabex.Mobile.Core.Models
{
    using System;
    using System.Collections.Generic;
    using Ixvabex.Mobile.Core.Entities;

    /// <summary>
    /// Sync payload, returned after calling LoginAsync or an app sync.
    /// </summary>
    public class SyncInfo
    {
        /// <summary>
        /// Null until TotalItems is first read; nothing resets it, so later changes to the lists
        /// are not reflected.
        /// </summary>
        private int? _totalItems = null;
        
        public bool IsFullSync { get; set; }

        /// <summary>
        /// Tells us if this sync call is the one following a login.
        /// </summary>
        public bool IsInitialLoginData { get; set; }

        public string SyncValidationId { get; set; }

        public DateTime LastSyncedOn { get; set; }
        public int TotalItems
        {
            get
            {
                // Example: 2 profiles and 5 tests with every other list empty give 7 on the first
                // read, and every later read returns that cached 7.
                if (_totalItems.HasValue)
                {
                    return _totalItems.Value;
                }
                else
                {
                    // All counted lists default to empty. GroupDemandTypePreferences is not
                    // counted.
                    _totalItems = Profiles.Count +
                                  Tests.Count +
                                  OrganizationProtocols.Count +
                                  AllMeasures.Count +
                                  ProfileEvents.Count +
                                  Groups.Count +
                                  ProfileTestDemands.Count +
                                  OrgConnects.Count +
                                  MobileWebviews.Count +
                                  OrganizationSurveys.Count +
                                  AccountOrganizations.Count +
                                  Organizations.Count;
                    return _totalItems.Value;
                }
            }
        }
        
        public List<Profile> Profiles { get; set; } = new List<Profile>();
        public List<ProfileTest> Tests { get; set; } = new List<ProfileTest>();
        public List<OrganizationProtocol> OrganizationProtocols { get; set; } = new List<OrganizationProtocol>();
        public List<RegulationMeasure> AllMeasures { get; set; } = new List<RegulationMeasure>();
        public List<ProfileEvent> ProfileEvents { get; set; } = new List<ProfileEvent>();
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<GroupPreferences> GroupDemandTypePreferences { get; set; } = new List<GroupPreferences>();
        public List<AccountOrganization> AccountOrganizations { get; set; } = new List<AccountOrganization>();
        public List<OrgConnect> OrgConnects { get; set; } = new List<OrgConnect>();
        public List<MobileWebview> MobileWebviews { get; set; } = new List<MobileWebview>();
        public List<ProfileTestDemand> ProfileTestDemands { get; set; } = new List<ProfileTestDemand>();
        public List<OrganizationSurvey> OrganizationSurveys { get; set; } = new List<OrganizationSurvey>();
        /// <summary>
        /// Single objects rather than lists, so neither adds to TotalItems and both default to
        /// null.
        /// </summary>
        public AccountProfile AccountProfile { get; set; }
        public SyncAccount Account { get; set; }
        public List<Organization> Organizations { get; set; } = new List<Organization>();
    }
}

/*
 * Drives a sports dashboard. It reads the current organization, account, profiles, tests, events
 * and groups from a Realm database, shapes them into summary models and publishes each result as a
 * JSON string property for the view to render. Every loader reads the current organization through
 * App, so SwitchOrganization sets App.CurrentOrgId before it runs the five loaders one after
 * another. Recent sessions come from ApiService instead of Realm and are joined with the protocols
 * stored locally. The commands and public Show methods open the profile, session, login and
 * organization screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class DashboardViewModel : AbstractDashboardViewModel
    {
        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                RaisePropertyChanged(() => Title);
            }
        }
        
        private string _searchJson;
        public string SearchJson
        {
            get => _searchJson;
            set
            {
                SetProperty(ref _searchJson, value);
                RaisePropertyChanged(() => SearchJson);
            }
        }

        /// <summary>
        /// Set by ViewAppeared: true only when more than one organization is stored, so the switch
        /// entry is offered only when there is another organization to choose.
        /// </summary>
        private bool _shouldShowOrgSwitch;
        public bool ShouldShowOrgSwitch
        {
            get => _shouldShowOrgSwitch;
            set
            {
                SetProperty(ref _shouldShowOrgSwitch, value);
                RaisePropertyChanged(() => ShouldShowOrgSwitch);
            }
        }

        /// <summary>
        /// Bound by the view; the setter is private and is not assigned anywhere in the code shown.
        /// </summary>
        private IList<NonRealmGroupModel> _groups;
        public IList<NonRealmGroupModel> Groups
        {
            get => _groups;
            private set => SetProperty(ref _groups, value);
        }

        public IMvxAsyncCommand<NonRealmGroupModel> ShowProfilesCommand { get; }

        public IMvxAsyncCommand ShowActionsCommand { get; }
        public MvxAsyncCommand BackToOrganizationsCommand { get; }

        /// <summary>
        /// The commands wrap the private handlers, so the view can call them asynchronously without
        /// awaiting them itself.
        /// </summary>
        public DashboardViewModel()
        {
            ShowProfilesCommand = new MvxAsyncCommand<NonRealmGroupModel>(ShowProfiles);
            BackToOrganizationsCommand = new MvxAsyncCommand(BackToOrganizations);
            ShowActionsCommand = new MvxAsyncCommand(ShowActions);
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }
        
        /// <summary>
        /// With no organizations stored this returns early, so Title and ShouldShowOrgSwitch keep
        /// their earlier values. For example, three stored organizations give true and one gives
        /// false.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            var organizationResults = App.GetAllOrganizations();
            if (organizationResults.Count == 0)
                return;

            var organization = App.GetCurrentOrganization();
            if (organization != null)
                Title = organization.Name;
            if (organizationResults.Count > 1)
            {
                ShouldShowOrgSwitch = true;
            } else
            {
                ShouldShowOrgSwitch = false;
            }
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Builds an action sheet with one entry per organization, sorted by name, followed by
        /// Logout and Cancel. Any exception while opening the realm or reading organizations shows
        /// a retry alert instead of the sheet.
        /// </summary>
        public async Task ShowActions()
        {
            try
            {
                var config = new ActionSheetConfig()
                    .SetTitle("Switch Organizations");
                var realm = await App.GetRealmInstanceAsync();
                var orgs = App.GetAllOrganizations(realm).CloneToNonRealmObjectList();
                foreach (var org in orgs.OrderBy(x => x.Name))
                {
                    // The foreach variable is new on each pass, so each entry's callback switches
                    // to the Id of its own organization rather than to the last one in the loop.
                    config = config.Add(org.Name, async () => await SwitchOrganization(org.Id));
                }

                config = config.Add("Logout", async () => await Logout(), null);
                config = config.SetCancel("Cancel");
                Dialogs.ActionSheet(config);
            }
            catch (Exception)
            {
                Dialogs.Alert("Issue while retrieving organizations. Please try again.");
            }
        }
        
        /// <summary>
        /// Logout finishes before navigation starts. The bundle passes presentation keys that make
        /// the login screen the new root and clear the navigation stack.
        /// </summary>
        private async Task Logout()
        {
            await App.LogOutAsync();
            await Navigation.Navigate<LoginViewModel>(new MvxBundle(
                new Dictionary<string, string>
                {
                    {"TransitionModeKey", "TransitionModeSetRootViewController"},
                    {"NavigationModeKey", "NavigationModeClearStack"}
                }
            ));
        }

        /// <summary>
        /// Does nothing but alert until the first sync is complete. CurrentOrgId is set before
        /// GetCurrentOrganization is called, and its Name is read without a null check, so orgId is
        /// expected to match a stored organization.
        /// </summary>
        public override async Task SwitchOrganization(int orgId)
        {
            if (!App.IsFirstSyncComplete)
            {
                Dialogs.Alert("Please wait until your first sync has completed.");
                return;
            }
            
            ShowLoading("Switching...");
            App.CurrentOrgId = orgId;
            var selectedOrg = App.GetCurrentOrganization();
            Title = selectedOrg.Name;
            // The loads run one after another off the calling thread, and the loading indicator is
            // hidden once all of them have finished or one of them throws.
            await Task.Run(async () =>
            {
                try
                {
                    await LoadData();
                    await LoadRecentTests();
                    await LoadOpenEvents();
                    await LoadRecentSessions();
                    await LoadStatsData();
                }
                finally
                {
                    HideLoading();
                }
            });
        }

        /// <summary>
        /// Refreshes Title and serializes the organization and account details into Json. Fields
        /// whose source is null keep the model's defaults, and IsFirstSyncComplete is always
        /// copied.
        /// </summary>
        protected override async Task LoadData()
        {
            var currentOrganization = App.GetCurrentOrganization();
            var currentAccount = App.GetCurrentAccount();

            var dashboardDataModel = new DashboardDataModel();
            if (currentOrganization != null)
            {
                Title = currentOrganization.Name;
                dashboardDataModel.OrganizationName = currentOrganization.Name;
            }

            if (currentAccount != null)
            {
                dashboardDataModel.AccountFirstName = currentAccount.FirstName;
                dashboardDataModel.AccountLastName = currentAccount.LastName;
                dashboardDataModel.AccountTypeId = currentAccount.AccountTypeId;
            }

            dashboardDataModel.IsFirstSyncComplete = App.IsFirstSyncComplete;
            Json = JsonConvert.SerializeObject(dashboardDataModel);
        }

        /// <summary>
        /// With no current organization this returns before DashboardStatsJson is set, so the
        /// previous stats stay visible. Profiles are matched in memory on OrganizationIds, groups
        /// and tests on OrganizationId.
        /// </summary>
        protected override async Task LoadStatsData()
        {
            var organization = App.GetCurrentOrganization();
            var account = App.GetCurrentAccount();
            var statsModel = new DashboardStatsModel();
            var realm = await App.GetRealmInstanceAsync();

            if (organization == null)
                return;

            var organizations = App.GetAllOrganizations();
            
            var profiles = realm.All<Profile>().CloneToNonRealmObjectList()
                .Where(x => x.OrganizationIds.Contains(organization.Id));
            var group = realm.All<Group>().Where(x => x.OrganizationId == organization.Id);
            var profileTests = realm.All<ProfileTest>().Where(x => x.OrganizationId == organization.Id);

            var testCount = 0;

            // With several organizations, a test counts only if its profile belongs to the current
            // organization. For example, five tests for the organization, three of them on listed
            // profiles, give TestCount 3. With a single organization every test of that
            // organization counts.
            if (organizations.Count() > 1)
            {
                // The Ids are materialized once, so each test is checked against a list instead of
                // re-running the profile query.
                var profileIds = profiles.ToList().Select(x => x.Id).ToList();
                foreach (var profileTest in profileTests)
                {
                    if (profileIds.Contains(profileTest.ProfileId))
                        testCount++;
                }
            } else
            {
                testCount = profileTests.Count();
            }

            statsModel.ProfileCount = profiles.Count();
            statsModel.GroupCount = group.Count();
            statsModel.TestCount = testCount;

            DashboardStatsJson = JsonConvert.SerializeObject(statsModel);
        }

        /// <summary>
        /// Keeps the latest completed test for each profile and shows the ten most recent. For
        /// example, profile A completed tests on day 1 and day 3 and profile B on day 2, which
        /// yields A (day 3) then B (day 2). With a single organization all stored tests are used
        /// without filtering.
        /// </summary>
        protected override async Task LoadRecentTests()
        {
            var realm = await App.GetRealmInstanceAsync();

            var allTests = realm.All<ProfileTest>();
            List<ProfileTest> tests;

            if (App.GetAllOrganizations().Count > 1)
            {
                var organization = App.GetCurrentOrganization();
                tests = allTests.ToList().Where(x => x.OrganizationId == organization.Id).ToList();
            } else
            {
                tests = allTests.ToList();
            }

            List<RecentTestModel> models = tests.Where(x => x.CompletedOn.HasValue)
                .GroupBy(x => x.ProfileId).Select(profile =>
                    new
                    {
                        ProfileId = profile.Key,
                        LatestTest = profile.OrderByDescending(x => x.CompletedOn).FirstOrDefault()
                    }).OrderByDescending(x => x.LatestTest.CompletedOn).ToList().Take(10).ToList()
                .Select(x =>
            {
                var profile = realm.All<Profile>().FirstOrDefault(i => i.Id == x.LatestTest.ProfileId);
                // Returns null when the profile record is missing. These entries are removed
                // afterwards, so fewer than ten models can result.
                if (profile == null || x.LatestTest?.CompletedOn == null) return null;

                // HasDuplicateTests is true when any visible result has a MeasureRepeatNumber
                // above 1. A null repeat number counts as 0.
                return new RecentTestModel
                {
                    ProfileId = x.ProfileId,
                    CompletedOn = x.LatestTest.CompletedOn.Value,
                    ProfileFirstName = profile.FirstName,
                    ProfileLastName = profile.LastName,
                    IsEventTest = x.LatestTest.IsEvent,
                    IsNonBaseline = x.LatestTest.IsNonBaseline,
                    HasDuplicateTests =
                        x.LatestTest.VisibleResults.Any(y => (y.MeasureRepeatNumber ?? 0) > 1)
                };
            }).ToList();
            // The nulls are dropped first and the list is then sorted again, so the JSON stays
            // newest-first.
            models = models.Where(x => x != null).OrderByDescending(x => x.CompletedOn).ToList();
            RecentTestsJson = JsonConvert.SerializeObject(models);
            IsFirstSyncComplete = App.IsFirstSyncComplete;
        }

        /// <summary>
        /// Requests sessions for CurrentOrgId as a string, which is null when no organization is
        /// selected. A failed result or any exception returns without touching RecentSessionsJson,
        /// so the previous sessions stay shown.
        /// </summary>
        protected override async Task LoadRecentSessions()
        {
            try
            {
                ApiService api = new ApiService(false);
                Result<List<BaselineSession>> result =
                    await api.RetrieveAllSessionsAsync(App.CurrentOrgId?.ToString());
                if (result.IsFailure)
                {
                    return;
                }

                List<BaselineSession> ses = new List<BaselineSession>();
                ses.AddRange(result.Value);
                var realm = App.GetRealmInstance();
                var groups = realm.All<Group>().ToArray();
                var protocols = realm.All<OrganizationProtocol>().ToList();
                // Keeps only sessions that have not yet ended, highest Id first, capped at 500,
                // before each one is mapped to a model.
                var sessions = ses.Where(x => x.EndsOn > DateTimeOffset.UtcNow).OrderByDescending(x => x.Id).Take(500).ToList()
                    .Select(x =>
                    {
                        var session = x.ToSessionModel();
                        // The protocol is matched on ProtocolId. When none matches, ProtocolItems
                        // and ProtocolName keep whatever ToSessionModel set.
                        var protocol = protocols.FirstOrDefault(y => y.OrganizationProtocolId == x.ProtocolId);
                        if (protocol != null)
                        {
                            session.ProtocolItems = protocol.Items.Select(y => y.ToOrganizationProtocolItemModel()).ToList();
                            session.ProtocolName = protocol.Name;
                        }

                        return session;
                    }).ToList();
                RecentSessionsJson = JsonConvert.SerializeObject(sessions);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Lists open events, meaning events not deleted and with no EndedOn. It keeps the
        /// latest-started event for each profile and the ten most recently started. With several
        /// organizations, only events of profiles belonging to the current organization are kept.
        /// </summary>
        protected override async Task LoadOpenEvents()
        {
            var realm = await App.GetRealmInstanceAsync();
            var allTests = realm.All<ProfileTest>();
            var events = realm.All<ProfileEvent>().Where(x => x.DeletedOn == null);

            List<ProfileEvent> profileEvents;
            
            if (App.GetAllOrganizations().Count > 1)
            {
                var organization = App.GetCurrentOrganization();
                var profiles = realm.All<Profile>().CloneToNonRealmObjectList()
                    .Where(x => x.OrganizationIds.Contains(organization.Id));
                var profileIds = profiles.ToList().Select(x => x.Id);
                // DeletedOn is checked again here, in memory, after the realm query has already
                // excluded deleted events.
                profileEvents = events.ToList().Where(x => !x.DeletedOn.HasValue && profileIds.Contains(x.ProfileId)).ToList();
            } else
            {
                profileEvents = events.ToList();
            }
                
            var models = profileEvents.Where(x => x.EndedOn == null).GroupBy(x => x.ProfileId).Select(profile =>
                    new
                    {
                        ProfileId = profile.Key,
                        LatestEvent = profile.OrderByDescending(x => x.StartedOn).FirstOrDefault()
                    }).OrderByDescending(x => x.LatestEvent.StartedOn).ToList().Take(10).ToList()
                .Select(x =>
                {
                    // A profile that cannot be found yields null, and that entry is dropped when
                    // the JSON is built.
                    var profile = realm.All<Profile>().FirstOrDefault(i => i.Id == x.LatestEvent.ProfileId);
                    if (profile == null) return null;
                    var allProfileTest = allTests.Where(y => y.ProfileId == profile.Id);
                    // CompletedOn in the model is the time of the profile's most recent test, or
                    // null when the profile has no completed tests.
                    DateTime? updateDate = null;
                    if (allProfileTest.Any())
                    {
                        var lastTest = allProfileTest.OrderByDescending(z => z.CompletedOn).FirstOrDefault();
                        updateDate = lastTest.CompletedOn?.DateTime;
                    }
                
                    return new OpenEventModel
                    {
                        ProfileId = x.ProfileId,
                        CompletedOn = updateDate,
                        ProfileFirstName = profile.FirstName,
                        ProfileLastName = profile.LastName,
                        IsEventTest = true,
                        EventEndedOn = x.LatestEvent.EndedOn,
                        EventStartedOn = x.LatestEvent.StartedOn.DateTime,
                    };
                }).ToList();
            // The final order is by event start, newest first, independent of the CompletedOn
            // value taken from tests.
            OpenEventsJson = JsonConvert.SerializeObject(models.Where(x => x != null).OrderByDescending(x => x.EventStartedOn));
            IsFirstSyncComplete = App.IsFirstSyncComplete;
        }

        /// <summary>
        /// Opens the profile list filtered to the tapped group, in normal mode rather than
        /// code-creation mode.
        /// </summary>
        private async Task ShowProfiles(NonRealmGroupModel nonRealmGroup)
        {
            await Navigation.Navigate<ProfilesViewModel, ProfilesListParameters>(new ProfilesListParameters
            {
                IsShownForCodeCreation = false,
                NonRealmGroupModel = nonRealmGroup
            });
        }

        /// <summary>
        /// The ViewedProfile activity is logged before navigation, so it is recorded even if
        /// navigation fails. The bundle asks the presenter for an animated appearance.
        /// </summary>
        public override async Task ShowProfile(int profileId)
        {
            App.TryAddAccountActivityLog(profileId, AccountActivityType.ViewedProfile, null);
            var param = new ProfileViewModelParameters
            {
                ProfileId = profileId,
                IsOrgConnect = false
            };
            await Navigation.Navigate<ProfileViewModel, ProfileViewModelParameters>(
                param, new MvxBundle(
                    new Dictionary<string, string>
                    {
                        {"TransitionModeKey", "TransitionModeAppearAnimated"}
                    }
                    ));
        }

        /// <summary>
        /// Blocked until the first sync completes, because the session detail depends on synced
        /// data.
        /// </summary>
        public async Task ShowSession(SessionModel session)
        {
            if (!App.IsFirstSyncComplete)
            {
                await Dialogs.AlertAsync("Currently syncing your data. Please try again after your data is synced.");
                return;
            }
            var param = new SessionDetailViewModelParameters
            {
                SessionModel = session
            };
            await Navigation.Navigate<SessionDetailViewModel, SessionDetailViewModelParameters>(param, null);
        }

        /// <summary>
        /// A blank or whitespace-only search publishes an empty JSON array. Otherwise spaces are
        /// removed from the term and it is lowercased before matching.
        /// </summary>
        public async Task SearchChanged(string searchString)
        {
            
            if (string.IsNullOrEmpty(searchString.Trim()))
            {
                SearchJson = JsonConvert.SerializeObject(new List<RecentTestModel>());
            } else
            {
                var realm = App.GetRealmInstance();
                var fixedSearchString = searchString.Replace(" ", "").ToLower();
                var profiles = realm.All<Profile>()
                    .ToList()
                    .Where(x =>
                    {
                        // Only profiles whose OrganizationId equals CurrentOrgId can match. A
                        // match is a substring of the Name without spaces and commas, of FirstName
                        // plus LastName, or of the Id. For example, "Doe J" becomes "doej" and
                        // matches Name "Doe, John" as "doejohn", and "12" matches Id 123.
                        if ((x.OrganizationId == App.CurrentOrgId) && 
                            (x.Name.Replace(" ", "").Replace(",", "").ToLower().Contains(fixedSearchString) ||
                        (x.FirstName + x.LastName).Replace(" ", "").ToLower().Contains(fixedSearchString) ||
                        x.Id.ToString().ToLower().Contains(fixedSearchString)))
                        {
                            return true;
                        }

                        return false;

                    })
                    .Select(x => new RecentTestModel
                    {
                        ProfileId = x.Id,
                        ProfileFirstName = x.FirstName,
                        ProfileLastName = x.LastName
                    });
                SearchJson = JsonConvert.SerializeObject(profiles);
            }
        }

        /// <summary>
        /// CurrentOrgId is cleared before navigating, so no organization stays selected on the
        /// organization list.
        /// </summary>
        private async Task BackToOrganizations()
        {
            App.CurrentOrgId = null;
            await Navigation.Navigate<OrganizationsViewModel>();
        }
    }
}

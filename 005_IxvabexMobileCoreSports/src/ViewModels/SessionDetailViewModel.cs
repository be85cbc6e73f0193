/*
 * Backs a session (code) detail page and hands the view its data as JSON strings: the session, the
 * organization's accounts, and per-profile test summaries. After the view appears, and only if a
 * refresh is due and the current account has agreed to the terms, a background task re-serializes
 * the session and then loads its profiles. That load fetches the organization's sessions from the
 * API and reads the session's tests from Realm. It picks each profile's latest completed test and
 * publishes basic profile JSON once, then detailed JSON in chunks of ten. An action sheet offers
 * changing the end date, sharing the code, or editing notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.Services;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.ViewModels.Abstract;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class SessionDetailViewModel : AbstractSessionDetailViewModel
    {
        public string Title { get; } = "Code";

        /// <summary>
        /// The accounts of the current organization, offered by the page for code notifications.
        /// </summary>
        public string UsersJson => JsonConvert.SerializeObject(App.GetRealmInstance().All<AccountOrganization>().ToList()
            .Where(x => x.OrganizationId == App.CurrentOrgId).Select(x => new { x.AccountId, x.Name }));

        /// <summary>
        /// Backing field for the lazily built command; the ??= creates it on first read and reuses
        /// it afterwards.
        /// </summary>
        private IMvxCommand _editNotificationsCommand;

        /// <summary>
        /// Only raises its own name, which the view answers by opening the page's notifications dialog.
        /// </summary>
        public IMvxCommand EditNotificationsCommand => _editNotificationsCommand ??= new MvxCommand(() => RaisePropertyChanged(nameof(EditNotificationsCommand)));

        /// <summary>
        /// Saves one account's notification choice for this code.
        /// </summary>
        public async Task UpdateBaselineSessionAccountNotification(BaselineSessionAccountNotificationModel model)
        {
            // Stamps this session's id on the model before conversion so the saved record belongs
            // to this code; SessionId.Value throws if the session has no id.
            model.BaselineSessionId = Session.SessionId;
            await new ApiService(true).CreateOrUpdateBaselineSessionAccountNotifications(Session.SessionId.Value,
                new List<BaselineSessionAccountNotification> { model.ToApiModel() });
        }
        /// <summary>
        /// Resolved from the container as TestingService and cast to SportsTestingService, so
        /// construction throws InvalidCastException if another implementation is registered.
        /// </summary>
        protected SportsTestingService _testingService { get; }
        public IMvxCommand ShowActionsCommand { get; }

        public SessionDetailViewModel()
        {
            ShowActionsCommand = new MvxCommand(ShowActions);

            _testingService = (SportsTestingService)MvvmCross.Mvx.IoCProvider.Resolve<TestingService>();
        }

        /// <summary>
        /// Adds nothing to the base initialization.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            return;
        }

        /// <summary>
        /// Discards the previous OriginalProfilesJson each time the view is about to appear, before
        /// the base logic runs and before a later refresh fills it again.
        /// </summary>
        public override async void ViewAppearing()
        {
            OriginalProfilesJson = null;
            base.ViewAppearing();
        }

        /// <summary>
        /// The refresh runs only when ShouldRefresh is true and a current account exists that has
        /// agreed to the terms; otherwise the page keeps whatever JSON it already holds.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            var account = App.GetCurrentAccount(realm: null);
            if (ShouldRefresh() && account != null && account.HasAgreedToTerms)
            {
                // Queued on the thread pool and not awaited, so ViewAppeared returns at once;
                // inside, SessionJson is rebuilt before the profile load starts.
                Task.Run(async () =>
                {
                    await UpdateSessionJson();
                    LoadOriginalSessionDetails();
                    return;
                });
            }
        }

        /// <summary>
        /// Records a profile-view activity for the profile before navigating to it, always with
        /// IsOrgConnect set to false.
        /// </summary>
        public async Task ShowProfile(int profileId)
        {
            App.TryAddAccountActivityLog(profileId, AccountActivityType.ProfileView);
            var p = new ProfileViewModelParameters() {ProfileId = profileId, IsOrgConnect = false};
            await Navigation.Navigate<ProfileViewModel, ProfileViewModelParameters>(param: p);
        }

        public void ShowActions()
        {
            // Three actions plus Cancel; each action runs its own async handler when chosen.
            Dialogs.ActionSheet(new ActionSheetConfig()
                .SetTitle("What would you like to do?")
                .Add("Change End Date", async () =>
                {
                    await UpdateSessionEndsOn();
                    return;
                })
                .Add("Share Code", async () =>
                {
                    await GoToShareCode();
                    return;
                })
                .Add("Edit Notifications", async () =>
                {
                    // Raises the same property name that EditNotificationsCommand raises, so the
                    // view reacts as if that command had run.
                    RaisePropertyChanged("EditNotificationsCommand");
                    return;
                }, null)
                .SetCancel("Cancel"));
        }

        /// <summary>
        /// Opens the share page modally for this session.
        /// </summary>
        public async Task GoToShareCode()
        {
            var parameters = new ShareCodeViewModelParameters();
            parameters.BaselineSessionId = Session.SessionId.Value;
            // The deep link is plain string concatenation of the configured base and the session
            // code, with no separator added.
            parameters.CodeUrl = AppEnvironment.CodeDeeplinkUrl + Session.Code;
            // The presentation bundle asks for the modal popover transition by its key and value.
            var presentationBundle = new MvxBundle(new Dictionary<string, string>()
            {
                { "TransitionModeKey", "TransitionModeModalAppearAnimatedPopover" }
            });

            await Navigation.Navigate<ShareCodeViewModel, ShareCodeViewModelParameters>(param: parameters, presentationBundle: presentationBundle);
        }

        /// <summary>
        /// Prompts for a new end date, stores it as the end of the chosen local day in UTC, and
        /// sends the updated session to the server.
        /// </summary>
        private async Task UpdateSessionEndsOn()
        {

            var datePromptConfig = new DatePromptConfig();
            datePromptConfig.Title = "End Date";
            datePromptConfig.OkText = "Update";
            datePromptConfig.CancelText = "Cancel";



            var minimumDate = DateTime.UtcNow;

            //set minimum date to tomorrow to mitigate cases where the user is before beginning/during the day
            minimumDate = minimumDate.AddDays(1);

            // The picker allows any day from one day after now up to two years after that minimum.
            var maximumDate = minimumDate.AddYears(2);
            var currentEndsOn = Session.EndsOn;

            datePromptConfig.MinimumDate = minimumDate;
            datePromptConfig.MaximumDate = maximumDate;
            // Preselects the current end date; taking DateTime drops the offset of EndsOn.
            datePromptConfig.SelectedDate = currentEndsOn.DateTime;
            datePromptConfig.UnspecifiedDateTimeKindReplacement = DateTimeKind.Local;

            datePromptConfig.AndroidStyleId = 1;
            datePromptConfig.iOSPickerStyle = iOSPickerStyle.Compact;

            var selectedDate = await Dialogs.DatePromptAsync(datePromptConfig);

            // On Cancel nothing changes, neither locally nor on the server.
            if (!selectedDate.Ok)
            {
                return;
            }

            //make the datetime from the picker the end of the day so that we don't get confused (everything is saved in dates)
            var selectedDateEndOfDay = new DateTime(
                selectedDate.SelectedDate.Year,
                selectedDate.SelectedDate.Month,
                selectedDate.SelectedDate.Day,
                hour: 23,
                minute: 59,
                second: 59,
                kind: DateTimeKind.Local);

            // Converts the local end of day to UTC; for example 23:59:59 local in a UTC+2 zone
            // becomes 21:59:59 UTC on the same date.
            var selectedDateUtc = selectedDateEndOfDay.ToUniversalTime();
            // The session holds the new date before the server call, so it keeps that date even
            // when the update fails.
            Session.EndsOn = selectedDateUtc;

            var updatedResult = await App.UpdateSessionEndDate(Session.ToBaselineSessionEntity());
            if (!updatedResult.IsSuccess)
            {
                await Dialogs.AlertAsync("Issue updating End Date. Please try again or contact Ixvabex Support.");
            }
            else
            {
                await Dialogs.AlertAsync("Successfully updated end date.");
                // Refreshes SessionJson so the view picks up the new end date.
                UpdateSessionJson();
            }
        }

        /// <summary>
        /// Serializes the whole Session into SessionJson; if serialization throws, SessionJson
        /// keeps its previous value.
        /// </summary>
        private async Task UpdateSessionJson()
        {
            try
            {
                SessionJson = JsonConvert.SerializeObject(Session);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds the basic list (names and completion time) from each profile's latest test; a
        /// test whose profile is not in allProfiles becomes a null entry in the JSON.
        /// </summary>
        protected override async Task UpdateOriginalProfiles(List<ProfileTest> latestTestPerProfile, List<Entities.Profile> allProfiles)
        {
            try
            {
                var profiles = latestTestPerProfile
                    .Select(x => MapToSessionDetailBasicProfileModel(x, allProfiles))
                    .ToList();

                OriginalProfilesJson = JsonConvert.SerializeObject(profiles);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Called once per chunk, so each call replaces OriginalProfileAveragesJson with that
        /// chunk's profiles only, not a running total.
        /// </summary>
        protected override async Task UpdateOriginalProfileAverages(List<ProfileTest> latestTestPerProfile, List<Entities.Profile> allProfiles, List<ProfileTest> sessionTests, List<BaselineSession> activeSessions)
        {
            try
            {
                var profiles = latestTestPerProfile
                    .Select(x => MapToSessionDetailProfileModel(x, allProfiles, sessionTests, activeSessions))
                    .ToList();

                OriginalProfileAveragesJson = JsonConvert.SerializeObject(profiles);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Rebuilds detailed profile JSON for only the given profile ids; a null or empty list
        /// returns without any work.
        /// </summary>
        protected override async Task UpdateProfiles(List<int> profileIds)
        {
            try
            {
                if (profileIds == null || !profileIds.Any()) { return; }

                ApiService apiSvc = new ApiService();
                var orgId = App.CurrentOrgId?.ToString();

                var allSessions = await apiSvc.RetrieveAllSessionsAsync(orgId);
                var activeSessions = new List<BaselineSession>();

                if (!allSessions.IsFailure)
                {
                    // Active means the end date is still in the future in UTC; if the API call
                    // fails the list stays empty and no profile gets other session codes.
                    activeSessions = allSessions.Value.Where(x => x.EndsOn > DateTime.UtcNow).ToList();
                }

                var realm = await App.GetRealmInstanceAsync();
                // Reads every ProfileTest into memory, then keeps those from this session that
                // belong to the requested profiles.
                var sessionTests = realm.All<ProfileTest>().ToList().Where(x => x.BaselineSessionId != null && x.BaselineSessionId == Session.SessionId && profileIds.Contains(x.ProfileId)).ToList();
                // The background loop below reads these clones rather than the live Realm results.
                var cloneSessionTests = sessionTests.CloneToNonRealmObjectList();

                // Keeps one completed test per profile, the one that started last, and orders the
                // result newest first; a profile with completed tests starting at 09:00 and 11:00
                // is represented by the 11:00 test.
                var latestTestPerProfile = cloneSessionTests
                        .Where(x => x.CompletedOn != null)
                        .GroupBy(x => x.ProfileId)
                        .Select(profile => profile.OrderByDescending(x => x.StartedOn).FirstOrDefault())
                        .OrderByDescending(x => x.StartedOn)
                        .ToList();

                var profileCollection = realm.All<Entities.Profile>();
                var profiles = profileCollection
                    .CloneToNonRealmObjectList()
                    .Where(x => profileIds.Contains(x.Id))
                    .ToList();

                // Processes ten tests per pass: with 23 tests, i takes 0, 10 and 20, giving chunks
                // of 10, 10 and 3. Each chunk replaces UpdateProfilesJson, so the view sees three
                // successive values.
                Task.Run(async () =>
                {
                    //process in chunks, afraid of memory issues
                    for (int i = 0; i < latestTestPerProfile.Count; i += 10)
                    {
                        var latestTestsPerProfileChunk = latestTestPerProfile
                            .Skip(i)
                            .Take(10);

                        try
                        {
                            new OrgDataHolder();
                            var chunkProfiles = latestTestsPerProfileChunk
                                .Select(x => MapToSessionDetailProfileModel(x, profiles, cloneSessionTests, activeSessions))
                                .ToList();

                            UpdateProfilesJson = JsonConvert.SerializeObject(chunkProfiles);
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                });
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same pipeline as UpdateProfiles but for every profile with a completed test in this
        /// session; it also publishes the basic list before the detailed chunks.
        /// </summary>
        protected override async Task LoadOriginalSessionDetails()
        {
            try
            {
                ApiService apiSvc = new ApiService();
                var orgId = App.CurrentOrgId?.ToString();

                var allSessions = await apiSvc.RetrieveAllSessionsAsync(orgId);
                var activeSessions = new List<BaselineSession>();

                if (!allSessions.IsFailure)
                {
                    activeSessions = allSessions.Value.Where(x => x.EndsOn > DateTime.UtcNow).ToList();
                }

                var realm = await App.GetRealmInstanceAsync();
                // Here the session filter is applied to the Realm query before the list is
                // materialized.
                var sessionTests = realm.All<ProfileTest>().Where(x => x.BaselineSessionId != null && x.BaselineSessionId == Session.SessionId).ToList();
                var cloneSessionTests = sessionTests.CloneToNonRealmObjectList();

                var latestTestPerProfile = cloneSessionTests
                        .Where(x => x.CompletedOn != null)
                        .GroupBy(x => x.ProfileId)
                        .Select(profile => profile.OrderByDescending(x => x.StartedOn).FirstOrDefault())
                        .OrderByDescending(x => x.StartedOn)
                        .ToList();

                // The profile ids come from the latest tests, so only profiles that completed a
                // test in this session are loaded.
                var profileIds = latestTestPerProfile.Select(x => x.ProfileId);

                var profileCollection = realm.All<Entities.Profile>();
                var profiles = profileCollection
                    .CloneToNonRealmObjectList()
                    .Where(x => profileIds.Contains(x.Id))
                    .ToList();

                Task.Run(async () =>
                {
                    // The basic list for all profiles is written once before the chunks of
                    // detailed data start.
                    await UpdateOriginalProfiles(latestTestPerProfile, profiles);
                    //process in chunks, afraid of memory issues
                    for (int i = 0; i < latestTestPerProfile.Count; i += 10)
                    {
                        var latestTestsPerProfileChunk = latestTestPerProfile
                            .Skip(i)
                            .Take(10);

                        // Each chunk is materialized into its own list before being handed to the
                        // averages update.
                        UpdateOriginalProfileAverages(latestTestsPerProfileChunk.ToList(), profiles, cloneSessionTests, activeSessions);
                    }
                });
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns null when the test's profile is not in allProfiles; otherwise it builds the
        /// profile's web detail and lists its other active codes.
        /// </summary>
        private SessionDetailProfileModel MapToSessionDetailProfileModel(ProfileTest test, List<Entities.Profile> allProfiles, List<ProfileTest> sessionTests, List<BaselineSession> activeSessions)
        {
            var profile = allProfiles.FirstOrDefault(i => i.Id == test.ProfileId); ;

            if (profile == null) { return null; }

            var webProfile = WebProfileFactory.GetWebProfileBuilder(profile.Id).BuildWebProfileDetail();

            //go through other tests and find session codes that arent the main one
            List<string> otherCodes = new List<string>();

            //mean it was taken with a code
            otherCodes = activeSessions
                .Where(y => y.ProfileId != null
                    && y.Id != Session.SessionId
                    && y.ProfileId == test.ProfileId)
                .Select(y => y.Code).ToList();

            //NOTE: if a profile has no other active session codes, otherCodes = empty list here
            var sessionProfile = new SessionDetailProfileModel
            {
                ProfileId = test.ProfileId,
                CompletedOn = test.CompletedOn ?? DateTimeOffset.Now,
                WebProfileDetail = webProfile,
                OtherSessionCodes = otherCodes,
                CurrentDate = DateTime.UtcNow
            };

            return sessionProfile;
        }

        /// <summary>
        /// Maps a test to the basic model with the profile's names, or returns null when the
        /// profile is missing.
        /// </summary>
        private SessionDetailBasicProfileModel MapToSessionDetailBasicProfileModel(ProfileTest test, List<Entities.Profile> allProfiles)
        {
            var profile = allProfiles.FirstOrDefault(i => i.Id == test.ProfileId); ;

            if (profile == null) { return null; }

            var sessionProfile = new SessionDetailBasicProfileModel()
            {
                ProfileId = test.ProfileId,
                CompletedOn = (DateTimeOffset)test.CompletedOn,
                ProfileFirstName = profile.FirstName,
                ProfileLastName = profile.LastName
            };

            return sessionProfile;
        }
    }
}

/*
 * Provides the app-wide service layer that view models share. The constructor pulls the API
 * authentication, data, sync, settings, device, navigation, logging, environment and alert
 * services from the MvvmCross container, then reapplies the stored account's device id and token
 * to the API authentication service. Many server operations create a fresh ApiService and wait for
 * its Result; on success they mirror the returned entities into the local Realm database, often
 * while holding a sync blocker from SyncService. Session state lives on the instance (chosen
 * organization, active baseline session and its measures, current test, deep link URLs, lock and
 * timer flags), and the navigation helpers that gate sign-in, start baseline procedures and route
 * deep links read it back. Lifecycle methods stop background services on pause, arm passcode and
 * timeout timers, and raise paused, resumed, logged-in and logged-out events, while concrete
 * subclasses supply sign-in, logout, resume and test storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AutoMapper.QueryableExtensions;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Realms;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Common.Libraries.Helpers;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Xamarin.Essentials;
using static Ixvabex.Mobile.Core.Services.SyncService;
using System.Text.RegularExpressions;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using TimeZoneConverter;
using MvvmCross.Commands;
using System.Globalization;
using Microsoft.AppCenter;
using Plugin.LocalNotifications;
using AccountType = Ixvabex.Mobile.Core.Enums.AccountType;
using DemandStatus = Ixvabex.Mobile.Core.Entities.DemandStatus;
using DemandType = Ixvabex.Mobile.Core.Entities.DemandType;
using Group = Ixvabex.Mobile.Core.Entities.Group;
using MfaVerificationMethod = Ixvabex.Mobile.Core.Enums.MfaVerificationMethod;

namespace Ixvabex.Mobile.Core.Services
{
    /// <summary>
    /// Abstract base with six abstract members that a subclass must implement:
    /// IsInSharedDeviceMode, AuthenticateAsync, LogOutAsync, SaveTest, GetCurrentEvent and Resume.
    /// AuthenticatePartTwo and IsSafetyCoach are virtual. Several members here call LogOutAsync and
    /// rely on the subclass version of it: SetCurrentAccount with a null account, the take-baseline
    /// deep link and the forced logout.
    /// </summary>
    public abstract class AppService
    {
        /// <summary>
        /// Backing store for CurrentMeasures. It only ever holds the detached copy produced by the
        /// setter, or null.
        /// </summary>
        private IEnumerable<RegulationMeasure> _currentMeasures;
        /// <summary>
        /// Cached organization id. While it is null, the CurrentOrgId getter re-runs its lookup on
        /// every read, so a value only sticks once it has been resolved or assigned.
        /// </summary>
        private int? _currentOrgId;

        #region Constructors
        /// <summary>
        /// Everything here is resolved from Mvx.IoCProvider, so an instance can only be built after
        /// those services are registered. The account lookup below also needs DataService and its
        /// Realm to be usable at construction time.
        /// </summary>
        public AppService()
        {
            ApiAuth = Mvx.IoCProvider.Resolve<ApiAuthenticationService>();
            Data = Mvx.IoCProvider.Resolve<DataService>();
            Sync = Mvx.IoCProvider.Resolve<SyncService>();
            Settings = Mvx.IoCProvider.Resolve<SettingsService>();
            DeviceManager = Mvx.IoCProvider.Resolve<Ixvabex.Mobile.Core.Managers.IDeviceManager>();
            Navigation = Mvx.IoCProvider.Resolve<NavigationWrapper>();
            Log = Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor<AppService>();
            AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
            Alerts = Mvx.IoCProvider.Resolve<AlertsService>();

            // Restores the API credentials after a restart: when an account is already stored
            // locally, its device id and token are handed to ApiAuth. With no stored account
            // nothing is set.
            var account = GetCurrentAccount();

            if (account != null)
                ApiAuth.SetAuthentication(account.DeviceId, account.Token);
        }
        #endregion
        #region Implementation Specific Properties/Methods
        /// <summary>
        /// Implemented by subclasses. The scheduled and flagged demand popups below show nothing
        /// while this returns true.
        /// </summary>
        public abstract bool IsInSharedDeviceMode { get; set; }

        public abstract Task<Result<Account>> AuthenticateAsync(string username, string password);
        /// <summary>
        /// Calls the server sign-in through an ApiService built with requiresHeaders false and
        /// returns its result as it is. Unlike AuthenticatePartTwo, nothing is stored, so the
        /// caller decides whether to keep the account.
        /// </summary>
        public async Task<Result<Account>> AuthenticateOnlyAsync(string username, string password)
        {
            var apiService = new ApiService(false);
            var response = await apiService.AuthenticateAsync(username, password);

            return response;
        }

        /// <summary>
        /// Sends the push token to the server. SetupDeviceNotifications and the token refresh
        /// handler start this call without awaiting it, so its Result is not inspected there.
        /// </summary>
        public async Task<Result> UpdateDeviceNotificationToken(string deviceNotificationToken)
        {
            var apiService = new ApiService(false);
            var response = await apiService.UpdateDeviceNotificationToken(deviceNotificationToken);

            return response;
        }

        /// <summary>
        /// Password reset request built with requiresHeaders true. The server Result is returned
        /// and no local state changes.
        /// </summary>
        public async Task<Result> ForgotPassword(string username)
        {
            var apiService = new ApiService(true);
            var response = await apiService.ForgotPassword(username);

            return response;
        }

        public abstract Task<Result> LogOutAsync();

        /// <summary>
        /// Finishes a sign-in whose account came from the server (password or SAML): stores it as the current account.
        /// </summary>
        public virtual async Task<Account> AuthenticatePartTwo(string username, Account account)
        {
            // SetCurrentAccount detaches the account, reapplies its credentials and replaces any
            // stored account. A null account leads to LogOutAsync there, and that same null is
            // still returned here.
            await SetCurrentAccount(account);
            return account;
        }

        /// <summary>
        /// Pass-through to the server; no Realm write follows.
        /// </summary>
        public async Task<Result<ProfileAccessLink>> GenerateProfileAccessLink(int profileId)
        {
            return await new ApiService(true).GenerateProfileAccessLink(profileId);
        }

        public abstract void SaveTest(ProfileTest profileTest);

        public abstract ProfileEvent GetCurrentEvent(int profileId, Realm realm = null);
        #endregion
        #region Properties
        protected ApiAuthenticationService ApiAuth { get; }
        protected DataService Data { get; }
        protected SyncService Sync { get; }
        protected SettingsService Settings { get; }
        protected IDeviceManager DeviceManager { get; }
        protected NavigationWrapper Navigation { get; }
        protected IMvxLog Log { get; }
        protected IAppEnvironment AppEnvironment { get; set; }

        protected AlertsService Alerts { get; }

        /// <summary>
        /// Re-queries the stored account on every read, so this turns false as soon as the account
        /// row is removed.
        /// </summary>
        public bool IsLoggedIn => GetCurrentAccount() != null;

        public bool IsLoggingOut { get; set; }

        public virtual bool IsSafetyCoach { get; }

        /// <summary>
        /// Falls back to the User type when nobody is signed in, so the demand popups treat a
        /// device with no account like a standard user.
        /// </summary>
        public int AccountTypeId => GetCurrentAccount()?.AccountTypeId
           ?? (int)AccountType.User;

        public bool HasAgreedToTerms
        {
            get
            {
                var currentAccount = GetCurrentAccount();
                return currentAccount != null &&
                   currentAccount.HasAgreedToTerms;
            }
        }

        /// <summary>
        /// Builds a throwaway ApiService on each read to ask about connectivity; nothing is cached.
        /// </summary>
        public bool IsNotConnected => new ApiService(false).IsNotConnected;

        public bool IsSingleProfileUser
        {
            get
            {
                var currentAccount = GetCurrentAccount();
                return currentAccount?.IsSingleProfileUser() ?? false;
            }
        }

        public TestDataModel CurrentTest { get; set; }

        /// <summary>
        /// Method forms of the CurrentTest property; both read and write the same value.
        /// </summary>
        public TestDataModel GetCurrentTest() => CurrentTest;

        public void SetCurrentTest(TestDataModel test) => CurrentTest = test;

        /// <summary>
        /// Two-letter code of the language chosen in the app; "ES" and "FR" switch texts, any other is English.
        /// </summary>
        public string CurrentLanguageCode { get; set; } = "EN";

        public bool HasLoadedTestUserOrgData { get; set; }

        public BaselineSession CurrentBaselineSession { get; set; }

        /// <summary>
        /// Assigning stores a detached, non-Realm copy of the list, so the measures stay readable
        /// after the Realm they came from is closed or changed. Reading returns that copy, and
        /// assigning null clears it.
        /// </summary>
        public IEnumerable<RegulationMeasure> CurrentMeasures
        {
            get => _currentMeasures;
            set => _currentMeasures = value?.CloneToNonRealmObjectList();
        }

        public List<OrganizationProtocol> CurrentProtocols { get; set; }

        public int? GoStraightToProfileId { get; set; }

        public bool CurrentTestIncludeInspectionPractice { get; set; }

        public int CompletedTests { get; set; }

        public string DeepLinkGoToProfileUniqueId { get; set; }

        /// <summary>
        /// Resolution order: a cached id wins. Otherwise, if exactly one organization is visible
        /// (or in the impairment environment), the first organization's id is used; failing that,
        /// the stored account's CurrentOrgId. Example: two stored organizations and an account
        /// pointing at 7 give 7, which is then cached. With no match the result is null, and the
        /// lookup, including its Realm queries, repeats on the next read.
        /// </summary>
        public int? CurrentOrgId
        {
            get
            {
                if (_currentOrgId.HasValue)
                    return _currentOrgId;
                
                var orgList = GetAllOrganizations();
                // In the impairment environment the first organization is taken even when several
                // exist, and an empty list yields null here.
                if (orgList.Count == 1 || AppEnvironment.IsImpairment)
                {
                    _currentOrgId = orgList.FirstOrDefault()?.Id;
                }
                else
                {
                    var currentAccount = GetCurrentAccount();
                    if (currentAccount?.CurrentOrgId != null)
                    {
                        _currentOrgId = currentAccount?.CurrentOrgId;
                    }
                }

                return _currentOrgId;
            }
            // Writes the new id into the stored account inside a Realm write so it survives
            // restarts, then updates the cache. With no account only the cache changes. Assigning
            // null also clears the stored choice.
            set
            {
                var currentAccount = GetCurrentAccount();

                if (currentAccount != null)
                {
                    var realm = GetRealmInstance();
                    realm.Write(() =>
                    {
                        currentAccount.CurrentOrgId = value;
                    });
                }
                _currentOrgId = value;
            }
        }

        /// <summary>
        /// Set true by SetupDeviceNotifications once registration reaches that step. The
        /// neighbouring flags are plain state that callers read and write.
        /// </summary>
        public bool HasSetupNotifications { get; set; } = false;
        public bool HasShownAppDownloadedPopup { get; set; } = false;
        public bool IsFirstSyncAfterNewVersionComplete { get; set; } = false;
        public bool IsTestCancelled { get; set; } = false;

        /* 
         * This is used when a Cued Stroop test is being canceled by the user and 
         * we need to release the Visual Acuity Screen from memory if the Test 
         * is still running.
         * */
        public int CurrentCuedStroopSetNumber { get; set; } = 0;
        /// <summary>
        /// Set false by Pause. WaitForUnlockAsync keeps polling until this is true again and
        /// IsLocked is false.
        /// </summary>
        public bool IsAppInForeground { get; set; } = true;

        /*
        * This is used to eliminate double calling of same procedure(For example: double baseline procedure)
        * 
        * */
        public DateTime LastBeginBaselineProcedueDateTime { get; set; }

        /*
        * This is used to tell webviews to reload after new version update
        * 
        * */
        public bool WebviewsClearedAfterNewVersion { get; set; } = false;

        /*
        * This is used to start another sync if the first sync after opening the app 
        * was only a settings sync
        * 
        * */
        public bool FirstSyncStarted = true;
        public bool IsFirstSyncComplete = true;


        /*
          * This is used to tell the consent list pdf to reload
          * 
          * */
        public bool IsFirstProfileWebviewLoad { get; set; } = true;
        public BaselineSession LatestCreatedSession { get; set; } = null;
        #endregion

        /// <summary>
        /// Returns the sync period in milliseconds: 30000 unless settings provide
        /// SyncIntervalSeconds, so 45 seconds gives 45000. A missing Settings or CurrentSettings
        /// keeps the default.
        /// </summary>
        public int GetSyncIntervalMilliseconds()
        {
            var interval = 30 * 1000;
            if (Settings?.CurrentSettings?.SyncIntervalSeconds != null)
            {
                interval = Settings.CurrentSettings.SyncIntervalSeconds.Value * 1000;
            }
            return interval;
        }

        /// <summary>
        /// Same rule for the settings sync: 30000 by default, otherwise SettingsSyncIntervalSeconds
        /// times 1000, so 10 becomes 10000.
        /// </summary>
        public int GetSettingsSyncIntervalMilliseconds()
        {
            var interval = 30 * 1000;
            if (Settings?.CurrentSettings?.SettingsSyncIntervalSeconds != null)
            {
                interval = Settings.CurrentSettings.SettingsSyncIntervalSeconds.Value * 1000;
            }
            return interval;
        }

        /// <summary>
        /// View-appearing tracking stays off unless the settings carry EnableViewAppearingTracking
        /// with the value true; a missing value counts as false.
        /// </summary>
        public bool ShouldTrackViewAppearing()
        {
            var shouldTrack = false;
            if (Settings?.CurrentSettings?.EnableViewAppearingTracking != null)
            {
                shouldTrack = Settings.CurrentSettings.EnableViewAppearingTracking.Value;
            }
            return shouldTrack;
        }

        /// <summary>
        /// The environment's ContentV2BaseUrl is the default. Any non-null value in the current
        /// settings replaces it, even an empty string.
        /// </summary>
        public string GetContentV2BaseUrl()
        {
            var url = AppEnvironment.ContentV2BaseUrl;
            if (Settings?.CurrentSettings?.ContentV2BaseUrl != null)
            {
                url = Settings.CurrentSettings.ContentV2BaseUrl;
            }
            return url;
        }

        /// <summary>
        /// Pushes the signed-in user id and the current organization, profile and baseline session
        /// ids to App Center. The two steps sit in separate try blocks, so a failure while setting
        /// the user id does not stop the custom properties. Properties without a value are left out
        /// rather than cleared; ClearAppCenterProperties is the method that blanks them.
        /// </summary>
        public void UpdateAppCenterProperties()
        {
            try
            {
                var account = GetCurrentAccount();
                if (account != null)
                {
                    AppCenter.SetUserId(GetCurrentAccount().Id.ToString());
                }
            }
            catch (Exception exc)
            {
                DebugHelper.DebugException(exc);
            }

            try
            {
                var updatedCustomProperties = new Microsoft.AppCenter.CustomProperties();

                // Reading CurrentOrgId may query Realm and cache the organization id as a side
                // effect.
                if (this.CurrentOrgId.HasValue)
                {
                    updatedCustomProperties.Set("OrganizationId", this.CurrentOrgId.Value);
                }
                var accountProfile = this.GetCurrentAccountProfile();
                if (accountProfile != null)
                {
                    updatedCustomProperties.Set("ProfileId", accountProfile.ProfileId);
                }
                // The session's ProfileId is set after the account profile's, so when both exist
                // the session value wins. For example, account profile 12 with a session for
                // profile 30 reports ProfileId 30.
                var session = this.CurrentBaselineSession;
                if (session != null)
                {
                    updatedCustomProperties.Set("BaselineSessionId", session.Id);
                    if (session.ProfileId.HasValue)
                    {
                        updatedCustomProperties.Set("ProfileId", session.ProfileId.Value);
                    }
                }

                AppCenter.SetCustomProperties(updatedCustomProperties);
            }
            catch (Exception exc)
            {
                DebugHelper.DebugException(exc);
            }
        }

        /// <summary>
        /// Blanks the three custom properties and the user id by setting empty strings, giving the
        /// signed-out state. Errors are only passed to DebugHelper.
        /// </summary>
        public void ClearAppCenterProperties()
        {


            try
            {
                var updatedCustomProperties = new Microsoft.AppCenter.CustomProperties();
                updatedCustomProperties.Set("OrganizationId", "")
                    .Set("ProfileId", "")
                    .Set("BaselineSessionId", "");

                AppCenter.SetCustomProperties(updatedCustomProperties);

                AppCenter.SetUserId("");
            }
            catch (Exception exc)
            {
                DebugHelper.DebugException(exc);
            }

        }
        /// <summary>
        /// This method will be used to retrieve group settings for a group id
        /// </summary>
        /// <returns>The preferences of the group</returns>
        public async Task<Result<List<GroupPreferences>>> RetrieveGroupPreferencesByGroupAsync(int groupId)
        {
            // Builds an ApiService with requiresHeaders true and returns the server Result
            // unchanged, without touching Realm; the session, notification and group retrieval
            // wrappers below follow the same pattern.
            var apiService = new ApiService(requiresHeaders: true);
            var session = await apiService.RetrieveGroupPreferencesByGroupIdAsync(groupId);
            return session;
        }

        public async Task<Result<List<GroupNotificationPreferences>>> RetrieveGroupNotificationPreferencesByGroupAsync(int groupId)
        {
            var apiService = new ApiService(requiresHeaders: true);
            var session = await apiService.RetrieveGroupNotificationPreferencesByGroupIdAsync(groupId);
            return session;
        }

        /// <summary>
        /// This method will be used to retrieve all remote baseline session ids
        /// </summary>
        /// <returns>Entire list of remote session ids</returns>
        public async Task<Result<List<BaselineSession>>> RetrieveBaselineSessionsAsync()
        {
            var apiService = new ApiService(requiresHeaders: true);
            // Sessions are requested for the current organization. When CurrentOrgId is null, the
            // string argument passed on is null.
            var response =
              await apiService.RetrieveAllSessionsAsync(CurrentOrgId?.ToString());
            return response;
        }

        /// <summary>
        /// This method will be used to retrieve a baseline session from the remote data store
        /// </summary>
        /// <returns>Current Session</returns>
        public async Task<Result<BaselineSession>> RetrieveBaselineSessionAsync(string code)
        {
            var apiService = new ApiService(requiresHeaders: true);
            var session = await apiService.RetrieveBaselineSessionAsync(code);
            return session;
        }

        /// <summary>
        /// This method will be used to create a remote baseline session
        /// </summary>
        /// <param name="session">Baseline session model to create</param>
        /// <returns>The model with the TempPassword being the value returned from the server</returns>
        public async Task<Result<BaselineSession>> CreateAsync(BaselineSession session)
        {
            // On success the returned session is handed to Data.PopulateBaselineSession before
            // being returned, so callers receive the populated object. A failure is returned
            // untouched and nothing local changes.
            var apiService = new ApiService(requiresHeaders: true);
            var result = await apiService.CreateAsync(session);

            if (result.IsFailure)
                return result;

            Data.PopulateBaselineSession(result.Value);
            return result;
        }

        public async Task<Result<BaselineSession>> UpdateSessionEndDate(BaselineSession session)
        {
            // Same flow as CreateAsync: only a successful server update is populated through
            // DataService.
            var apiService = new ApiService(requiresHeaders: true);
            var result = await apiService.UpdateSessionEndDate(session);

            if (result.IsFailure)
                return result;

            Data.PopulateBaselineSession(result.Value);
            return result;
        }
        /// <summary>
        /// This method will be used to save a profile remotely from a baseline session
        /// then save the profile locally and handles creating
        /// or editing.
        /// </summary>
        /// <param name="profile">profile the user is saving/creating</param>
        /// <param name="baselineSessionId">Baseline session the profile is saved for</param>
        public async Task<Result<Profile>> SaveAsync(Profile profile, int baselineSessionId)
        {
            // The activity log entry is written before the server call, so an edit attempt is
            // logged even when the save then fails.
            TryAddAccountActivityLog(profile.Id, AccountActivityType.EditProfile);
            // The sync blocker stays held until the local upsert below is done, and the using
            // block releases it on every return path, including the early failure return.
            using (CreateSyncBlocker())
            {
                var apiService = new ApiService(requiresHeaders: true);
                var result = await apiService.SaveBaselineSessionProfileAsync(baselineSessionId, profile);

                if (result.IsFailure)
                {
                    return result;
                }

                // The server copy is about to be stored in Realm, so its AccountPassword is
                // blanked first.
                result.Value.AccountPassword = null;
                var savedProfile = result.Value;

                var realm = GetRealmInstance();
                var groups = realm.All<Group>().ToArray();
                var protocols = realm.All<OrganizationProtocol>().ToArray();
                // Links the saved profile to the local protocols and groups. When the profile
                // reports IsValid this runs inside a write transaction; otherwise it runs directly
                // on the object.
                if (savedProfile.IsValid)
                    realm.Write(() => DataService.PopulateProfile(protocols, groups, savedProfile));
                else
                    DataService.PopulateProfile(protocols, groups, savedProfile);

                // For an edit, the ClientId of the stored row is copied onto the server copy. The
                // upsert below then replaces that row and keeps its client-side identity instead
                // of writing a second one.
                if (!profile.IsNew)
                {
                    var existingProfile = realm.All<Profile>().Where(i => i.Id == savedProfile.Id)
                        .FirstOrDefault();
                    if (existingProfile != null)
                        savedProfile.ClientId = existingProfile.ClientId;
                }

                // Upsert with update true: a new profile is inserted, and an existing one is
                // overwritten with the server values.
                realm.Write(() => realm.Add(savedProfile, true));

                return Result.Success(savedProfile);
            }
        }

        public async Task<Result<ProfileTest>> UpdateProfileTestNote(ProfileTest profileTest)
        {
            var apiService = new ApiService(requiresHeaders: true);
            var results = await apiService.UpdateProfileTestNote(profileTest);
            return results;
        }

        /// <summary>
        /// Server first, then local. The stored test is cloned, the flag is changed on the detached
        /// copy and that copy is sent; the Realm row only changes after the server accepts it. A
        /// failed call or an exception returns false and leaves the row as it was. When no local
        /// test has that id, nothing is sent and the method still returns true.
        /// </summary>
        public async Task<bool> UpdateProfileTestIsNonBaseline(int profileTestId, bool isNonBaseline)
        {
            var realm = GetRealmInstance();
            var realmProfileTest = realm.All<ProfileTest>().Where(x => x.Id == profileTestId)
                .FirstOrDefault();
            if (realmProfileTest != null)
            {
                try
                {
                    var profileTest = realmProfileTest.CloneToNonRealmObject();
                    profileTest.IsNonBaseline = isNonBaseline;
                    var apiService = new ApiService(requiresHeaders: true);
                    var apiCall = await apiService.UpdateIsNonBaseline(profileTest);
                    if (apiCall.IsFailure)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex);
                    return false;
                }

                realm.Write(() =>
                {
                    realmProfileTest.IsNonBaseline = isNonBaseline;
                });
            }
            return true;
        }

        /// <summary>
        /// Toggles exclusion of one test result. The stored test with profileTestId must exist,
        /// because its Results are read before any null check. If the result is not found inside
        /// that test, the server call is skipped and the method returns true.
        /// </summary>
        public async Task<bool> UpdateProfileTestResultIsExcluded(
            int profileId
            , int profileTestId
            , ProfileTestResult profileTestResult)
        {
            var realm = GetRealmInstance();
            var realmProfileTest = realm.All<ProfileTest>().Where(x => x.Id == profileTestId).FirstOrDefault();
            var realmProfileTestResult = realmProfileTest.Results.FirstOrDefault(x => x.Id == profileTestResult.Id);
            if (realmProfileTestResult != null)
            {
                try
                {
                    // The caller's object keeps only its IsExcluded choice. Every other field sent
                    // to the server is overwritten from the stored result.
                    profileTestResult.TestId = realmProfileTestResult.TestId;
                    profileTestResult.Data = realmProfileTestResult.Data;
                    profileTestResult.Score = realmProfileTestResult.Score;
                    profileTestResult.Display = realmProfileTestResult.Display;
                    profileTestResult.Id = realmProfileTestResult.Id;
                    profileTestResult.UniqueId = realmProfileTestResult.UniqueId;

                    // With an active baseline session, the session-scoped endpoint also receives
                    // the session id; otherwise the plain profile endpoint is used.
                    var apiService = new ApiService(requiresHeaders: true);
                    Result<ProfileTestResult> apiCall;

                    // If there is a current baseline session when excluding/including a test result, 
                    // use new API endpoint UpdateResultIsExcludedFromSession
                    if (CurrentBaselineSession != null)
                    {
                        apiCall = await apiService.UpdateTestResultIsExcludedFromSession(profileId, CurrentBaselineSession.Id, profileTestResult);
                    }
                    // Else, run regular update 
                    else
                    {
                        apiCall = await apiService.UpdateTestResultIsExcluded(profileId, profileTestResult);
                    }

                    if (apiCall.IsFailure)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex);
                    return false;
                }
                // The local row takes the new IsExcluded value only after the server has accepted
                // it.
                realm.Write(() =>
                {
                    realmProfileTestResult.IsExcluded = profileTestResult.IsExcluded;
                });
            }
            return true;
        }

        /// <param name="profileId">The profile the code is taken for, used when the session names none.</param>
        public async Task<Result> BeginBaselineProcedure(string code, bool openInNewModal = false, int? profileId = null)
        {
            // Starts a baseline procedure from a session code. It fetches the session, checks it
            // against the signed-in account profile and stores it as CurrentBaselineSession. It
            // then writes the session's measures, surveys, protocol and profile to Realm and
            // navigates either to new-profile creation or to the procedure screen. Rejections come
            // back as Unauthorized results; an exception only escapes when the Realm merge fails
            // twice.
            var baselineCode = code;
            // A call made less than one second after the previous accepted start is rejected with
            // the message Double call. The timestamp is only refreshed once this check passes, so
            // calls at 0 s, 0.6 s and 1.2 s give accept, reject, accept. The default DateTime
            // value lets the very first call through.
            if (LastBeginBaselineProcedueDateTime.AddSeconds(1) > DateTime.UtcNow)
            {
                return Result.Failure(ResultErrorType.Unauthorized, "Double call");
            }

            LastBeginBaselineProcedueDateTime = DateTime.UtcNow;
            // The code is looked up with requiresHeaders false, the same form the sign-in call
            // uses, and this happens before any account check.
            var session = await new ApiService(false).RetrieveBaselineSessionAsync(baselineCode);

            if (session.IsFailure || session.Value == null)
            {
                // Only a deep-link start carries a return URL. In that case the user is told the
                // code is invalid, and both deep link URLs are cleared before the hand-off so they
                // are not processed again. The HUD manager is then asked to return to the calling
                // app with the saved callback URL.
                if (!string.IsNullOrEmpty(DeepLinkReturnUrl))
                {
                    var dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                    var hud = Mvx.IoCProvider.Resolve<IHudManager>();

                    await dialogs.AlertAsync("Invalid Code. Please contact your administrator or Ixvabex Support.", "Error", "OK");
                    var callbackUrl = DeepLinkReturnUrl;

                    DeepLinkReturnUrl = null;
                    DeepLinkUrl = null;

                    hud.GoToApp(callbackUrl, dialogs);
                }
                return Result.Failure(ResultErrorType.Unauthorized, session.ErrorMessage);
            }

            // These checks only apply when the account has a profile. The session must belong to
            // the current organization, and a session bound to a profile must match the account's
            // profile. For example, account profile 5 with a session for profile 9 fails, while a
            // session with no ProfileId passes the second check.
            var accountProfile = this.GetCurrentAccountProfile();

            if (accountProfile != null && session.Value.OrganizationId != this.CurrentOrgId)
            {
                return Result.Failure(ResultErrorType.Unauthorized, "This Session Code belongs to a different organization. Please log out to use this code.");
            }

            if (accountProfile != null && session.Value.ProfileId != null && accountProfile.ProfileId != session.Value.ProfileId)
            {
                return Result.Failure(ResultErrorType.Unauthorized, "This Session Code belongs to a different profile. Please log out to use this code.");
            }

            // The session becomes current before anything is persisted, so it stays set even if
            // the Realm writes below throw.
            this.CurrentBaselineSession = session.Value;
            // A session without an embedded profile falls back to the caller's profileId, looked
            // up in local Realm. An unknown id leaves Profile null.
            if (this.CurrentBaselineSession.Profile == null && profileId != null)
                this.CurrentBaselineSession.Profile = GetRealmInstance().All<Profile>().FirstOrDefault(x => x.Id == profileId);

            // Add protocol objects that are contained inside received objects collections
            foreach (var protocolItem in this.CurrentBaselineSession.OrganizationProtocol.ReceivedItems)
            {
                // Child objects arrive in ReceivedItems and ReceivedTests. They are moved into the
                // Items and Tests lists here, before the entities are written to Realm, so those
                // lists hold them at write time.
                this.CurrentBaselineSession.OrganizationProtocol.Items.Add(protocolItem);
            }

            // Add measure objects that are contained inside received objects collections
            foreach (var measure in this.CurrentBaselineSession.RegulationMeasures)
            {
                foreach (var tests in measure.ReceivedTests)
                {
                    measure.Tests.Add(tests);
                }
            }

            // Add survey objects that are contained inside received objects collections
            foreach (var survey in this.CurrentBaselineSession.OrganizationSurveys)
            {
                foreach (var surveyItem in survey.ReceivedItems)
                {
                    survey.Items.Add(surveyItem);

                    // Answer options sit one level deeper, in each survey item's own
                    // ReceivedItems.
                    foreach (var surveyItemAnswer in surveyItem.ReceivedItems)
                    {
                        surveyItem.Items.Add(surveyItemAnswer);
                    }
                }
            }

            // Runs after CurrentBaselineSession is set, so App Center receives the new session id
            // and its profile id.
            UpdateAppCenterProperties();

            // All three entity sets are merged in one transaction so they commit together. If it
            // throws, the whole merge is tried once more in a fresh transaction, and an exception
            // on that second attempt propagates to the caller.
            try
            { 
                var realm = GetRealmInstance();
                using (var transaction = realm.BeginWrite())
                {
                    ProcessSyncEntities(this.CurrentBaselineSession.RegulationMeasures, realm);
                    ProcessSyncEntities(this.CurrentBaselineSession.OrganizationSurveys, realm);
                    ProcessSyncEntities(new List<OrganizationProtocol> { this.CurrentBaselineSession.OrganizationProtocol }, realm);
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                try
                {
                    var realm = GetRealmInstance();
                    using (var transaction = realm.BeginWrite())
                    {
                        ProcessSyncEntities(this.CurrentBaselineSession.RegulationMeasures, realm);
                        ProcessSyncEntities(this.CurrentBaselineSession.OrganizationSurveys, realm);
                        ProcessSyncEntities(new List<OrganizationProtocol> { this.CurrentBaselineSession.OrganizationProtocol }, realm);
                        transaction.Commit();
                    }
                }
                catch (Exception e2)
                {
                    throw e2;
                }
            }

            // With neither a session profile nor an account profile, the new-profile screen opens
            // with profile id 0, marked as new and placed in the session's group. openInNewModal
            // switches the transition to a full-screen modal that clears the navigation stack.
            if (this.CurrentBaselineSession.Profile == null && accountProfile == null)
            {
                var manageParams = new NewManageProfileViewModelParameters { ProfileId = 0, IsNewProfile = true, CreatedInGroupId = this.CurrentBaselineSession.GroupId };
                await Navigation.Navigate<AbstractNewManageProfileViewModel, NewManageProfileViewModelParameters>(manageParams,
                    new MvxBundle(new Dictionary<string, string>
                    {
                        {"TransitionModeKey", openInNewModal ? "TransitionModeModalAppearAnimatedOverFullscreen" : "TransitionModeAppearAnimated"},
                        {"NavigationModeKey", openInNewModal ? "NavigationModeClearStack": ""}
                    }));
            }
            else
            {
                // An account with its own profile tests that profile when the session names none.
                if (this.CurrentBaselineSession.Profile == null && accountProfile != null)
                {
                    this.CurrentBaselineSession.Profile = accountProfile.Profile;
                }

                // The session profile is linked to the local protocols and groups and keeps the
                // stored ClientId when it already exists. It is then merged through
                // ProcessSyncEntities, so a profile marked for deletion is removed rather than
                // stored.
                var realm = GetRealmInstance();
                var groups = realm.All<Group>().ToArray();
                var protocols = realm.All<OrganizationProtocol>().ToArray();
                if (this.CurrentBaselineSession.Profile.IsValid)
                    realm.Write(() => DataService.PopulateProfile(protocols, groups, this.CurrentBaselineSession.Profile));
                else
                    DataService.PopulateProfile(protocols, groups, this.CurrentBaselineSession.Profile);

                if (!this.CurrentBaselineSession.Profile.IsNew)
                {
                    var existingProfile = realm.All<Profile>().Where(i => i.Id == this.CurrentBaselineSession.Profile.Id)
                        .FirstOrDefault();
                    if (existingProfile != null)
                        this.CurrentBaselineSession.Profile.ClientId = existingProfile.ClientId;
                }

                using (var transaction = realm.BeginWrite())
                {
                    ProcessSyncEntities(new List<Profile> { this.CurrentBaselineSession.Profile }, realm);
                    transaction.Commit();
                }

                // This navigation passes only transition settings; the session and profile are
                // left in CurrentBaselineSession and in Realm.
                await Navigation.Navigate<BaselineProcedureViewModel>(new MvxBundle(new Dictionary<string, string>
                {
                    { "TransitionModeKey", openInNewModal ? "TransitionModeModalAppearAnimatedOverFullscreen" : "TransitionModeAppearAnimated" },
                    { "NavigationModeKey", openInNewModal ? "NavigationModeClearStack" : "" }
                }));
            }


            return Result.Success();
        }

        /// <returns>The list profile tests.</returns>
        /// <param name="profileId">The unique profile id.</param>
        /// <param name="realm">Realm database.</param>
        public IRealmCollection<ProfileTest> ListProfileTests(int profileId, Realm realm = null)
        {
            // Returns a live Realm collection of one profile's tests, newest CompletedOn first.
            // Without a realm argument, the instance from DataService is used.
            realm ??= GetRealmInstance();
            return realm.All<ProfileTest>().Where(i => i.ProfileId == profileId)
               .OrderByDescending(i => i.CompletedOn)
               .AsRealmCollection();
        }

        /// <summary>
        /// Saves or Creates a Profile remotely and then
        /// saves the profile locally and handles creating
        /// or editing. 
        /// </summary>
        /// <param name="profile">profile the user is saving/creating</param>
        public async Task<Result<Profile>> SaveAsync(Profile profile)
        {
            // Creates or updates a profile outside a baseline session. The activity is logged
            // first, the profile is linked to its local protocol, and the sync blocker is held
            // until the server copy has been written back.
            TryAddAccountActivityLog(profile.Id, AccountActivityType.EditProfile);
            using (CreateSyncBlocker())
            {

                var realm = GetRealmInstance();

                var protocols = realm.All<OrganizationProtocol>().ToArray();
                // When the profile's ProtocolId matches a stored protocol, both the protocol
                // object and OrganizationProtocolId are set before sending. An unmatched id is
                // sent as it stands.
                var orgProtocol = protocols.FirstOrDefault(x => x.Id == profile.ProtocolId);
                if (orgProtocol != null)
                {
                    profile.OrgProtocol = orgProtocol;
                    profile.OrganizationProtocolId = orgProtocol.Id;
                }

                var apiService = new ApiService(requiresHeaders: true);
                Result<Profile> result;

                // IsNew chooses the server call: create for a new profile, update otherwise.
                if (profile.IsNew)
                    result = await apiService.CreateAsync(profile);
                else
                    result = await apiService.UpdateAsync(profile);

                if (result.IsFailure)
                {
                    return result;
                }

                result.Value.AccountPassword = null;
                var savedProfile = result.Value;

                var groups = realm.All<Group>().ToArray();
                if (savedProfile.IsValid)
                    realm.Write(() => DataService.PopulateProfile(protocols, groups, savedProfile));
                else
                    DataService.PopulateProfile(protocols, groups, savedProfile);

                // Same identity rule as the session variant: an edited profile keeps the stored
                // ClientId before the upsert.
                if (!profile.IsNew)
                {
                    var existingProfile = realm.All<Profile>().Where(i => i.Id == savedProfile.Id)
                        .FirstOrDefault();
                    if (existingProfile != null)
                        savedProfile.ClientId = existingProfile.ClientId;
                }

                realm.Write(() => realm.Add(savedProfile, true));

                return Result.Success(savedProfile);
            }
        }

        /// <summary>
        /// Submits the user entered MFA code to the server
        /// </summary>
        /// <param name="email"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public async Task<Result<Account>> SubmitMfaCode(string email, string code)
        {
            // Builds the verification request from the device id, the device name cut to 50
            // characters, the environment's system type, and the user's email and code. The server
            // Result is returned as it is, and storing any returned account is left to the caller.
            var account = GetCurrentAccount();
            var request = new VerifyMfaCodeRequest
            {
                DeviceId = DeviceManager.DeviceId,
                DeviceName = DeviceManager.DeviceName?.Truncate(50),
                SystemTypeId = (int)AppEnvironment.SystemTypeId,
                Email = email,
                MfaCode = code
            };

            var apiService = new ApiService(requiresHeaders: true);
            var response = await apiService.SubmitMfaCode(request);

            if (response.IsFailure)
                return response;

            return response;
        }

        /// <summary>
        /// Requests that the server sends an MFA code to the user
        /// </summary>
        /// <param name="email"></param>
        /// <param name="phone"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public async Task<Result> SendMfaCode(string email, string phone, MfaVerificationMethod method)
        {
            // Email, phone and the chosen method are all sent in one request; the Result is
            // returned unchanged.
            var request = new MfaCodeSendRequest
            {
                Email = email,
                PhoneNumber = phone,
                VerificationMethod = method
            };
            var apiService = new ApiService(requiresHeaders: true);
            var response = await apiService.SendMfaCode(request);

            if (response.IsFailure)
                return response;

            return response;
        }
        
        /// <summary>
        /// Server first: the local profile's BaselineStartDate is only updated after success, and a
        /// null startDate clears it. A profile not stored locally is skipped, and the server Result
        /// is still returned.
        /// </summary>
        public async Task<Result> UpdateBaselineStartDateAsync(int profileId, DateTime? startDate)
        {
            var apiService = new ApiService(requiresHeaders: true);
            var response = await apiService.UpdateBaselineStartDateAsync(profileId, startDate);
            if (response.IsFailure)
                return response;

            var realm = GetRealmInstance();
            var profile = Data.GetById<Profile>(profileId, realm);
            if (profile != null)
                realm.Write(() => profile.BaselineStartDate = startDate);
            return response;
        }

        /// <summary>
        /// After a successful server call, both snooze dates are written in two separate write
        /// transactions. A success Result is returned whether or not the profile exists locally.
        /// </summary>
        public async Task<Result> UpdateSnoozeDateAsync(int profileId, DateTime startDate, DateTime endDate)
        {
            var apiService = new ApiService(requiresHeaders: true);
            var response = await apiService.UpdateSnoozeDateAsync(profileId, startDate, endDate);
            if (response.IsFailure)
                return response;

            var realm = GetRealmInstance();
            var profile = Data.GetById<Profile>(profileId, realm);
            if (profile != null)
            {
                realm.Write(() => profile.TestDemandSnoozeStartDate = startDate);
                realm.Write(() => profile.TestDemandSnoozeEndDate = endDate);
            }

            return Result.Success();
        }

        #region Sync Methods

        /// <summary>
        /// Merges server entities into Realm by Id. It must be called inside an open write
        /// transaction, because it calls Add and Remove without its own Write. An empty list
        /// returns at once. Unknown ids are inserted unless marked Delete; known ids take over the
        /// stored ClientId and are then removed (Delete) or upserted. Example: with local ids 1 and
        /// 2, remote 2 marked Delete and remote 3 marked Update, row 2 is removed and row 3 is
        /// added.
        /// </summary>
        private void ProcessSyncEntities<T>(List<T> remoteEntities, Realm realm)
        where T : RealmObject, ISyncEntity
        {
            if (remoteEntities.Count == 0)
                return;

            // Snapshot of the stored rows, searched in memory for each remote entity.
            var localEntities = realm.All<T>().ToArray();
            foreach (var entity in remoteEntities)
            {
                var existingEntity = localEntities.FirstOrDefault(i => i.Id == entity.Id);

                if (existingEntity == null)
                {
                    if (entity.SyncOperation != SyncOperation.Delete)
                        realm.Add(entity, update: false);

                    continue;
                }

                // Carrying over the local ClientId lets the upsert below overwrite the stored row
                // rather than add a new one.
                entity.ClientId = existingEntity.ClientId;
                if (entity.SyncOperation == SyncOperation.Delete)
                {
                    realm.Remove(existingEntity);
                    // A removed Realm object can no longer be read, so the snapshot is rebuilt
                    // before the next search touches its Id.
                    localEntities = realm.All<T>().ToArray();
                    continue;
                }

                realm.Add(entity, update: true);
            }
        }

        #endregion


        /// <summary>
        /// Saves and Creates an Event locally.
        /// If Connected, Events sync to remote.
        /// </summary>
        /// <param name="profileEvent"></param>

        public async Task<Result> SaveEvent(ProfileEvent profileEvent)
        {
            // Stores a profile event locally and flags it with NeedsSync. An event with Id 0 is
            // added only when no row with its ClientId exists and it is not already managed. An
            // event with a server id overwrites the fields of the stored row found by ClientId.
            // Cases that find nothing to change still return success; only a null event returns
            // the validation failure.
            using (CreateSyncBlocker())
            {
                var realm = await GetRealmInstanceAsync();

                ProfileEvent eventWithClientId = null;
                if (profileEvent != null)
                {
                    if (profileEvent.Id == 0)
                    { // adding a new recording

                        // Looked up by ClientId, so saving the same new event again does not add
                        // it twice.
                        eventWithClientId = realm.Find<ProfileEvent>(profileEvent.ClientId);
                        if (eventWithClientId == null)
                        {
                            //create new event
                            if (!profileEvent.IsManaged && profileEvent.Id == 0)
                            {
                                realm.Write(() =>
                                {
                                    realm.Add(profileEvent, false);
                                    // NeedsSync is set in the same transaction as the insert, on
                                    // the object that Realm now manages.
                                    profileEvent.NeedsSync = true;

                                });
                            }
                        }
                    }
                    else
                    {
                        // Copies every editable field, including DeletedOn, so a soft delete
                        // travels through the same path. NeedsSync flags the row.
                        eventWithClientId = realm.Find<ProfileEvent>(profileEvent.ClientId);
                        if (eventWithClientId != null)
                        {
                            realm.Write(() =>
                            {
                                eventWithClientId.Name = profileEvent.Name;
                                eventWithClientId.Note = profileEvent.Note;
                                eventWithClientId.EndedOn = profileEvent.EndedOn;
                                eventWithClientId.ProfileId = profileEvent.ProfileId;
                                eventWithClientId.StartedOn = profileEvent.StartedOn;
                                eventWithClientId.EventTypeId = profileEvent.EventTypeId;
                                eventWithClientId.DeletedOn = profileEvent.DeletedOn;
                                eventWithClientId.NeedsSync = true;
                            });
                        }

                    }

                    return Result.Success();
                }
            }
            // A null event returns this failure.
            return Result.Failure(ResultErrorType.Validation,
                    "Issue saving Event. Please try again or contact Ixvabex Support.");
        }

        /// <summary>
        /// These generic lookups and Realm accessors forward to DataService unchanged, passing the
        /// optional realm argument through as given.
        /// </summary>
        public T GetById<T>(int id, Realm realm = null)
        where T : RealmObject, ISyncEntity
        {
            return Data.GetById<T>(id, realm);
        }

        public T GetByClientId<T>(string clientId, Realm realm = null) where T : RealmObject
        {
            return Data.GetByClientId<T>(clientId, realm);
        }

        public T Get<T>(
            System.Linq.Expressions.Expression<Func<T, bool>> expression,
            Realm realm = null)
        where T : RealmObject, ISyncEntity
        {
            return Data.Get(expression, realm);
        }

        public Realm GetRealmInstance() => Data.GetRealmInstance();

        public async Task<Realm> GetRealmInstanceAsync()
        {
            return await Data.GetRealmInstanceAsync();
        }

        /// <summary>
        /// Every read of the current account in this class, including IsLoggedIn and CurrentOrgId,
        /// goes through this DataService lookup.
        /// </summary>
        public Account GetCurrentAccount(Realm realm = null)
            => Data.GetCurrentAccount(realm);

        /// <summary>
        /// Returns first AccountProfile for the account, or null.
        /// </summary>
        /// <param name="realm"></param>
        /// <returns></returns>
        public AccountProfile GetCurrentAccountProfile(Realm realm = null)
        => Data.GetCurrentAccountProfile(realm);

        /// <summary>
        /// Returns current organization, or null.
        /// </summary>
        /// <param name="realm"></param>
        /// <returns></returns>
        public Organization GetCurrentOrganization(Realm realm = null)
        {
            // The active baseline session's organization wins. Otherwise the organization with
            // CurrentOrgId is read from Realm, and null comes back when neither is known.
            if (CurrentBaselineSession?.Organization != null)
                return CurrentBaselineSession.Organization;
            else if (CurrentOrgId.HasValue)
            {
                var orgList = (realm ?? GetRealmInstance()).All<Organization>();
                return orgList?.FirstOrDefault(x => x.Id == CurrentOrgId);
            }
            return null;
        }

        /// <summary>
        /// Returns all locally synced organizations, or empty list
        /// </summary>
        /// <param name="realm"></param>
        /// <returns></returns>
        public List<Organization> GetAllOrganizations(Realm realm = null)
        {
            // A baseline session used without a signed-in account exposes only the session's
            // organization. In every other case all stored organizations are returned, possibly
            // none.
            realm ??= GetRealmInstance();
            List<Organization> orgList;

            if (CurrentBaselineSession?.Organization != null && GetCurrentAccount() == null)
            {
                return new List<Organization> { CurrentBaselineSession.Organization };
            }

            orgList = realm.All<Organization>().ToList();
            return orgList;
        }

        /// <summary>
        /// Returns True if this orgId is available for connection
        /// </summary>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public bool IsOrgConnect(int orgId)
        {
            // An organization the account already belongs to through AccountOrganization never
            // counts. Otherwise it counts only when some OrgConnect row names it as a child. For
            // example, org 4 with no AccountOrganization row and an OrgConnect child 4 returns
            // true.
            var realm = GetRealmInstance();
            bool isAlreadyParent = realm.All<AccountOrganization>().Any(x => x.OrganizationId == orgId);
            if (isAlreadyParent) return false;
            bool isChildOrg = realm.All<OrgConnect>().Any(x => x.ChildOrganizationId == orgId);

            return isChildOrg;
        }

        /// <summary>
        /// A passcode is required when the account has its local passcode on, or when any visible
        /// organization requires one. No account and no organizations gives false.
        /// </summary>
        public bool IsPasscodeEnabled(Realm realm = null)
        {
            var account = GetCurrentAccount();
            if (account != null)
            {
                if (account.LocalPasscodeEnabled) return true;
            }

            return GetAllOrganizations(realm).Any(x => x.IsPasscodeEnabled);
        }




        /// <summary>
        /// Sets the current account to be used throughout the application.
        /// </summary>
        /// <param name="account">the current account to be set</param>
        public async Task SetCurrentAccount(Account account)
        {

            // Force logout if account is not present
            if (account == null)
            {
                // A null account is treated as a sign-out through the subclass's LogOutAsync.
                await LogOutAsync();
                return;
            }

            // calling IsValid property would throw an error because none of the
            // properties would be accessible, calling clone here is the only way
            // we could detach the object
            if (account.IsValid)
                account = account.CloneToNonRealmObject();

            // Credentials are set on ApiAuth before the Realm write starts.
            ApiAuth.SetAuthentication(account.DeviceId, account.Token);
            // Inside the write, every stored account is removed before this one is added, so
            // afterwards Realm holds only this account. The sync blocker is held for the whole
            // write.
            using (CreateSyncBlocker())
            {
                using (var realm = await GetRealmInstanceAsync())
                {
                    await realm.WriteAsync(tmpRealm =>
                    {
                        tmpRealm.RemoveAll<Account>();
                        tmpRealm.Add(account, true);
                    });
                }
            }
        }

        /// <summary>
        /// Triggers navigation to the correct page before the user can proceed
        /// through the app. If we are not at the required route this will push
        /// the user back to it.
        /// </summary>
        /// <param name="currentViewModelType">type of the current view model</param>
        public async Task<Type> HandleAuthViewModels(Type currentViewModelType)
        {
            // Gates the app in a fixed order: no account goes to login, then MFA, then password
            // change, then terms. The first unmet step's view model type is returned, and the app
            // navigates there only if the caller is not already on it. Null means every step is
            // satisfied. For example, an account needing both MFA and a new password returns
            // MultiFactorAuthViewModel first.
            var account = GetCurrentAccount();

            Type returnType;

            if (account == null)
            {
                returnType = typeof(LoginViewModel);
                if (returnType != currentViewModelType)
                    await Navigation.Navigate<LoginViewModel>(
                        new MvxBundle(new Dictionary<string, string>
                        { { "TransitionModeKey", "TransitionModeModalAppearDefault" } }));
                return returnType;
            }
            if (account.MfaIsRequired)
            {
                returnType = typeof(MultiFactorAuthViewModel);
                if (returnType != currentViewModelType)
                    await Navigation.Navigate<MultiFactorAuthViewModel>(
                        new MvxBundle(new Dictionary<string, string>
                        { { "TransitionModeKey", "TransitionModeAppearAnimated" } }));
                return returnType;
            }
            if (account.PasswordChangeRequired)
            {
                returnType = typeof(ChangePasswordViewModel);
                if (returnType != currentViewModelType)
                    await Navigation.Navigate<ChangePasswordViewModel>();
                return returnType;
            }
            if (!account.HasAgreedToTerms)
            {
                returnType = typeof(TermsViewModel);
                if (returnType != currentViewModelType)
                    await Navigation.Navigate<TermsViewModel>(
                        new MvxBundle(new Dictionary<string, string>
                        { { "TransitionModeKey", "TransitionModeAppearAnimated" } }));
                return returnType;
            }

            return null;
        }

        /// <summary>
        /// Registers for push messages only when the plugin instance exists and the stored account
        /// has a token. Any exception is passed to DebugHelper, and HasSetupNotifications only
        /// becomes true once the code reaches that step.
        /// </summary>
        public void SetupDeviceNotifications()
        {
            try
            {
                var account = GetCurrentAccount();
                // to ensure these are not unsubscribing before they are even subscribed, this code assumes
                // that notifications are already enabled by verifying a device notification token exists
                if (CrossFirebasePushNotification.Current != null && account?.Token != null)
                {
                    // Sports builds subscribe to the sports topic, all others to workforce.
                    // Android is given the /topics/ prefix while iOS takes the bare name.
                    var topic = AppEnvironment.IsSports? "sports" : "workforce";

                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        CrossFirebasePushNotification.Current.Subscribe("/topics/"+ topic);
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        CrossFirebasePushNotification.Current.Subscribe(topic);
                    }

                    // An empty handler is attached on each call, so received messages cause no
                    // action here.
                    CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
                    {
                    };

                    // Removing before adding leaves exactly one token-refresh handler attached,
                    // however often setup runs.
                    CrossFirebasePushNotification.Current.OnTokenRefresh -= Firebase_OnTokenRefresh;
                    CrossFirebasePushNotification.Current.OnTokenRefresh += Firebase_OnTokenRefresh;

                    // The current token is sent without awaiting, then sent again after
                    // registration when it is non-empty; the returned tasks are not observed.
                    var response = UpdateDeviceNotificationToken(CrossFirebasePushNotification.Current.Token);
                    HasSetupNotifications = true;
                    CrossFirebasePushNotification.Current.RegisterForPushNotifications();
                    if (!string.IsNullOrEmpty(CrossFirebasePushNotification.Current?.Token))
                    {
                        UpdateDeviceNotificationToken(CrossFirebasePushNotification.Current.Token);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
            }
        }

        /// <summary>
        /// Sends the refreshed token without awaiting it, then re-registers. A failure while
        /// starting the upload is logged, and registration still happens.
        /// </summary>
        protected void Firebase_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            try
            {
                UpdateDeviceNotificationToken(e.Token);
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
            }

            CrossFirebasePushNotification.Current.RegisterForPushNotifications();
        }
        /// <summary>
        /// The returned blocker is meant for a using block, as every caller in this class uses it,
        /// so it is released when the block ends.
        /// </summary>
        public SyncBlocker CreateSyncBlocker() => Sync.CreateSyncBlocker();

        /// <summary>
        /// StartSync and StopSync, and StartAlerts and StopAlerts, forward to SyncService and
        /// AlertsService; Pause calls the stop methods on those services directly.
        /// </summary>
        public void StartSync() => Sync.Start();

        public void StartAlerts() => Alerts.Start();

        public void StopSync() => Sync.Stop();

        public void StopAlerts() => Alerts.Stop();

        /// <summary>
        /// Runs a sync. A full sync equates to a new device installing the app
        /// and logging in for the first time.
        /// </summary>
        public async Task<Result> PerformSyncAsync(bool isFullSync = false)
        {
            // isFullSync is forwarded to SyncService as given; the default false asks for a normal
            // sync.
            return await Sync.RunAsync(isFullSync);
        }

        /// <summary>
        /// This is an initial login sequence that minimizes time to first page.
        /// </summary>
        /// <returns></returns>
        public async Task<Result> PerformInitialLoginSyncAsync()
        {
            return await Sync.InitialLoginSync();
        }

        /// <summary>
        /// Uploads a new test with up to three tries through TryRunThreeTimes. If that fails while
        /// no account is stored yet, the code waits two seconds and runs the three tries once more.
        /// On success, the server result is passed to Data.SetEntityId with the test's ClientId. A
        /// null test returns success without any call.
        /// </summary>
        public async Task<Result> SaveTestToApi(ProfileTest profileTest)
        {
            using (CreateSyncBlocker())
            {
                var apiService = new ApiService(requiresHeaders: false);
                if (profileTest != null)
                {
                    Result<ProfileTest> results;
                    results = await apiService.TryRunThreeTimes<ProfileTest>(() => apiService.CreateAsync(profileTest));
                    // The second round only happens when no account is present; with an account
                    // stored, the first failure is final.
                    if (results == null || results.IsFailure)
                    {
                        //this handles a deep link that does not have the currentaccount set as of yet, we swallow the 
                        //first error then retry to fix.
                        if (GetCurrentAccount() == null)
                        {
                            await Task.Delay(2000);
                            results = await apiService.TryRunThreeTimes<ProfileTest>(() => apiService.CreateAsync(profileTest));
                        }
                    }
                    if (results.IsFailure)
                        return Result.Failure(ResultErrorType.Unexpected, results.ErrorMessage);
                    else if (results.IsSuccess)
                        await Data.SetEntityId<ProfileTest>(profileTest.ClientId, results);
                }
                return Result.Success();
            }
        }

        /// <summary>
        /// New demands (Id 0) are created and then receive their server id through SetEntityId;
        /// existing ones are updated and finished with SetNeedsSync. Both paths use the same three
        /// tries, two-second wait and second round when no account is stored. A null demand returns
        /// success without any call.
        /// </summary>
        public async Task<Result> SaveDemandToApi(ProfileTestDemand profileDemand)
        {
            using (CreateSyncBlocker())
            {
                var apiService = new ApiService(requiresHeaders: false);
                if (profileDemand != null && profileDemand.Id == 0)
                {
                    Result<ProfileTestDemand> results;
                    results = await apiService.TryRunThreeTimes<ProfileTestDemand>(() => apiService.CreateAsync(profileDemand));
                    if (results == null || results.IsFailure)
                    {
                        //this handles a deep link that does not have the currentaccount set as of yet, we swallow the 
                        //first error then retry to fix.
                        if (GetCurrentAccount() == null)
                        {
                            await Task.Delay(2000);
                            results = await apiService.TryRunThreeTimes<ProfileTestDemand>(() => apiService.CreateAsync(profileDemand));
                        }
                    }
                    if (results.IsFailure)
                        return Result.Failure(ResultErrorType.Unexpected, results.ErrorMessage);
                    else if (results.IsSuccess)
                        await Data.SetEntityId<ProfileTestDemand>(profileDemand.ClientId, results);
                }
                else if (profileDemand != null)
                {
                    Result<ProfileTestDemand> results;
                    results = await apiService.TryRunThreeTimes<ProfileTestDemand>(() => apiService.UpdateAsync(profileDemand));
                    if (results == null || results.IsFailure)
                    {
                        //this handles a deep link that does not have the currentaccount set as of yet, we swallow the 
                        //first error then retry to fix.
                        if (GetCurrentAccount() == null)
                        {
                            await Task.Delay(2000);
                            results = await apiService.TryRunThreeTimes<ProfileTestDemand>(() => apiService.UpdateAsync(profileDemand));
                        }
                    }
                    if (results.IsFailure)
                        return Result.Failure(ResultErrorType.Unexpected, results.ErrorMessage);
                    else if (results.IsSuccess)
                        await Data.SetNeedsSync<ProfileTestDemand>(profileDemand.ClientId, results);
                }
                return Result.Success();
            }
        }

        /// <summary>
        /// Marks a stored webview as shown now. The row is found by Id in one Realm instance and
        /// found again by its ClientId in a second one. A row with that Id must exist, because its
        /// ClientId is read without a null check. The method contains no await, so it finishes
        /// before its Task is returned.
        /// </summary>
        public async Task SaveMobileWebview(MobileWebview mobileWeview)
        {
            var realm = GetRealmInstance();
            using (realm)
            {
                var existingObject = realm.All<MobileWebview>().Where(x => x.Id == mobileWeview.Id).FirstOrDefault();
                using (var realmTwo = Data.GetRealmInstance())
                {
                    var entity = realmTwo.Find<MobileWebview>(existingObject.ClientId);
                    if (entity != null)
                    {
                        realmTwo.Write(() =>
                        {
                            entity.HasBeenShown = true;
                            entity.HasBeenShownThisLogin = true;
                            entity.LastShown = DateTime.UtcNow;
                            realmTwo.Add(existingObject, update: true);
                        });

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same update as SaveMobileWebview, but the shown flags take the given value and an
        /// unknown Id is ignored. LastShown is stamped with the current UTC time either way.
        /// </summary>
        public void SetMobileWebviewHasBeenShown(int mobileWebviewId, bool hasBeenShown = true)
        {
            var realm = GetRealmInstance();
            using (realm)
            {
                var existingObject = realm.All<MobileWebview>().Where(x => x.Id == mobileWebviewId).FirstOrDefault();
                if (existingObject != null)
                {
                    using (var realmTwo = GetRealmInstance())
                    {
                        var entity = realmTwo.Find<MobileWebview>(existingObject.ClientId);
                        if (entity != null)
                        {
                            realmTwo.Write(() =>
                            {
                                entity.HasBeenShown = hasBeenShown;
                                entity.HasBeenShownThisLogin = hasBeenShown;
                                entity.LastShown = DateTime.UtcNow;
                                realmTwo.Add(existingObject, update: true);
                            });
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a note edit with the same three tries and retry round as the other uploads. On
        /// success, Data.RemoveUpSyncReason is called with the test's ClientId and the reason name
        /// UpdateNote.
        /// </summary>
        public async Task<Result> UpdateBaselineSessionTestNote(ProfileTest profileTest)
        {
            using (CreateSyncBlocker())
            {
                var apiService = new ApiService(requiresHeaders: false);
                if (profileTest != null)
                {
                    Result<ProfileTest> results;
                    results = await apiService.TryRunThreeTimes<ProfileTest>(() => apiService.UpdateBaselineSessionTestNote(profileTest));
                    if (results == null || results.IsFailure)
                    {
                        if (GetCurrentAccount() == null)
                        {
                            await Task.Delay(2000);
                            results = await apiService.TryRunThreeTimes<ProfileTest>(() => apiService.UpdateBaselineSessionTestNote(profileTest));
                        }
                    }

                    if (results.IsFailure)
                        return Result.Failure(ResultErrorType.Unexpected, results.ErrorMessage);
                    else if (results.IsSuccess)
                        await Data.RemoveUpSyncReason(profileTest.ClientId, results, "UpdateNote");
                }
                return Result.Success();
            }
        }

        /// <summary>
        /// Returns the latest demand of the type if its end date is still in the future. Otherwise,
        /// when includeStartDatesUntil is given, it returns the earliest upcoming demand starting
        /// by that date; else null. For example, if the latest demand ended an hour ago and an
        /// upcoming one starts in 2 hours, a cutoff 3 hours ahead returns that upcoming demand.
        /// </summary>
        public ProfileTestDemand GetCurrentDemand(int profileId, DemandType demandType, DateTime? includeStartDatesUntil = null)
        {
            var latestDemand = GetLatestDemand(profileId, demandType);
            // With no latest demand, or one without an end date, the lifted comparison is false
            // and the else branch runs.
            if (latestDemand?.DemandEndDate >= DateTimeOffset.UtcNow)
            {
                return latestDemand;
            }
            else
            {
                if (includeStartDatesUntil.HasValue)
                {
                    var allDemands = GetUpcomingDemands(profileId, demandType);
                    var currentDemand = allDemands.Where(x => x.DemandStartDate <= includeStartDatesUntil.Value).OrderBy(x => x.DemandStartDate).FirstOrDefault();
                    return currentDemand;
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a map from profile id to that profile's latest demand of one type, counting only
        /// demands that started within the lookback window. The window is the organization's
        /// ProfileFlagDisplayInterval when TimeSpan.TryParse accepts it, otherwise 12 hours. For
        /// example, '06:00:00' gives 6 hours, '1.00:00:00' gives one day, and unparsable text keeps
        /// 12 hours.
        /// </summary>
        public Dictionary<int, ProfileTestDemand> GetLatestDemandDictionary(DemandType demandType)
        {
            var realm = GetRealmInstance();

            var currentOrganization = GetCurrentOrganization(realm);
            var lookbackInterval = new TimeSpan(12, 0, 0);
            if (currentOrganization != null && currentOrganization.ProfileFlagDisplayInterval != null)
            {
                if (TimeSpan.TryParse(currentOrganization.ProfileFlagDisplayInterval, out var myInterval))
                {
                    lookbackInterval = myInterval;
                }
            }
            var now = DateTime.UtcNow;
            // Demands that start in the future are excluded as well. Filtering runs in Realm, then
            // ToList moves the rows into memory before the grouping.
            var lookbackDate = now - lookbackInterval;

            // here i am grouping the demands by ProfileId and then looking for the latest demand for each profile
            // but only if its demand date fits within the lookback date and now.
            var dict = realm.All<ProfileTestDemand>()
                .Where(i => i.DemandStartDate <= now && i.DemandStartDate >= lookbackDate &&
                        i.DemandTypeId == (int)demandType).ToList()
                .GroupBy(i => i.ProfileId)
                .ToDictionary(i => i.Key, i => i.OrderByDescending(x => x.DemandStartDate).FirstOrDefault());

            return dict;
        }

        /// <summary>
        /// Maps each profile id to its newest open event: one that is not soft-deleted and has no
        /// end time. The EndedOn test runs in memory after ToList. Profiles without an open event
        /// are absent from the map.
        /// </summary>
        public Dictionary<int, ProfileEvent> GetOpenEventDictionary()
        {
            var realm = GetRealmInstance();
            var dict = realm.All<ProfileEvent>().Where(x => x.DeletedOn == null).ToList().Where(x => !x.EndedOn.HasValue)
                .GroupBy(i => i.ProfileId)
                .ToDictionary(i => i.Key, i => i.OrderByDescending(x => x.StartedOn).FirstOrDefault());

            return dict;
        }

        /// <summary>
        /// Loads every stored test into memory and keeps the most recently completed one per
        /// profile.
        /// </summary>
        public Dictionary<int, ProfileTest> GetLatestTestDictionary()
        {
            var realm = GetRealmInstance();

            var testsList = realm.All<ProfileTest>().ToList();

            var dict = testsList
                .GroupBy(i => i.ProfileId)
                .ToDictionary(i => i.Key, i => i.OrderByDescending(x => x.CompletedOn).FirstOrDefault());

            return dict;
        }

        /// <summary>
        /// Same lookback window as GetLatestDemandDictionary, applied to one profile. Returns the
        /// demand of the type that started most recently between now minus the window and now, or
        /// null.
        /// </summary>
        public ProfileTestDemand GetLatestDemand(int profileId, DemandType demandType, Realm realm = null)
        {
            realm ??= GetRealmInstance();

            var currentOrganization = GetCurrentOrganization(realm);
            var lookbackInterval = new TimeSpan(12, 0, 0);
            if (currentOrganization != null && currentOrganization.ProfileFlagDisplayInterval != null)
            {
                if (TimeSpan.TryParse(currentOrganization.ProfileFlagDisplayInterval, out var myInterval))
                {
                    lookbackInterval = myInterval;
                }
            }
            var now = DateTime.UtcNow;
            var lookbackDate = now - lookbackInterval;

            var profileDemands = realm.All<ProfileTestDemand>().Where(i => i.ProfileId == profileId);
            var latestDemand =  profileDemands.ToList().Where(i => i.DemandTypeId == (int)demandType && i.DemandStartDate <= now && i.DemandStartDate >= lookbackDate).OrderByDescending(x => x.DemandStartDate).FirstOrDefault();
            return latestDemand;
        }

        /// <summary>
        /// Returns demands starting strictly after now, earliest first; a null demandType includes
        /// all types. The start-date filter runs in memory after the profile's demands are loaded.
        /// </summary>
        public List<ProfileTestDemand> GetUpcomingDemands(int profileId, DemandType? demandType = null, Realm realm = null)
        {
            realm ??= GetRealmInstance();

            var now = DateTime.UtcNow;

            var profileDemands = realm.All<ProfileTestDemand>().Where(i => i.ProfileId == profileId);
            var allDemands = profileDemands.ToList().Where(i => i.DemandStartDate > now).ToList();
            var primaryDemands = allDemands.Where(i => !demandType.HasValue || i.DemandTypeId == (int)demandType).OrderBy(x => x.DemandStartDate).ToList();

            return primaryDemands;
        }

        /// <summary>
        /// Sets the most recent demand's status and flags it NeedsSync, but only when the status
        /// actually changes. Nothing is written if no demand falls in the window. The Realm
        /// instance is disposed when done.
        /// </summary>
        protected async Task UpdateLatestDemandStatus(int profileId, DemandType demandType, DemandStatus status)
        {
            using (CreateSyncBlocker())
            {
                using (var realm = GetRealmInstance())
                {
                    var profileDemand = GetLatestDemand(profileId, demandType, realm);
                    if (profileDemand != null && profileDemand.DemandStatusId != (int)status)
                    {
                        realm.Write(() =>
                        {
                            profileDemand.DemandStatusId = (int)status;
                            profileDemand.NeedsSync = true;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sends the whole preference list for the group and returns the server Result; nothing is
        /// stored locally.
        /// </summary>
        public async Task<Result<List<GroupPreferences>>> SaveGroupPreferences(int groupId, List<GroupPreferences> preferences)
        {
            var apiService = new ApiService(requiresHeaders: true);
            var response = await apiService.UpdateGroupPreferencesAsync(groupId, preferences);
            return response;
        }

        public async Task<Result<List<GroupNotificationPreferences>>> SaveGroupNotificationPreferences(int groupId, List<GroupNotificationPreferences> preferences)
        {
            var apiService = new ApiService(requiresHeaders: true);
            var response = await apiService.UpdateGroupNotificationPreferencesAsync(groupId, preferences);
            return response;
        }

        public async Task PopupScheduledTestDialog(Profile profile, IUserDialogs dialogs, Action viewAppearing, DemandType demandType)
        {
            // This should always show if Profle is valid, to resolve: when a user taps "Dismiss" AND then "Take baseline test", the demand should be removed
            // & a new demand that has DemandId == -1 & DemandStatusId == 1 should have been created
            // so this popup menu should give the user the ability to "dismiss" that new demand (just created by taking the baseline 
            // instead of answering the prompt
            if (profile == null || !profile.IsValid)
                return;

            // The popup needs a demand inside the lookback window, a User or Assistant account and
            // a device not in shared mode; otherwise nothing is shown.
            var profileDemand = this.GetLatestDemand(profile.Id, demandType);
            var isStandardUserType = (AccountTypeId == (int)AccountType.User || AccountTypeId == (int)AccountType.Assistant);
            if (profileDemand != null
                && isStandardUserType
                && !IsInSharedDeviceMode)
            {
                var testVerbiage = AppEnvironment.IsImpairment ? "Test" : "Screening";
                var testName = demandType.DescriptionAttr();

                // The due date is read through Value, so a demand shown here must have an end
                // date. The confirm button is the dismiss action: pressing it returns true,
                // dismisses the demand and refreshes the view through viewAppearing.
                var clearFlag =
                    await dialogs.ConfirmAsync(
                        $"{testName} is due by \n({profileDemand.DemandEndDate.Value.LocalDateTime.ToString("MM/dd/yyyy hh:mm tt")} CST)",
                        $"{testName} scheduled today",
                        $"Dismiss {testVerbiage}",
                        "Close");
                if (clearFlag)
                {
                    await this.UpdateLatestDemandStatus(profile.Id, demandType, DemandStatus.Dismissed);
                    viewAppearing.Invoke();
                }
            }
        }

        /// <summary>
        /// Offers to extend or dismiss a failed or missed demand, under the same account and
        /// shared-mode checks as the scheduled popup. A Failed status reads as flagged; any other
        /// status reads as a missed test.
        /// </summary>
        public async Task PopupFlaggedTestDialog(Profile profile, IUserDialogs dialogs, Action viewAppearing, DemandType demandType)
        {
            if (profile == null || !profile.IsValid)
                return;
            var profileDemand = this.GetLatestDemand(profile.Id, demandType);

            var isStandardUserType = (AccountTypeId == (int)AccountType.User || AccountTypeId == (int)AccountType.Assistant);
            if (profileDemand != null
                && isStandardUserType
                && !IsInSharedDeviceMode)
            {
                var isFailed = profileDemand.DemandStatusId == (int)DemandStatus.Failed;
                var profileVerbiage = AppEnvironment.IsImpairment ? "Employee" : "Profile";
                var testVerbiage = AppEnvironment.IsImpairment ? "test" : "screening";
                var testName = demandType.DescriptionAttr();
                var linkedTest = GetRealmInstance().All<ProfileTest>().Where(x => x.DemandUniqueId == profileDemand.UniqueId).FirstOrDefault();
                // The date shown is the linked test's completion time if one exists, else the
                // demand's end date, else now.
                var endDate = linkedTest?.CompletedOn ?? profileDemand.DemandEndDate ?? DateTimeOffset.UtcNow;
                var title = isFailed ? $"{profileVerbiage} flagged" : $"{profileVerbiage} missed {testVerbiage}";
                var message = isFailed ? $"{profileVerbiage} flagged for failing {testName} on {endDate.LocalDateTime.ToString("MM/dd/yyyy hh:mm tt")}" : $"{profileVerbiage} did not take {testName} within allotted time. You can extend the due date and provide another opportunity to take the {testVerbiage}.";
                // Both options are async lambdas stored as Action, so the sheet does not wait for
                // them. Each one refreshes the view after its work finishes.
                Action onReschedule = async () =>
                {
                    await this.PopupRescheduleTestDialog(new List<int> { profile.Id }, dialogs, demandType);
                    viewAppearing.Invoke();
                };

                Action onDismiss = async () =>
                {
                    await this.UpdateLatestDemandStatus(profile.Id, demandType, DemandStatus.Dismissed);
                    viewAppearing.Invoke();
                };

                var config = new ActionSheetConfig
                {
                    Cancel = new ActionSheetOption("Close"),
                    Options = new ActionSheetOption[]{
                            new ActionSheetOption($"Extend {testName} Due Date", onReschedule),
                            new ActionSheetOption($"Dismiss {testName}", onDismiss)
                        },
                    Message = message,
                    Title = title
                };
                // The action sheet is shown and the method returns; the chosen option runs its
                // Action later.
                var response = dialogs.ActionSheet(config);
            }
        }
        public async Task PopupRescheduleTestDialog(List<int> profileIds, IUserDialogs dialogs, DemandType demandType)
        {
            // Opens a time picker in 15-minute steps, preset to the next full hour: at 14:20 it
            // shows 15:00, and during the 23rd hour the preset is a 24-hour span. Cancelling
            // leaves the demands untouched.
            var config = new TimePromptConfig
            {
                CancelText = "Close",
                MinuteInterval = 15,
                SelectedTime = new TimeSpan(DateTime.Now.Hour + 1, 0, 0),
                IsCancellable = true,
                OkText = AppEnvironment.IsSports ? "Extend" : "Schedule",
                Title = AppEnvironment.IsSports ? "Select a new due date" : "Select a due date",
                iOSPickerStyle = iOSPickerStyle.Inline
            };

            var timeResult = await dialogs.TimePromptAsync(config);

            if (timeResult.Ok)
            {
                await this.RescheduleTestDemand(profileIds, timeResult.SelectedTime, demandType);
            }
        }

        protected async Task RescheduleTestDemand(List<int> profileIds, TimeSpan time, DemandType demandType)
        {
            // A chosen time still ahead today schedules for today, otherwise for tomorrow. At
            // 14:30, picking 16:00 gives today at 16:00, and picking 09:00 gives tomorrow at
            // 09:00. The local result becomes the UTC end date.
            var dateToUse = DateTime.Now.TimeOfDay < time ? DateTime.Now.Date + time : DateTime.Now.Date.AddDays(1) + time;
            using (CreateSyncBlocker())
            {
                foreach (var profileId in profileIds)
                {
                    // Each profile gets a new active demand with Id 0, starting now and flagged
                    // NeedsSync. Each insert runs in its own write transaction.
                    var demand = new ProfileTestDemand
                    {
                        Id = 0,
                        DemandEndDate = dateToUse.ToUniversalTime(),
                        DemandStartDate = DateTimeOffset.UtcNow,
                        NeedsSync = true,
                        DemandStatusId = (int)DemandStatus.Active,
                        ProfileId = profileId,
                        DemandTypeId = (short)demandType
                    };

                    var realm = GetRealmInstance();
                    realm.Write(() =>
                    {
                        realm.Add(demand, update: false);
                    });
                }
            }
        }

        /// <summary>
        /// Returns plain group models for the current organization, ordered by Position then Name,
        /// each with its profile count. Returns null when no organization id can be resolved.
        /// </summary>
        public async Task<List<NonRealmGroupModel>> GetNonRealmAllGroups()
        {
            var realm = GetRealmInstance();
            var selectedOrgId = CurrentOrgId;

            List<Group> groupsList;
            if (selectedOrgId.HasValue)
                groupsList = realm.All<Group>().Where(x => x.OrganizationId == selectedOrgId)
                    .OrderBy(i => i.Position).ThenBy(i => i.Name).ToList();
            else
                groupsList = realm.All<Group>()
                    .OrderBy(i => i.Position).ThenBy(i => i.Name).ToList();

            var orgId = selectedOrgId ?? CurrentOrgId;
            if (!orgId.HasValue)
                return null;

            var groupModels = new List<NonRealmGroupModel>();
            var profiles = realm.All<Profile>().Where(x => x.OrganizationId == orgId);
            groupModels.AddRange(groupsList.Select(x =>
            {
                return new NonRealmGroupModel
                {
                    Id = x.Id,
                    Name = x.Name,
                    Position = x.Position,
                    OrganizationId = x.OrganizationId,
                    ProfileCount = x.Profiles.Count()
                };
            }));

            return groupModels;
        }

        /// <summary>
        /// Returns plain protocol models for the current organization, ordered by name.
        /// includeDeleted false drops protocols marked IsDeleted. Returns null when no organization
        /// id is known.
        /// </summary>
        public List<NonRealmOrganizationProtocolModel> GetNonRealmOrganizationProtocols(bool includeDeleted = true)
        {
            var realm = GetRealmInstance();
            var selectedOrgId = CurrentOrgId;

            List<OrganizationProtocol> protocolList;

            if (selectedOrgId.HasValue)
            {
                protocolList = realm.All<OrganizationProtocol>().Where(x => x.OrganizationId == selectedOrgId)
                        .OrderBy(i => i.Name).ToList();
            }
            else
            {
                protocolList = realm.All<OrganizationProtocol>().OrderBy(i => i.Name).ToList();
            }

            if (!includeDeleted)
            {
                protocolList = protocolList.Where(x => !x.IsDeleted).ToList();
            }

            var orgId = selectedOrgId ?? CurrentOrgId;
            if (!orgId.HasValue)
                return null;

            var protocolModels = new List<NonRealmOrganizationProtocolModel>();

            protocolModels.AddRange(protocolList.Select(x =>
            {
                return new NonRealmOrganizationProtocolModel
                {
                    OrganizationProtocolId = x.Id,
                    Name = x.Name,
                    OrganizationId = x.OrganizationId
                };
            }));

            return protocolModels;
        }

        /// <summary>
        /// Prompts for a callback phone number, using text built from the current organization's
        /// contact details and response times. Returns null when there is no organization.
        /// </summary>
        public async Task<string> CollectCallbackPhoneAsync(IUserDialogs dialogs)
        {
            var chosenOrg = this.GetCurrentOrganization();
            if (chosenOrg != null)
            {
                string text =
                $@"*If this is an emergency, dial 911*

Your test results will be sent{(!string.IsNullOrEmpty(chosenOrg.MedicalProfessionalName) ? " to " + chosenOrg.MedicalProfessionalName : string.Empty)}. Please enter a phone number to be contacted.

Typical wait times are {chosenOrg.MinResponseMins} to {chosenOrg.MaxResponseMins} minutes.{(!string.IsNullOrEmpty(chosenOrg.SupportPhone) ? " If you do not receive a call back, you can call " + chosenOrg.SupportPhone + " for support." : string.Empty)}";

                var promptResult = await dialogs.PromptAsync(text, "Enter Phone Number", "Save", null, "Phone Number", InputType.Phone);

                // Prompts again while the entry is shorter than 10 or longer than 30 characters,
                // so 9 digits asks again and 10 is accepted. Cancelling breaks out and returns
                // whatever the last prompt held. A null value makes both comparisons false, so the
                // loop ends.
                while (promptResult.Value?.Length > 30 || promptResult.Value?.Length < 10)
                {
                    if (!promptResult.Ok)
                    {
                        break;
                    }
                    promptResult = await dialogs.PromptAsync(text, "Enter Phone Number", "Save", null, "Phone Number", InputType.Phone);
                }
                return promptResult.Value;
            }
            return null;
        }

        /// <summary>
        /// Requests the camera permission only when it is not already granted. The outcome is not
        /// returned, so callers must check the status themselves if they need it.
        /// </summary>
        public async Task GetCameraPermissions()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status == PermissionStatus.Granted)
            {
                return;
            }

            status = await Permissions.RequestAsync<Permissions.Camera>();
        }

        public Version GetRequiredAppVersion(IEnumerable<Tests> selectedTests)
        {
            var metadatas = this.Settings.CurrentSettings?.TestTypeMetadata;

            if (metadatas == null)
                return new Version("0.0.0.0");

            var foundValues = metadatas.Where(x => selectedTests.Any(y => (int)y == x.TestId) && x.MinimumVersionNumber != null);

            if (!foundValues.Any())
                return new Version("0.0.0.0");

            var maxVersion = foundValues.Max(x => new Version(x.MinimumVersionNumber));

            return maxVersion;
        }
        #region Covid Methods

        /// <summary>
        /// Runs the single-item check on each answer and returns the materialized list, so the
        /// flags are set on the returned objects. Without correct responses in settings, the error
        /// goes to App Center and the log, and the input comes back unchanged.
        /// </summary>
        public IEnumerable<OrganizationSurveyItem> SetCovidPassFailStatus(IEnumerable<OrganizationSurveyItem> selectedQuestionsAndAnswers)
        {
            var correctResponses = this.Settings.CurrentSettings?.CovidCorrectResponses;
            if (correctResponses == null)
            {
                Crashes.TrackError(new Exception($"No Covid Screening Correct Answers in app settings."));
                this.Log.Error(() => $"No Covid Screening Correct Answers in app settings");
                return selectedQuestionsAndAnswers;
            }

            var selectedQAndAList = selectedQuestionsAndAnswers.ToList();

            foreach (var selectedQuestionAndAnswers in selectedQAndAList)
            {
                this.SetCovidPassFailStatus(selectedQuestionAndAnswers);
            }

            return selectedQAndAList;
        }

        public OrganizationSurveyItem SetCovidPassFailStatus(OrganizationSurveyItem selectedQuestionAndAnswers)
        {
            var correctResponses = this.Settings.CurrentSettings?.CovidCorrectResponses;
            if (correctResponses == null)
            {
                this.Log.Error(() => $"No Covid Screening Correct Answers in app settings");
                return selectedQuestionAndAnswers;
            }

            // Every answer starts as passing; the branches below can only turn it to failing.
            selectedQuestionAndAnswers.DidPass = true;

            // An item with no configured correct response passes.
            var matchingCorrectResponse = correctResponses.FirstOrDefault(x => x.OrganizationSurveyItemId == selectedQuestionAndAnswers.OrganizationSurveyItemId);
            if (matchingCorrectResponse == null)
            {
                return selectedQuestionAndAnswers;
            }

            // Choice question: it passes when at least one selected answer id is among the correct
            // ones. With correct answers 3 and 4, a selection of 4 and 7 passes and a selection of
            // 7 alone fails.
            if (matchingCorrectResponse.CorrectAnswers.Any())
            {
                if (!matchingCorrectResponse.CorrectAnswers.Any(x => selectedQuestionAndAnswers.SelectedAnswerIds.Any(y => y == x)))
                {
                    selectedQuestionAndAnswers.DidPass = false;
                }

                return selectedQuestionAndAnswers;
            }

            // Free form
            if (string.IsNullOrWhiteSpace(selectedQuestionAndAnswers.FreeFormAnswer))
            {
                // An empty free-form answer passes unless the current organization flags a skipped
                // temperature; the organization must be resolvable at this point.
                selectedQuestionAndAnswers.DidPass = !(this.GetCurrentOrganization().FlagTestOnCovidTemperatureSkip);

                return selectedQuestionAndAnswers;
            }

            // Commas become dots and only digits and dots are kept, so '98,6 F' becomes '98.6'.
            // Parsing uses en-US, and text with no digits, or with several dots such as '1.2.3',
            // fails to parse and fails the item.
            var answer = selectedQuestionAndAnswers.FreeFormAnswer.Replace(',', '.');

            var afterRegExpFreeFormAnswer = "";

            foreach (var match in Regex.Matches(answer, @"[\d.]"))
            {
                afterRegExpFreeFormAnswer += match?.ToString();
            }

            var isFreeFormNumber = decimal.TryParse(afterRegExpFreeFormAnswer, NumberStyles.Any, new CultureInfo("en-US"), out var freeFormNumberAnswer);

            if (!isFreeFormNumber)
            {
                // mark the covid as fail because the user entered non-number text
                selectedQuestionAndAnswers.DidPass = false;

                return selectedQuestionAndAnswers;
            }

            // The threshold is treated as Fahrenheit and defaults to 100.4 when the response has
            // none.
            var correctTemp = matchingCorrectResponse.CovidMinimumFlagTemperature ?? (decimal)100.4;

            // If new answer is under 90, assume it is answered in Celsius

            if (freeFormNumberAnswer < 90) // Temperature in entered with Celsius
            {
                // Answers under 90 are compared in Celsius, with the threshold converted as (100.4
                // - 32) x 5/9 = 38.0. Values above it, or below 32, fail: 37.5 passes, while 38.2
                // and 31 fail.
                var correctTempConvertedToCelsius = (correctTemp - 32) * (5m / 9m);
                // A valid number but sanity check it is within current tolerances for temp.
                if (freeFormNumberAnswer > correctTempConvertedToCelsius ||
                    freeFormNumberAnswer < 32)
                {
                    selectedQuestionAndAnswers.DidPass = false;
                }

                return selectedQuestionAndAnswers;
            }

            // Fahrenheit answers fail at or above the threshold. With 100.4, an answer of 100.4
            // fails and 99.1 passes.
            if (freeFormNumberAnswer >= correctTemp)
            {
                selectedQuestionAndAnswers.DidPass = false;
            }

            return selectedQuestionAndAnswers;
        }

        #endregion

        #region DeepLinkUrl


        /// <summary>
        /// Consumed by HandleDeepLinkRedirect, which clears it whatever the outcome.
        /// </summary>
        public string DeepLinkUrl { get; set; }
        /// <summary>
        /// Callback URL from a take-baseline link. BeginBaselineProcedure uses it to return to the
        /// calling app when the code is invalid, and clears it at that point.
        /// </summary>
        public string DeepLinkReturnUrl { get; set; }
        /// <summary>
        /// Routes a pending deep link and returns true only when navigation was started. Two paths
        /// are recognized: /gotoapp/takebaseline with baselineCode and an optional callbackUrl, and
        /// /gotoapp/gotoprofile with profileId; any other path does nothing. Exceptions, such as a
        /// malformed URL in the Uri constructor, are logged and yield false.
        /// </summary>
        public async Task<bool> HandleDeepLinkRedirect()
        {
            var isRedirecting = false;
            try
            {
                if (DeepLinkUrl != null)
                {
                    Uri intentUri = new Uri(DeepLinkUrl);

                    if (intentUri.LocalPath == "/gotoapp/takebaseline")
                    {
                        var queryString = QueryHelpers.ParseQuery(intentUri.Query);

                        var baselineCode = queryString.ContainsKey("baselineCode") ? queryString["baselineCode"].ToString() : null;
                        var callbackUrl = queryString.ContainsKey("callbackUrl") ? queryString["callbackUrl"].ToString() : null;

                        if (!string.IsNullOrEmpty(callbackUrl))
                        {
                            this.DeepLinkReturnUrl = callbackUrl;
                        }

                        if (baselineCode != null)
                        {
                            // With an account profile, the baseline starts directly in a
                            // full-screen modal, and a failure message is shown if it does not
                            // start. Without one, the user is signed out and the login screen
                            // becomes root, carrying the code as AutomaticBaselineCode.
                            if (this.GetCurrentAccountProfile() != null)
                            {
                                var baselineCallResult = await this.BeginBaselineProcedure(baselineCode, openInNewModal: true);
                                if (baselineCallResult.IsFailure)
                                {
                                    var dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                                    await dialogs.AlertAsync(baselineCallResult.ErrorMessage ?? "Oops! That code didn't work.\nPlease try again.", "Warning");
                                }
                                isRedirecting = baselineCallResult.IsSuccess;
                            }
                            else
                            {
                                var vm = new LoginViewModel { AutomaticBaselineCode = baselineCode };
                                await this.LogOutAsync();
                                await Navigation.Navigate(vm, new MvxBundle(
                                    new Dictionary<string, string>
                                    {
                                        { "TransitionModeKey", "TransitionModeSetRootViewController"},
                                        { "NavigationModeKey", "NavigationModeClearStack"}
                                    }));
                                isRedirecting = true;
                            }
                        }
                    }
                    else if (intentUri.LocalPath == "/gotoapp/gotoprofile")
                    {
                        var queryString = QueryHelpers.ParseQuery(intentUri.Query);
                        var profileId = queryString.ContainsKey("profileId") ? queryString["profileId"].ToString() : null;

                        if (profileId != null)
                        {
                            // Not signed in: the profile id is kept in DeepLinkGoToProfileUniqueId
                            // and false is returned.
                            if (this.GetCurrentAccount() == null)
                            {
                                var dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                                await dialogs.AlertAsync("Please login to view this profile.", "Go to Profile");
                                this.DeepLinkGoToProfileUniqueId = profileId;
                                return isRedirecting;
                            }

                            var realm = await this.GetRealmInstanceAsync();
                            var profiles = realm.All<Profile>().ToList();
                            // Profile ids are compared as strings against the query value, so '42'
                            // matches Id 42 but '042' does not. All profiles are loaded into
                            // memory for this.
                            var profile = profiles.FirstOrDefault(x => x.Id.ToString() == profileId);
                            if (profile == null)
                            {
                                var dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                                await dialogs.AlertAsync("Sorry, you do not have access to this profile. Please logout and try again.", "Warning");
                                return isRedirecting;
                            }
                            // The id is stored before the dashboard is made the root screen.
                            this.DeepLinkGoToProfileUniqueId = profileId;
                            await this.ResetToDashboard();
                            isRedirecting = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                this.DeepLinkUrl = null;
                var str = exc.ToString();
                DebugHelper.DebugException(exc);
            }
            finally
            {
                // Clearing here means each link is handled at most once, even when handling threw.
                this.DeepLinkUrl = null;
            }

            return isRedirecting;
        }

        /// <summary>
        /// Makes the main tab view model the root, using the
        /// TransitionModeSetRootViewControllerNoNavigation transition key.
        /// </summary>
        public async Task ResetToDashboard()
        {
            await Navigation.Navigate<MainTabViewModel>(new MvxBundle(new Dictionary<string, string>
            {
                 { "TransitionModeKey", "TransitionModeSetRootViewControllerNoNavigation" }
            }));
        }

        #endregion

        /// <summary>
        /// Logs a ViewProfile activity first (it becomes ViewAccountProfile when the account has
        /// its own profile), then opens the profile screen.
        /// </summary>
        public async Task ShowProfile(int profileId)
        {

            TryAddAccountActivityLog(profileId, AccountActivityType.ViewProfile);
            var profileParams = new ProfileViewModelParameters { ProfileId = profileId, IsOrgConnect = false };
            await Navigation.Navigate<AbstractProfileViewModel, ProfileViewModelParameters>(profileParams, new MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeAppearAnimated" } }));
        }

        /// <summary>
        /// Single-profile overload that wraps the id in a one-element list.
        /// </summary>
        public void TryAddAccountActivityLog(int profileId, AccountActivityType accessType, object additionalData =  null)
        {
            TryAddAccountActivityLog(new List<int> { profileId }, accessType, additionalData);
        }

        /// <summary>
        /// Records an activity entry locally. ViewProfile is upgraded to ViewAccountProfile when
        /// the account has a profile. Profile ids and any extra data are stored as JSON, so one id
        /// 5 becomes [5]. Any exception is logged and sent to App Center instead of reaching the
        /// caller.
        /// </summary>
        public void TryAddAccountActivityLog(List<int> profileIds, AccountActivityType accessType, object additionalData)
        {
            try
            {
                if (accessType == AccountActivityType.ViewProfile && this.GetCurrentAccountProfile() != null)
                    accessType = AccountActivityType.ViewAccountProfile;

                var activity = new AccountActivityLog
                {
                    ActivityDate = DateTime.UtcNow,
                    ActivityTypeId = (short)accessType,
                    ProfileIds = JsonConvert.SerializeObject(profileIds),
                    AccountId = this.GetCurrentAccount()?.Id,
                    AdditionalData = additionalData == null ? (string)null : JsonConvert.SerializeObject(additionalData)
                };
                // The key is computed inside the write transaction, so reading the highest Id and
                // inserting happen together; an empty table gives Id 1.
                var realm = GetRealmInstance();
                realm.Write(() =>
                {
                    // Each log waiting for upload keeps its own key: one more than the highest.
                    activity.Id = (realm.All<AccountActivityLog>().OrderByDescending(x => x.Id).FirstOrDefault()?.Id ?? 0) + 1;
                    realm.Add(activity, update: false);
                });
            }

            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
                Crashes.TrackError(ex);
                return;
            }

        }

        #region Preference Methods
        /// <summary>
        /// Decides whether to show the lock screen. A SafetyCoach without a local passcode returns
        /// without calling back. Otherwise the callback runs right away when the app is already
        /// locked, when there is no account or the terms are not accepted, or when no passcode is
        /// required. Only the remaining case locks the app.
        /// </summary>
        public async Task ShowLockScreenAsync(Action callback = null)
        {
            // AccountTypeId can only be SafetyCoach when an account exists, because it falls back
            // to User, so this dereference always has an account.
            if (this.AccountTypeId == (int)AccountType.SafetyCoach && !GetCurrentAccount().LocalPasscodeEnabled)
            {
                return;
            }

            if (this.IsLocked)
            {
                callback?.Invoke();
                return;
            }

            var account = this.GetCurrentAccount();
            if (account == null || !account.HasAgreedToTerms)
            {
                callback?.Invoke();
                return;
            }

            if (!this.IsPasscodeEnabled())
            {
                callback?.Invoke();
                return;
            }

            if (!this.IsLocked)
            {
                // IsLocked becomes true inside the main-thread lambda, so it may not be set yet
                // when this method returns.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    this.IsLocked = true;

                    MvxViewModel vm;
                    // An existing passcode opens the unlock screen, which receives the callback.
                    // Without one, the announcement screen for creating an initial code opens, and
                    // the callback is not passed on.
                    if (account.Passcode != null)
                    {
                        vm = new PasscodeViewModel();
                        ((PasscodeViewModel)vm).PasscodeEntryType = PasscodeEntryType.Unlocking;
                        ((PasscodeViewModel)vm).OnSuccessCallback = callback;
                    }
                    else
                    {
                        vm = new PasscodeAnnouncementViewModel();
                        ((PasscodeAnnouncementViewModel)vm).IsInitialCode = true;
                    }

                    await this.Navigation.Navigate(
                        vm,
                        new MvxBundle(new Dictionary<string, string>
                        {
                                {"TransitionModeKey", "TransitionModeModalAppearOverFullscreen"}
                        }));
                });
            }
            else
            {
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Sets ShouldShowPasscode and arms a timer whose first tick comes after 5 seconds and then
        /// repeats every 5 seconds; the previous timer reference is replaced.
        /// </summary>
        protected void StartPasscodeTimer()
        {
            ShouldShowPasscode = true;
            var callbackSpan = TimeSpan.FromMilliseconds(5000);
            PasscodeTimer = new Timer(HandlePasscodeTimerCallback, null, callbackSpan, callbackSpan);
        }

        /// <summary>
        /// Disables the timer with Change(-1, -1), which means infinite, then disposes it and drops
        /// the reference. Any exception from these calls is ignored. With no timer, only the flag
        /// changes.
        /// </summary>
        protected void StopPasscodeTimer()
        {
            ShouldShowPasscode = false;
            try
            {
                if (PasscodeTimer != null)
                {
                    PasscodeTimer.Change(-1, -1);
                }

                PasscodeTimer?.Dispose();
                PasscodeTimer = null;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Stopping the timer first means the callback acts once
        /// rather than every 5 seconds.
        /// </summary>
        protected async void HandlePasscodeTimerCallback(object state)
        {
            this.StopPasscodeTimer();
            if (ShouldShowPasscode) await this.ShowLockScreenAsync();
        }

        /// <summary>
        /// Replaces any running timeout timer. timeoutFunc first runs after timerDuration
        /// milliseconds and then every 24 hours until stopped, on a thread-pool thread.
        /// </summary>
        public void StartTimeoutTimer(Action timeoutFunc, int timerDuration)
        {
            this.StopTimeoutTimer();
            this.TimeoutTimer = new Timer((state) => timeoutFunc(), null, timerDuration, 24 * 60 * 60 * 1000); // 24 hours
        }
        /// <summary>
        /// Returns at once when no timer exists; otherwise disables, disposes and clears it.
        /// </summary>
        public void StopTimeoutTimer()
        {
            if (this.TimeoutTimer is null)
            {
                return;
            }

            this.TimeoutTimer.Change(-1, -1);
            this.TimeoutTimer.Dispose();
            this.TimeoutTimer = null;

        }

        /// <summary>
        /// Queues the logout on the main thread and returns before it runs. The work is skipped
        /// when a logout is already in progress or nobody is signed in. Otherwise the subclass
        /// logout runs under a sync blocker, and the login screen becomes root with the message to
        /// show.
        /// </summary>
        public async Task PerformForceLogout(string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                using (this.CreateSyncBlocker())
                {
                    if (this.IsLoggingOut || !this.IsLoggedIn)
                        return;

                    await LogOutAsync();

                    var vm = new LoginViewModel { PopupAlertMessage = message };
                    await Navigation.Navigate(
                        vm,
                        new MvxBundle(new Dictionary<string, string>
                        {
                            {"TransitionModeKey", "TransitionModeSetRootViewController"},
                            {"NavigationModeKey", "NavigationModeClearStack"}
                        }));
                }
            });
        }

        /// <summary>
        /// Polls every 100 ms until the app is unlocked and in the foreground; there is no timeout.
        /// </summary>
        public async Task WaitForUnlockAsync()
        {
            while (IsLocked || !IsAppInForeground)
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// App has gone to the background.
        /// </summary>
        public void Pause()
        {
            this.Sync.Stop();

            this.Alerts.Stop();

            this.StartPasscodeTimer();
            this.Settings.Stop();

            this.InvokeAppPaused(this, null);
            this.IsAppInForeground = false;
        }

        /// <summary>
        /// App when the app comes back to the foreground.
        /// </summary>
        public abstract void Resume();


        /// <summary>
        /// Raised through InvokeAppPaused and InvokeAppResumed, which also report the event to App
        /// Center when it is configured.
        /// </summary>
        public event EventHandler AppPaused;

        public event EventHandler AppResumed;

        public float? ExistingBrightness { get; set; } = null;
        protected Timer PasscodeTimer { get; set; } = null;
        public bool IsLocked { get; set; } = false;

        public Timer TimeoutTimer { get; set; } = null;
        public bool HasTimedOut { get; set; } = false;
        private bool ShouldShowPasscode { get; set; }

        public bool HasLaunched { get; protected set; }

        /// <summary>
        /// Raised only through InvokeLoggedIn and InvokeLoggedOut, which this class never calls
        /// itself.
        /// </summary>
        public event EventHandler LoggedIn;
        public event EventHandler LoggedOut;

        /// <summary>
        /// Listeners are notified first. The analytics call is guarded, so an App Center error is
        /// only logged.
        /// </summary>
        public void InvokeAppPaused(object sender, EventArgs e)
        {
            AppPaused?.Invoke(sender, e);
            try
            {
                if (AppCenter.Configured)
                    Analytics.TrackEvent("AppPaused");
            }
            catch (Exception exc)
            {
                DebugHelper.DebugException(exc);
            }
        }

        public void InvokeAppResumed(object sender, EventArgs e)
        {
            AppResumed?.Invoke(sender, e);
            try
            {
                if (AppCenter.Configured)
                    Analytics.TrackEvent("AppResumed");
            }
            catch (Exception exc)
            {
                DebugHelper.DebugException(exc);
            }
        }

        public void InvokeLoggedIn(object sender, EventArgs e)
        {
            LoggedIn?.Invoke(sender, e);
        }

        public void InvokeLoggedOut(object sender, EventArgs e)
        {
            LoggedOut?.Invoke(sender, e);
        }


        #endregion Preference Methods
    }
}

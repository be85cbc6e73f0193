/*
 * Handles the sports build's account lifecycle on top of the shared AppService. Sign-in goes
 * through the API, then AuthenticatePartTwo makes a choice. If the stored account in the local
 * Realm database matches the username and has a passcode, it keeps that account and only clears
 * the passcode. Otherwise it logs the old account out and installs the new one. LogOutAsync tears
 * down session state, resets webview flags and wipes local data before raising the logged-out
 * event. CurrentEvent holds the open event that the one-argument SaveTest attaches new tests to.
 * Resume restarts background services and runs foreground handling either directly or behind the
 * lock screen.
 */
using Acr.UserDialogs;
using Realms;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.Sports.Services
{
    public class SportsAppService : AppService
    {
        /// <summary>
        /// Safety-coach status comes from the stored account; with no signed-in account it reports
        /// false.
        /// </summary>
        public override bool IsSafetyCoach => GetCurrentAccount()?.IsSafetyCoach ?? false;
        /// <summary>
        /// Shared-device mode is fixed off here, and the setter discards any assigned value.
        /// </summary>
        public override bool IsInSharedDeviceMode { get => false; set {} }
        /// <summary>
        /// Event used by SaveTest(ProfileTest); it is reset to null whenever a different account
        /// signs in.
        /// </summary>
        public ProfileEvent CurrentEvent { get; set; }

        /// <summary>
        /// Only a successful API result reaches AuthenticatePartTwo; a failed result is returned
        /// unchanged, so the caller receives the API's error.
        /// </summary>
        public override async Task<Result<Account>> AuthenticateAsync(string username, string password)
        {
            var result = await new ApiService(true).AuthenticateAsync(username, password);

            if (result == null)
            {
                return null;
            }
            else if (result != null && result.IsFailure)
            {
                return result;
            }

            var account = result.Value;

            return Result.Success(await AuthenticatePartTwo(username, account));

        }

        public override async Task<Account> AuthenticatePartTwo(string username, Account account)
        {
            var realm = await GetRealmInstanceAsync();
            var currentAccount = GetCurrentAccount(realm);

            // Same user signing in again while a passcode is stored: only the passcode is cleared,
            // inside a Realm write transaction, and session state and local data are kept. The
            // emails are lower-cased on both sides, so they still match when they differ only in
            // letter case. No logged-in event fires on this path.
            if (currentAccount != null && currentAccount.Passcode != null && currentAccount.Email?.ToLower() == username.ToLower())
            {
                realm.Write(() =>
                {
                    currentAccount.Passcode = null;
                });
            }
            else
            {
                // Different user, or no passcode stored: any existing account is logged out first,
                // which clears local data. Then the test, baseline and event state are reset
                // before the new account is stored.
                if (currentAccount != null)
                {
                    await LogOutAsync();
                }

                if (account != null)
                {
                    account.DeviceName = DeviceManager.DeviceName;
                }

                SetCurrentTest(null);
                CurrentBaselineSession = null;
                CurrentEvent = null;
                // SetCurrentAccount is awaited before the logged-in event is raised, so handlers
                // run with the new account already stored.
                await SetCurrentAccount(account);
                InvokeLoggedIn(this, null);
            }

            return account;
        }

        /// <summary>
        /// IsLoggingOut stays true until local data has been cleared. If ClearAllDataAsync fails,
        /// its result is returned and LoggedOut is not raised, although sync has already been
        /// stopped by then.
        /// </summary>
        public override async Task<Result> LogOutAsync()
        {
            IsLoggingOut = true;
            Alerts.Stop();

            var realm = await GetRealmInstanceAsync();
            var currentAccount = GetCurrentAccount(realm);
            // The server-side device logout is attempted only when both an email and a token
            // exist. Its exceptions are logged and swallowed, so a failed request does not stop
            // the local logout.
            if (currentAccount?.Email != null && currentAccount?.Token != null)
            {
                try
                {
                    await new ApiService(false).LogoutDevice(currentAccount.Email);
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex, false);
                }
            }

            ApiAuth.ClearAuthentication();

            // Every stored webview gets HasBeenShownThisLogin set back to false, so the flag
            // starts cleared for the next login.
            var mobileWebviews = realm.All<MobileWebview>().ToList();

            foreach (var mobileWebview in mobileWebviews)
            {
                using (realm = GetRealmInstance())
                {
                    var existingObject = realm.All<MobileWebview>().Where(x => x.Id == mobileWebview.Id).FirstOrDefault();

                    using (var realmInstance = GetRealmInstance())
                    {
                        var entity = realmInstance.Find<MobileWebview>(existingObject.ClientId);
                        if (entity == null)
                        { continue; }

                        realmInstance.Write(() =>
                        {
                            entity.HasBeenShownThisLogin = false;
                            realmInstance.Add<MobileWebview>(existingObject, update: true);
                        });
                    }
                }
            }

            ClearAppCenterProperties();
            IsFirstSyncComplete = false;
            FirstSyncStarted = false;
            CurrentOrgId = null;

            Result logoutResult = await Data.ClearAllDataAsync();
            IsLoggingOut = false;
            // Sync is stopped and its counter zeroed after the data wipe; the first-sync flags are
            // cleared both before and after the wipe.
            Sync.Stop();
            Sync.SyncCounterSinceLogin = 0;
            IsFirstSyncComplete = false;
            FirstSyncStarted = false;
            if (logoutResult.IsFailure)
            {
                return logoutResult;
            }

            InvokeLoggedOut(this, null);

            return logoutResult;
        }

        /// <summary>
        /// Sports wrappers pass the ClinicSportsTest demand type to the shared dialog helpers.
        /// </summary>
        public async Task PopupScheduledTestDialog(Profile profile, IUserDialogs dialogs, Action viewAppearing)
        {
            await PopupScheduledTestDialog(profile, dialogs, viewAppearing, Entities.DemandType.ClinicSportsTest);
        }

        public async Task PopupFlaggedTestDialog(Profile profile, IUserDialogs dialogs, Action viewAppearing)
        {
            await PopupFlaggedTestDialog(profile, dialogs, viewAppearing, Entities.DemandType.ClinicSportsTest);
        }

        /// <summary>
        /// Matches the profile's event that has no DeletedOn and no EndedOn, opening a Realm
        /// instance when none is passed in.
        /// </summary>
        public override ProfileEvent GetCurrentEvent(int profileId, Realm realm = null)
        {
            if (realm == null)
            {
                realm = GetRealmInstance();
            }
            
            return Get<ProfileEvent>((i) => i.DeletedOn == null &&
                                            i.ProfileId == profileId &&
                                            i.EndedOn == null,
                                            realm);
        }

        public override void SaveTest(ProfileTest profileTest)
        {
            SaveTest(profileTest, CurrentEvent);
        }

        /// <summary>
        /// The test is always inserted as a new object. The event is added in the same transaction
        /// only when it is unmanaged, has Id 0 and no stored object has its ClientId yet. Realm
        /// throws when update: false meets an existing primary key, so the ClientId lookup keeps a
        /// repeat save from failing.
        /// </summary>
        public void SaveTest(ProfileTest profileTest, ProfileEvent profileEvent)
        {
            var realm = GetRealmInstance();
            ProfileEvent eventWithClientId = null;

            if (profileEvent != null)
            {
                eventWithClientId = realm.Find<ProfileEvent>(profileEvent.ClientId);
            }

            realm.Write(() =>
            {
                realm.Add(profileTest, update: false);

                if (profileEvent != null && eventWithClientId == null && !profileEvent.IsManaged && profileEvent.Id == 0)
                {
                    realm.Add<ProfileEvent>(profileEvent, update: false);
                }
            });
        }

        /// <summary>
        /// Background services restart immediately. With no passcode timer, the foreground steps
        /// run only inside the lock screen's completion callback; otherwise they run straight away.
        /// </summary>
        public override async void Resume()
        {
            Sync.Start();
            Alerts.Start();
            Settings.Start();

            if (PasscodeTimer == null)
            {
                await ShowLockScreenAsync(async () =>
                {
                    StopPasscodeTimer();
                    InvokeAppResumed(this, null);
                    HasLaunched = true;
                    IsAppInForeground = true;
                    await HandleDeepLinkRedirect();
                });
            }
            else
            {
                StopPasscodeTimer();
                InvokeAppResumed(this, null);
                HasLaunched = true;
                IsAppInForeground = true;
                await HandleDeepLinkRedirect();
            }
        }
    }
}

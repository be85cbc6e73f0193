/*
 * Drives the "More" tab: it exposes commands that open the settings, help, session, password and
 * passcode screens, toggles shared device mode, and runs the logout flow. On each appearance it
 * reads the current account's single-profile flag and copies the shared-device flag from App. It
 * also starts an unsynced-data tracker, which lives until ViewDestroy. The shared-device flag is
 * kept both in a field here and in App.IsInSharedDeviceMode; the property setter writes both,
 * while the view lifecycle methods only copy App's value into the field. Logout takes its
 * unsynced-data warning from the tracker.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Plugin.FirebasePushNotification;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class MoreViewModel : BaseViewModel
    {
        /// <summary>
        /// Created on the first ViewAppearing after construction or after ViewDestroy; its callback
        /// raises change notifications for both unsynced-data properties.
        /// </summary>
        private UnsyncedDataTracker _unsyncedData;
        private bool _isInSharedDeviceMode;

        /// <summary>
        /// Refreshed from the current account on ViewCreated and ViewAppearing; it keeps its
        /// previous value when no account is found.
        /// </summary>
        public bool IsSingleProfileUser { get; set; }

        /// <summary>
        /// Both values are null or false while no tracker exists, such as before the first
        /// ViewAppearing and after ViewDestroy.
        /// </summary>
        public string UnsyncedTestDisplay => _unsyncedData?.UnsyncedTestDisplay;
        public bool HasUnsyncedItems => _unsyncedData?.HasUnsyncedItems ?? false;

        public bool IsInSharedDeviceMode
        {
            get => _isInSharedDeviceMode;
            set
            {
                SetProperty(ref _isInSharedDeviceMode, value);
                // Writing the flag to App as well lets the lifecycle methods restore it when this
                // view model or a later one reads App.IsInSharedDeviceMode.
                App.IsInSharedDeviceMode = value;
                RaisePropertyChanged(() => IsInSharedDeviceMode);
                // The button visibility depends on this flag, so bindings to it are told to
                // re-read it too.
                RaisePropertyChanged(() => HideBaselineSessionsButton);
            }
        }

        /// <summary>
        /// Shared device mode or a single-profile account hides the button. For example, shared
        /// mode off with a single-profile account gives true; both off gives false.
        /// </summary>
        public bool HideBaselineSessionsButton => IsInSharedDeviceMode || IsSingleProfileUser;

        public string Title { get; } = "More";

        public IMvxAsyncCommand ShowSyncOptionsCommand { get; }
        public IMvxAsyncCommand ShowHardwareVerificationCommand { get; }
        public IMvxAsyncCommand ShowBaselineSessionsCommand { get; }
        public IMvxAsyncCommand ShowAtHomeTestSessionsCommand { get; }
        public IMvxAsyncCommand ShowHelpCommand { get; }
        public IMvxAsyncCommand ShowAboutCommand { get; }
        public IMvxAsyncCommand ShowTestSettingsCommand { get; }
        public IMvxAsyncCommand ShowChangePasswordCommand { get; }
        public IMvxAsyncCommand ChangePasscodeCommand { get; }
        public IMvxAsyncCommand RemovePasscodeCommand { get; }
        public IMvxAsyncCommand SharedDeviceCommand { get; }
        public IMvxAsyncCommand LogOutCommand { get; }

        public MoreViewModel()
        {
            ShowSyncOptionsCommand = new MvxAsyncCommand(ShowSyncOptionsAsync);
            ShowHardwareVerificationCommand = new MvxAsyncCommand(ShowHardwareVerificationAsync);
            ShowBaselineSessionsCommand = new MvxAsyncCommand(ShowBaselineSessionsAsync);
            ShowAtHomeTestSessionsCommand = new MvxAsyncCommand(ShowAtHomeTestSessionsAsync);
            ShowHelpCommand = new MvxAsyncCommand(ShowHelpAsync);
            ShowAboutCommand = new MvxAsyncCommand(ShowAboutAsync);
            ShowTestSettingsCommand = new MvxAsyncCommand(ShowTestSettingsAsync);
            ShowChangePasswordCommand = new MvxAsyncCommand(ShowChangePasswordAsync);
            ChangePasscodeCommand = new MvxAsyncCommand(ChangePasscodeAsync);
            RemovePasscodeCommand = new MvxAsyncCommand(RemovePasscodeAsync);
            SharedDeviceCommand = new MvxAsyncCommand(ToggledSharedDeviceMode);
            LogOutCommand = new MvxAsyncCommand(LogOutAsync);
        }

        public override Task Initialize()
        {
            var realm = App.GetRealmInstance();

            return base.Initialize();
        }

        public override async void ViewCreated()
        {
            var realm = App.GetRealmInstance();
            var account = App.GetCurrentAccount(realm);

            if (account != null)
            {
                IsSingleProfileUser = account.IsSingleProfileUser();
            }

            // This assigns the field and not the property, so App's flag is not written back and
            // no change notification is raised.
            _isInSharedDeviceMode = App.IsInSharedDeviceMode;

            base.ViewCreated();
        }

        public override async void ViewAppearing()
        {
            var realm = App.GetRealmInstance();
            var account = App.GetCurrentAccount(realm);

            if (account != null)
            {
                IsSingleProfileUser = account.IsSingleProfileUser();
            }

            // The null check keeps repeated appearances from stacking trackers; one tracker serves
            // every appearance until ViewDestroy clears it.
            if (_unsyncedData == null)
            {
                _unsyncedData = new UnsyncedDataTracker(() =>
                {
                    RaisePropertyChanged(() => HasUnsyncedItems);
                    RaisePropertyChanged(() => UnsyncedTestDisplay);
                });
                _unsyncedData.OnInitialize(realm);
            }

            _isInSharedDeviceMode = App.IsInSharedDeviceMode;

            base.ViewAppearing();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            // The tracker is released and set to null so that the next ViewAppearing builds a
            // fresh one.
            _unsyncedData?.OnDestroy();
            _unsyncedData = null;
        }

        private async Task ShowSyncOptionsAsync()
        {
            await Navigation.Navigate<SyncOptionsViewModel>();
        }

        private async Task ShowHardwareVerificationAsync()
        {
            await Navigation.Navigate<HardwareVerificationViewModel>();
        }

        private async Task ShowBaselineSessionsAsync()
        {
            // The same sessions screen serves both entries: true opens baseline sessions and false
            // (below) opens at-home test sessions.
            await Navigation.Navigate<BaselineSessionsViewModel, bool>(true);
        }

        private async Task ShowAtHomeTestSessionsAsync()
        {
            await Navigation.Navigate<BaselineSessionsViewModel, bool>(false);
        }

        private async Task ShowHelpAsync()
        {
            await Navigation.Navigate<HelpViewModel>();
        }

        private async Task ShowAboutAsync()
        {
            await Navigation.Navigate<AboutViewModel>();
        }

        private async Task ShowTestSettingsAsync()
        {
            await Navigation.Navigate<TestSettingsViewModel>();
        }

        private async Task ShowChangePasswordAsync()
        {
            var viewModel = new ChangePasswordViewModel() { IsFromMoreTab = true };
            await Navigation.Navigate(viewModel);
        }

        private async Task ChangePasscodeAsync()
        {
            // With a stored passcode, the user first enters the old code. Without one, the
            // announcement screen starts creating a first PIN.
            if (!string.IsNullOrEmpty(App.GetCurrentAccount()?.Passcode))
            {
                var vm = new PasscodeViewModel() { PasscodeEntryType = PasscodeEntryType.OldCode };
                // The bundle entry asks the presenter for a modal shown animated over the full
                // screen; the same entry is used for each passcode screen here.
                await Navigation.Navigate(vm, new MvxBundle(new System.Collections.Generic.Dictionary<string, string>
                {
                    { "TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen" }
                }));
                return;
            }

            var passcodeAnnoucementVm = new PasscodeAnnouncementViewModel() { IsInitialCode = true };
            await Navigation.Navigate(passcodeAnnoucementVm, new MvxBundle(new System.Collections.Generic.Dictionary<string, string>
            {
                { "TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen" }
            }));
        }

        /// <summary>
        /// Does nothing, and shows no alert, when the current account has no passcode. Otherwise it
        /// clears the passcode and turns off the local passcode flag in two separate write
        /// transactions, then confirms with an alert.
        /// </summary>
        public async Task RemovePasscodeAsync()
        {
            if (!string.IsNullOrEmpty(App.GetCurrentAccount()?.Passcode))
            {
                // The realm is disposed when this block ends, so the account is fetched from this
                // same instance to be writable inside its Write calls.
                using (Realm realm = App.GetRealmInstance())
                {
                    var account = App.GetCurrentAccount(realm);

                    realm.Write(() => account.Passcode = null);
                    realm.Write(() => account.LocalPasscodeEnabled = false);
                }

                await RaisePropertyChanged(() => IsInSharedDeviceMode);
                await Dialogs.AlertAsync("Successfully removed PIN");
            }
        }

        /// <summary>
        /// Entering shared device mode needs only a Yes. Leaving it needs the account password,
        /// checked by App.AuthenticateOnlyAsync against the current account's email.
        /// </summary>
        private async Task ToggledSharedDeviceMode()
        {
            // confirm if user wants to enter shared device mode
            if (!IsInSharedDeviceMode)
            {
                var result = await Dialogs.ConfirmAsync(
                    new ConfirmConfig()
                    .SetTitle("Shared Device Mode")
                    .SetMessage("Are you sure you want to enter Shared Device Mode?")
                    .SetCancelText("No")
                    .SetOkText("Yes"));

                if (result)
                {
                    // enter shared device mode
                    IsInSharedDeviceMode = true;
                }
            }
            else
            {
                var message = "Please enter your password";

                var result = await Dialogs.PromptAsync(message, "Enter Password", "Continue", null, "Password", Acr.UserDialogs.InputType.Password);

                // Cancelling the prompt leaves the mode on.
                if (!result.Ok)
                {
                    return;
                }

                var password = result.Value;

                var authenticateResult = await App.AuthenticateOnlyAsync(App.GetCurrentAccount().Email, password);

                // password is correct
                if (!authenticateResult.IsFailure && authenticateResult.Value != null && authenticateResult.Value.OperationSuccessful)
                {
                    IsInSharedDeviceMode = false;
                }
                else
                {
                    var tryAgainResult = await Dialogs.ConfirmAsync(
                            new ConfirmConfig()
                            .SetTitle("Incorrect Password")
                            .SetMessage("Incorrect password")
                            .SetCancelText("Cancel")
                            .SetOkText("Ok"));
                }
            }
        }

        /// <summary>
        /// Cases: with no passcode, the user may create a PIN instead, which opens the PIN screen
        /// and returns without logging out. Declining logs out directly, or asks first if unsynced
        /// items exist. With a passcode, the logout confirmation is always shown.
        /// </summary>
        private async Task LogOutAsync()
        {
            var realm = App.GetRealmInstance();
            bool shouldLogout = false;

            if (!App.IsPasscodeEnabled())
            {
                string passcodeMessage = "All data will be wiped from this device and will have to be re-downloaded when you log back in. Would you like to create a " +
                                  "secure 6 digit PIN instead?";

                bool passcodeResult = await Dialogs.ConfirmAsync(
                    new ConfirmConfig()
                        .SetTitle("Create PIN?")
                        .SetMessage(passcodeMessage)
                        .SetCancelText("Logout")
                        .SetOkText("Create PIN"));

                if (passcodeResult)
                {
                    var vm = new PasscodeAnnouncementViewModel() { IsInitialCode = true };
                    await Navigation.Navigate(vm, new MvxBundle(new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen" }
                    }));

                    return;
                }
                else
                {
                    shouldLogout = true;

                    if (HasUnsyncedItems)
                    {
                        shouldLogout = await ShowLogoutPopup();
                    }
                }
            }
            else
            {
                shouldLogout = await ShowLogoutPopup();
            }

            // Reset 'HasBeenShownThisLogin' for MobileWebView
            var mobileWebviews = realm.All<MobileWebview>();

            // Each webview gets its own write transaction. Add with update: true stores the object
            // over the existing entry with the same key.
            foreach (MobileWebview mobileWebview in mobileWebviews)
            {
                realm.Write(() =>
                {
                    mobileWebview.HasBeenShownThisLogin = false;
                    realm.Add(mobileWebview, update: true);
                });
            }

            if (shouldLogout)
            {
                // The first-sync flags are reset and sync is stopped before App.LogOutAsync, so
                // that the next login starts syncing from scratch.
                App.IsFirstSyncComplete = false;
                App.FirstSyncStarted = false;
                App.StopSync();
                await App.LogOutAsync();

                // Login is set as the root and the navigation stack is cleared, so back navigation
                // cannot return to the logged-out screens.
                await Navigation.Navigate<LoginViewModel>(new MvxBundle(new System.Collections.Generic.Dictionary<string, string>
                {
                    { "TransitionModeKey", "TransitionModeSetRootViewController" },
                    { "NavigationModeKey", "NavigationModeClearStack"}
                }));
            }
        }

        private async Task<bool> ShowLogoutPopup()
        {
            // The unsynced-data warning is put in front of the standard wipe message only when the
            // tracker reports pending items; without a tracker it is left out.
            string message = (HasUnsyncedItems ? "You have offline offline tests or data that have not yet been uploaded to Ixvabex. Any offline offline tests and data will be discarded if you log out. " : string.Empty) +
                             "All data will be wiped from this device and will have to be re-downloaded when you log back in. Are you sure you want to log out?";

            // Returns true only when the user taps Yes.
            return await Dialogs.ConfirmAsync(
                new ConfirmConfig()
                    .SetTitle("Log Out")
                    .SetMessage(message)
                    .SetCancelText("No")
                    .SetOkText("Yes"));
        }
    }
}

/*
 * Presents the terms page and records the user's choice. Agreeing stores HasAgreedToTerms on the
 * current account and runs the initial login sync behind a loading indicator. It may then start
 * the first full sync in the background, routes to organization selection, the main tabs or the
 * passcode announcement, and finally presents any stored mobile webviews due to show. Disagreeing
 * logs out and resets navigation to the login screen. ViewAppearing runs the agree path directly
 * for an account that has already agreed, so the prompt is skipped.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Realms;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class TermsViewModel : BaseViewModel
    {
        public string Title { get; } = "Terms";
        public string Url { get; }

        public TermsViewModel()
        {
            // The source of the terms page depends on IsImpairment: a fixed address in one case,
            // the content base URL plus "/terms" in the other.
            if (AppEnvironment.IsImpairment) Url = "https://terms.example/appterms?view=app";
            else Url = AppEnvironment.ContentV2BaseUrl + "/terms";
            AgreeCommand = new MvxAsyncCommand(AgreeAsync);
            DisagreeCommand = new MvxAsyncCommand(DisagreeAsync);
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            var realm = await App.GetRealmInstanceAsync();
            var account = App.GetCurrentAccount(realm);
            // Every appearance of an already-agreed account reruns the whole agree flow, including
            // its navigation.
            if (account.HasAgreedToTerms) await AgreeAsync();
        }

        private async Task DisagreeAsync()
        {
            await App.LogOutAsync();
            // Clearing the stack and setting a new root leaves no way back to this screen after
            // logout.
            await Navigation.Navigate<LoginViewModel>(new MvxBundle(new System.Collections.Generic.Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeSetRootViewController" }, { "NavigationModeKey", "NavigationModeClearStack" } }));
        }

        private async Task AgreeAsync()
        {
            var realm = await App.GetRealmInstanceAsync();
            // Inside WriteAsync the account is looked up again through the transaction's own realm
            // instance, and the flag is set there.
            await realm.WriteAsync(tmpRealm => {
                var account = App.GetCurrentAccount(tmpRealm);
                account.HasAgreedToTerms = true;
            });

            ShowLoading("Loading...");
            await App.PerformInitialLoginSyncAsync();
            HideLoading();

            // only force sync when the app has finished up to here for the first time 
            // (not in cases where user just went back from a future page)
            if (App.GetCurrentAccount() != null && !App.IsFirstSyncComplete && !App.FirstSyncStarted) {
                // The task is not awaited, so navigation below goes ahead while the full sync
                // runs. Background sync is stopped during the full sync and restarted afterwards,
                // together with alerts and device notifications.
                Task.Run(async () => {
                    App.StopSync();
                    App.FirstSyncStarted = true;
                    await App.PerformSyncAsync(true);
                    HideLoading();
                    App.StartSync();
                    App.StartAlerts();
                    App.SetupDeviceNotifications();
                });
            }

            if (!App.IsPasscodeEnabled())
            {
                // show organization selection screen if more than one organization is present 
                if (App.GetAllOrganizations().Count > 1)
                {
                    await Navigation.Navigate<AbstractOrganizationsViewModel>(new MvxBundle(new System.Collections.Generic.Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeModalAppearOverFullscreen" } }));
                }
                else // proceed to main 
                {
                    await Navigation.Navigate<MainTabViewModel>(new MvxBundle(new System.Collections.Generic.Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeSetRootViewControllerNoNavigation" }, { "NavigationModeKey", "NavigationModeClearStack" } }));
                }
            }
            else
            {
                // IsInitialCode marks this passcode announcement as the first passcode setup.
                var vm = new PasscodeAnnouncementViewModel()
                {
                    IsInitialCode = true
                };
                await Navigation.Navigate(vm, new MvxBundle(new System.Collections.Generic.Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen" } }));
            }

            // show special webviews
            if (realm.All<Entities.MobileWebview>().Any()) {
                var mobileWebviewsToShow = Services.MobileWebviewService.WebviewsToShow(realm.All<Entities.MobileWebview>());
                foreach (var webview in mobileWebviewsToShow) {
                    // Each webview is marked as shown before it is presented. The presentations
                    // are awaited one after another.
                    App.SetMobileWebviewHasBeenShown(webview.Id, true);
                    await Navigation.Navigate<MobileWebviewViewModel, Entities.MobileWebview>(
                        webview,
                        new MvxBundle(new System.Collections.Generic.Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeModalAppearOverFullscreen" } })
                    );
                }
            }
        }

        public IMvxAsyncCommand AgreeCommand { get; }
        public IMvxAsyncCommand DisagreeCommand { get; }
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross.ViewModels;

using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using MvvmCross.Plugin.Messenger;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Xamarin.Essentials;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Utils.Result;
using System.Collections.Generic;
using Ixvabex.Mobile.Core.Extensions;
using Newtonsoft.Json;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    /// <summary>
    /// Derived classes supply the loaders; this class decides when they run and keeps two refresh
    /// groups from overlapping with themselves.
    /// </summary>
    public abstract class AbstractDashboardViewModel : BaseViewModel
    {
        protected abstract Task LoadData();

        protected abstract Task LoadStatsData();

        protected abstract Task LoadRecentTests();

        protected abstract Task LoadRecentSessions();

        protected abstract Task LoadOpenEvents();

        public abstract Task ShowProfile(int profileId);

        public abstract Task SwitchOrganization(int orgId);

        private string _json;
        public string Json
        {
            get { return _json; }
            set { SetProperty(ref _json, value); RaisePropertyChanged(() => Json); }
        }

        private string _recentTestsJson;
        public string RecentTestsJson
        {
            get { return _recentTestsJson; }
            set { SetProperty(ref _recentTestsJson, value); RaisePropertyChanged(() => RecentTestsJson); }
        }

        private string _openEventsJson;
        public string OpenEventsJson
        {
            get { return _openEventsJson; }
            set { SetProperty(ref _openEventsJson, value); RaisePropertyChanged(() => OpenEventsJson); }
        }

        private string _recentSessionsJson;
        public string RecentSessionsJson
        {
            get { return _recentSessionsJson; }
            set { SetProperty(ref _recentSessionsJson, value); RaisePropertyChanged(() => RecentSessionsJson); }
        }

        private string _dashboardStatsJson;
        public string DashboardStatsJson
        {
            get { return _dashboardStatsJson; }
            set { SetProperty(ref _dashboardStatsJson, value); RaisePropertyChanged(() => DashboardStatsJson); }
        }

        private bool _isFirstSyncComplete;
        public bool IsFirstSyncComplete
        {
            get { return _isFirstSyncComplete; }
            set { SetProperty(ref _isFirstSyncComplete, value); RaisePropertyChanged(() => IsFirstSyncComplete); }
        }

        /// <summary>
        /// Not read anywhere in this class; refreshes here are gated by the in-progress flags, not
        /// by time.
        /// </summary>
        private static readonly TimeSpan LastRefreshThreshold = TimeSpan.FromSeconds(5);

        /// <summary>
        /// If this is true, the view model is already loading the initial data
        /// </summary>
        private bool IsRefreshingInitialData { get; set; } = false;

        /// <summary>
        /// If this is true, the view model is already loading data, so we can
        /// ignore when view appears
        /// </summary>
        private bool IsRefreshingData { get; set; } = false;

        private MvxSubscriptionToken _syncSubscriptionToken;
        private readonly MvxSubscriptionToken _orgChangeSubscriptionToken;
        /// <summary>
        /// Kept until the view is destroyed, unlike the sync subscription, so an organization
        /// change reloads sessions even while the screen is hidden.
        /// </summary>
        protected AbstractDashboardViewModel() : base()
        {
            // Receive initial org id change from service
            _orgChangeSubscriptionToken = MessengerHub.SubscribeOnThreadPoolThread<OrganizationChangedMessage>(async (message) => await UpdateInitialData());
        }

        public DateTime LastRefreshDate { get; set; }

        /// <summary>
        /// Only the in-progress flag is checked, so an appearance reloads every time unless a load
        /// is still running.
        /// </summary>
        private bool ShouldRefreshInitialData()
        {
            return !IsRefreshingInitialData;
        }
        private bool ShouldRefreshData()
        {
            return !IsRefreshingData;
        }

        /// <summary>
        /// Make a call to reload all data
        /// </summary>
        /// <returns></returns>
        private async Task UpdateAllData()
        {
            // The order matters: the deep link is handled after both refreshes have been started.
            await UpdateData();
            await UpdateInitialData();

            HandleDeepLinkRequest();

        }

        /// <summary>
        /// Make a call to reload all data
        /// </summary>
        /// <returns></returns>
        private async Task UpdateData()
        {
            // The flag is set before the background work starts, so a second call that comes in
            // meanwhile returns without loading.
            if (!IsRefreshingData)
            {
                IsRefreshingData = true;               

                // Fire-and-forget: this method returns before loading finishes; an exception
                // from a loader is logged and clears IsRefreshingData.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Get current account to see if we should actually load data
                        var account = App.GetCurrentAccount();
                        if (account != null && account.HasAgreedToTerms)
                        {
                            var recentTestsTask = LoadRecentTests();
                            var openEventsTask = LoadOpenEvents();
                            var statsTask = LoadStatsData();

                            await Task.WhenAll(recentTestsTask, openEventsTask, statsTask);

                            // Cleared before the web views are shown, so a refresh can start while the
                            // pop-ups are being navigated to.
                            IsRefreshingData = false;


                            // Try to show mobile webviews after testing loaded
                            await TryShowMobileWebviews();
                        }
                        else
                        {
                            // Cleared on this path too, otherwise a missing account or unagreed terms
                            // would block every later refresh.
                            IsRefreshingData = false;
                        }
                    }
                    catch (Exception e)
                    {
                        IsRefreshingData = false;
                        DebugHelper.DebugException(e);
                    }
                });
            }

           
        }

        /// <summary>
        /// Make a call to reload all data
        /// </summary>
        /// <returns></returns>
        private async Task UpdateInitialData()
        {
            if (!IsRefreshingInitialData)
            {
                IsRefreshingInitialData = true;


                // Fire-and-forget, like UpdateData; a loader that throws is logged and
                // clears IsRefreshingInitialData.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Get current account to see if we should actually load data
                        var account = App.GetCurrentAccount();
                        if (account != null && account.HasAgreedToTerms)
                        {
                            // Both loaders are started before the wait, so they run concurrently.
                            var sessionsTask = LoadRecentSessions();
                            var dataTask = LoadData();

                            // Android will not layout collections or process measuring until this
                            // task is finished.  To allow layout, we need to add a delay here to
                            // allow things to continue
                            if (DeviceInfo.Platform == DevicePlatform.Android)
                            {
                                await Task.Delay(50);
                            }

                            await Task.WhenAll(sessionsTask, dataTask);

                            IsRefreshingInitialData = false;
                        }
                        else
                        {
                            IsRefreshingInitialData = false;
                        }
                    }
                    catch (Exception e)
                    {
                        IsRefreshingInitialData = false;
                        DebugHelper.DebugException(e);
                    }
                });
            }
        }

        /// <summary>
        /// This will determine if we should actually show any of the mobile
        /// webviews to the user after data has been loaded
        /// </summary>
        /// <returns></returns>
        private async Task TryShowMobileWebviews()
        {
            try
            {
                var realm = App.GetRealmInstance();
                // Without stored web views, the selection service is not called.
                if (realm.All<MobileWebview>().Any())
                {
                    var mobileWebviewsToShow = MobileWebviewService.WebviewsToShow(realm.All<MobileWebview>());
                    foreach (var webview in mobileWebviewsToShow)
                    {
                        // Marked as shown before navigating, so a failed navigation does not show
                        // the same web view again.
                        App.SetMobileWebviewHasBeenShown(webview.Id, true);
                        await Navigation.Navigate<MobileWebviewViewModel, MobileWebview>(webview, new MvxBundle(new Dictionary<string, string>
                        {
                            { "TransitionModeKey", "TransitionModeModalAppearOverFullscreen" }
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            
            // Subscribed on each appearance and disposed on disappearance, so sync messages only
            // trigger reloads while the screen is visible.
            _syncSubscriptionToken = MessengerHub.SubscribeOnThreadPoolThread<SyncMessage>(async (message) => await UpdateAllData());

            IsFirstSyncComplete = App.IsFirstSyncComplete;

            if (ShouldRefreshInitialData())
                UpdateInitialData();

            // Don't reload data if we are already refreshing it
            // Iff they are already logged in, check if data should be refreshed
            // Also, let data load first if it hasn't loaded already, so we don't overlap
            if (ShouldRefreshData() && App.CurrentOrgId.HasValue && App.GetCurrentAccount() != null && App.IsFirstSyncComplete)
            {
                // Refresh data only after view appeared, so we can hide pull to refresh
                // spinner properly
                // Note: This is not ideal for iOS because of the delay to show the screen, as the collection doesn't display until
                //       the UI is sized appropriately for the device.  After page is resized, re-layout the collection view.
                //       This also happens when you jump back quickly, but I have a work around there to figure out if initial data has already been loaded.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    UpdateData();
                }

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    // Not awaited; the 200 ms delay runs on the thread pool, so ViewAppeared
                    // returns at once.
                    _ = Task.Run(async () =>
                    {
                        // The delay works on Android
                        await Task.Delay(200);
                        UpdateData();
                    });
                }
            }
        }

        /// <summary>
        /// This method handles checking if a request came in to navigate directly to a profile
        /// </summary>
        public void HandleDeepLinkRequest()
        {
            var profileId = App.DeepLinkGoToProfileUniqueId;

            // Reset the cached request no matter what
            App.DeepLinkGoToProfileUniqueId = null;

            if (!String.IsNullOrEmpty(profileId))
            {
                // Try to parse INT first - could be an ID or UniqueID
                var profileIdInt = 0;
                // A purely numeric value is matched only against Id, never against UniqueId.
                var isProfileIdInt = int.TryParse(profileId, out profileIdInt);

                var realm = App.GetRealmInstance();
                // Loads every profile into memory before searching.
                var profiles = realm.All<Profile>().ToList();
                Profile deepLinkProfile = null;
                if (isProfileIdInt)
                {
                    deepLinkProfile = profiles.FirstOrDefault(x => x.Id == profileIdInt);
                }
                else
                {
                    deepLinkProfile = profiles.FirstOrDefault(x => x.UniqueId.ToString() == profileId);
                }

                // Check if first
                if (deepLinkProfile == null)
                {
                    Dialogs.Alert("Sorry, you do not have access to this profile. Please logout and try again.", "Warning");
                }
                else
                {
                    Task switchTask = Task.CompletedTask;
                    // Switch organization if needed
                    if (deepLinkProfile.OrganizationId != App.CurrentOrgId)
                    {
                        // A profile with no organization is shown without switching.
                        if (deepLinkProfile.OrganizationId.HasValue)
                        {
                            // ShowProfile waits for this organization switch to complete.
                            switchTask = SwitchOrganization(deepLinkProfile.OrganizationId.Value);
                        }
                    }

                    // Show the profile (based on UI control)
                    _ = ShowProfileAfterSwitch(switchTask, deepLinkProfile.Id);
                }

                // Reset if nothing found, so we don't navigate on refresh
                App.DeepLinkGoToProfileUniqueId = null;
            }
        }

        private async Task ShowProfileAfterSwitch(Task switchTask, int profileId)
        {
            try
            {
                await switchTask;
                await ShowProfile(profileId);
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            try
            {
                _syncSubscriptionToken?.Dispose();
            }
            catch (Exception) { }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            try
            {
                _syncSubscriptionToken?.Dispose();
                // The org-change subscription is disposed only here, and disposal errors are
                // ignored so base teardown still runs.
                _orgChangeSubscriptionToken?.Dispose();
            }
            catch (Exception) { }

            base.ViewDestroy(viewFinishing);
        }
    }

    /// <summary>
    /// Flat shape of one recent test as used in the dashboard JSON.
    /// </summary>
    public class RecentTestModel
    {
        public int ProfileId { get; set; }

        public string ProfileFirstName { get; set; }

        public string ProfileLastName { get; set; }

        public DateTimeOffset? CompletedOn { get; set; }

        public bool IsEventTest { get; set; }

        public bool HasDuplicateTests { get; set; }

        public bool IsNonBaseline { get; set; }
    }

    /// <summary>
    /// Flat shape of one open event test as used in the dashboard JSON; EventEndedOn is null while
    /// the event is open.
    /// </summary>
    public class OpenEventModel
    {
        public int ProfileId { get; set; }

        public string ProfileFirstName { get; set; }

        public string ProfileLastName { get; set; }

        public DateTimeOffset? CompletedOn { get; set; }

        public bool IsEventTest { get; set; }

        public DateTimeOffset EventStartedOn { get; set; }

        public DateTimeOffset? EventEndedOn { get; set; }
    }
}

/*
 * Base view model for screens that list individual profiles. It resolves the testing, protocol and
 * test/code builder services, and reads the current account during Initialize. The subclass's
 * UpdateInfo runs again when FilterText changes or when a SyncMessage arrives while the view is
 * visible. Subclasses supply the refresh, selection, navigation and demand-enrichment logic.
 * SetDemandFlag gives them a shared way to turn a profile's latest demands into status flags and
 * an icon name. The sync subscription opens in ViewAppeared and is disposed in both
 * ViewDisappeared and ViewDestroy.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Linq;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Services;
using Plugin.FirebasePushNotification;
using Ixvabex.Mobile.Core.Extensions;
using System.Net.Http;
using Realms;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using System.Collections.Specialized;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractIndividualProfilesListViewModel : BaseViewModel<ProfilesListParameters>
    {
        private string _filterText = string.Empty;
        private string _json;
        private string _title;
        private IList<ProfileListWithStatusModel> _vueProfiles;
        private IList<ProfileCellModel> _profiles;
        /// <summary>
        /// Kept so the sync subscription can be disposed later. Each ViewAppeared stores a new
        /// token here.
        /// </summary>
        public MvxSubscriptionToken _syncSubscriptionToken;
        protected TestingService testingService { get; }
        protected ProtocolService protocolService { get; }
        protected TestAndCodeBuilderService _testAndCodeBuilderService { get; }

        public IMvxAsyncCommand ShowActionsCommand { get; }
        /// <summary>
        /// Rebuilds the list data. Both parameters are optional, so callers in this class pass
        /// nothing or nulls.
        /// </summary>
        protected abstract Task UpdateInfo(object sender = null, NotifyCollectionChangedEventArgs e = null);
        public abstract Task HandleProfileSelected(ProfileListModel profile);
        public abstract Task ShowProfileNew(ProfileListModel profileId);
        /// <summary>
        /// Subclasses add demand details to the profile cells. The flags choose whether event data
        /// and the last test are included, and both are on by default.
        /// </summary>
        protected abstract IEnumerable<ProfileCellModel> AddDemandInfo(IEnumerable<ProfileCellModel> profiles, bool includeEvents = true, bool includeLastTest = true);

        public int SelectedAccountId {get;set;}

        public string Json
        {
            get { return _json; }
            set { SetProperty(ref _json, value); }
        }

        public string Title
        {
            get { return _title; }
            protected set
            {
                SetProperty(ref _title, value);
            }
        }

        public IList<ProfileListWithStatusModel> VueProfiles
        {
            get
            {
                return _vueProfiles;
            }
            set
            {
                SetProperty(ref _vueProfiles, value);
            }
        }

        public IList<ProfileCellModel> Profiles
        {
            get
            {
                return _profiles;
            }
            set
            {
                SetProperty(ref _profiles, value);
            }
        }




        public string FilterText
        {
            get { return _filterText; }
            // Unlike the other properties, no FilterText change notice is raised, and setting an
            // equal value still refreshes. UpdateInfo's task is not awaited, so the HasProfiles
            // notice goes out as soon as the refresh starts, possibly before it ends.
            set
            {
                _filterText = value;
                UpdateInfo(null, null);
                RaisePropertyChanged(nameof(HasProfiles));
            }
        }

        public bool IsSafetyCoach { get; set; }

        /// <summary>
        /// True when there is at least one cell or the app is in single-profile mode. Profiles must
        /// be assigned before this is read, because Any on a null list throws.
        /// </summary>
        public bool HasProfiles => Profiles.Any() || App.IsSingleProfileUser;

        public abstract Task ShowActions();

        /// <summary>
        /// The services come from the MvvmCross IoC container at construction. They must therefore
        /// be registered before any subclass is created.
        /// </summary>
        public AbstractIndividualProfilesListViewModel()
        {
            ShowActionsCommand = new MvxAsyncCommand(ShowActions);
            testingService = Mvx.IoCProvider.Resolve<TestingService>();
            protocolService = Mvx.IoCProvider.Resolve<ProtocolService>();
            _testAndCodeBuilderService = Mvx.IoCProvider.Resolve<TestAndCodeBuilderService>();
        }

        public override void Prepare(ProfilesListParameters parameter)
        {

        }

        /// <summary>
        /// Opens a Realm instance to find the current account. With no account, IsSafetyCoach stays
        /// false and SelectedAccountId stays 0.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            var realm = App.GetRealmInstance();
            var account = App.GetCurrentAccount(realm);

            if (account != null)
            {
                IsSafetyCoach = account.IsSafetyCoach;
                SelectedAccountId = account.Id;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The handler runs on a thread-pool thread, so UpdateInfo implementations run off the
            // UI thread. The returned task is not awaited.
            _syncSubscriptionToken = MessengerHub.SubscribeOnThreadPoolThread<SyncMessage>(message =>
            {
                UpdateInfo();
            });
        }

        /// <summary>
        /// Sets four status flags from the latest demands and picks one icon by priority: failed,
        /// then missed, then scheduled, then passed. For example, one passed demand plus one missed
        /// demand sets HasMissedTest and HasPassedTest and chooses OrangeExclamation. An empty list
        /// leaves the profile untouched.
        /// </summary>
        protected void SetDemandFlag(ProfileCellModel profile, List<ProfileTestDemand> latestDemandList)
        {
            if (latestDemandList.Any())
            {
                profile.HasFailedTest =
                    latestDemandList.Any(x => x.DemandStatusId == (int) DemandStatus.Failed);
                profile.HasMissedTest =
                    latestDemandList.Any(x => x.IsMissed());
                profile.HasScheduledTest =
                    latestDemandList.Any(x => x.IsScheduled());
                profile.HasPassedTest =
                    latestDemandList.Any(x => x.IsPassedOrDismissed());

                // Stays empty when no demand matches any of the four states, which sets
                // FlagImageName to an empty string.
                var flagName = "";
                if (profile.HasFailedTest)
                {
                    flagName = "RedX";
                }
                else if (profile.HasMissedTest)
                {
                    flagName = "OrangeExclamation";
                }
                else if (profile.HasScheduledTest)
                {
                    flagName = "GrayClock";
                }
                else if (profile.HasPassedTest)
                {
                    flagName = "GreenCheck";
                }
                // On Android the name is lowercased (RedX becomes redx); other platforms keep the
                // mixed-case name.
                profile.FlagImageName = Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android ? flagName.ToLower() : flagName;
            }

        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            try
            {
                // Disposing stops sync-driven refreshes while the screen is hidden. Any exception
                // from disposal is swallowed.
                _syncSubscriptionToken?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        // Method for cleanup - keeping handler reference until cleanup
        public override void ViewDestroy(bool viewFinishing = true)
        {
            try
            {
                // Also disposed here, so a view destroyed without first disappearing still
                // unsubscribes. The token may already have been disposed in ViewDisappeared, and
                // any exception is swallowed.
                _syncSubscriptionToken?.Dispose();
            }
            catch (Exception)
            {
            }

            base.ViewDestroy(viewFinishing);
        }
    }
}

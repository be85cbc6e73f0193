/*
 * Runs the main tabbed screen. It picks which tab view models to open: the user's own profile and
 * More for a single-profile user, Dashboard, Groups, Sessions and More when there is a current
 * account, or only More when there is neither. Initialize sets up device notifications if they are
 * not yet set up and copies the single-profile flag. The command starts the tab navigations
 * together and awaits them all, and each Present method opens one tab on demand. An
 * UnsyncedDataTracker is built on a Realm instance when the view appears and released when the
 * view is destroyed, and its callback refreshes the two unsynced-status properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class MainTabViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until ViewAppearing creates it and again after ViewDestroy, so the two properties
        /// below fall back to null and false in those gaps.
        /// </summary>
        private UnsyncedDataTracker _unsyncedData;
        private IRealmCollection<ProfileTest> UnsyncedTests { get; set; }
        /// <summary>
        /// Holds the navigation tasks from the last ShowInitialViewModels run so the next run can
        /// dispose them before building a new set.
        /// </summary>
        private List<Task> _tabs { get; set; }
        public string UnsyncedTestDisplay => _unsyncedData?.UnsyncedTestDisplay;
        public bool HasUnsyncedItems => _unsyncedData?.HasUnsyncedItems ?? false;
        public bool IsSingleProfileUser { get; set; }

        public IMvxAsyncCommand ShowInitialViewModelsCommand { get; }

        public MainTabViewModel()
        {
            ShowInitialViewModelsCommand = new MvxAsyncCommand(ShowInitialViewModels);
        }

        public override Task Initialize()
        {
            if (!App.HasSetupNotifications)
            {
                App.SetupDeviceNotifications();
            }

            // The setter raises no notification itself, so the change is raised by hand for bound
            // views; later branching reads App.IsSingleProfileUser directly, not this copy.
            IsSingleProfileUser = App.IsSingleProfileUser;
            RaisePropertyChanged(nameof(IsSingleProfileUser));

            App.UpdateAppCenterProperties();

            return base.Initialize();
        }

        private async Task ShowInitialViewModels()
        {
            if ( _tabs != null && _tabs.Any() )
            {
                foreach ( Task tab in _tabs)
                {
                    tab.Dispose();
                }
            }

            // Example: an account user gets four tabs (Dashboard, Groups, Sessions, More), while a
            // single-profile user gets two (their profile and More).
            if (App.IsSingleProfileUser)
            {
                AccountProfile accountProfile = App.GetCurrentAccountProfile();
                if (accountProfile?.Profile != null)
                {
                    // Logs the profile view before opening it, the same way
                    // PresentProfilesFragment does.
                    App.TryAddAccountActivityLog(accountProfile.ProfileId, AccountActivityType.ViewAccountProfile);

                    ProfileViewModelParameters profileParams = new ProfileViewModelParameters
                    {
                        ProfileId = accountProfile.Profile.Id,
                        IsOrgConnect = false
                    };
                    // Each Navigate call starts as the list is built, so the tabs open
                    // concurrently and are awaited together at the end.
                    _tabs = new List<Task>
                    {
                        Navigation.Navigate<AbstractProfileViewModel, ProfileViewModelParameters>(profileParams),
                        Navigation.Navigate<MoreViewModel>()
                    };
                }
            }
            else if (App.GetCurrentAccount() != null)
            {
                _tabs = new List<Task>
                {
                    Navigation.Navigate<AbstractDashboardViewModel>(),
                    Navigation.Navigate<AbstractGroupsViewModel>(),
                    Navigation.Navigate<AbstractSessionsViewModel>(),
                    Navigation.Navigate<MoreViewModel>()
                };
            }
            else
            {
                _tabs = new List<Task>
                {
                    Navigation.Navigate<MoreViewModel>()
                };
            }

            await Task.WhenAll(_tabs);
        }

        /// <summary>
        /// Single-profile users have no dashboard tab, so for them this does nothing.
        /// </summary>
        public async Task PresentDashboardFragment()
        {
            if (!App.IsSingleProfileUser)
            {
                await Navigation.Navigate<AbstractDashboardViewModel>();
            }
        }

        /// <summary>
        /// For a single-profile user the profiles tab opens their own profile instead of the groups
        /// list.
        /// </summary>
        public async Task PresentProfilesFragment()
        {
            if (!App.IsSingleProfileUser)
            {
                await Navigation.Navigate<AbstractGroupsViewModel>();
            }
            else
            {
                AccountProfile accountProfile = App.GetCurrentAccountProfile();
                if (accountProfile?.Profile != null)
                {
                    App.TryAddAccountActivityLog(accountProfile.ProfileId, AccountActivityType.ViewAccountProfile);

                    ProfileViewModelParameters profileParams = new ProfileViewModelParameters
                    {
                        ProfileId = accountProfile.Profile.Id,
                        IsOrgConnect = false
                    };

                    // The bundle records MainTabViewModel under the BackStackViewModel key for the
                    // profile view model.
                    await Navigation.Navigate<AbstractProfileViewModel, ProfileViewModelParameters>(profileParams, new MvxBundle(new Dictionary<string, string> { { "BackStackViewModel", nameof(MainTabViewModel) } }));
                }
            }
        }

        public async Task PresentSessionsFragment()
        {
            if (!App.IsSingleProfileUser)
            {
                await Navigation.Navigate<AbstractSessionsViewModel>();
            }
        }

        public async Task PresentMoreFragment()
        {
            await Navigation.Navigate<MoreViewModel>();
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            // Dropping the tracker makes the next ViewAppearing build a new one on a fresh Realm
            // instance.
            _unsyncedData?.OnDestroy();
            _unsyncedData = null;
        }

        public override async void ViewAppearing()
        {
            // The null check keeps one tracker per view lifetime, so later appearances reuse it.
            if (_unsyncedData == null)
            {
                Realm realm = App.GetRealmInstance();
                // Both properties read from the tracker and have no setters, so each tracker
                // change must raise both notifications.
                _unsyncedData = new UnsyncedDataTracker(() =>
                {
                    RaisePropertyChanged(nameof(HasUnsyncedItems));
                    RaisePropertyChanged(nameof(UnsyncedTestDisplay));
                });

                _unsyncedData.OnInitialize(realm);
            }

            base.ViewAppearing();
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();
        }

        /// <summary>
        /// Returns the type of the view model the user is sent to.
        /// </summary>
        public async Task<System.Type> SendToLoginPage()
        {
            System.Type redirectViewType = await App.HandleAuthViewModels(GetType());

            // In sports builds with no organization chosen, the organization picker opens modally
            // over full screen, and its type replaces the result of HandleAuthViewModels.
            if (AppEnvironment.IsSports && !App.CurrentOrgId.HasValue)
            {
                await Navigation.Navigate<AbstractOrganizationsViewModel>(new MvxBundle(new Dictionary<string, string>
                {
                    { "TransitionModeKey", "TransitionModeModalAppearOverFullscreen" }
                }));
                redirectViewType = typeof(AbstractOrganizationsViewModel);
                return redirectViewType;
            }

            return redirectViewType;
        }
    }
}

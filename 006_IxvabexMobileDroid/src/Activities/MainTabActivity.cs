/*
 * Hosts the four-tab bottom navigation and keeps one fragment back stack per tab in TabBackStacks.
 * OnCreate loads the layout, creates the notification channel and runs SetupPage. SetupPage wires
 * the tab bar, binds the unsynced-items badge, fills the four stacks and shows the first tab.
 * Selecting a tab presents that tab's first fragment through the view model when needed, then
 * SwitchTab shows the top fragment of that tab's stack. Single-profile users lose the dashboard
 * and sessions items and start on profiles.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using Android;
using Android.App;
using Android.Runtime;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Google.Android.Material;
using Google.Android.Material.BottomNavigation;

using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.IoC;

using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Binding.BindingContext;

using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Droid.Services;
using Ixvabex.Mobile.Droid.Activities.Base;
using Plugin.LocalNotifications;
using AndroidX.Lifecycle;
using AndroidX.Core.Content;
using Android.Util;
using Ixvabex.Mobile.Droid.Implementations;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region MainTabActivity
    [Activity(Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTask, Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainTabActivity : BaseMvvmTabActivity<MainTabViewModel>
    {
        /// <summary>
        /// These values are indexes into TabBackStacks, because SetupTabs adds the stacks in this
        /// order, and they are also the TabTag values that SwitchTab maps back to menu item ids.
        /// </summary>
        const int TAB_DASHBOARD = 0;
        const int TAB_PROFILES = 1;
        const int TAB_SESSIONS = 2;
        const int TAB_MORE = 3;

        /// <summary>
        /// Resolved in OnCreate before SetupPage runs, because SetupPage reads IsSingleProfileUser
        /// from it.
        /// </summary>
        AppService App;

        #region OnCreate
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            App = Mvx.IoCProvider.Resolve<AppService>();

            // The notification icon is set before any setup code awaits.
            LocalNotificationsImplementation.NotificationIconId = Resource.Drawable.logoLaunch;

            // The layout must be in place before SetupPage, because SetupPage looks up the tab bar
            // and the badge in it.
            SetContentView(Resource.Layout.activity_mainTab);

            CreateNotificationChannel();

            // OnCreate is async void, so Android does not wait for it. Once SetupPage yields at
            // its Task.Delay, OnStart and OnResume can run before the first tab is shown and
            // before the permission checks below.
            await SetupPage();

            Mvx.IoCProvider.TryResolve(out AppService app);
            if (!app.HasLaunched)
            {
                // Registers the application object as a process lifecycle observer only while
                // HasLaunched is false. The cast throws if the application class does not
                // implement ILifecycleObserver.
                ProcessLifecycleOwner.Get().Lifecycle.AddObserver((ILifecycleObserver)ApplicationContext);
            }

            // Impairment is checked first, so if both flags are set, only the three-permission
            // request is made. A request is sent when any one of the listed permissions is
            // missing.
            if (AppEnvironment.IsImpairment)
            {
                if (CheckSelfPermission(global::Android.Manifest.Permission.Flashlight) != Permission.Granted ||
                    CheckSelfPermission(global::Android.Manifest.Permission.Camera) != Permission.Granted ||
                    CheckSelfPermission(global::Android.Manifest.Permission.AccessNotificationPolicy) != Permission.Granted)
                {
                    RequestPermissions(new string[] { global::Android.Manifest.Permission.Flashlight, global::Android.Manifest.Permission.Camera, global::Android.Manifest.Permission.AccessNotificationPolicy }, 0);
                }
            }
            else if (AppEnvironment.IsSports)
            {
                if (CheckSelfPermission(global::Android.Manifest.Permission.Flashlight) != Permission.Granted ||
                    CheckSelfPermission(global::Android.Manifest.Permission.Camera) != Permission.Granted)
                {
                    // Sports builds ask only for flashlight and camera, and they use the same
                    // request code 0.
                    RequestPermissions(new string[] { global::Android.Manifest.Permission.Flashlight, global::Android.Manifest.Permission.Camera }, 0);
                }
            }
        }

        protected override async void OnStart()
        {
            base.OnStart();
        }

        protected async override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, including the first one after OnCreate, so SendToLoginPage is
            // called each time this screen comes back to the foreground.
            Type whereToGoType = await ViewModel.SendToLoginPage();
        }

        /// <summary>
        /// The order matters: the tab bar is found and bound first, the four stacks are added next,
        /// and only then is a tab shown. SwitchTab returns early for any position at or beyond
        /// TabBackStacks.Count.
        /// </summary>
        private async Task SetupPage()
        {
            Tabbar = FindViewById<BottomNavigationView>(Resource.Id.tabbar);

            DisableShiftMode();

            // Detaching the handler before attaching it means the handler runs once per selection
            // even if SetupPage runs more than once.
            Tabbar.NavigationItemSelected -= OnNavigationItemSelected;
            Tabbar.NavigationItemSelected += OnNavigationItemSelected;

            var unsyncedTestsBadge = FindViewById<TextView>(Resource.Id.syncBadge);

            var set = this.CreateBindingSet<MainTabActivity, MainTabViewModel>();

            set.Bind(unsyncedTestsBadge)
                .To(vm => vm.UnsyncedTestDisplay);

            // Through BoolNegation the badge is hidden when HasUnsyncedItems is false (false
            // becomes true, which means hidden), and it is visible while unsynced items exist.
            set.Bind(unsyncedTestsBadge)
                .For(p => p.BindHidden())
                .To(vm => vm.HasUnsyncedItems)
                .WithConversion("BoolNegation");

            set.Apply();

            SetupTabs();

            // The await yields, so the code after it runs after OnCreate has already returned to
            // Android.
            await Task.Delay(10);

            // Removing the menu items does not remove their stacks, so TAB_PROFILES is still index
            // 1 even though it becomes the first visible item.
            if (App.IsSingleProfileUser)
            {
                Tabbar.Menu.RemoveItem(Resource.Id.tabDashboard);
                Tabbar.Menu.RemoveItem(Resource.Id.tabSessions);

                await ViewModel.PresentProfilesFragment();

                SwitchTab(TAB_PROFILES);
            }
            else
            {
                await ViewModel.PresentDashboardFragment();

                SwitchTab(TAB_DASHBOARD);
            }
        }

        /// <summary>
        /// Appends four entries so that each index equals its TabTag. The indexes match the
        /// constants only if this runs once, on an empty list.
        /// </summary>
        public void SetupTabs()
        {
            TabBackStacks.Add(new TabFragments
            {
                TabTag = TAB_DASHBOARD
            });

            TabBackStacks.Add(new TabFragments
            {
                TabTag = TAB_PROFILES
            });

            TabBackStacks.Add(new TabFragments
            {
                TabTag = TAB_SESSIONS
            });

            TabBackStacks.Add(new TabFragments
            {
                TabTag = TAB_MORE
            });
        }
        #endregion

        private void CreateNotificationChannel()
        {
            // An early return is needed because NotificationChannel exists only from API 26.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // Creating a channel whose id already exists does not add a duplicate, so this can run
            // on every OnCreate. High importance lets messages on this channel make sound.
            var channel = new NotificationChannel("my_notification_channel",
                                                  "FCM Notifications",
                                                  NotificationImportance.High)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        #region Tab Changing
        /// <summary>
        /// Each known item first hands PresentInitialFragmentIfNeeded a callback that presents that
        /// tab's first fragment through the view model, and then switches to the tab. Item ids that
        /// match none of the four are ignored.
        /// </summary>
        void OnNavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.tabDashboard)
            {
                PresentInitialFragmentIfNeeded(TAB_DASHBOARD, async () =>
                {
                    await ViewModel.PresentDashboardFragment();
                });

                SwitchTab(TAB_DASHBOARD);
            }
            else if (e.Item.ItemId == Resource.Id.tabProfiles)
            {
                PresentInitialFragmentIfNeeded(TAB_PROFILES, async () =>
                {
                    await ViewModel.PresentProfilesFragment();
                });

                SwitchTab(TAB_PROFILES);
            }
            else if (e.Item.ItemId == Resource.Id.tabSessions)
            {
                PresentInitialFragmentIfNeeded(TAB_SESSIONS, async () =>
                {
                    await ViewModel.PresentSessionsFragment();
                });

                SwitchTab(TAB_SESSIONS);
            }
            else if (e.Item.ItemId == Resource.Id.tabMore)
            {
                PresentInitialFragmentIfNeeded(TAB_MORE, async () =>
                {
                    await ViewModel.PresentMoreFragment();
                });

                SwitchTab(TAB_MORE);
            }
        }

        /// <summary>
        /// Shows the top fragment of the tab's stack and selects its menu item. An empty or null
        /// stack only records CurrentTab, with no transaction and no change to the menu.
        /// </summary>
        public override void SwitchTab(int position, bool showTabRootFragment = false)
        {
            // Reselecting the current tab is a no-op. This check also ends the re-entrant call
            // when setting SelectedItemId below raises NavigationItemSelected again.
            if (position == CurrentTab)
            {
                return;
            }

            if (position >= TabBackStacks.Count)
            {
                return;
            }

            if (TabBackStacks[position]?.Fragments == null || !TabBackStacks[position].Fragments.Any())
            {
                CurrentTab = position;
                return;
            }

            // Pops down to the root: a stack of 3 fragments loses 2 and keeps the bottom one,
            // which Peek then returns.
            if (showTabRootFragment)
            {
                while(TabBackStacks[position].Fragments.Count > 1)
                {
                    TabBackStacks[position].Fragments.Pop();
                }
            }

            var ft = SupportFragmentManager.BeginTransaction();
            UIService.ReplaceFragment(ft, TabBackStacks[position].Fragments.Peek(), 0);
            // CurrentTab is updated before SelectedItemId is set, so the nested SwitchTab call
            // from the selection event returns at the first check.
            CurrentTab = position;

            // Maps the TabTag back to its menu item; any unknown tag selects the More item.
            switch (TabBackStacks[position].TabTag)
            {
                case TAB_DASHBOARD:
                    Tabbar.SelectedItemId = Resource.Id.tabDashboard;
                    break;
                case TAB_PROFILES:
                    Tabbar.SelectedItemId = Resource.Id.tabProfiles;
                    break;
                case TAB_SESSIONS:
                    Tabbar.SelectedItemId = Resource.Id.tabSessions;
                    break;
                case TAB_MORE:
                    Tabbar.SelectedItemId = Resource.Id.tabMore;
                    break;
                default:
                    Tabbar.SelectedItemId = Resource.Id.tabMore;
                    break;
            }
        }
        #endregion

    }
    #endregion
}

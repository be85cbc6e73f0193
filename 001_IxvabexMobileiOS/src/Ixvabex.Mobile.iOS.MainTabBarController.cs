/*
 * The app's root tab bar screen, built from the "Main" storyboard and bound to MainTabViewModel.
 * On load it listens for the app becoming active, and on the first launch of a new app version it
 * reloads all web views once through the shared WebViewHolder, recording the result in AppService
 * flags. Each time it is about to appear it runs the view model's initial-tabs command, then drops
 * as many leading tabs as existed before, so the new tabs replace the old ones rather than follow
 * them. The fourth tab's badge mirrors UnsyncedTestDisplay, and status bar and orientation queries
 * defer to the selected tab.
 */
using System;
using System.Linq;
using UIKit;
using Foundation;
using CoreGraphics;
using MvvmCross;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Implementations;

namespace Ixvabex.Mobile.iOS
{
    [MvxFromStoryboard("Main")]
    [MvxRootPresentation]
    [Register(nameof(MainTabBarController))]
    public class MainTabBarController : MvxTabBarViewController<MainTabViewModel>
    {
        /// <summary>
        /// Token returned by AddObserver; both Dispose and ViewDidUnload remove it and set it to
        /// null, so whichever runs second does nothing.
        /// </summary>
        NSObject applicationDidBecomeActiveObserver;

        protected WebViewHolder webViewHolder { get; set; }

        /// <summary>
        /// The screen showing in the selected tab: the top of its navigation stack when it has one.
        /// </summary>
        public UIViewController VisibleUIViewController => (SelectedViewController as UINavigationController)?.VisibleViewController ?? SelectedViewController;

        public MainTabBarController(IntPtr handle) : base(handle)
        {
            // Resolved once in the constructor so OnDidBecomeActive can reach the shared web
            // views.
            webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
        }

        public override async void ViewDidLoad()
        {
            base.ViewDidLoad();

            applicationDidBecomeActiveObserver = NSNotificationCenter.DefaultCenter.AddObserver(
               UIApplication.DidBecomeActiveNotification,
               OnDidBecomeActive);

            ViewModel.PropertyChanged += (s, e) =>
            {
                // Matched by string, so renaming the view model property stops badge updates
                // without a build error.
                if (e.PropertyName == "UnsyncedTestDisplay")
                {
                    UpdateMoreBadge();
                }
            };

            // Sets the badge right away instead of waiting for the first property change.
            UpdateMoreBadge();
        }

        async void OnDidBecomeActive(NSNotification aNotification)
        {
            var app = Mvx.IoCProvider.Resolve<Core.Services.AppService>();

            // IsFirstLaunchForCurrentVersion stays true for the whole first run of a version, so
            // the AppService flag is what keeps repeated activations from reloading again.
            if (Xamarin.Essentials.VersionTracking.IsFirstLaunchForCurrentVersion && !app.WebviewsClearedAfterNewVersion)
            {
                try
                {
                    // The first-sync flag is reset before reloading, and the cleared flag is set
                    // only after ReloadAllWebviews returns; if it throws, the flag stays false and
                    // the next activation tries again.
                    app.IsFirstSyncAfterNewVersionComplete = false;
                    webViewHolder.ReloadAllWebviews();
                    app.WebviewsClearedAfterNewVersion = true;
                }
                catch (Exception ex)
                {
                    Ixvabex.Mobile.Core.DebugHelper.DebugException(ex);
                }
            }
        }

        public override async void ViewDidAppear(bool animated)
        {
            // A null result means no login page was needed, and only then is the badge refreshed.
            var loginPageType = await ViewModel.SendToLoginPage();
            if (loginPageType == null)
            {
                UpdateMoreBadge();
            }

            base.ViewDidAppear(animated);
        }

        public override async void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            var tabBarController = this;

            // On iOS 15 and later, the standard and scroll-edge appearances get the same opaque
            // background, set through the appearance proxy so they apply to every tab bar.
            if (UIDevice.CurrentDevice.CheckSystemVersion(15, 0))
            {
                var appearance = new UITabBarAppearance();
                appearance.ConfigureWithOpaqueBackground();

                UITabBar.Appearance.StandardAppearance = appearance;
                UITabBar.Appearance.ScrollEdgeAppearance = appearance;
            }

            // Counted before the command runs, so the loop below knows how many of the leading
            // controllers came from earlier appearances.
            var oldTabCount = 0;

            if (tabBarController?.ViewControllers != null && tabBarController.ViewControllers.Length > 0)
            {
                oldTabCount = tabBarController.ViewControllers.Count();
            }

            await ViewModel.ShowInitialViewModelsCommand.ExecuteAsync();

            if (tabBarController?.ViewControllers != null && tabBarController.ViewControllers.Length > 0)
            {
                var controllers = tabBarController.ViewControllers.ToList();

                // For example, with 3 tabs before and 6 after the command, the first 3 are removed
                // and 3 remain.
                for (var i = 0; i < oldTabCount; i++)
                {
                    // Dismisses, without animation, anything the outgoing tab controller presented
                    // before it leaves the list.
                    controllers[0].DismissViewController(false, null);
                    controllers.RemoveAt(0);
                }

                tabBarController.SetViewControllers(controllers.ToArray(), true);
            }
        }

        public override UIStatusBarStyle PreferredStatusBarStyle()
        {
            return SelectedViewController?.PreferredStatusBarStyle() ?? UIStatusBarStyle.LightContent;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return (SelectedViewController?.PreferredInterfaceOrientationForPresentation()) ?? UIInterfaceOrientation.Portrait;
        }

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            // With no selected tab this allows all orientations, and ShouldAutorotate always
            // returns true.
            return SelectedViewController?.GetSupportedInterfaceOrientations() ?? UIInterfaceOrientationMask.All;
        }

        public override bool ShouldAutorotate()
        {
            return true;
        }

        public void UpdateMoreBadge()
        {
            // The badge goes only on the fourth item (index 3), and with fewer than four items
            // nothing changes.
            if (TabBar != null && TabBar.Items.Count() >= 4)
            {
                TabBar.Items[3].BadgeValue = ViewModel.UnsyncedTestDisplay;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the observer before releasing the token so the notification center no longer
            // calls OnDidBecomeActive.
            if (applicationDidBecomeActiveObserver != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(applicationDidBecomeActiveObserver);
            }

            applicationDidBecomeActiveObserver?.Dispose();
            applicationDidBecomeActiveObserver = null;

            base.Dispose(disposing);
        }

        public override void ViewDidUnload()
        {
            if (applicationDidBecomeActiveObserver != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(applicationDidBecomeActiveObserver);
            }

            applicationDidBecomeActiveObserver?.Dispose();
            applicationDidBecomeActiveObserver = null;

            base.ViewDidUnload();
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}

/*
 * Hosts the sports dashboard as a web page inside a WKWebView taken from a shared WebViewHolder,
 * and passes data both ways between that page and DashboardViewModel. Native-to-page updates call
 * window.update* JavaScript functions with view model JSON. Either every section is sent through
 * UpdateEnvironmentAndData, or only the section whose property changed is sent through
 * PropertyChanged. Page-to-native traffic arrives as script messages holding a "command" and a
 * "payload", which become view model navigation or search calls. The PropertyChanged subscription
 * and the holder's dashboard web view last from ViewWillAppear to ViewWillDisappear, so every
 * appearance reloads the page.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Foundation;
using UIKit;
using WebKit;
using Xamarin.Essentials;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.iOS.Views;
using MvvmCross;
using UserNotifications;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    /// <summary>
    /// Loaded from the "Dashboard" storyboard, shown as a tab wrapped in its own navigation
    /// controller, and registered with the Objective-C runtime under this name.
    /// </summary>
    [MvxFromStoryboard(StoryboardName = "Dashboard")]
    [MvxTabPresentation(WrapInNavigationController = true, TabIconName = "DashboardIcon", TabName = "Dashboard")]
    [Register("DashboardViewController")]
    public class DashboardViewController : BaseWebViewController<DashboardViewModel>
    {
        /// <summary>
        /// Connected from the storyboard. It is bound to ShowActionsCommand in ViewDidLoad and
        /// added or removed as the right bar item when ShouldShowOrgSwitch changes.
        /// </summary>
        [Outlet]
        private UIBarButtonItem AddButton { get; set; }

        /// <summary>
        /// Storyboard constructor. If the holder is not usable yet, the exception is swallowed and
        /// WebView stays null; ViewDidLoad tries the assignment again.
        /// </summary>
        public DashboardViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.DashboardWebView;
            }
            catch (Exception)
            {
                //ignore webview error
            }
        }

        public override async void ViewDidAppear(bool animated)
        {
            try
            {
                if (VersionTracking.IsFirstLaunchForCurrentVersion)
                {
                }

                // iOS 10 and later ask UNUserNotificationCenter for sound, alert and badge
                // permission. iOS 8 and 9 register the older UIUserNotificationSettings instead,
                // and earlier versions request nothing.
                if (UIDevice.CurrentDevice.CheckSystemVersion(10, 0))
                {
                    UNUserNotificationCenter.Current.RequestAuthorization(UNAuthorizationOptions.Sound | UNAuthorizationOptions.Alert | UNAuthorizationOptions.Badge, (approved, error) =>
                    {
                    });
                }
                else if (UIDevice.CurrentDevice.CheckSystemVersion(8, 0))
                {
                    var settings = UIUserNotificationSettings.GetSettingsForTypes(
                        UIUserNotificationType.Alert | UIUserNotificationType.Badge | UIUserNotificationType.Sound,
                        new NSSet());

                    UIApplication.SharedApplication.RegisterUserNotificationSettings(settings);
                }

                // base.ViewDidAppear sits inside the try, so it is not reached if the notification
                // setup throws.
                base.ViewDidAppear(animated);

            }
            catch (Exception)
            {
                //ignore
            }
        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The tab bar is made visible on load and again on every appearance. The
            // null-conditional skips this when the controller is not inside a tab bar controller.
            if (this.TabBarController?.TabBar != null)
            {
                this.TabBarController.TabBar.Hidden = false;
            }

            if (WebView == null)
            {
                WebView = webViewHolder.DashboardWebView;
            }

            // None of the bindings collected here take effect until bindingSet.Apply() runs at the
            // end.
            var bindingSet = this.CreateBindingSet<DashboardViewController, DashboardViewModel>();

            bindingSet.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            NavigationController.SetNavigationBarHidden(true, true);
            bindingSet.Bind(AddButton).To(vm => vm.ShowActionsCommand);

            bindingSet.Apply();
        }

        /// <summary>
        /// Subscribes to view model changes on every appearance; ViewWillDisappear
        /// unsubscribes again.
        /// </summary>
        public override void ViewWillAppear(bool animated)
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.ViewWillAppear(animated);

            if (this.TabBarController?.TabBar != null)
            {
                this.TabBarController.TabBar.Hidden = false;
            }

            // Waits 20 ms synchronously on the calling thread before ForceOrientation runs.
            Task.Delay(20).Wait();
            this.ForceOrientation();
            NavigationController.SetNavigationBarHidden(true, true);

            // Single-profile users start each appearance without the right bar button. A later
            // ShouldShowOrgSwitch change can still add it back in ViewModel_PropertyChanged.
            if (App.IsSingleProfileUser)
            {
                NavigationItem.SetRightBarButtonItem(null, true);
            }

            try
            {
                // The holder is resolved from the MvvmCross IoC container only when it is still
                // null. A resolve failure is swallowed, and the getter passed below then yields
                // null.
                if (webViewHolder == null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception)
            {
                //ignore webview error
            }

            // A getter is passed instead of a web view, so LoadWebView reads whatever dashboard
            // web view the holder has at that moment. UpdateEnvironmentAndData is the callback.
            LoadWebView(() => webViewHolder?.DashboardWebView, UpdateEnvironmentAndData, true);
            WebView.ScrollView.ShowsHorizontalScrollIndicator = false;

            // Environment JSON is pushed right away, as well as through the LoadWebView callback.
            UpdateEnvironmentDataJson();
        }

        public override void ViewWillDisappear(bool animated)
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            // The holder's dashboard web view is cleared each time the view disappears. The next
            // ViewWillAppear calls LoadWebView again.
            webViewHolder.ClearDashboardWebView();
            base.ViewWillDisappear(animated);
        }

        /// <summary>
        /// Sends the changed property name to UpdateData with updateAll false, so only the matching
        /// page function runs. It also toggles the org-switch button.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateData(e.PropertyName, false);

            if (e.PropertyName == nameof(ViewModel.ShouldShowOrgSwitch))
            {
                if (ViewModel.ShouldShowOrgSwitch)
                {
                    NavigationItem.SetRightBarButtonItem(AddButton, true);
                }
                else
                {
                    NavigationItem.SetRightBarButtonItem(null, true);
                }
            }
        }

        /// <summary>
        /// Full refresh: environment first, then every data section, then the activity indicator is
        /// hidden.
        /// </summary>
        private void UpdateEnvironmentAndData()
        {
            UpdateEnvironmentDataJson();
            UpdateData(null, true);
            ActivityIndicator.Hidden = true;
        }

        /// <summary>
        /// With updateAll true, every section is pushed, but only once IsFirstSyncComplete is true.
        /// With a property name, only that section is pushed, and the first-sync gate does not
        /// apply. For example, a SearchJson change calls only window.updateSearch, and an unrelated
        /// property name pushes nothing.
        /// </summary>
        private void UpdateData(string propertyName, bool updateAll)
        {
            if (WebView == null)
            {
                return;
            }

            if (updateAll && !ViewModel.IsFirstSyncComplete)
            {
                return;
            }

            if (updateAll || propertyName == nameof(ViewModel.Json))
            {
                // Each JSON string is pasted straight into the script as the call's argument, so
                // it must be a valid JavaScript literal.
                WebView?.RunJavaScriptWithLogging("window.updateData(" + ViewModel.Json + ")");
            }

            if (updateAll || propertyName == nameof(ViewModel.SearchJson))
            {
                WebView?.RunJavaScriptWithLogging("window.updateSearch(" + ViewModel.SearchJson + ")");
            }

            if (updateAll || propertyName == nameof(ViewModel.RecentTestsJson))
            {
                WebView?.RunJavaScriptWithLogging("window.updateRecentTests(" + ViewModel.RecentTestsJson + ")");
            }

            if (updateAll || propertyName == nameof(ViewModel.OpenEventsJson))
            {
                WebView?.RunJavaScriptWithLogging("window.updateOpenEvents(" + ViewModel.OpenEventsJson + ")");
            }

            if (updateAll || propertyName == nameof(ViewModel.RecentSessionsJson))
            {
                WebView?.RunJavaScriptWithLogging("window.updateSessions(" + ViewModel.RecentSessionsJson + ")");
            }

            if (updateAll || propertyName == nameof(ViewModel.DashboardStatsJson))
            {
                WebView?.RunJavaScriptWithLogging("window.updateStatsData(" + ViewModel.DashboardStatsJson + ")");
            }

            if (updateAll || propertyName == nameof(ViewModel.IsFirstSyncComplete))
            {
                // The bool is serialized to the literal true or false before being passed to the
                // page.
                WebView?.RunJavaScriptWithLogging("window.updateFirstSyncComplete(" + JsonConvert.SerializeObject(ViewModel.IsFirstSyncComplete) + ")");
            }
        }

        /// <summary>
        /// Messages whose body is not a dictionary return early and skip the base call. The command
        /// checks are separate ifs, but each compares one string, so at most one runs before
        /// base.DidReceiveScriptMessage.
        /// </summary>
        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            if (!(message.Body is NSDictionary body))
                return;

            var command = body.ObjectForKey(new NSString("command")).ToString();

            if (command == "profileSelected")
            {
                // The payload is parsed as RecentTestModel JSON, and only its ProfileId is passed
                // on.
                var profile = JsonConvert.DeserializeObject<RecentTestModel>(body.ObjectForKey(new NSString("payload")).ToString());

                ViewModel.ShowProfile(profile.ProfileId);
            }

            if (command == "sessionSelected")
            {
                var session = JsonConvert.DeserializeObject<Ixvabex.Mobile.Core.Models.SessionModel>(body.ObjectForKey(new NSString("payload")).ToString());

                ViewModel.ShowSession(session);
            }

            if (command == "searchChanged")
            {
                // The search payload is passed on as its raw string, without JSON parsing.
                var name = body.ObjectForKey(new NSString("payload")).ToString();

                ViewModel.SearchChanged(name);
            }

            if (command == "switchOrganization")
            {
                ViewModel.ShowActions();
            }

            base.DidReceiveScriptMessage(userContentController, message);
        }

        public override void DidRotate(UIInterfaceOrientation fromInterfaceOrientation)
        {
            // After a rotation, every direct subview is resized to fill the view's new bounds.
            foreach (var subview in View.Subviews)
            {
                subview.Frame = View.Bounds;
            }

            base.DidRotate(fromInterfaceOrientation);
        }

        /// <summary>
        /// Only portrait is allowed, both for presentation and for supported orientations.
        /// </summary>
        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }

        public override UIStatusBarStyle PreferredStatusBarStyle()
        {
            return UIStatusBarStyle.DarkContent;
        }

        public override bool ShouldAutorotate()
        {
            return true;
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

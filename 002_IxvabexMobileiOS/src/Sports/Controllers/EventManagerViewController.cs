/*
 * Hosts an event-management page in a WKWebView taken from the shared WebViewHolder, and pushes
 * EventManagerViewModel.Json into it through window.updateData. The page is refreshed on
 * appearance, both directly and through the LoadWebView callback, and again whenever Json changes.
 * The page can send back a "saveEvent" message with ProfileEvent JSON, which updates the view
 * model while the screen stays open. An "Actions" bar button runs ShowActionsCommand. On
 * disappearance the web view is disposed, the holder's slot is cleared, and the tab bar's visible
 * controller is asked to run its appearance callbacks again.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Newtonsoft.Json;
using Foundation;
using UIKit;
using WebKit;
using Xamarin.Essentials;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.iOS.Views;
using MvvmCross;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    /// <summary>
    /// Pushed as a child onto the current navigation stack and registered with the Objective-C
    /// runtime under this name.
    /// </summary>
    [MvxChildPresentation]
    [Register("EventManagerViewController")]
    public class EventManagerViewController : BaseWebViewController<EventManagerViewModel>
    {
        public UIBarButtonItem CancelButton { get; set; }

        public UIBarButtonItem SaveButton { get; set; }

        /// <summary>
        /// Code-created instances take the holder's event manager web view only if none is set. A
        /// failing holder is swallowed, and ViewDidLoad tries again.
        /// </summary>
        public EventManagerViewController()
        {
            try
            {
                if (WebView == null)
                {
                    WebView = webViewHolder.EventManagerWebView;
                }
            }
            catch (Exception)
            {
                //ignore webview error
            }
        }

        public EventManagerViewController(IntPtr handle) : base(handle)
        {
            try
            {
                if (WebView == null)
                {
                    WebView = webViewHolder.EventManagerWebView;
                }
            }
            catch (Exception)
            {
                //ignore webview error
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (WebView == null)
            {
                WebView = webViewHolder.EventManagerWebView;
            }

            var bindingSet = this.CreateBindingSet<EventManagerViewController, EventManagerViewModel>();

            bindingSet.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            // Unlike the event builder, the back button stays, so the user leaves through normal
            // back navigation.
            NavigationItem.HidesBackButton = false;

            // The right bar holds one "Actions" button that runs ShowActionsCommand.
            NavigationItem.SetRightBarButtonItems(new[] { new UIBarButtonItem("Actions", UIBarButtonItemStyle.Plain, (sender, args) =>
            {
                ViewModel.ShowActionsCommand.Execute();
            })}, true);

            bindingSet.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            this.ForceOrientation();

            try
            {
                // The holder is resolved from the MvvmCross IoC container when it is missing,
                // before the getter below reads from it.
                if (webViewHolder == null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception)
            {
                //ignore webview error
            }

            // This getter reads the holder directly, so it does not depend on the WebView field
            // surviving an earlier ViewDidDisappear.
            LoadWebView(() => webViewHolder.EventManagerWebView, UpdateEnvironmentAndData, false);

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.ViewWillAppear(animated);

            // Waits 20 ms synchronously before the direct refresh below.
            Task.Delay(20).Wait();

            UpdateEnvironmentAndData();
        }

        /// <summary>
        /// Only Json changes cause the page to be updated.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
        }

        private void UpdateEnvironmentAndData()
        {
            UpdateEnvironmentDataJson();
            UpdateData();
            ActivityIndicator.Hidden = true;
        }

        /// <summary>
        /// Returns without doing anything when WebView is null.
        /// </summary>
        public void UpdateData()
        {
            if (WebView == null)
            {
                return;
            }

            WebView.RunJavaScriptWithLogging("window.updateData(" + ViewModel.Json + ")");
        }

        private void TriggerSubmit()
        {
            if (WebView == null)
            {
                return;
            }

            WebView.RunJavaScriptWithLogging("window.submitClicked()");
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            if (!(message.Body is NSDictionary body))
                return;

            var command = body.ObjectForKey(new NSString("command")).ToString();

            // A saveEvent updates the view model but does not dismiss, so the user stays on the
            // manager after saving.
            if (command == "saveEvent")
            {
                var profileEvent = JsonConvert.DeserializeObject<ProfileEvent>(body.ObjectForKey(new NSString("payload")).ToString());

                ViewModel.UpdateEvent(profileEvent);
            }

            base.DidReceiveScriptMessage(userContentController, message);
        }

        /// <summary>
        /// Disposes and nulls the web view, then clears the holder's slot. It then replays
        /// ViewWillAppear and ViewDidAppear on the main tab bar's visible controller, so the screen
        /// underneath refreshes. Any exception, including a failed cast of the root controller, is
        /// swallowed before the base call.
        /// </summary>
        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                if (WebView != null)
                {
                    ReleaseDesignerOutlets();
                    WebView?.Dispose();
                    WebView = null;
                    webViewHolder.ClearEventManagerWebView();
                }

                var mainTabBarController = (MainTabBarController)UIApplication.SharedApplication.KeyWindow.RootViewController;
                var currentViewController = mainTabBarController?.VisibleUIViewController;
                if (currentViewController != null)
                {
                    currentViewController.ViewWillAppear(true);
                    currentViewController.ViewDidAppear(true);
                }
            }
            catch (Exception)
            {
                //ignore
            }

            base.ViewDidDisappear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

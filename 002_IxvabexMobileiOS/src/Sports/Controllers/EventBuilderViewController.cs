/*
 * Hosts an event-editing form as a web page in a WKWebView taken from the shared WebViewHolder.
 * EventBuilderViewModel.Json is pushed into the page through window.updateData, both on appearance
 * and whenever Json changes. The Save button does not save directly: it calls
 * window.submitClicked, and the page answers with a "saveEvent" message carrying ProfileEvent
 * JSON. That event is handed to the view model and the screen is dismissed. On disappearance the
 * web view is disposed and the holder's slot cleared, and the tab bar's visible controller gets
 * its appearance callbacks replayed.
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
    /// Presented as a child, pushed onto the current navigation stack, and registered with the
    /// Objective-C runtime under this name.
    /// </summary>
    [MvxChildPresentation]
    [Register("EventBuilderViewController")]
    public class EventBuilderViewController : BaseWebViewController<EventBuilderViewModel>
    {
        public UIBarButtonItem CancelButton { get; set; }

        public UIBarButtonItem SaveButton { get; set; }

        /// <summary>
        /// Used when the controller is created in code. Like the handle constructor, it takes the
        /// holder's web view only if none is set, and swallows the exception if the holder is
        /// unusable.
        /// </summary>
        public EventBuilderViewController()
        {
            try
            {
                if (WebView == null)
                {
                    WebView = webViewHolder.EventBuilderWebView;
                }
            }
            catch (Exception)
            {
                //ignore webview error
            }
        }

        public EventBuilderViewController(IntPtr handle) : base(handle)
        {
            try
            {
                if (WebView == null)
                {
                    WebView = webViewHolder.EventBuilderWebView;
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

            // Second chance to get the web view when the constructor could not.
            if (WebView == null)
            {
                WebView = webViewHolder.EventBuilderWebView;
            }

            var bindingSet = this.CreateBindingSet<EventBuilderViewController, EventBuilderViewModel>();

            bindingSet.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            // The back button is hidden, so the screen is left through Cancel (DismissCommand) or
            // through a successful saveEvent reply.
            NavigationItem.HidesBackButton = true;

            NavigationItem.SetLeftBarButtonItems(new[] { new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
            {
                ViewModel.DismissCommand.Execute();
            }) }, true);

            // Save only asks the page to submit. The actual save happens when the page replies
            // with a saveEvent message.
            NavigationItem.SetRightBarButtonItems(new[] { new UIBarButtonItem("Save", UIBarButtonItemStyle.Plain, (sender, args) =>
            {
                TriggerSubmit();
            })}, true);

            bindingSet.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            this.ForceOrientation();
            // The getter returns the current WebView field, which is null after a previous
            // ViewDidDisappear unless a constructor or ViewDidLoad set it again.
            LoadWebView(() => WebView, UpdateEnvironmentAndData, false);

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.ViewWillAppear(animated);

            // Blocks the calling thread for 20 ms before the data is pushed directly.
            Task.Delay(20).Wait();

            UpdateEnvironmentAndData();
        }

        public override async void ViewDidAppear(bool animated)
        {
            try
            {
                if (VersionTracking.IsFirstLaunchForCurrentVersion)
                {
                }

                base.ViewDidAppear(animated);

            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Only Json changes are forwarded to the page; all other properties are ignored.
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
        /// Does nothing while WebView is null, for example after ViewDidDisappear has disposed and
        /// nulled it.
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

            // The event is passed to UpdateEvent before DismissCommand runs, so it reaches the
            // view model before the screen closes.
            if (command == "saveEvent")
            {
                var profileEvent = JsonConvert.DeserializeObject<ProfileEvent>(body.ObjectForKey(new NSString("payload")).ToString());

                ViewModel.UpdateEvent(profileEvent);

                ViewModel.DismissCommand.Execute();
            }

            base.DidReceiveScriptMessage(userContentController, message);
        }

        /// <summary>
        /// Disposes the web view and clears the holder's slot, then calls ViewWillAppear and
        /// ViewDidAppear on the main tab bar's visible controller. The dashboard, for example, then
        /// re-subscribes and reloads its page. If the root is not a MainTabBarController, the cast
        /// throws, the catch swallows it, and the base call still runs.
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
                    webViewHolder.ClearEventBuilderWebView();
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

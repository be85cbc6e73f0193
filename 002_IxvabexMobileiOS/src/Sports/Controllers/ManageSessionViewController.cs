/*
 * Shows a session page in a WKWebView taken from the shared WebViewHolder and keeps it filled with
 * ManageSessionViewModel.Json through window.updateData. The push happens four ways: directly in
 * ViewWillAppear, as the LoadWebView callback, in ViewDidAppear, and on every Json change.
 * Single-profile users get no back button and no right bar item. Script messages are read only for
 * dictionary bodies whose command is "profileSelected".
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
using Ixvabex.Mobile.Core.Sports.ViewModels;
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
    [Register("ManageSessionViewController")]
    public class ManageSessionViewController : BaseWebViewController<ManageSessionViewModel>
    {
        /// <summary>
        /// Takes the holder's session web view unconditionally. An unusable holder leaves WebView
        /// null, which ViewDidLoad checks again.
        /// </summary>
        public ManageSessionViewController()
        {
            try
            {
                WebView = webViewHolder.ManageSessionWebView;
            }
            catch (Exception)
            {
                //ignore webview error
            }
        }

        public ManageSessionViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.ManageSessionWebView;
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
                WebView = webViewHolder.ManageSessionWebView;
            }

            var bindingSet = this.CreateBindingSet<ManageSessionViewController, ManageSessionViewModel>();

            bindingSet.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

            // For single-profile users, the back button is hidden and the right bar item removed
            // at load. ViewWillAppear removes the right item again on every appearance.
            if (App.IsSingleProfileUser)
            {
                NavigationItem.HidesBackButton = true;
                NavigationItem.SetRightBarButtonItem(null, true);
            }

            bindingSet.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            this.ForceOrientation();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.ViewWillAppear(animated);

            Task.Delay(20).Wait();

            if (App.IsSingleProfileUser)
            {
                NavigationItem.SetRightBarButtonItem(null, true);
            }

            try
            {
                // The holder is resolved from the MvvmCross IoC container when missing, and any
                // failure is swallowed.
                if (webViewHolder == null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception)
            {
                //ignore webview error
            }

            // UpdateData is the LoadWebView callback here, so no environment JSON is pushed for
            // this screen.
            LoadWebView(() => webViewHolder.ManageSessionWebView, UpdateData, false);

            UpdateData();
        }

        public override async void ViewDidAppear(bool animated)
        {
            try
            {
                if (VersionTracking.IsFirstLaunchForCurrentVersion)
                {
                }

                // The data is pushed again after the view appears, in addition to the push during
                // ViewWillAppear.
                UpdateData();

                base.ViewDidAppear(animated);

            }
            catch (Exception)
            {
                //ignore
            }
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
        }

        /// <summary>
        /// Does nothing when WebView is null; otherwise it sends the current Json as the argument
        /// to window.updateData.
        /// </summary>
        public void UpdateData()
        {
            if (WebView == null)
            {
                return;
            }

            WebView.RunJavaScriptWithLogging("window.updateData(" + ViewModel.Json + ")");
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Non-dictionary bodies return early. This override never calls the base
            // DidReceiveScriptMessage.
            if (!(message.Body is Foundation.NSDictionary body))
                return;

            var command = body.ObjectForKey(new Foundation.NSString("command")).ToString();

            if (command == "profileSelected")
            {
                // The payload is parsed as a JSON integer: "42" gives 42, and a non-numeric
                // payload throws a JSON reader exception.
                var payload = JsonConvert.DeserializeObject<int>(body.ObjectForKey(new Foundation.NSString("payload")).ToString());
            }
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

/*
 * Runs the multi-factor authentication step in a shared WKWebView; the native side supplies the
 * navigation bar and relays data. The view model's Json is pushed through window.updateData on
 * appearance and whenever it changes. SuccessfulMfaSend and SuccessfulMfaSubmit are serialized and
 * pushed through their own window functions. The page sends back sendMfaCode and submitMfaCode
 * messages, which become RequestMfaCode and SubmitMfaCode calls. The tab bar and back button stay
 * hidden, a left Cancel button calls ViewModel.Cancel, and the web view is disposed and cleared
 * from the holder when the view disappears.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using Newtonsoft.Json;
using UIKit;
using WebKit;
using MvvmCross.Binding.BindingContext;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxChildPresentation]
    [Register("MultiFactorAuthViewController")]
    public class MultiFactorAuthViewController : BaseWebViewController<MultiFactorAuthViewModel>
    {
        /// <summary>
        /// Any exception while reading the holder is swallowed; ViewDidLoad retries if WebView is
        /// still null.
        /// </summary>
        public MultiFactorAuthViewController(): base()
        {
            try
            {
                WebView = webViewHolder.MultiFactorAuthWebView;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Behaves like the default constructor, including swallowing holder errors.
        /// </summary>
        public MultiFactorAuthViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.MultiFactorAuthWebView;
            }
            catch (Exception)
            {
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Hides the tab bar here and again in ViewWillAppear for as long as this screen is
            // shown.
            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = true;
            }

            if (WebView == null)
            {
                WebView = webViewHolder.MultiFactorAuthWebView;
            }

            var set = this.CreateBindingSet<MultiFactorAuthViewController, MultiFactorAuthViewModel>();
            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            // Leaves no right-side button and no back button; the Cancel item on the left calls
            // ViewModel.Cancel.
            NavigationItem.SetRightBarButtonItem(null, true);
            NavigationItem.HidesBackButton = true;

            NavigationItem.SetLeftBarButtonItems(new[] {
                new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) => ViewModel.Cancel())
            }, true);

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            NavigationController.SetNavigationBarHidden(false, true);

            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = true;
            }

            this.ForceOrientation();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.ViewWillAppear(animated);
           
            // After base.ViewWillAppear and a blocking 20 ms wait, applies the navigation items
            // from ViewDidLoad again, creating a new Cancel button on each appearance.
            Task.Delay(20).Wait();
            NavigationItem.SetRightBarButtonItem(null, true);
            NavigationItem.HidesBackButton = true;

            NavigationItem.SetLeftBarButtonItems(new[] {
                new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) => ViewModel.Cancel())
            }, true);

            try
            {
                if (webViewHolder == null)
                {
                    this.webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<WebViewHolder>();
                } 
            }
            catch (Exception) { }

            // LoadWebView gets a getter for the holder's MFA web view and UpdateData as its
            // callback. The direct UpdateData call does nothing while WebView is null.
            LoadWebView(() => webViewHolder.MultiFactorAuthWebView, UpdateData, false);
            UpdateData();
        }

        public override async void ViewDidAppear(bool animated)
        {
            var lastVersion = VersionTracking.IsFirstLaunchForCurrentVersion;


            UpdateData();



            base.ViewDidAppear(animated);

            // Hides the activity indicator only after the data push and the base call.
            ActivityIndicator.Hidden = true;
        }

        /// <summary>
        /// Returns early when there is no web view, so changes raised after ViewDidDisappear has
        /// disposed it and set it to null are ignored.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (WebView == null)
            {
                return;
            }

            if (e.PropertyName == "Json")
            {
                UpdateData();
            }

            if (e.PropertyName == "SuccessfulMfaSend")
            {
                // Serializes the value to JSON text before inlining it; a value of true, for
                // example, produces window.updateSendRequestResponse(true).
                var json = JsonConvert.SerializeObject(ViewModel.SuccessfulMfaSend);
                WebView.RunJavaScriptWithLogging("window.updateSendRequestResponse(" + json + ")");
            }

            if (e.PropertyName == "SuccessfulMfaSubmit")
            {
                var json = JsonConvert.SerializeObject(ViewModel.SuccessfulMfaSubmit);
                WebView.RunJavaScriptWithLogging("window.updateSubmitRequestResponse(" + json + ")");
            }
        }

        public void UpdateData()
        {
            if (WebView == null)
            {
                return;
            }

            // Inlines Json unquoted, so it must already be a JavaScript expression; a null Json
            // yields window.updateData().
            WebView.RunJavaScriptWithLogging("window.updateData(" + ViewModel.Json + ")");
        }

        /// <summary>
        /// Drops non-dictionary bodies without reaching base. The sendMfaCode payload is read as a
        /// JSON bool and the submitMfaCode payload as a JSON string, so a payload of "123456",
        /// quotes included, becomes the code 123456.
        /// </summary>
        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            if (!(message.Body is NSDictionary messageBody))
            {
                return;
            }

            var command = messageBody.ObjectForKey(new NSString("command")).ToString();
            if (command == "sendMfaCode")
            {
                var shouldSend = JsonConvert.DeserializeObject<bool>(messageBody.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.RequestMfaCode(shouldSend);
            }

            if (command == "submitMfaCode")
            {
                var mfaCode = JsonConvert.DeserializeObject<string>(messageBody.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.SubmitMfaCode(mfaCode);
            }

            // Passes every dictionary message, handled here or not, on to the base implementation
            // as well.
            base.DidReceiveScriptMessage(userContentController, message);
        }

        /// <summary>
        /// The null check means the teardown runs once. The first disappearance disposes the view,
        /// sets WebView to null and clears the holder's MFA web view; later calls go straight to
        /// base. Exceptions from the teardown are swallowed.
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
                    this.webViewHolder.ClearMultiFactorAuthWebView();
                }
            }
            catch (Exception)
            {
            }


            base.ViewDidDisappear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {
            
        }
    }
}

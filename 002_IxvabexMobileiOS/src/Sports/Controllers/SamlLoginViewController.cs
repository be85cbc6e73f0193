/*
 * Runs a SAML sign-in inside a web view and relays the page's messages to SamlLoginViewModel.
 * ViewWillAppear shows the navigation bar, hides the tab bar, rebuilds Cancel, resolves the shared
 * WebViewHolder if needed and hands LoadWebView a lookup that builds the login view from
 * ViewModel.LoginUrl. Page messages then drive the sign-in: a SAML payload becomes a token URL
 * loaded in the same view, a mobile token is stored and handed to HandleLogin, and cancel or
 * password-login requests go to the view model. ViewDidDisappear disposes the view and clears a
 * slot in the holder.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using UIKit;
using WebKit;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxChildPresentation]
    [Register(nameof(SamlLoginViewController))]
    public class SamlLoginViewController : BaseWebViewController<SamlLoginViewModel>
    {
        #region Computed Properties

        /// <summary>
        /// Bound to CancelCommand only when the outlet exists; the Cancel item built in code calls
        /// ViewModel.Cancel instead.
        /// </summary>
        [Outlet]
        private UIBarButtonItem CancelButton { get; set; }

        #endregion

        #region Constructors

        public SamlLoginViewController()
        {
        }

        public SamlLoginViewController(IntPtr handle) : base(handle)
        {
        }

        #endregion

        #region Override Methods
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The tab bar is hidden here and again on each appearance, so it stays hidden for the
            // whole login.
            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = true;
            }

            var set = this.CreateBindingSet<SamlLoginViewController, SamlLoginViewModel>();

            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

            // With no right button and back hidden, Cancel is left as the navigation-bar way out.
            NavigationItem.SetRightBarButtonItem(null, true);

            NavigationItem.HidesBackButton = true;

            NavigationItem.SetLeftBarButtonItems(new UIBarButtonItem[] {
                new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
                {
                    ViewModel.Cancel();
                })
            }, true);

            if (CancelButton != null)
            {
                set.Bind(CancelButton).To(vm => vm.CancelCommand);
            }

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

            // Blocks the calling thread for about 20 ms before the navigation items are set again.
            Task.Delay(20).Wait();

            // The navigation items are rebuilt on every appearance, replacing any set earlier.
            NavigationItem.SetRightBarButtonItem(null, true);

            NavigationItem.HidesBackButton = true;

            NavigationItem.SetLeftBarButtonItems(new UIBarButtonItem[] {
                new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
                {
                    ViewModel.Cancel();
                })
            }, true);

            try
            {
                if (webViewHolder == null)
                {
                    webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception e)
            {
                // do nothing
            }

            // The lookup reads the current LoginUrl each time it is invoked; UpdateData, the
            // callback, has an empty body, as does the direct call below.
            LoadWebView(() => webViewHolder.GetSamlLoginWebview(ViewModel.LoginUrl), UpdateData);

            UpdateData();
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        public void UpdateData()
        {
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Non-dictionary bodies return before the base handler runs.
            if (!(message.Body is Foundation.NSDictionary messageBody))
            {
                return;
            }

            // The checks below are separate ifs, but one command string can match only one of
            // them.
            var command = messageBody.ObjectForKey(new Foundation.NSString("command")).ToString();

            if (command == "samlReceived")
            {
                var payload = messageBody.ObjectForKey(new Foundation.NSString("payload")).ToString();
                // The view model turns the SAML payload into a token URL, which is loaded into
                // this same web view rather than a new one.
                var tokenUrl = ViewModel.GetTokenUrl(payload);
                WebView.LoadUrl(tokenUrl);
            }

            if (command == "mobileTokenReceived")
            {
                var payload = messageBody.ObjectForKey(new Foundation.NSString("payload")).ToString();
                // The raw payload is stored as SamlAccountJson before HandleLogin runs, so the
                // account data is in place when login handling starts.
                ViewModel.SamlAccountJson = payload;
                ViewModel.HandleLogin(); ;
            }
            
            if (command == "cancelLogin")
            {
                // The null-conditional chain lets a message without a payload pass null to
                // CancelWithMessage instead of throwing.
                var payload = messageBody?.ObjectForKey(new Foundation.NSString("payload"))?.ToString();
                ViewModel.CancelWithMessage(payload);
            }

            if(command == "loginWithPassword")
            {
                ViewModel.LoginWithPassword();
            }

            // Every dictionary message reaches the base handler after the commands above.
            base.DidReceiveScriptMessage(userContentController, message);
        }

        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                // Disposal and clearing happen only while a view is still held; errors are
                // swallowed and the base call always runs.
                if (WebView != null)
                {
                    ReleaseDesignerOutlets();
                    WebView?.Dispose();
                    WebView = null;

                    webViewHolder.ClearMultiFactorAuthWebView();
                }
            }
            catch (Exception ex)
            {
                // nothing to do
            }

            base.ViewDidDisappear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {
            
        }
        #endregion
    }
}

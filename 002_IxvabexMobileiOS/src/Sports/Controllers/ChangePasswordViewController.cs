/*
 * Hosts the change-password web page in a WKWebView taken from webViewHolder and connects it to
 * ChangePasswordViewModel. On each appearance it hides the tab bar, leaves Cancel as the only
 * navigation button, subscribes to view model changes and loads the page, passing UpdateData to
 * send the isNewPassword flag. The page posts a "changePassword" script message whose JSON payload
 * is submitted to the view model, and a change to IsChangeSuccessful is sent back through
 * window.changePasswordComplete. When the view disappears, the web view is disposed and the
 * holder's reference is cleared.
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
using Ixvabex.Mobile.iOS.Layout;
using Ixvabex.Mobile.iOS.Views;
using System.ComponentModel;
using CoreGraphics;
using UIKit;
using WebKit;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxChildPresentation]
    [Register("ChangePasswordViewController")]
    public class ChangePasswordViewController : BaseWebViewController<ChangePasswordViewModel>
    {

        public ChangePasswordViewController()
        {
            // If the holder lookup throws, WebView stays null instead of construction failing;
            // ViewDidLoad tries the lookup again.
            try
            {
                WebView = webViewHolder.ChangePasswordWebView;
            }
            catch (Exception)
            {
                // user has navigated away;
            }
        }

        public ChangePasswordViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.ChangePasswordWebView;
            }
            catch (Exception)
            {
                // user has navigated away;
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (TabBarController?.TabBar != null)
            {
	            TabBarController.TabBar.Hidden = true;
            }

            // Retries the holder lookup when neither constructor managed to set WebView.
            if (WebView == null)
            {
                WebView = webViewHolder.ChangePasswordWebView;
            }

			var set = this.CreateBindingSet<ChangePasswordViewController, ChangePasswordViewModel>();

			set
                .Bind(this.NavigationItem)
				.For(p => p.Title)
                .To(vm => vm.Title);           

            // Removing the right button and the back button leaves the Cancel item below as the
            // only way out, and it calls ViewModel.Cancel.
            NavigationItem.SetRightBarButtonItem(null, animated: true);
            NavigationItem.HidesBackButton = true;
            
            NavigationItem.SetLeftBarButtonItems(new[]
            {
                new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
                {
                    ViewModel.Cancel();
                })
            }, animated: true);

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            NavigationController.SetNavigationBarHidden(false, animated: true);
            if (TabBarController?.TabBar != null)
            {
	            TabBarController.TabBar.Hidden = true;
            }
            
            Extensions.Extensions.ForceOrientation(this);

            // Routes view model changes to ViewModel_PropertyChanged, which forwards
            // IsChangeSuccessful to the page.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

			base.ViewWillAppear(animated);

            Task.Delay(20).Wait();
            
            // The navigation items are set again on every appearance, not only on the first load
            // in ViewDidLoad, after base.ViewWillAppear has run.
            NavigationItem.SetRightBarButtonItem(null, animated: true);
            NavigationItem.HidesBackButton = true;
            
            NavigationItem.SetLeftBarButtonItems(new[]
            {
                new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
                {
                    ViewModel.Cancel();
                })
            }, animated: true);
            
            // Hands LoadWebView a getter for the holder's current web view, with UpdateData as the
            // callback.
            LoadWebView(() => webViewHolder.ChangePasswordWebView, UpdateData);
        }

        public void UpdateData()
        {
            // The flag is the inverse of IsFromMoreTab. For example, when IsFromMoreTab is true,
            // this runs window.updateData({"isNewPassword":false}).
            var js = JsonConvert.SerializeObject(new { isNewPassword = !ViewModel.IsFromMoreTab });
            WebView.RunJavaScriptWithLogging($"window.updateData({js})");
        }

        public override async void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);

            // hide the activity indicator
            ActivityIndicator.Hidden = true;
        }
        
        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores events that arrive after ViewDidDisappear has disposed the web view and set
            // it to null.
            if (WebView == null) return;
            
            if (e.PropertyName == nameof(ViewModel.IsChangeSuccessful))
            {
                // A successful change runs
                // window.changePasswordComplete({"isChangeSuccessful":true}) on the page.
                var js = JsonConvert.SerializeObject(new { isChangeSuccessful = ViewModel.IsChangeSuccessful });
                WebView.RunJavaScriptWithLogging($"window.changePasswordComplete({js})");
            }
            
        }
        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Only dictionary bodies are handled; any other body returns before the base handler
            // sees it.
            if (!(message.Body is NSDictionary body))
                return;

            // The payload is a JSON string with old, new and confirm password fields. Any other
            // command goes straight to the base handler.
            if (body.ObjectForKey(new NSString("command")).ToString() == "changePassword")
            {
                var model = JsonConvert.DeserializeObject<ChangePasswordViewModel.ChangePasswordSubmitModel>(
                    body.ObjectForKey(new NSString("payload")).ToString());

                ViewModel.SubmitPasswordChange(
                    model.OldPassword,
                    model.NewPassword,
                    model.ConfirmNewPassword
                );
            }

            base.DidReceiveScriptMessage(userContentController, message);
        }

        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                if (WebView != null)
                {
                    // Outlets are released and the web view is disposed before the holder's
                    // reference is cleared, so no stale instance is handed out again.
                    ReleaseDesignerOutlets();
                    WebView?.Dispose();
                    WebView = null;
                    webViewHolder.ClearChangePasswordWebView();
                }
            }
            catch (Exception)
            {
                // user has navigated away
            }

            base.ViewDidDisappear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

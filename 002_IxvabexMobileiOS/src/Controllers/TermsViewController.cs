/*
 * Shows terms loaded from the view model's Url in a UIWebView, with Agree and Disagree bar buttons
 * bound to the view model's commands. The controller exposes methods under the UIWebView delegate
 * selectors through Export attributes. A finished load hides the spinner and enables Agree, a
 * failed load only hides the spinner, and tapped links open outside the web view. Agree is
 * disabled in ViewDidLoad and enabled again by LoadingFinished.
 */
using System;
using CoreGraphics;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("Terms")]
    [MvxChildPresentation]
    [Register("TermsViewController")]
    public class TermsViewController : BaseViewController<TermsViewModel>
    {
        [Outlet]
        UIBarButtonItem AgreeButton { get; set; }

        [Outlet]
        UIBarButtonItem DisagreeButton { get; set; }

        [Outlet]
        UIActivityIndicatorView LoadingIndicator { get; set; }

        [Outlet]
        UIWebView WebView { get; set; }

        public TermsViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("webViewDidFinishLoad:")]
        public void LoadingFinished(UIWebView webView)
        {
            LoadingIndicator.Hidden = true;
            AgreeButton.Enabled = true;
        }

        [Export("webView:didFailLoadWithError:")]
        public void LoadFailed(UIWebView webView, NSError error)
        {
            LoadingIndicator.Hidden = true;
        }

        [Export("webView:shouldStartLoadWithRequest:navigationType:")]
        public bool ShouldStartLoad(UIWebView webView, NSUrlRequest request, UIWebViewNavigationType navigationType)
        {
            // Only link taps are handed to the system through OpenUrl and cancelled in the web
            // view. The initial LoadRequest and other navigation types return true and load in
            // place.
            if (navigationType == UIWebViewNavigationType.LinkClicked)
            {
                UIApplication.SharedApplication.OpenUrl(request.Url);
                return false;
            }
            return true;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var bindingSet = this.CreateBindingSet<TermsViewController, TermsViewModel>();
            bindingSet.Bind(AgreeButton).To(vm => vm.AgreeCommand);
            bindingSet.Bind(DisagreeButton).To(vm => vm.DisagreeCommand);
            bindingSet.Apply();

            Title = ViewModel.Title;
            AgreeButton.Enabled = false;

            WebView.BackgroundColor = UIColor.Clear;
            // Lets page media start without a tap, and scrolling uses the normal deceleration
            // rate.
            WebView.MediaPlaybackRequiresUserAction = false;
            WebView.ScrollView.DecelerationRate = UIScrollView.DecelerationRateNormal;
            WebView.LoadRequest(new NSUrlRequest(new NSUrl(ViewModel.Url)));
        }

        public override void ViewWillAppear(bool animated)
        {
            // The bar is shown before the base call; the null check covers presentation without a
            // navigation controller.
            if (NavigationController != null)
                NavigationController.SetNavigationBarHidden(false, animated: true);

            base.ViewWillAppear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

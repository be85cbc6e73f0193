/*
 * Shows a help page by loading the view model's Url, with an iOS query appended, into a web view
 * when the view loads. The exported UIWebViewDelegate selectors hide the loading spinner once
 * loading finishes or fails. They also send user-tapped links to the system browser instead of
 * navigating inside the view.
 */
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using System;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("Help")]
    [MvxChildPresentation]
    [Register("HelpViewController")]
    public class HelpViewController : BaseViewController<HelpViewModel>, IUIWebViewDelegate
    {
        public HelpViewController(IntPtr handle) : base(handle) { }

        [Export("webViewDidFinishLoad:")]
        public void LoadingFinished(UIWebView webView)
        {
            LoadingIndicator.Hidden = true;
        }

        [Export("webView:didFailLoadWithError:")]
        public void LoadFailed(UIWebView webView, NSError error)
        {
            LoadingIndicator.Hidden = true;
        }

        [Export("webView:shouldStartLoadWithRequest:navigationType:")]
        public bool ShouldStartLoad(UIWebView webView, NSUrlRequest request, UIWebViewNavigationType navigationType)
        {
            // Only user-tapped links leave the app, and returning false stops the web view from
            // following them. The initial request and every other navigation type load in place.
            if (navigationType == UIWebViewNavigationType.LinkClicked)
            {
                // Open links in external browser
                UIApplication.SharedApplication.OpenUrl(request.Url);
                return false;
            }
            return true;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Title = ViewModel.Title;
            // Load webpage into a WebView
            WebView.BackgroundColor = UIColor.Clear;
            // Lets embedded media start playing without a tap.
            WebView.MediaPlaybackRequiresUserAction = false;
            // Setting the scroll view's deceleration rate to normal, because by default a WebView's deleration is extremely fast.
            WebView.ScrollView.DecelerationRate = UIScrollView.DecelerationRateNormal;

            // The query string is appended to whatever Url holds, e.g. a Url ending in /help
            // becomes .../help?os=ios.
            WebView.LoadRequest(new NSUrlRequest(new NSUrl(ViewModel.Url + "?os=ios")));
        }

        [Outlet]
        UIActivityIndicatorView LoadingIndicator { get; set; }

        [Outlet]
        UIWebView WebView { get; set; }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

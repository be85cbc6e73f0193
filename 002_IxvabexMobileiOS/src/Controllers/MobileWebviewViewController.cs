/*
 * Shows a web page from MobileWebviewViewModel on a modal screen wrapped in its own navigation
 * controller. ViewDidLoad loads the page with an iOS marker added, hides the loading spinner when
 * loading ends or fails, and binds the title and Done button to the view model. ShouldStartLoad
 * keeps link taps out of the embedded view by handing them to the system.
 */
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Foundation;
using UIKit;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxModalPresentation(WrapInNavigationController = true)]
    [MvxFromStoryboard("MobileWebview")]
    [Register("MobileWebviewViewController")]
    public class MobileWebviewViewController : BaseViewController<MobileWebviewViewModel>, IUIWebViewDelegate
    {
        public MobileWebviewViewController(System.IntPtr handle) : base(handle) { }

        [Outlet]
        private UIActivityIndicatorView LoadingIndicator { get; set; }

        [Outlet]
        private UIBarButtonItem DoneButton { get; set; }

        [Outlet]
        private UIWebView WebView { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            Title = ViewModel.Title;

            WebView.BackgroundColor = UIColor.Clear;

            WebView.MediaPlaybackRequiresUserAction = false;
            WebView.ScrollView.DecelerationRate = UIScrollView.DecelerationRateNormal;
            
            // The marker is joined with '&', so ViewModel.Url needs a query string already; for
            // example, a URL ending in ?a=1 becomes ?a=1&os=ios.
            string url = ViewModel.Url + "&os=ios";
            WebView.LoadRequest(new NSUrlRequest(new NSUrl(url)));
            // A finished load and a failed load both hide the spinner, so it does not stay on
            // screen after an error.
            WebView.LoadFinished += (sender, e) =>
            {
                LoadingIndicator.Hidden = true;
            };
            WebView.LoadError += (sender, e) =>
            {
                LoadingIndicator.Hidden = true;
            };
            WebView.ShouldStartLoad = ShouldStartLoad;
            var bindingSet = this.CreateBindingSet<MobileWebviewViewController, MobileWebviewViewModel>();
            bindingSet.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            bindingSet.Bind(DoneButton).To(vm => vm.DoneCommand);
            bindingSet.Apply();

        }

        /// <summary>
        /// Tapped links open outside the app and return false, which keeps the web view on its
        /// page. Every other navigation type, including the first load, goes ahead.
        /// </summary>
        [Export("webView:shouldStartLoadWithRequest:navigationType:")]
        public bool ShouldStartLoad(UIWebView webView, NSUrlRequest request, UIWebViewNavigationType navigationType)
        {
            if (navigationType == UIWebViewNavigationType.LinkClicked)
            {
                UIApplication.SharedApplication.OpenUrl(request.Url);
                return false;
            }
            return true;
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

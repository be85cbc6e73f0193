/*
 * Shows a modal web popup whose page is picked by the view model's PageType and taken from the
 * shared web view holder. ViewDidLoad picks the web view and sizes its frame by orientation. It
 * can hide the navigation bar, then passes LoadWebView a factory for the same popup web view and a
 * callback to UpdateData. Button presses in the page come back as script messages, and their
 * "command" entry is mapped to OkayCommand or CancelCommand before the base handler runs. On
 * disappearing, the web view is reloaded, removed from its superview and its property cleared.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using UIKit;
using WebKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("StaticPopup")]
    [MvxModalPresentation(WrapInNavigationController = true)]

    [Register("StaticPopupViewController")]
    public class StaticPopupViewController : BaseWebViewController<StaticPopupViewModel>
    {
        public StaticPopupViewController(IntPtr handle) : base(handle)
        {
        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // OverFullScreen keeps the presenting controller's view in the hierarchy behind this
            // one instead of removing it.
            ModalPresentationStyle = UIModalPresentationStyle.OverFullScreen;

            // Only the page type "swayloadingscreen" gets a background built from the configured
            // navigation bar colour; other pages keep the storyboard background.
            if (ViewModel.PageType == "swayloadingscreen")
            {
                View.BackgroundColor = UIColor.Clear.FromHexString(ColorSettings.Instance.NavBarColor);
            }

            WebView = webViewHolder.GetStaticPopupWebView(ViewModel.PageType);

            // Set up webview frame here
            var statusBarHeightLandscape = (int)UIApplication.SharedApplication.StatusBarFrame.Size.Height;

            // In portrait the frame starts one status-bar height above the top and is that much
            // taller, so it still ends at the screen bottom. For example, with a 44-point bar on
            // an 812-point screen the frame starts at y = -44 with height 856. Any other
            // orientation gets exactly the screen bounds.
            if (this.InterfaceOrientation == UIInterfaceOrientation.Portrait)
            {
                WebView.Frame = new CoreGraphics.CGRect(0, 0 - statusBarHeightLandscape, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height + statusBarHeightLandscape);
            }
            else
                WebView.Frame = new CoreGraphics.CGRect(0, 0, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height);

            WebView.Alpha = 1;

            // Hiding the bar is animated, and SetNeedsLayout asks for a layout pass so the view
            // can take up the space the bar leaves.
            if (ViewModel.HideNavigation)
            {
                NavigationController.SetNavigationBarHidden(true, animated: true);
                View.SetNeedsLayout();
            }
            try
            {
                if (webViewHolder == null)
                    webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<WebViewHolder>();
            }
            catch (Exception e)
            {
                // just eat this exception for now
            }

            // The first delegate supplies the web view for the base LoadWebView to load, and the
            // second runs UpdateData as its follow-up.
            LoadWebView(
                () => webViewHolder.GetStaticPopupWebView(ViewModel.PageType),
                () => UpdateData());
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            var value = ViewModel.HideNavigation;
            UpdateData();
        }

        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
        }

        protected void UpdateData()
        {

        }

        /// <summary>
        /// Pushes a test id into the page by calling its global updateData function, so testId 7
        /// runs window.updateData(7). It does nothing while the PreLoadWebView outlet is unset.
        /// </summary>
        public void UpdateInstructionsData(int testId)
        {
            if (PreLoadWebView == null)
                return;

            var jsStatement = $"window.updateData({testId})";
            PreLoadWebView.RunJavaScriptWithLogging(jsStatement);
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// A message whose body is not a dictionary returns early and skips the base handler. Any
        /// command other than the two buttons reaches the base handler with no view model call.
        /// </summary>
        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            var incomingMessage = message.Body as NSDictionary;

            if (incomingMessage == null)
                return;

            var command = incomingMessage.ObjectForKey(new NSString("command")).ToString();

            if (command == "okayButton")
                ViewModel.OkayCommand.ExecuteAsync();
            else if (command == "cancelButton")
                ViewModel.CancelCommand.ExecuteAsync();

            base.DidReceiveScriptMessage(userContentController, message);
        }

        public override UIStatusBarStyle PreferredStatusBarStyle()
        {
            return UIStatusBarStyle.DarkContent;
        }

        /// <summary>
        /// The web view is reloaded, removed from its superview and its property nulled, so this
        /// controller no longer holds it. Errors raised here are caught and ignored so disappearing
        /// carries on.
        /// </summary>
        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            try
            {
                if (WebView != null)
                {
                    WebView.Reload();
                    WebView.RemoveFromSuperview();
                    WebView = null;
                }
            }
            catch (Exception ex)
            {
                //eat
            }

        }


        [Outlet]
        protected IxvabexWKWebView PreLoadWebView { get; set; }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

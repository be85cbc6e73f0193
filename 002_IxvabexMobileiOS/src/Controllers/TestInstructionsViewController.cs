/*
 * Shows pre-test instructions in a preloaded web view taken from the shared holder's
 * PreTestInstructionsWebview, inside a navigation controller whose bar is hidden. Both
 * constructors try to take that web view early and ignore failures. ViewDidLoad resolves the
 * holder through the MvvmCross IoC container and fetches the web view again if none was taken.
 * Script commands map "okayButton" and "cancelButton" to the view model's commands and
 * "playTestSound" to a positive effect sound. On disappearing, the web view is disposed and the
 * holder's ClearPreTestInstructionWebView is called.
 */
using System;
using Foundation;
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
    [MvxFromStoryboard("TestInstructions")]
    [MvxModalPresentation(WrapInNavigationController = true)]
    [Register("TestInstructionsViewController")]
    public class TestInstructionsViewController : BaseWebViewController<TestInstructionsViewModel>
    {
        public TestInstructionsViewController()
        {
            // Any exception from this early lookup is ignored; ViewDidLoad checks WebView for null
            // and fetches it again.
            try
            {
                WebView = webViewHolder.PreTestInstructionsWebview;
            }
            catch (Exception e)
            {
                // just eat this exception for now
            }
        }

        public TestInstructionsViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.PreTestInstructionsWebview;
            }
            catch (Exception e)
            {
                // just eat this exception for now
            }
        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (WebView == null)
            {
                if (webViewHolder == null)
                    webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<WebViewHolder>();
                WebView = webViewHolder.PreTestInstructionsWebview;
            }

            WebView.Alpha = 1;

            NavigationController.SetNavigationBarHidden(true, animated: true);
            View.SetNeedsLayout();


            try
            {
                if (webViewHolder == null)
                    webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<WebViewHolder>();
            }
            catch (Exception e)
            {
                // just eat this exception for now
            }

            // LoadWebView gets a factory returning the holder's instructions web view, with
            // UpdateData as its follow-up callback.
            LoadWebView(
                () => webViewHolder.PreTestInstructionsWebview,
                () => UpdateData());

            // Zero insets leave no padding around the page's scroll content.
            WebView.ScrollView.ContentInset = UIEdgeInsets.Zero;
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            UpdateData();
        }


        protected void UpdateData()
        {

        }
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            var incomingMessage = message.Body as NSDictionary;

            if (incomingMessage == null)
                return;

            var command = incomingMessage.ObjectForKey(new NSString("command")).ToString();

            // The if/else pair handles the two button commands, and playTestSound is checked
            // separately. Every message with a dictionary body, these included, is still passed to
            // the base handler.
            if (command == "okayButton")
                ViewModel.OkayCommand.ExecuteAsync();
            else if (command == "cancelButton")
                ViewModel.CancelCommand.ExecuteAsync();

            if (command == "playTestSound")
                ViewModel.PlaySound(SoundType.PositiveEffectSound);

            base.DidReceiveScriptMessage(userContentController, message);
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
        }

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            // On iOS 16 or later, a controller currently in landscape-right allows only that
            // orientation; every other case allows only portrait. For example, iOS 15 in
            // landscape-right still returns Portrait.
            if (UIDevice.CurrentDevice.CheckSystemVersion(16, 0) && this.InterfaceOrientation == UIInterfaceOrientation.LandscapeRight)
            {
                return UIInterfaceOrientationMask.LandscapeRight;
            }
            return UIInterfaceOrientationMask.Portrait;
        }

        /// <summary>
        /// The WebView null guard makes the cleanup run once, so a later disappearance finds it
        /// null and only calls the base. ReleaseDesignerOutlets is empty here, so the working steps
        /// are Dispose, clearing the property and clearing the holder's copy. Exceptions are
        /// ignored, and base.ViewDidDisappear still runs last.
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
                    webViewHolder.ClearPreTestInstructionWebView();
                }
            }
            catch (Exception ex)
            {
                
            }
            
            base.ViewDidDisappear(animated);
        }

        [Outlet]
        protected IxvabexWKWebView PreLoadWebView { get; set; }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

/*
 * Presents hardware calibration as a web page in a modal wrapped in a navigation controller, using
 * a WKWebView held by a WebViewHolder. The web view is looked up from the holder in the
 * constructors, and again in ViewDidLoad if it is still missing; it is then sized to cover the
 * screen and loaded with UpdateData as its callback. UpdateData sends the view model's
 * SensorCalibrationStatus as JSON to window.updateData on load, on each appearance and whenever
 * that property changes. The page's "startCalibration" and "doneClicked" messages call into the
 * view model, and on disappearing the web view is disposed and the holder's reference is cleared.
 */
using System;
using System.ComponentModel;
using Foundation;
using MvvmCross;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Implementations;
using UIKit;
using WebKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("HardwareCalibration")]
    [MvxModalPresentation(WrapInNavigationController = true)]
    [Register("HardwareCalibrationViewController")]
    public class HardwareCalibrationViewController : BaseWebViewController<HardwareCalibrationViewModel>
    {
        #region Constructors
        public HardwareCalibrationViewController() : base()
        {
            // If the holder isn't available yet, the lookup throws and the error is ignored;
            // ViewDidLoad then resolves the holder through the IoC container.
            try
            {
                WebView = webViewHolder.HardwareCalibrationWebView;
            }
            catch (Exception)
            {
            }
        }
        public HardwareCalibrationViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.HardwareCalibrationWebView;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Overridden
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Get WebView
            if(WebView is null)
                WebView = (webViewHolder ??= Mvx.IoCProvider.Resolve<WebViewHolder>()).HardwareCalibrationWebView;

            // Better adjust for hide of status bar
            int statusBarHeight = (int)UIApplication.SharedApplication.StatusBarFrame.Size.Height;
            // In portrait the frame starts statusBarHeight above the top and grows by the same
            // amount. For example, a height of 20 on an 812-point screen gives y = -20 and a
            // height of 832, which covers the area the status bar used.
            if (InterfaceOrientation == UIInterfaceOrientation.Portrait)
            {
                WebView.Frame = new CoreGraphics.CGRect(0, 0 - statusBarHeight, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height + statusBarHeight);
            }
            else
            {
                WebView.Frame = new CoreGraphics.CGRect(0, 0, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height);
            }
            WebView.Alpha = 1;
            // The navigation bar is hidden because the page fills the whole screen.
            NavigationController.SetNavigationBarHidden(hidden: true, animated: true);
            View.SetNeedsLayout();

            // Get the view holder if it hasn't been injected
            try
            {
                // Makes sure the holder exists before the lambda below reads it.
                webViewHolder ??= Mvx.IoCProvider.Resolve<WebViewHolder>();
            }
            catch (Exception)
            {
            }

            // The lambda reads the holder's web view when LoadWebView calls it, and UpdateData
            // runs as its callback.
            LoadWebView(() => webViewHolder.HardwareCalibrationWebView, UpdateData, true);
        }
        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // The null-conditional call in UpdateData means this does nothing if no web view is
            // attached yet.
            UpdateData();
        }
        protected void UpdateData()
        {
            // The status enum is sent as its integer value; a status of 2 serializes to
            // {"sensorCalibrationStatus":2}.
            var jsonData = new { sensorCalibrationStatus = (int)ViewModel.SensorCalibrationStatus };
            var data = JsonConvert.SerializeObject(jsonData);

            WebView?.RunJavaScriptWithLogging("window.updateData(" + data + ")");
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SensorCalibrationStatus changes reach the page; other property changes are
            // ignored here.
            if (e.PropertyName == "SensorCalibrationStatus")
            {
                UpdateData();
            }
        }
        #endregion

        #region WKWebView
        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            if (message.Body is not NSDictionary body)
                return;

            // The page is expected to post a dictionary with a "command" key; bodies that aren't
            // dictionaries are dropped above.
            var command = body.ObjectForKey(new NSString("command")).ToString();

            if (command == "startCalibration")
            {
                ViewModel.StartCalibration();
            }
            else if (command == "doneClicked")
            {
                ViewModel.OkayClicked();
            }

            // The base handler runs after the commands specific to this screen have been handled.
            base.DidReceiveScriptMessage(userContentController, message);
        }
        #endregion

        #region ViewWillDisappear
        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
        }

        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                // The null check means teardown runs only while a web view is attached, and
                // setting it to null below stops a second pass.
                if (WebView is not null)
                {
                    ReleaseDesignerOutlets();
                    WebView?.Dispose();
                    WebView = null;
                    
                    // Dereference the global
                    webViewHolder.ClearHardwareCalibrationWebView();
                }
            }
            catch (Exception)
            {
            }

            // Any exception during teardown is swallowed, so the base disappearance step always
            // runs.
            base.ViewDidDisappear(animated);
        }
        #endregion

        #region Properties
        [Outlet]
        protected IxvabexWKWebView PreLoadWebView { get; set; }
        #endregion

        #region Base Overrides
        protected override void ReleaseDesignerOutlets()
        {
        }
        #endregion
    }
}

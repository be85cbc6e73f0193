/*
 * Styles the login screen and keeps the shared web views in step with app launches and updates.
 * ViewDidLoad colours the view and the baseline session button, then registers for the
 * app-became-active notification. Every ViewDidAppear calls ReloadAllWebviews on the WebViewHolder
 * resolved in the constructor. On activation during the first launch of a new app version, the
 * same reload runs at most until AppService records that it succeeded. The stored observer token
 * is removed in both ViewDidUnload and Dispose.
 */
using Foundation;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Logging;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Abstract;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using System;
using UIKit;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxFromStoryboard(StoryboardName = "Main")]
    [MvxRootPresentation(WrapInNavigationController = true)]
    [Register("LoginViewController")]
    public class LoginViewController : AbstractLoginViewController
    {
        /// <summary>
        /// Token returned by AddObserver, kept so the same registration can be removed later; it is
        /// set to null after removal, so whichever cleanup path runs second skips the removal.
        /// </summary>
        private NSObject applicationDidBecomeActiveObserver;
        protected WebViewHolder webViewHolder { get; set; }

        public LoginViewController(IntPtr handle) : base(handle)
        {
            // Resolved here so ViewDidAppear and OnDidBecomeActive both use the same holder
            // instance without resolving it again.
            webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            View.BackgroundColor = UIColor.Clear.FromHexString(ColorSettings.Instance.NavBarColor);

            // The button takes the email field's frame as its starting position and size.
            BaselineSessionButton.Frame = EmailTextField.Frame;
            BaselineSessionButton.Layer.CornerRadius = 5;
            // Insets are 10 points top and bottom and 50 left and right, so the title gets wide
            // horizontal padding.
            BaselineSessionButton.ContentEdgeInsets = new UIEdgeInsets(10, 50, 10, 50);

            BaselineSessionButton.Layer.BorderWidth = 1;
            BaselineSessionButton.Layer.BorderColor = UIColor.Clear.FromHexString(ColorSettings.Instance.EventColorHex).CGColor;

            applicationDidBecomeActiveObserver = NSNotificationCenter.DefaultCenter.AddObserver(UIApplication.DidBecomeActiveNotification, OnDidBecomeActive);
        }

        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
            // The reload runs on every appearance, not only the first, including when the user
            // navigates back to this screen.
            webViewHolder.ReloadAllWebviews();
        }

        [Export("textFieldShouldReturn:")]
        public bool ShouldReturn(UITextField textField)
        {
            // Any text field that reports its return key to this controller starts a login,
            // whichever field it is.
            ViewModel.LoginPressed();
            return true;
        }

        async void OnDidBecomeActive(NSNotification a_notification)
        {
            var appService = Mvx.IoCProvider.Resolve<AppService>();
            // Both conditions must hold: the current version is on its first launch and the
            // cleared flag is still false.
            if (VersionTracking.IsFirstLaunchForCurrentVersion && !appService.WebviewsClearedAfterNewVersion)
            {
                try
                {
                    // Order matters: the sync flag is cleared first and the done flag is set last.
                    // If ReloadAllWebviews throws, WebviewsClearedAfterNewVersion stays false, so
                    // the next activation tries again.
                    appService.IsFirstSyncAfterNewVersionComplete = false;

                    webViewHolder.ReloadAllWebviews();
                    appService.WebviewsClearedAfterNewVersion = true;
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex, false);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Same cleanup as ViewDidUnload. Because the field is nulled there, running both is
            // harmless.
            if (applicationDidBecomeActiveObserver != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(applicationDidBecomeActiveObserver);
            }
            applicationDidBecomeActiveObserver?.Dispose();
            applicationDidBecomeActiveObserver = null;
            base.Dispose(disposing);
        }

        public override void ViewDidUnload()
        {
            if (applicationDidBecomeActiveObserver != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(applicationDidBecomeActiveObserver);
            }
            applicationDidBecomeActiveObserver?.Dispose();
            applicationDidBecomeActiveObserver = null;
            base.ViewDidUnload();
        }

        protected override void ReleaseDesignerOutlets()
        {

        }
    }
}

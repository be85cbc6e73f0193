/*
 * Shared base for MvvmCross view controllers. In ViewDidLoad it resolves the app services and
 * styles the background by app environment. In impairment mode, the login, reset-password and
 * passcode screens get an accent-to-primary gradient layer, whose frame is kept in step with the
 * view on every layout pass. It also tracks whether the view is currently on screen, fixes
 * portrait orientation and a light status bar, and has subclasses release outlets when the
 * controller leaves its parent.
 */
using System;

using UIKit;
using Foundation;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.ViewModels;
using CoreAnimation;
using CoreGraphics;
using MvvmCross;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;

namespace Ixvabex.Mobile.iOS.Controllers.Base
{
    public abstract class BaseViewController<T> : MvxViewController<T> where T : class, IMvxViewModel
    {
        #region Constants
        public const int HomeIndicatorHeight = 48;
        public const int NavigationBarHeight = 38;
        #endregion

        #region Properties
        protected AppService App { get; set; }
        
        /// <summary>
        /// Set in ViewDidLoad from the IoC container; read only there in this class.
        /// </summary>
        protected IAppEnvironment AppEnvironment { get; set; }

        /// <summary>
        /// Only set for the impairment screens listed in ViewDidLoad. It stays null otherwise,
        /// which is what ViewDidLayoutSubviews checks before resizing.
        /// </summary>
        private CAGradientLayer _backgroundGradient;
        
        /// <summary>
        /// True from ViewWillAppear until ViewDidDisappear, so other code can tell whether the view
        /// is in its visible cycle.
        /// </summary>
        public bool ViewWillAppearCalled { get; set; }
        #endregion

        #region Constructors
        protected BaseViewController() 
        {
        
        }

        protected BaseViewController(IntPtr handle) : base(handle)
        {

        }

        protected BaseViewController(String nibName, NSBundle bundle) : base(nibName, bundle)
        {

        }

        protected void DismissKeyboard()
        {
            View.EndEditing(true);
        }
        #endregion

        #region Abstract Methods
        protected abstract void ReleaseDesignerOutlets();
        #endregion

        #region Lifecycle
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            
            App = Mvx.IoCProvider.Resolve<AppService>();
            AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();

            UIColor accentColor, primaryColor;

            if( AppEnvironment.IsSports) 
            {
                View.BackgroundColor = UIColor.Clear.FromHexString(
                    ColorSettings.Instance.ViewBackgroundColorHex, 1);
            }
            else if (AppEnvironment.IsImpairment) 
            {
                // The screen is chosen by the generic view model type, so a subclass with one of
                // these four view models gets the gradient without any code of its own.
                var type = typeof(T);
                if (type == typeof(LoginViewModel) ||
                   type == typeof(ResetPasswordViewModel) ||
                   type == typeof(PasscodeViewModel) ||
                   type == typeof(PasscodeAnnouncementViewModel))
                {
                    accentColor = UIColor.Clear.FromHexString(
                        ColorSettings.Instance.AccentColorHex, 1);

                    primaryColor = UIColor.Clear.FromHexString(
                        ColorSettings.Instance.PrimaryColorHex, 1);

                    // Locations 0 and 1 run the blend across the full layer: accent at the start,
                    // primary at the end. The frame is only a first guess from the current bounds.
                    CAGradientLayer gradient = new CAGradientLayer
                    {
                        Colors = new CGColor[] { accentColor.CGColor, primaryColor.CGColor },
                        Locations = new NSNumber[] { 0, 1 },
                        Frame = View.Bounds
                    };

                    // The view's own colour is cleared so it cannot paint over the gradient.
                    // Inserting at index 0 keeps the gradient behind every other sublayer.
                    View.BackgroundColor = UIColor.Clear;
                    View.Layer.InsertSublayer(gradient, 0);
                    _backgroundGradient = gradient;
                }
                else
                {
                    View.BackgroundColor = UIColor.Clear.FromHexString(
                        ColorSettings.Instance.ViewLightGreyBackgroundColorHex, 1);
                }
            }
        }

        public override void ViewDidLayoutSubviews()
        {
            base.ViewDidLayoutSubviews();

            // Layers do not resize with their view, so the gradient is refitted to the bounds each
            // time layout runs, for example after the view takes its final size.
            if (_backgroundGradient != null)
            {
                _backgroundGradient.Frame = View.Bounds;
            }
        }

        public override UIStatusBarStyle PreferredStatusBarStyle()
        {
            return UIStatusBarStyle.LightContent;
        }
        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }
                
        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
        }

        public override void ViewWillAppear(bool animated)
        {
            // The flag is set before base runs, so code triggered during the base call already
            // sees true.
            ViewWillAppearCalled = true;
            base.ViewWillAppear(animated);
        }

        public override void ViewDidDisappear(bool animated)
        {
            ViewWillAppearCalled = false;
            base.ViewDidDisappear(animated);
        }

        public override void DidMoveToParentViewController(UIViewController parent)
        {
            base.DidMoveToParentViewController(parent);

            // Outlets are released only on removal from the parent (null parent), not when the
            // controller is added.
            if (parent == null)
            {
                ReleaseDesignerOutlets();
            }
        }
        #endregion
    }
}

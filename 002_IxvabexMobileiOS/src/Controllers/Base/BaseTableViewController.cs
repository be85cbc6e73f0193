/*
 * Shared base for MvvmCross table view controllers. It resolves the app services and tints the
 * background by app environment when the view loads. It locks the screen to portrait with a light
 * status bar, and asks the subclass to release its outlets once the controller leaves its parent.
 * Subclasses supply the view model type and the outlet cleanup.
 */
using System;
using Foundation;
using MvvmCross;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers.Base
{
    public abstract class BaseTableViewController<T> : MvxTableViewController<T> where T : class, IMvxViewModel
    {
        #region Properties
        /// <summary>
        /// Resolved from the MvvmCross IoC container in ViewDidLoad, so it is null before the view
        /// has loaded.
        /// </summary>
        protected AppService App { get; set; }
        
        protected IAppEnvironment AppEnvironment { get; set; }
        #endregion

        #region Constructors
        protected BaseTableViewController() : base(UITableViewStyle.Plain)
        {

        }

        protected BaseTableViewController(IntPtr handle) : base(handle)
        {

        }

        protected BaseTableViewController(String nibName, NSBundle bundle) : base(nibName, bundle)
        {

        }
        #endregion

        #region EventHandlers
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

            // Both services must be registered in the container before any subclass view loads;
            // the environment flags below are read straight after.
            App = Mvx.IoCProvider.Resolve<AppService>();
            AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
            
            // Sports takes priority over impairment. If neither flag is set, the background keeps
            // whatever the storyboard or subclass gave it.
            if(AppEnvironment.IsSports) 
            {
                View.BackgroundColor = UIColor.Clear.FromHexString(
                    ColorSettings.Instance.ViewBackgroundColorHex, 1);
            }
            else if (AppEnvironment.IsImpairment) 
            {
                View.BackgroundColor = UIColor.Clear.FromHexString(
                    ColorSettings.Instance.ViewLightGreyBackgroundColorHex, 1);
            }
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
        }

        public override void DidMoveToParentViewController(UIViewController parent)
        {
            base.DidMoveToParentViewController(parent);

            // A null parent means the controller is being removed from its container, such as when
            // it is popped. Only then are the subclass outlets released.
            if (parent == null)
            {
                ReleaseDesignerOutlets();
            }
        }
        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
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


        #endregion
    }
}

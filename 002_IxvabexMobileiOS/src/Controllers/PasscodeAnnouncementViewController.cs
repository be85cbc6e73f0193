/*
 * Presents the passcode announcement as an unanimated modal inside a navigation controller, with
 * both the navigation bar and the status bar hidden. ViewDidLoad binds the single SetupButton
 * outlet to the view model's SetupCommand, the only action the screen offers.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Views;
using UIKit;
namespace Ixvabex.Mobile.iOS.Controllers
{
    /// <summary>
    /// Controller for Passcode Announcement
    /// </summary>
    [MvxFromStoryboard("Main")]
    [MvxModalPresentation(WrapInNavigationController = true, Animated = false)]
    [Register("PasscodeAnnouncementViewController")]
    public class PasscodeAnnouncementViewController : BaseViewController<PasscodeAnnouncementViewModel>
    {
        [Outlet]
        AppButton SetupButton { get; set; }

        /// <summary>
        /// Constructor for controller
        /// </summary>
        /// <param name="handle">Handle.</param>
        public PasscodeAnnouncementViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var set = this.CreateBindingSet<PasscodeAnnouncementViewController, PasscodeAnnouncementViewModel>();
            set.Bind(SetupButton).To(vm => vm.SetupCommand);
            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            // The bar of the wrapping navigation controller is hidden again on every appearance,
            // before the screen shows.
            NavigationController.NavigationBarHidden = true;
        }
        public override bool PrefersStatusBarHidden()
        {
            return true;
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

/*
 * Shows a reset-password form, presented modally in a navigation controller with its bar kept
 * hidden, binding the email field to Email and the two buttons to ReturnToLoginCommand and
 * SubmitResetPasswordCommand. Pressing return in the email field only dismisses the keyboard.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("Main")]
    [MvxModalPresentation(WrapInNavigationController = true)]
    [Register(nameof(ResetPasswordViewController))]
    public class ResetPasswordViewController : BaseViewController<ResetPasswordViewModel>
    {
        [Outlet] UIButton ReturnToLoginButton { get; set; }
        [Outlet] UITextField EmailTextField { get; set; }
        [Outlet] UIButton SubmitResetPasswordButton { get; set; }

        public ResetPasswordViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The bar is hidden on load without animation and again, animated, in ViewWillAppear,
            // so it stays hidden each time the screen shows.
            NavigationController.NavigationBarHidden = true;

            var set = this.CreateBindingSet<ResetPasswordViewController, ResetPasswordViewModel>();

            set.Bind(EmailTextField).To(vm => vm.Email);

            set.Bind(ReturnToLoginButton).To(vm => vm.ReturnToLoginCommand);
            set.Bind(SubmitResetPasswordButton).To(vm => vm.SubmitResetPasswordCommand);

            // Return in the email field goes to ShouldReturn, which only dismisses the keyboard;
            // submitting still takes the button.
            EmailTextField.ShouldReturn += ShouldReturn;
            EmailTextField.BackgroundColor = UIColor.White;

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            NavigationController.SetNavigationBarHidden(true, true);
            base.ViewWillAppear(animated);
        }

        public override UIStatusBarStyle PreferredStatusBarStyle() => UIStatusBarStyle.Default;

        /// <summary>
        /// Exported under the UITextFieldDelegate selector, so it also answers as a delegate method
        /// for that selector.
        /// </summary>
        [Export("textFieldShouldReturn:")]
        public bool ShouldReturn(UITextField textField)
        {
            EmailTextField.ResignFirstResponder();
            return true;
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

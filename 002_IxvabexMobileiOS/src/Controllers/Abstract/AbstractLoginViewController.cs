/*
 * Runs the login screen for the LoginViewModel through MvvmCross bindings, leaving the concrete
 * screen to subclasses. ViewDidLoad hides the navigation bar, adds tap-to-dismiss for the
 * keyboard, binds the text fields and buttons to view-model properties and commands, and ties
 * field visibility to IsPasswordShowing before applying the set. ViewWillAppear hides the bar
 * again on each appearance, and a web-view handler sends clicked links out to the system.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers.Abstract
{
    public abstract class AbstractLoginViewController : BaseViewController<LoginViewModel>
    {
        [Outlet]
        public UIButton BaselineSessionButton { get; set; }

        [Outlet]
        public UIButton ForgotPasswordLink { get; set; }

        [Outlet]
        public UIButton ChangeEmailLink { get; set; }

        [Outlet]
        public UIButton SignUpLink { get; set; }

        [Outlet]
        public UITextField EmailTextField { get; set; }

        [Outlet]
        public UIButton LoginButton { get; set; }

        [Outlet]
        public UILabel DevModeLabel { get; set; }

        [Outlet]
        public UITextField PasswordTextField { get; set; }

        protected AbstractLoginViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            if (NavigationController != null)
                NavigationController.NavigationBarHidden = true;

            // CancelsTouchesInView is false so that a tap still reaches the buttons and fields
            // while it also dismisses the keyboard.
            UITapGestureRecognizer tap = new UITapGestureRecognizer(DismissKeyboard)
            {
                CancelsTouchesInView = false,
            };
            View.AddGestureRecognizer(tap);

            // None of the bindings added to this set take effect until Apply runs at the end of
            // the method.
            MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<AbstractLoginViewController, LoginViewModel> set = this.CreateBindingSet<AbstractLoginViewController, LoginViewModel>();

            set.Bind(EmailTextField).To(vm => vm.Email);
            set.Bind(PasswordTextField).To(vm => vm.Password);

            set.Bind(LoginButton).To(vm => vm.LoginPressedCommand);
            set.Bind(ForgotPasswordLink).To(vm => vm.ForgotPasswordCommand);
            set.Bind(ChangeEmailLink).To(vm => vm.ChangeEmailCommand);
            set.Bind(BaselineSessionButton).To(vm => vm.TakeBaselineSessionCommand);
            set.Bind(SignUpLink).To(vm => vm.GoToSignUpCommand);

            // The link stays bound to GoToSignUpCommand but is hidden, so users can't reach it.
            SignUpLink.Hidden = true;

            if (AppEnvironment.IsTargetingProd)
                DevModeLabel.Hidden = true;
            
            // BoolNegation inverts the flag. While IsPasswordShowing is true, email is read-only
            // and the password field and change-email link show. While it is false, email is
            // editable and both are hidden.
            set.Bind(EmailTextField).For(p => p.Enabled).To(vm => vm.IsPasswordShowing).WithConversion("BoolNegation");
            set.Bind(PasswordTextField).For(p => p.Hidden).To(vm => vm.IsPasswordShowing).WithConversion("BoolNegation");
            set.Bind(ChangeEmailLink).For(p => p.Hidden).To(vm => vm.IsPasswordShowing).WithConversion("BoolNegation");

            EmailTextField.BackgroundColor = UIColor.White;
            PasswordTextField.BackgroundColor = UIColor.White;

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            // Unlike ViewDidLoad, this has no null check, so the controller must sit in a
            // navigation controller.
            NavigationController.SetNavigationBarHidden(true, true);
            
            base.ViewWillAppear(animated);
        }

        bool HandleShouldStartLoad(UIWebView webView, NSUrlRequest request, UIWebViewNavigationType navigationType)
        {
            // Only user-clicked links that the system can open go to OpenUrl. Returning false
            // keeps the web view from loading them, and every other load proceeds.
            if (navigationType == UIWebViewNavigationType.LinkClicked &&
                UIApplication.SharedApplication.CanOpenUrl(request.Url))
            {
                UIApplication.SharedApplication.OpenUrl(request.Url);
                return false;
            }

            return true;
        }

        public override UIStatusBarStyle PreferredStatusBarStyle()
        {
            return UIStatusBarStyle.Default;
        }
    }
}

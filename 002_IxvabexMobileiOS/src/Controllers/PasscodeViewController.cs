/*
 * Drives a six-digit passcode keypad whose state is kept in PasscodeViewModel. ViewDidLoad binds
 * ten digit keys and a backspace key to their own commands, the text field to Passcode, the
 * instruction label to InstructionDisplay, and six filled-dot images to HasDigitOne through
 * HasDigitSix. The action button takes its title from ActionButtonDisplay, runs ActionBtnCommand,
 * and is hidden while IsInitialCode is true. When the modal goes away, ViewDidDisappear replays
 * the appearance callbacks of the tab bar's visible controller.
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
    /// <summary>
    /// Controller for Passcode
    /// </summary>
    [MvxFromStoryboard("Main")]
    [MvxModalPresentation(WrapInNavigationController = true, Animated = false)]
    [Register("PasscodeViewController")]
    public class PasscodeViewController : BaseViewController<PasscodeViewModel>
    {
        [Outlet]
        UIButton ActionBtn { get; set; }
        [Outlet]
        UIButton BackspaceBtn { get; set; }
        [Outlet]
        UIImageView DigitFiveFilled { get; set; }
        [Outlet]
        UIImageView DigitFourFilled { get; set; }
        [Outlet]
        UIImageView DigitOneFilled { get; set; }
        [Outlet]
        UIImageView DigitSixFilled { get; set; }
        [Outlet]
        UIImageView DigitThreeFilled { get; set; }
        [Outlet]
        UIImageView DigitTwoFilled { get; set; }
        [Outlet]
        UILabel InstructionLabel { get; set; }
        [Outlet]
        UIButton KeyEightBtn { get; set; }
        [Outlet]
        UIButton KeyFiveBtn { get; set; }
        [Outlet]
        UIButton KeyFourBtn { get; set; }
        [Outlet]
        UIButton KeyNineBtn { get; set; }
        [Outlet]
        UIButton KeyOneBtn { get; set; }
        [Outlet]
        UIButton KeySevenBtn { get; set; }
        [Outlet]
        UIButton KeySixBtn { get; set; }
        [Outlet]
        UIButton KeyThreeBtn { get; set; }
        [Outlet]
        UIButton KeyTwoBtn { get; set; }
        [Outlet]
        UIButton KeyZeroBtn { get; set; }
        [Outlet]
        UITextField PasscodeTextField { get; set; }

        /// <summary>
        /// Constructor for controller
        /// </summary>
        /// <param name="handle">Handle.</param>
        public PasscodeViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var set = this.CreateBindingSet<PasscodeViewController, PasscodeViewModel>();
            set.Bind(InstructionLabel).To(vm => vm.InstructionDisplay);
            set.Bind(PasscodeTextField).To(vm => vm.Passcode);
            set.Bind(KeyOneBtn).To(vm => vm.KeyOneCommand);
            set.Bind(KeyTwoBtn).To(vm => vm.KeyTwoCommand);
            set.Bind(KeyThreeBtn).To(vm => vm.KeyThreeCommand);
            set.Bind(KeyFourBtn).To(vm => vm.KeyFourCommand);
            set.Bind(KeyFiveBtn).To(vm => vm.KeyFiveCommand);
            set.Bind(KeySixBtn).To(vm => vm.KeySixCommand);
            set.Bind(KeySevenBtn).To(vm => vm.KeySevenCommand);
            set.Bind(KeyEightBtn).To(vm => vm.KeyEightCommand);
            set.Bind(KeyNineBtn).To(vm => vm.KeyNineCommand);
            set.Bind(KeyZeroBtn).To(vm => vm.KeyZeroCommand);
            set.Bind(BackspaceBtn).To(vm => vm.BackspaceCommand);
            // The title is bound through the string target name "Title" rather than a property
            // expression.
            set.Bind(ActionBtn).For("Title").To(vm => vm.ActionButtonDisplay);
            set.Bind(ActionBtn).For(p => p.Hidden).To(vm => vm.IsInitialCode);
            set.Bind(ActionBtn).To(vm => vm.ActionBtnCommand);
            // BoolNegation flips each flag before it reaches Hidden, so HasDigitOne true gives
            // Hidden false and the dot shows. If HasDigitOne through HasDigitThree are true and
            // the rest false, the first three dots are visible and the last three hidden.
            set.Bind(DigitOneFilled).For(p => p.Hidden).To(vm => vm.HasDigitOne)
                .WithConversion("BoolNegation", null);
            set.Bind(DigitTwoFilled).For(p => p.Hidden).To(vm => vm.HasDigitTwo)
                .WithConversion("BoolNegation", null);
            set.Bind(DigitThreeFilled).For(p => p.Hidden).To(vm => vm.HasDigitThree)
                .WithConversion("BoolNegation", null);
            set.Bind(DigitFourFilled).For(p => p.Hidden).To(vm => vm.HasDigitFour)
                .WithConversion("BoolNegation", null);
            set.Bind(DigitFiveFilled).For(p => p.Hidden).To(vm => vm.HasDigitFive)
                .WithConversion("BoolNegation", null);
            set.Bind(DigitSixFilled).For(p => p.Hidden).To(vm => vm.HasDigitSix)
                .WithConversion("BoolNegation", null);
            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            // The wrapping navigation controller's bar is hidden before the base appearance logic
            // runs.
            NavigationController.SetNavigationBarHidden(true, animated);
            base.ViewWillAppear(animated);
        }

        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                // The cast expects the key window's root to be a MainTabBarController. A different
                // root or a missing key window throws, and the empty catch swallows it so
                // base.ViewDidDisappear still runs.
                var tabBarController = (MainTabBarController)UIApplication.SharedApplication.KeyWindow.RootViewController;
                if (tabBarController?.VisibleUIViewController != null)
                {
                    // ViewWillAppear and ViewDidAppear are called directly on the tab bar's
                    // visible controller, so its appearance work runs again once the passcode
                    // screen is gone.
                    tabBarController?.VisibleUIViewController.ViewWillAppear(true);
                    tabBarController?.VisibleUIViewController.ViewDidAppear(true);
                }

            }
            catch(Exception)
            {
                //This is overly protected without the exception - was crashing app on iOS - sometimes - but not all the time
                //I realized - but was never 100% sure - that the background part of the app was sometimes showing
                //and if it were - we didn't have reference to the VisibleUIViewController...
                //In Debug mode if you still have the Passcode Controller - not just background - and you login - you get here!  
            }
            base.ViewDidDisappear(animated);
        }
        protected override void ReleaseDesignerOutlets()
        {
        }

    }
}

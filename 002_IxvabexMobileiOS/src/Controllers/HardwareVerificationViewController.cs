/*
 * Shows a modal hardware-verification screen by binding its storyboard views to
 * HardwareVerificationViewModel. A progress bar follows ProgressAmount. Start, success,
 * accelerometer-failure, gyro-failure, verifying and countdown panels each show or hide from their
 * own view model flag. The next button takes its visibility, title and tap command from the view
 * model, and the cancel button runs CancelCommand. Button colors are set by app environment before
 * the bindings are applied in ViewDidLoad.
 */
using CoreAnimation;
using Foundation;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Binding;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Views;
using System;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("HardwareVerification")]
    [MvxModalPresentation]
    [Register("HardwareVerificationViewController")]
    public class HardwareVerificationViewController : BaseViewController<HardwareVerificationViewModel>
    {
        public HardwareVerificationViewController(IntPtr handle) : base(handle) { }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Recoloring is skipped when the outlet is not connected. Sports builds change only
            // the background, impairment builds change background and tint, and any other build
            // keeps the storyboard colors.
            if (NextButton != null)
            {
                if (AppEnvironment.IsSports)
                {
                    NextButton.BackgroundColor = Utils.SportsButtonBackground;
                }
                else if (AppEnvironment.IsImpairment)
                {
                    NextButton.BackgroundColor = Utils.WorkforceButtonBackground;
                    NextButton.TintColor = Utils.WorkforceButtonTint;
                }
            }

            var bindingSet = this.CreateBindingSet<HardwareVerificationViewController, HardwareVerificationViewModel>();
            bindingSet.Bind<UIProgressView>(ProgressView).For(p => p.Progress).To(vm => vm.ProgressAmount);
            // BoolNegation turns each flag into Hidden = !flag, so a panel shows only while its
            // flag is true. The five panels follow separate flags, so several can be visible at
            // once if the view model sets more than one.
            bindingSet.Bind<UIView>(StartView).For(p => p.Hidden).To(vm => vm.ShowInstructions).WithConversion("BoolNegation");
            bindingSet.Bind<UIView>(SuccessfulView).For(p => p.Hidden).To(vm => vm.HasSucceeded).WithConversion("BoolNegation");
            bindingSet.Bind<UIView>(UnsuccessfulView).For(p => p.Hidden).To(vm => vm.HasAccelFailed).WithConversion("BoolNegation");
            bindingSet.Bind<UIView>(UnsuccessfulViewGyro).For(p => p.Hidden).To(vm => vm.HasPositionFailed).WithConversion("BoolNegation");
            bindingSet.Bind<UIView>(VerifyingView).For(p => p.Hidden).To(vm => vm.IsVerifying).WithConversion("BoolNegation");
            bindingSet.Bind<AppButton>(NextButton).For(p => p.Hidden).To(vm => vm.ShowNextButton).WithConversion("BoolNegation");
            bindingSet.Bind<AppButton>(NextButton).For(p => p.BindTitle()).To(vm => vm.NextButtonText);
            // With no For(...), the binding targets the button's default tap event, so taps run
            // RunVerificationCommand, while the two lines above drive the same button's visibility
            // and title.
            bindingSet.Bind<AppButton>(NextButton).To(vm => vm.RunVerificationCommand);
            bindingSet.Bind<UIButton>(CancelButton).To(vm => vm.CancelCommand);

            // Countdown bindings
            bindingSet.Bind<UILabel>(CountdownLabel).To(vm => vm.CountdownDisplay);
            // The label and the overlay share IsCountingDown, so they appear and disappear
            // together.
            bindingSet.Bind<UILabel>(CountdownLabel).For(p => p.Hidden).To(vm => vm.IsCountingDown).WithConversion("BoolNegation");
            bindingSet.Bind<UIView>(CountdownOverlayView).For(p => p.Hidden).To(vm => vm.IsCountingDown).WithConversion("BoolNegation");

            // No binding updates the views until Apply runs, so every Bind call has to come before
            // it.
            bindingSet.Apply();
        }

        public override bool PrefersStatusBarHidden()
        {
            return true;
        }

        [Outlet]
        UIButton CancelButton { get; set; }

        [Outlet]
        UILabel CountdownLabel { get; set; }

        [Outlet]
        UIView CountdownOverlayView { get; set; }

        [Outlet]
        AppButton NextButton { get; set; }

        [Outlet]
        UIProgressView ProgressView { get; set; }

        [Outlet]
        UIView StartView { get; set; }

        [Outlet]
        UIView SuccessfulView { get; set; }

        [Outlet]
        UIView UnsuccessfulView { get; set; }

        [Outlet]
        UIView UnsuccessfulViewGyro { get; set; }

        [Outlet]
        UIView VerifyingView { get; set; }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

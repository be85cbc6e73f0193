/*
 * Runs a modal hardware verification screen from the "HardwareVerificationEs" storyboard in which
 * the view model's flags decide what is visible. Each panel's Hidden property is bound through
 * BoolNegation, so the start, verifying, success, HasAccelFailed and HasPositionFailed panels show
 * exactly when their flag is true. The Next button takes colors from AppEnvironment, while its
 * visibility, title and tap command come from bindings. The countdown label and its overlay share
 * IsCountingDown, so they appear together.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Binding;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Utilities;
using Ixvabex.Mobile.iOS.Views;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("HardwareVerificationEs")]
    [MvxModalPresentation]
    [Register("HardwareVerificationEsViewController")]
    public class HardwareVerificationEsViewController : BaseViewController<HardwareVerificationEsViewModel>
    {
        #region Constructors
        public HardwareVerificationEsViewController(IntPtr handle) : base(handle)
        {
        }
        #endregion

        #region Overridden
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Styling is skipped if the outlet isn't connected, but the bindings below still
            // target NextButton.
            if (NextButton != null)
            {
                // Sports takes precedence over Impairment; if neither is set, the storyboard
                // colors stay.
                if (AppEnvironment.IsSports)
                {
                    NextButton.BackgroundColor = Utils.SportsButtonBackground;
                }
                else
                {
                    if (AppEnvironment.IsImpairment)
                    {
                        NextButton.BackgroundColor = Utils.WorkforceButtonBackground;
                        NextButton.TintColor = Utils.WorkforceButtonTint;
                    }
                }
            }
            var bindingSet = this.CreateBindingSet<HardwareVerificationEsViewController, HardwareVerificationEsViewModel>();
            bindingSet.Bind(ProgressView).For(p => p.Progress).To(vm => vm.ProgressAmount);
            // Because of BoolNegation, ShowInstructions true gives Hidden false, so the panel is
            // shown.
            bindingSet.Bind(StartView).For(p => p.Hidden).To(vm => vm.ShowInstructions).WithConversion("BoolNegation");
            bindingSet.Bind(SuccessfulView).For(p => p.Hidden).To(vm => vm.HasSucceeded).WithConversion("BoolNegation");
            bindingSet.Bind(UnsuccessfulView).For(p => p.Hidden).To(vm => vm.HasAccelFailed).WithConversion("BoolNegation");
            bindingSet.Bind(UnsuccessfulViewGyro).For(p => p.Hidden).To(vm => vm.HasPositionFailed).WithConversion("BoolNegation");
            bindingSet.Bind(VerifyingView).For(p => p.Hidden).To(vm => vm.IsVerifying).WithConversion("BoolNegation");
            bindingSet.Bind(NextButton).For(p => p.Hidden).To(vm => vm.ShowNextButton).WithConversion("BoolNegation");
            bindingSet.Bind(NextButton).For(p => p.BindTitle()).To(vm => vm.NextButtonText);
            // A Bind with no For links the button's tap to RunVerificationCommand.
            bindingSet.Bind(NextButton).To(vm => vm.RunVerificationCommand);
            bindingSet.Bind(CancelButton).To(vm => vm.CancelCommand);
            // With no For, the label's default text property shows CountdownDisplay.
            bindingSet.Bind(CountdownLabel).To(vm => vm.CountdownDisplay);
            bindingSet.Bind(CountdownLabel).For(p => p.Hidden).To(vm => vm.IsCountingDown).WithConversion("BoolNegation");
            // Bound to the same flag as the label, so the overlay and the countdown are shown and
            // hidden together.
            bindingSet.Bind(CountdownOverlayView).For(p => p.Hidden).To(vm => vm.IsCountingDown).WithConversion("BoolNegation");
            bindingSet.Apply();
        }

        /// <summary>
        /// The status bar stays hidden for the whole screen.
        /// </summary>
        public override bool PrefersStatusBarHidden()
        {
            return true;
        }
        #endregion

        #region Properties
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
        #endregion

        #region Base Overrides
        protected override void ReleaseDesignerOutlets()
        {

        }
        #endregion
    }
}

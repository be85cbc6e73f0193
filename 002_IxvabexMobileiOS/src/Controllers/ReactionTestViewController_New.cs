/*
 * Runs a reaction test screen whose active view, inactive view and action image are driven by view
 * model bindings, with no response buttons of its own. A CADisplayLink, created in ViewWillAppear
 * and invalidated in ViewWillDisappear, calls DisplayFired every screen refresh. Once a stimulus
 * is visible, DisplayFired first spends frames hiding the inactive view and then stores the
 * milliseconds between the view model's stimulus time and that frame. A PropertyChanged handler
 * keeps the cancel button on top when the mask image appears and shows the instructions web view
 * when asked.
 */
using System;
using System.ComponentModel;
using CoreAnimation;
using Foundation;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Serilog;
using Ixvabex.Common.Libraries.Events;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("ReactionTest_New")]
    [MvxChildPresentation]
    [Register(nameof(ReactionTestViewController_New))]
    public class ReactionTestViewController_New : TestViewController<ReactionTestViewModel_New>
    {
        /// <summary>
        /// Live only while the screen is visible; ViewWillDisappear invalidates it and sets it to
        /// null.
        /// </summary>
        private CADisplayLink displayLink;

        [Outlet] UIImageView ActionImageView { get; set; }
        [Outlet] UIView ActiveView { get; set; }
        [Outlet] UIView InactiveView { get; set; }
        /// <summary>
        /// Frames spent hiding the inactive view; measuring waits until this reaches 2, and it goes
        /// back to 0 only when instructions show during inspection time.
        /// </summary>
        private int FramesSinceInactiveViewHidden { get; set; }

        public ReactionTestViewController_New(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var set = this.CreateBindingSet<ReactionTestViewController_New, ReactionTestViewModel_New>();

            // Inspection time manages inactive view and action image visibility itself, so
            // they are not bound for that test.
            if (!ViewModel.Test.IsInspectionTime())
            {
                set.Bind(InactiveView).For(p => p.Hidden).To(vm => vm.IsInactiveViewShown)
                    .WithConversion("BoolNegation");

                set.Bind(ActionImageView).For(p => p.Hidden).To(vm => vm.ActionImageAppeared)
                    .WithConversion("BoolNegation");
            }

            if (ViewModel.Test.IsInspectionTime())
            {
                // Without a bound visibility, inspection time starts with the InspectionTimeLeft
                // image when no name is set and with both views shown.
                ActionImageView.Image = UIImage.FromBundle(ViewModel.ActionImageName ?? "InspectionTimeLeft");
                InactiveView.Hidden = false;
                ActionImageView.Hidden = false;
            }

            set.Bind(ActiveView).For(p => p.Hidden).To(vm => vm.OrangeAppeared).WithConversion("BoolNegation");

            set.Bind(ActionImageView).For(p => p.Image).To(vm => vm.ActionImageName).WithConversion("UIImage");

            set.Apply();

            // The cancel button is enabled and placed above every other subview after bindings are
            // applied.
            CancelTestBtn.Enabled = true;
            View.BringSubviewToFront(CancelTestBtn);

            if (ViewModel.Test.IsInspectionTime())
            {
                // Sending both views to the back puts them under every other subview for
                // inspection time.
                View.SendSubviewToBack(InactiveView);
                View.SendSubviewToBack(ActionImageView);
            }
        }

        public override void ViewWillAppear(bool animated)
        {
            // For some reason attaching on standard add/remove handlers doesn't work here for reaction test.
            base.ViewWillAppear(animated);
            // Removed again in ViewWillDisappear, so each visible period holds one subscription.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Made on each appearance, as ViewWillDisappear invalidates it.
            if (displayLink == null)
            {
                displayLink = CADisplayLink.Create(DisplayFired);
                // Common run loop mode keeps the display link firing while touches are being
                // tracked; the link calls DisplayFired once per refresh.
                displayLink.AddToRunLoop(NSRunLoop.Main, NSRunLoopMode.Common);
                displayLink.PreferredFramesPerSecond = 60;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("ActionImageName"):
                    // When the mask image is set, the cancel button is raised again so it stays
                    // above the image.
                    if (ViewModel.ActionImageName == "InspectionTimeMasked")
                    {
                        View.BringSubviewToFront(CancelTestBtn);
                    }

                    break;

                case ("ShowInstructions"):
                    if (ViewModel.ShowInstructions)
                    {
                        // The web view is built on first use only.
                        if (InstructionsWebView == null)
                        {
                            LoadVueInstructionsWebview();
                        }

                        InstructionsWebView.Hidden = false;

                        // Inspection time shows the inactive view behind the instructions and
                        // resets the frame count, so DisplayFired again spends two frames hiding
                        // it.
                        if (ViewModel.Test.IsInspectionTime())
                        {
                            InactiveView.Hidden = false;
                            FramesSinceInactiveViewHidden = 0;
                        }

                        // Even though webview is loaded last, somehow it appears behind inactive view. So bring into focus.
                        View.BringSubviewToFront(InstructionsWebView);
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns early when no stimulus is showing or, outside inspection time, when this trial's
        /// refresh delay is already stored; inspection time keeps recomputing it on each later
        /// frame.
        /// </summary>
        public void DisplayFired()
        {
            if ((!ViewModel.OrangeAppeared && !ViewModel.ActionImageAppeared) ||
                (ViewModel.CurrentTrialRefreshCaptured && !ViewModel.Test.IsInspectionTime()))
            {
                return;
            }

            // With the counter at 0, the next two frames raise it to 1 and then 2 and only hide
            // the inactive view; the third frame measures. A visible inactive view the view model
            // wants hidden also takes this branch.
            if ((!ViewModel.IsInactiveViewShown && !InactiveView.Hidden) || FramesSinceInactiveViewHidden < 2)
            {
                FramesSinceInactiveViewHidden++;
                InactiveView.Hidden = true;
                return;
            }

            // Example: a stimulus stamped at 5,000 ms and a frame at 5,016 ms store an adjustment
            // of 16 ms.
            var currentDisplayTimestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            ViewModel.CurrentTrialRefreshAdjustmentMs =
                currentDisplayTimestamp - ViewModel.StimulusAppearedOnMs;
            ViewModel.CurrentTrialRefreshCaptured = true;
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            // Invalidating stops DisplayFired from being called; the null lets the next appearance
            // create a fresh link.
            if (displayLink != null)
            {
                displayLink.Invalidate();
                displayLink = null;
            }
        }

        public override void ViewDidDisappear(bool animated)
        {
            base.ViewDidDisappear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {
            base.ReleaseDesignerOutlets();

            // Each outlet is disposed and set to null; the null checks let a repeat call skip
            // outlets already released.
            if (ActionImageView != null)
            {
                ActionImageView.Image?.Dispose();
                ActionImageView.Image = null;
                ActionImageView.Dispose();
                ActionImageView = null;
            }

            if (ActiveView != null)
            {
                ActiveView.Dispose();
                ActiveView = null;
            }

            if (InactiveView != null)
            {
                InactiveView.Dispose();
                InactiveView = null;
            }
        }
    }
}

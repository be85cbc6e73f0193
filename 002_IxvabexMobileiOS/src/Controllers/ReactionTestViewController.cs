/*
 * Runs a reaction test screen, including an inspection-time variant, by binding the active,
 * inactive and action-image views to the view model and wiring left and right response buttons. A
 * CADisplayLink, owned between ViewWillAppear and ViewWillDisappear, calls DisplayFired on every
 * screen refresh. For inspection time, DisplayFired also counts the frames the stimulus has been
 * shown, then swaps in the mask and schedules the test end. Once a stimulus is up, DisplayFired
 * records how many milliseconds passed between the view model's stimulus time and the first frame
 * after the inactive view was hidden. A PropertyChanged handler reorders and enables subviews as
 * the action image and the instructions change.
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
    [MvxFromStoryboard("ReactionTest")]
    [MvxChildPresentation]
    [Register(nameof(ReactionTestViewController))]
    public class ReactionTestViewController : TestViewController<ReactionTestViewModel>
    {
        /// <summary>
        /// Non-null only while the screen is showing; ViewWillAppear creates it and
        /// ViewWillDisappear invalidates and clears it.
        /// </summary>
        private CADisplayLink displayLink;

        [Outlet] UIImageView ActionImageView { get; set; }
        [Outlet] UIView ActiveView { get; set; }
        [Outlet] UIView InactiveView { get; set; }
        [Outlet] UIButton LeftBtn { get; set; }
        [Outlet] UIButton RightBtn { get; set; }
        /// <summary>
        /// Counts display frames spent hiding the inactive view; DisplayFired holds off measuring
        /// until it reaches 2, and it is reset to 0 only when instructions show during inspection
        /// time.
        /// </summary>
        private int FramesSinceInactiveViewHidden { get; set; }

        public ReactionTestViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var set = this.CreateBindingSet<ReactionTestViewController, ReactionTestViewModel>();

            // Only outside inspection time is the visibility of the inactive view and the action
            // image bound; inspection time sets both by hand below and in DisplayFired.
            if (!ViewModel.Test.IsInspectionTime())
            {
                set.Bind(InactiveView).For(p => p.Hidden).To(vm => vm.IsInactiveViewShown)
                    .WithConversion("BoolNegation");

                set.Bind(ActionImageView).For(p => p.Hidden).To(vm => vm.ActionImageAppeared)
                    .WithConversion("BoolNegation");
            }

            if (ViewModel.Test.IsInspectionTime())
            {
                // Falls back to the InspectionTimeLeft image when the view model has no image name
                // yet, and shows both views at once.
                ActionImageView.Image = UIImage.FromBundle(ViewModel.ActionImageName ?? "InspectionTimeLeft");
                InactiveView.Hidden = false;
                ActionImageView.Hidden = false;
            }

            set.Bind(ActiveView).For(p => p.Hidden).To(vm => vm.OrangeAppeared).WithConversion("BoolNegation");

            set.Bind(ActionImageView).For(p => p.Image).To(vm => vm.ActionImageName).WithConversion("UIImage");
            
            set.Bind(LeftBtn).To(vm => vm.LeftBtnCommand);
            set.Bind(RightBtn).To(vm => vm.RightBtnCommand);
            

            set.Apply();

            // Keeps the cancel button enabled and on top of all other subviews for every test
            // type.
            CancelTestBtn.Enabled = true;
            View.BringSubviewToFront(CancelTestBtn);

            if (ViewModel.Test.IsInspectionTime())
            {
                // In inspection time the inactive view and image go to the back, under the
                // response buttons, which start enabled; other tests start with both buttons
                // disabled.
                View.SendSubviewToBack(InactiveView);
                View.SendSubviewToBack(ActionImageView);
                LeftBtn.Enabled = true;
                RightBtn.Enabled = true;
            }
            else
            {
                LeftBtn.Enabled = false;
                RightBtn.Enabled = false;
            }

            // Both buttons end up behind every other subview after load, whatever the test type.
            View.SendSubviewToBack(LeftBtn);
            View.SendSubviewToBack(RightBtn);
        }

        public override void ViewWillAppear(bool animated)
        {
            // For some reason attaching on standard add/remove handlers doesn't work here for reaction test.
            base.ViewWillAppear(animated);
            // Paired with the removal in ViewWillDisappear; subscribing on each appearance and
            // removing on each disappearance keeps one subscription at a time.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // The display link calls DisplayFired once per screen refresh; Common mode keeps it
            // firing while touches are tracked. Made on each appearance, as ViewWillDisappear
            // invalidates it.
            if (displayLink == null)
            {
                displayLink = CADisplayLink.Create(DisplayFired);
                displayLink.AddToRunLoop(NSRunLoop.Main, NSRunLoopMode.Common);
                displayLink.PreferredFramesPerSecond = 60;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("ActionImageName"):
                    // The masked image is the point at which a left or right answer is taken: both
                    // buttons come to the front and are enabled, and the cancel button is raised
                    // again above them. Any other image name disables both.
                    if (ViewModel.ActionImageName == "InspectionTimeMasked")
                    {
                        if (LeftBtn != null)
                        {
                            View.BringSubviewToFront(LeftBtn);
                            LeftBtn.Enabled = true;
                        }

                        if (RightBtn != null)
                        {
                            View.BringSubviewToFront(RightBtn);
                            RightBtn.Enabled = true;
                        }

                        View.BringSubviewToFront(CancelTestBtn);
                    }
                    else
                    {
                        if (LeftBtn != null) LeftBtn.Enabled = false;

                        if (RightBtn != null) RightBtn.Enabled = false;
                    }

                    break;
                
                case ("ShowInstructions"):
                    if (ViewModel.ShowInstructions)
                    {
                        // The instructions web view is created lazily the first time instructions
                        // are requested.
                        if (InstructionsWebView == null)
                        {
                            LoadVueInstructionsWebview();
                        }
                        
                        InstructionsWebView.Hidden = false;

                        // Inspection time shows the inactive view behind the instructions and
                        // restarts the frame count used by DisplayFired.
                        if (ViewModel.Test.IsInspectionTime())
                        {
                            InactiveView.Hidden = false;
                            FramesSinceInactiveViewHidden = 0;
                        }

                        // Even though webview is loaded last, somehow it appears behind inactive view. So bring into focus.
                        View.BringSubviewToFront(InstructionsWebView);
                        
                        // Pushing the buttons back keeps them under the instructions and other
                        // views until the mask appears again.
                        View.SendSubviewToBack(LeftBtn);
                        View.SendSubviewToBack(RightBtn);
                    }
                    break;
                    
            }
        }

        /// <summary>
        /// Called once per screen refresh by the display link; returns early unless a stimulus is
        /// visible, the refresh delay is still unmeasured (always for inspection time), and the
        /// stimulus frame count is below its limit.
        /// </summary>
        public void DisplayFired()
        {
            if ((!ViewModel.OrangeAppeared && !ViewModel.ActionImageAppeared) ||
                (ViewModel.CurrentTrialRefreshCaptured && !ViewModel.Test.IsInspectionTime()) ||
                (ViewModel.NumberOfFramesSinceFirstStimShown >= ViewModel.StimulusNumberOfFrames))
            {
                return;
            }

            // The first two frames after a reset, or any frame where the view model wants the
            // inactive view gone but it is still visible, only hide the inactive view. With the
            // counter at 0, frames one and two raise it to 1 and 2 and return; frame three
            // measures.
            if ((!ViewModel.IsInactiveViewShown && !InactiveView.Hidden) || FramesSinceInactiveViewHidden < 2)
            {
                FramesSinceInactiveViewHidden++;
                InactiveView.Hidden = true;
                return;
            }

            if (ViewModel.Test.IsInspectionTime())
            {
                // Counts only frames where the real stimulus image is showing, not the mask.
                if (ViewModel.ActionImageAppeared && ViewModel.ActionImageName != "InspectionTimeMasked")
                {
                    ViewModel.NumberOfFramesSinceFirstStimShown++;
                }

                // For example, with a limit of 3, the third counted frame switches to the mask and
                // schedules the end; the next call returns at the top because the count has
                // reached the limit.
                if (ViewModel.NumberOfFramesSinceFirstStimShown >= ViewModel.StimulusNumberOfFrames)
                {
                    ViewModel.ActionImageName = "InspectionTimeMasked";
                    // Aim to fire test end event within the next paint cycle.
                    ViewModel.ScheduleInspectionTimeTestToEnd().ConfigureAwait(false);
                }
            }

            // Example: if the stimulus was stamped at 1,000 ms and this frame runs at 1,017 ms,
            // the adjustment stored is 17 ms. Outside inspection time the captured flag stops any
            // later frame from overwriting it.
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

            // Invalidating removes the display link from the run loop so DisplayFired stops;
            // clearing the field lets ViewWillAppear build a new one.
            if (displayLink != null)
            {
                displayLink.Invalidate();
                displayLink = null;
            }
        }

        /// <summary>
        /// Reports this screen as fixed in landscape-right.
        /// </summary>
        public override UIInterfaceOrientation InterfaceOrientation => UIInterfaceOrientation.LandscapeRight;

        public override void ViewDidDisappear(bool animated)
        {
            base.ViewDidDisappear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {
            base.ReleaseDesignerOutlets();

            // The image is disposed before its view, and each outlet is set to null, so a later
            // call skips outlets already released.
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

            if (LeftBtn != null)
            {
                LeftBtn.Dispose();
                LeftBtn = null;
            }

            if (RightBtn != null)
            {
                RightBtn.Dispose();
                RightBtn = null;
            }
        }
    }
}

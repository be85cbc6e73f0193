/*
 * Runs the inspection-time test screen, timing the stimulus by display frames instead of
 * wall-clock delays. A CADisplayLink created on each appearance calls DisplayFired every refresh.
 * Once the view model reports the stimulus has appeared, DisplayFired hides InactiveView, waits
 * two frames and then counts stimulus frames. When the count reaches StimulusNumberOfFrames, it
 * swaps in the mask image and schedules the test's end. A PropertyChanged handler, subscribed and
 * unsubscribed around each appearance, restacks the answer buttons when the mask shows and brings
 * up the instructions web view.
 */
using CoreAnimation;
using Foundation;
using CoreFoundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Binding;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Ixvabex.Mobile.Core.Services.Interface;
using MvvmCross.Platforms.Ios.Views;
using Serilog;
using Serilog.Extensions.Logging;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Delegates;
using Ixvabex.Mobile.iOS.Exceptions;
using System;
using Ixvabex.Mobile.Core.DataEntities;
using System.ComponentModel;
using UIKit;
using Ixvabex.Common.Libraries.Extensions;

namespace Ixvabex.Mobile.iOS.Controllers
{
	[MvxFromStoryboard("InspectionTimeTest")]
	[MvxChildPresentation]
	[Register("InspectionTimeTestViewController")]
	public class InspectionTimeTestViewController : TestViewController<InspectionTimeTestViewModel>
	{
		/// <summary>
		/// Per-frame timer, created in ViewWillAppear and invalidated and nulled in
		/// ViewWillDisappear.
		/// </summary>
		CADisplayLink displayLink;
		/// <summary>
		/// Counts frames spent hiding InactiveView. It is reset to 0 whenever instructions are
		/// shown, and DisplayFired waits until it reaches 2 before counting stimulus frames.
		/// </summary>
		private int FramesSinceInactiveViewHidden { get; set; }

		public InspectionTimeTestViewController(IntPtr handle) : base(handle) { }

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

            // Falls back to the InspectionTimeLeft image when the view model has no image name
            // yet, before the binding is applied.
            ActionImageView.Image = UIImage.FromBundle(ViewModel.ActionImageName ?? "InspectionTimeLeft");

            var bindingSet = this.CreateBindingSet<InspectionTimeTestViewController, InspectionTimeTestViewModel>();
            bindingSet.Bind<UIImageView>(InactiveView).For(p => p.Image).To(vm => vm.InactiveViewImageName).WithConversion("UIImage");
            bindingSet.Bind<UIImageView>(ActionImageView).For(p => p.Image).To(vm => vm.ActionImageName).WithConversion("UIImage");
            bindingSet.Bind<UIButton>(LeftBtn).To(vm => vm.LeftBtnCommand);
            bindingSet.Bind<UIButton>(RightBtn).To(vm => vm.RightBtnCommand);
            bindingSet.Apply();

            InactiveView.Hidden = false;
            ActionImageView.Hidden = false;
            CancelTestBtn.Enabled = true;
            View.BringSubviewToFront(CancelTestBtn);
            // Each SendSubviewToBack puts its view at the very bottom. After these calls the
            // stacking from the bottom is RightBtn, LeftBtn, ActionImageView, InactiveView, so the
            // answer buttons sit beneath the images.
            View.SendSubviewToBack(InactiveView);
            View.SendSubviewToBack(ActionImageView);
            View.SendSubviewToBack(LeftBtn);
            View.SendSubviewToBack(RightBtn);
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Made on each appearance, as ViewWillDisappear invalidates it.
            if (displayLink == null)
            {
                displayLink = CADisplayLink.Create(DisplayFired);
                // Common run-loop modes keep the link firing while touch tracking or scrolling is
                // in progress.
                displayLink.AddToRunLoop(NSRunLoop.Main, NSRunLoopMode.Common);
                displayLink.PreferredFramesPerSecond = 60; // 60 Hz / fps
            }
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActionImageName")
            {
                // When the view model reports the mask image, the answer buttons and cancel button
                // are raised above the images.
                if (ViewModel.ActionImageName == "InspectionTimeMasked")
                {
                    View.BringSubviewToFront(LeftBtn);
                    View.BringSubviewToFront(RightBtn);
                    View.BringSubviewToFront(CancelTestBtn);
                }
            }
            else if(e.PropertyName == "ShowInstructions")
            {
                if (ViewModel.ShowInstructions)
                {
                    // The instructions web view is built on first use. It is then shown over the
                    // test, InactiveView is restored, and the frame counter is reset so the next
                    // stimulus again waits two frames.
                    if (InstructionsWebView == null)
                    {
                        LoadVueInstructionsWebview();
                    }
                    InstructionsWebView.Hidden = false;
                    InactiveView.Hidden = false;
                    FramesSinceInactiveViewHidden = 0;
                    View.BringSubviewToFront(InstructionsWebView);
                    View.SendSubviewToBack(LeftBtn);
                    View.SendSubviewToBack(RightBtn);
                }
            }
        }

        public void DisplayFired()
        {
            // Does nothing until the stimulus has appeared, and stops acting once
            // NumberOfFramesSinceFirstStimShown reaches StimulusNumberOfFrames.
            if (ViewModel.ActionImageAppeared && ViewModel.NumberOfFramesSinceFirstStimShown < ViewModel.StimulusNumberOfFrames) // let's record screen refresh rates up to the number of frames the stim should appear
            {
                // The first frames after a reset take the else branch. From 0 the counter goes to
                // 1, then 2, while InactiveView is hidden, and only the third frame enters here.
                if ((ViewModel.IsInactiveViewShown || InactiveView.Hidden) && FramesSinceInactiveViewHidden >= 2)
                {
                    if (ViewModel.Test.IsInspectionTime())
                    {
                        if (ViewModel.ActionImageAppeared && ViewModel.ActionImageName != "InspectionTimeMasked")
                        {
                            ViewModel.NumberOfFramesSinceFirstStimShown++;
                        }
                        // Example with StimulusNumberOfFrames 3: counted frames raise the count to
                        // 1, 2, then 3. On that third counted frame the mask replaces the
                        // stimulus, and the test's end is scheduled without awaiting it.
                        if (ViewModel.NumberOfFramesSinceFirstStimShown >= ViewModel.StimulusNumberOfFrames) // Frames are zero-based
                        {
                            ViewModel.ActionImageName = "InspectionTimeMasked";
                            _ = ViewModel.ScheduleInspectionTimeTestToEnd();
                        }
                    }

                    // The adjustment is rewritten on every frame that reaches here, so it ends as
                    // the gap from StimulusAppearedOnMs to the last such refresh. For example, a
                    // stimulus at 1000 ms and a refresh at 1050 ms gives 50.
                    var refreshCaptured = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    ViewModel.CurrentTrialRefreshAdjustmentMs = refreshCaptured - ViewModel.StimulusAppearedOnMs;
                    ViewModel.CurrentTrialRefreshCaptured = true;
                }
                else
                {
                    FramesSinceInactiveViewHidden++;
                    InactiveView.Hidden = true;
                }
            }
        }

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);

			// Pairs with the subscription in ViewWillAppear, so repeated appearances do not stack
			// handlers.
			if (ViewModel != null)
			{
				ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			}

			// Cleanup for our display link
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

		[Outlet]
		UIImageView ActionImageView { get; set; }

		[Outlet]
		UIView ActiveView { get; set; }

		[Outlet]
		UIImageView InactiveView { get; set; }

		[Outlet]
		UIButton LeftBtn { get; set; }

		[Outlet]
		UIButton RightBtn { get; set; }

		protected override void ReleaseDesignerOutlets()
		{
			base.ReleaseDesignerOutlets();
			if (ActionImageView != null)
			{
				// The image is disposed and cleared before the view that holds it.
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

/*
 * Presents the cued Stroop test as a cue label followed by a coloured word, with the inactive view
 * bound to IsInactiveViewShown. ViewDidLoad fills both labels from the current Stimulus, starts a
 * display link on the main run loop and hides both labels until the property handler reveals one
 * of them. The handler switches between cue and word as IsShowingStimulus and IsTesting change,
 * and DisplayFired writes timing back into the view model on each screen refresh. The handler
 * lives from ViewWillAppear to ViewWillDisappear, while the display link is stopped only when the
 * screen is popped or dismissed.
 */
using System;
using System.ComponentModel;
using CoreAnimation;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Extensions;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("CuedStroopTest")]
    [MvxChildPresentation]
    [Register("CuedStroopTestViewController")]
    public class CuedStroopTestViewController : Controllers.TestViewController<CuedStroopTestViewModel>
    {
        /// <summary>
        /// Calls DisplayFired once per screen refresh, from ViewDidLoad until ViewDidDisappear
        /// invalidates it.
        /// </summary>
        private CADisplayLink displayLink;

        public CuedStroopTestViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            displayLink = CADisplayLink.Create(DisplayFired);
            // The common run loop modes keep the link firing while touches are being tracked.
            displayLink.AddToRunLoop(NSRunLoop.Main, NSRunLoopMode.Common);
            displayLink.PreferredFramesPerSecond = 60;

            // The stimulus is read only here; this controller does not refill the labels if
            // Stimulus changes later.
            CueLabel.Text = ViewModel.Stimulus.Cue;
            StimulusLabel.Text = ViewModel.Stimulus.Word;

            // A colour outside these four leaves the label's storyboard colour in place.
            switch (ViewModel.Stimulus.Color)
            {
                case CuedStroopColor.White:
                    StimulusLabel.TextColor = UIColor.White;
                    break;
                case CuedStroopColor.Green:
                    StimulusLabel.TextColor = UIColor.Clear.FromHexString("A3E489", 1);
                    break;
                case CuedStroopColor.Red:
                    StimulusLabel.TextColor = UIColor.Clear.FromHexString("FF7A7A", 1);
                    break;
                case CuedStroopColor.Blue:
                    StimulusLabel.TextColor = UIColor.Clear.FromHexString("87C9FF", 1);
                    break;
            }

            CueLabel.Hidden = true;
            StimulusLabel.Hidden = true;

            var set = this.CreateBindingSet<CuedStroopTestViewController, CuedStroopTestViewModel>();

            set.Bind(InactiveView)
                .For(p => p.Hidden)
                .To(vm => vm.IsInactiveViewShown)
                .WithConversion("BoolNegation");

            set.Apply();

            // BringSubviewToFront draws the cancel button above all of its sibling views.
            CancelTestBtn.Enabled = true;
            View.BringSubviewToFront(CancelTestBtn);
        }

        public override void ViewWillAppear(bool animated)
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.ViewWillAppear(animated);
        }

        public override void ViewWillDisappear(bool animated)
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            base.ViewWillDisappear(animated);
        }

        public override void ViewDidDisappear(bool animated)
        {
            // The link is torn down only on a pop or a dismissal, not when another screen covers
            // this one, so it keeps firing underneath a pushed screen.
            if (IsMovingFromParentViewController || IsBeingDismissed)
            {
                displayLink?.Invalidate();
                displayLink = null;
            }
            base.ViewDidDisappear(animated);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsShowingStimulus):
                case nameof(ViewModel.IsTesting):
                    {
                        // While the inactive view is shown, either the cue or the word is visible,
                        // chosen by IsShowingStimulus; otherwise both are hidden.
                        if (ViewModel.IsInactiveViewShown)
                        {
                            if (ViewModel.IsShowingStimulus)
                            {
                                CueLabel.Hidden = true;
                                StimulusLabel.Hidden = false;
                            }
                            else
                            {
                                CueLabel.Hidden = false;
                                StimulusLabel.Hidden = true;
                            }
                        }
                        else
                        {
                            StimulusLabel.Hidden = true;
                            CueLabel.Hidden = true;
                        }
                    }
                    break;
                default: break;
            }


        }

        //This is called on every screen refresh. It records the delay between the stimulus appearing and the next refresh,
        //and for the inspection time test it counts the frames the stimulus has been shown
        public void DisplayFired()
        {
            // Nothing is measured until either the orange marker or the action image has appeared.
            if (!ViewModel.OrangeAppeared && !ViewModel.ActionImageAppeared)
            {
                return;
            }

            // Because && binds before ||, this returns when the refresh is already captured for
            // any test other than inspection time, or when the frame count has reached
            // StimulusNumberOfFrames for any test. Inspection time therefore keeps counting frames
            // after the first capture.
            if (ViewModel.CurrentTrialRefreshCaptured
                && ViewModel.Test != Tests.InspectionTime
                || ViewModel.NumberOfFramesSinceFirstStimShown >= ViewModel.StimulusNumberOfFrames)
            {
                return;
            }


            if (ViewModel.Test == Tests.InspectionTime)
            {
                if (ViewModel.ActionImageAppeared && ViewModel.ActionImageName != "InspectionTimeMasked")
                {
                    // Frames are counted only while the unmasked image is up. With
                    // StimulusNumberOfFrames 3, the third counted refresh masks the image and
                    // schedules the end of the test.
                    ViewModel.NumberOfFramesSinceFirstStimShown++;
                }

                // stop the test here
                if (ViewModel.NumberOfFramesSinceFirstStimShown >= ViewModel.StimulusNumberOfFrames)
                {
                    ViewModel.ActionImageName = "InspectionTimeMasked";
                    ViewModel.ScheduleInspectionTimeTestToEnd().ConfigureAwait(false);
                }
            }

            // Holds the current Unix time in milliseconds. The subtraction below turns it into the
            // delay from StimulusAppearedOnMs to this refresh; for example, 1000 and 1016 give 16.
            var fromOrangeAppearedToNow = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            ViewModel.CurrentTrialRefreshAdjustmentMs = fromOrangeAppearedToNow - ViewModel.StimulusAppearedOnMs;
            // For inspection time this is rewritten on every refresh that passes the checks above,
            // so the adjustment ends up as the delay to the last such refresh.
            ViewModel.CurrentTrialRefreshCaptured = true;
        }

        [Outlet]
        private UIImageView ActionImageView { get; set; }

        [Outlet]
        private UIImageView InactiveView { get; set; }

        [Outlet]
        private UILabel CueLabel { get; set; }

        [Outlet]
        private UILabel StimulusLabel { get; set; }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}

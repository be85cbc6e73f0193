/*
 * Runs the iOS screen of a neuromotor test on top of the shared test controller, binding the shape
 * image, Done button and shape visibility to the view model. When the first triangle step
 * completes, it swaps in the second triangle image. DisplayFired is meant to run on each display
 * frame. It reads view model flags to decide whether to act, counts shown frames and masks the
 * stimulus for the inspection time test, and stores the delay between the stimulus appearing and
 * the frame. The PropertyChanged handler added in ViewDidLoad is removed in ViewWillDisappear.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CoreAnimation;
using Foundation;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.ViewModels;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard(StoryboardName = "NeuromotorTest")]
    [MvxChildPresentation]
    [Register(nameof(NeuromotorTestViewController))]
    public class NeuromotorTestViewController : TestViewController<NeuromotorTestViewModel>
    {
        private CADisplayLink displayLink;

        #region Constructors
        public NeuromotorTestViewController(nint handle) : base(handle)
        {
        }
        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var bindingSet = this.CreateBindingSet<NeuromotorTestViewController, NeuromotorTestViewModel>();
            bindingSet.Bind(ShapeView).For(p => p.Image)
                   .To(vm => vm.ShapeImageName)
                   .WithConversion("UIImage", null);
            bindingSet.Bind(DoneButton).To(vm => vm.DoneCommand);
            // The shape stays hidden while ShowInstructions is true.
            bindingSet.Bind(ShapeView).For(p => p.Hidden).To(vm => vm.ShowInstructions);
            bindingSet.Apply();
            
            //allow user to press cancel command once tutorial animation ends. Binding interprets background color of 'enabled' button differently.
            CancelTestBtn.Enabled = true;
            View.BringSubviewToFront(CancelTestBtn);
            // This handler is detached in ViewWillDisappear, so updates stop once the screen goes
            // away.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            // Guards against a view model that was never set before the handler is detached.
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.TriangleStep1Complete):
                    if (ViewModel.TriangleStep1Complete)
                    {
                        // This sets the image directly rather than through ShapeImageName, and
                        // only the change to true has an effect.
                        ShapeView.Image = UIImage.FromBundle("NeuroTriangle2");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns early if neither stimulus has appeared yet, or if the frame budget is used up.
        /// It also returns once this trial's refresh is captured, except in the inspection time
        /// test, which keeps running on every frame until the budget is reached.
        /// </summary>
        public void DisplayFired()
        {
            // only do things on the first display frame pass after receiving the "visual refresh" event
            if (!(ViewModel.OrangeAppeared || ViewModel.ActionImageAppeared) ||
                (ViewModel.CurrentTrialRefreshCaptured && ViewModel.Test != Tests.InspectionTime) || 
                (ViewModel.NumberOfFramesSinceFirstStimShown >= ViewModel.StimulusNumberOfFrames))
            {
                return;
            }

            if (ViewModel.Test == Tests.InspectionTime)
            {
                // Frames are counted only while the action image is shown unmasked. With
                // StimulusNumberOfFrames at 2, the second counted frame masks the image, and the
                // next call returns at the guard.
                if (ViewModel.ActionImageAppeared && ViewModel.ShapeImageName != "InspectionTimeMasked")
                {
                    ViewModel.NumberOfFramesSinceFirstStimShown++;
                }

                //for inspection time, only show the first image of the stimulus for a couple frames and then mask it
                if (ViewModel.NumberOfFramesSinceFirstStimShown >= ViewModel.StimulusNumberOfFrames)
                {
                    ViewModel.ShapeImageName = "InspectionTimeMasked";
                    // The ending is started without awaiting it, so the frame callback returns at
                    // once.
                    ViewModel.ScheduleInspectionTimeTestToEnd().ConfigureAwait(false);
                }
            }

            // If the stimulus appeared at 1000 ms and this frame runs at 1016 ms, the adjustment
            // is 16. In the inspection time test, this value is rewritten on each call that passes
            // the guard.
            var timeNow = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            ViewModel.CurrentTrialRefreshAdjustmentMs = timeNow - ViewModel.StimulusAppearedOnMs;
            //i.e., System Delay
            ViewModel.CurrentTrialRefreshCaptured = true;
        }

        #region View outlets
        [Outlet]
        UIImageView ShapeView { get; set; }
        [Outlet]
        UIButton DoneButton { get; set; }
        #endregion

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}

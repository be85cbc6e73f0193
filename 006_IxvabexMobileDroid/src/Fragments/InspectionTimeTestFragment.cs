/*
 * Runs the inspection time test screen: an inactive image, then an action image shown for a
 * counted number of frames, then a mask, with left and right answer buttons. Visibility and
 * commands are bound to the view model. PropertyChanged swaps the action image drawable and lifts
 * the controls above the mask. A nested draw listener counts frames, records how late the stimulus
 * was drawn, and switches to the mask after StimulusNumberOfFrames + 1 counted draws. A handler
 * then keeps the view redrawing.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Gms.Samples.Vision.Ocrreader;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvvmCross.Platforms.Android.Presenters.Attributes.MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", addToBackStack:true, popBackStack:MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Pop)]
    public class InspectionTimeTestFragment : TestFragment<InspectionTimeTestViewModel>
    {
        protected View ReactionBg { get; set; }

        protected ImageView ActionImageView { get; set; }

        protected ImageView InactiveView { get; set; }

        protected Button LeftBtn { get; set; }

        protected Button RightBtn { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_inspectionTimeTest, null);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            ReactionBg = View.FindViewById(Resource.Id.reactionBg);
            ActionImageView = View.FindViewById<ImageView>(Resource.Id.actionImage);
            InactiveView = View.FindViewById<ImageView>(Resource.Id.inactiveView);
            LeftBtn = View.FindViewById<Button>(Resource.Id.leftButton);
            RightBtn = View.FindViewById<Button>(Resource.Id.rightButton);

            // BindHidden with BoolNegation hides each image view while its flag is false and shows
            // it while the flag is true. The buttons are bound to the view model's commands.
            var set = this.CreateBindingSet<InspectionTimeTestFragment, InspectionTimeTestViewModel>();
            set.Bind(InactiveView).For(p => p.BindHidden()).To(vm => vm.IsInactiveViewShown).WithConversion("BoolNegation");
            set.Bind(ActionImageView).For(p => p.BindHidden()).To(vm => vm.ActionImageAppeared).WithConversion("BoolNegation");
            set.Bind(LeftBtn).To(vm => vm.LeftBtnCommand);
            set.Bind(RightBtn).To(vm => vm.RightBtnCommand);
            set.Apply();

            CancelTestBtn.Alpha = 1;
            CancelTestBtn.Enabled = true;
            CancelTestBtn.Visibility = ViewStates.Visible;
            CancelTestBtn.BringToFront();


            // GetIdentifier returns 0 when no drawable with that lowercased name exists. In that
            // case the name is logged and GetDrawable is never called.
            var imgName = Resources.GetIdentifier(ViewModel.InactiveViewImageNameLower.ToLower(), "drawable", Activity.PackageName);
            var drawable = imgName != 0 ? Context.GetDrawable(imgName) : null;
            if (drawable != null)
            {
                InactiveView.SetImageDrawable(drawable);
                InactiveView.BringToFront();
            }
            else
            {
                System.Console.WriteLine("Drawable not found! " + ViewModel.InactiveViewImageName);
            }

            // Removed again in OnDestroyView.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            view.RequestLayout();
        }

        public override void OnDestroyView()
        {
            try
            {
                if (ViewModel != null)
                {
                    // Exceptions while unsubscribing are logged so base.OnDestroyView still runs.
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
            }

            base.OnDestroyView();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = ViewModel;
            switch (e.PropertyName)
            {
                case nameof(viewModel.ActionImageName):
                case nameof(viewModel.ActionImageAppeared):

                    // Either property change first syncs the inactive image: Visible and on top,
                    // or Gone so that it takes no space.
                    if (ViewModel.IsInactiveViewShown)
                    {
                        InactiveView.Visibility = ViewStates.Visible;
                        InactiveView.BringToFront();
                    }
                    else
                    {
                        InactiveView.Visibility = ViewStates.Gone;
                    }

                    // Returning ends the handler, so no drawable is loaded while the action image
                    // is hidden.
                    if (!viewModel.ActionImageAppeared)
                    {
                        return;
                    }

                    // Drawables are looked up by the lowercased action image name.
                    var imgName = Resources.GetIdentifier(viewModel.ActionImageNameLower.ToLower(), "drawable", Activity.PackageName);
                    var img = Context.GetDrawable(imgName);
                    if (img != null)
                    {
                        ActionImageView.SetImageDrawable(img);

                        // For the mask, each BringToFront call puts its view above the earlier
                        // ones. The mask covers the stimulus, the buttons and the top wrapper sit
                        // above it, and the cancel button ends up topmost and enabled.
                        if (viewModel.ActionImageName == "InspectionTimeMasked")
                        {
                            ActionImageView.BringToFront();
                            LeftBtn.BringToFront();
                            RightBtn.BringToFront();

                            if (TopWrapper != null)
                            {
                                TopWrapper.Visibility = ViewStates.Visible;
                                TopWrapper.BringToFront();
                            }

                            CancelTestBtn.BringToFront();
                            CancelTestBtn.Enabled = true;
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("Drawable not found! " + viewModel.ActionImageName);
                    }
                    break;
            }
        }

        /// <summary>
        /// Replaces any earlier listener with a fresh one bound to the current ViewModel, so only
        /// one listener counts frames. It then posts the first message, which invalidates the view
        /// and starts the draw loop.
        /// </summary>
        protected override void RefreshOnDrawListeners()
        {
            this.View.ViewTreeObserver.RemoveOnDrawListener(OnDrawListener);
            OnDrawListener = new InspectionTimeTestOnDrawListener(ViewModel, this.View);
            this.View.ViewTreeObserver.AddOnDrawListener(OnDrawListener);
            ((InspectionTimeTestOnDrawListener)OnDrawListener).mHandler.SendEmptyMessage(1);
        }

        protected override void RemoveOnDrawListeners()
        {
            // Null-conditional calls make this do nothing when the view or its observer is gone.
            this.View?.ViewTreeObserver?.RemoveOnDrawListener(OnDrawListener);
        }

        /// <summary>
        /// Follows the same frame-counting scheme as CuedStroopTestOnDrawListener, but it is driven
        /// by IsInspectionTime and has no once-only guard on the refresh capture.
        /// </summary>
        private class InspectionTimeTestOnDrawListener : Java.Lang.Object, ViewTreeObserver.IOnDrawListener
        {
            private InspectionTimeTestViewModel ViewModel { set; get; }
            /// <summary>
            /// Public so RefreshOnDrawListeners can post the first message.
            /// </summary>
            public MyHandler mHandler;
            private View View { set; get; }

            public InspectionTimeTestOnDrawListener(TestViewModel viewModel, View view) : base()
            {
                try
                {
                    // A view model of another type is logged, and ViewModel stays unset.
                    ViewModel = (InspectionTimeTestViewModel)viewModel;
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex);
                }

                mHandler = new MyHandler(view);
            }

            public void OnDraw()
            {
                // The outer test already ensures the action image is up and the count is below the
                // limit. The inner repeat therefore only adds the check that the mask is not yet
                // showing.
                if (ViewModel.ActionImageAppeared && ViewModel.NumberOfFramesSinceFirstStimShown < (ViewModel.StimulusNumberOfFrames + 1))
                {
                    if (ViewModel.Test.IsInspectionTime())
                    {
                        if (ViewModel.ActionImageAppeared && ViewModel.ActionImageName != "InspectionTimeMasked" && ViewModel.NumberOfFramesSinceFirstStimShown < (ViewModel.StimulusNumberOfFrames + 1))
                        {
                            ViewModel.NumberOfFramesSinceFirstStimShown++;
                        }

                        // Example with StimulusNumberOfFrames 1: the first draw counts 1 and the
                        // second counts 2, which reaches the limit, so the mask name is set and
                        // the end is scheduled. A third draw falls to the else branch.
                        if (ViewModel.NumberOfFramesSinceFirstStimShown >= (ViewModel.StimulusNumberOfFrames + 1))
                        {
                            ViewModel.ActionImageName = "InspectionTimeMasked";
                            ViewModel.ScheduleInspectionTimeTestToEnd();
                        }
                    }

                    // The delay is recomputed on every counted draw, so the value kept comes from
                    // the last one.
                    long unixTimeMilliseconds = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                    ViewModel.CurrentTrialRefreshAdjustmentMs = unixTimeMilliseconds - ViewModel.StimulusAppearedOnMs;
                    ViewModel.CurrentTrialRefreshCaptured = true;
                    mHandler.SendEmptyMessage(1);
                }
                else
                {
                    // Keeps the redraw loop running after counting stops, for as long as the image
                    // is up or the test is an inspection time test.
                    if (ViewModel.ActionImageAppeared || ViewModel.Test.IsInspectionTime())
                    {
                        mHandler.SendEmptyMessage(1);
                    }
                }
            }
        }

        /// <summary>
        /// Each message invalidates the view, which triggers another draw and another OnDraw; the
        /// message code is never read.
        /// </summary>
        private class MyHandler : Handler
        {
            public View View { get; set; }

            public MyHandler(View view)
            {
                View = view;
            }

            public override void HandleMessage(Message msg)
            {
                base.HandleMessage(msg);
                View.Invalidate();
            }

        }
    }
}

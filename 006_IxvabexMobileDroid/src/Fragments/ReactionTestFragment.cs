using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", true)]
    public class ReactionTestFragment : TestFragment<ReactionTestViewModel>
    {
        protected View ReactionBg { get; set; }
        protected View ReactionBgOrange { get; set; }

        protected ImageView ActionImageView { get; set; }
        protected Button LeftBtn { get; set; }
        protected Button RightBtn { get; set; }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_test, null);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // View is the root returned by OnCreateView, so these lookups search the fragment_test
            // layout.
            ReactionBg = View.FindViewById(Resource.Id.reactionBg);
            ReactionBgOrange = View.FindViewById(Resource.Id.reactionBgOrange);

            ActionImageView = View.FindViewById<ImageView>(Resource.Id.actionImage);
            LeftBtn = View.FindViewById<Button>(Resource.Id.leftButton);
            RightBtn = View.FindViewById<Button>(Resource.Id.rightButton);

            var set = this.CreateBindingSet<ReactionTestFragment, ReactionTestViewModel>();
            // BoolNegation turns each flag into "hidden", so a view is shown only while its
            // view-model flag is true.
            set.Bind(ReactionBg).For(p => p.BindHidden()).To(vm => vm.IsInactiveViewShown).WithConversion("BoolNegation");
            set.Bind(ReactionBgOrange).For(p => p.BindHidden()).To(vm => vm.OrangeAppeared).WithConversion("BoolNegation");
            set.Bind(ActionImageView).For(p => p.BindHidden()).To(vm => vm.ActionImageAppeared).WithConversion("BoolNegation");


            set.Apply();

            if (LeftBtn != null)
            {
                LeftBtn.Click += LeftBtnClicked;
            }
            if (RightBtn != null)
            {
                RightBtn.Click += RightBtnClicked;
            }

            // The cancel button is forced visible and on top so a trial can always be abandoned.
            CancelTestBtn.Alpha = 1;
            CancelTestBtn.Enabled = true;
            CancelTestBtn.Visibility = ViewStates.Visible;
            CancelTestBtn.BringToFront();

            // Answer buttons start disabled; only the masked inspection-time image enables them.
            if (LeftBtn != null)
            {
                LeftBtn.Enabled = false;
            }
            if (RightBtn != null)
            {
                RightBtn.Enabled = false;
            }

            // Unsubscribed in OnDestroyView, so a recreated view never receives the same event
            // twice.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            view.RequestLayout();
        }

        private void LeftBtnClicked(object sender, EventArgs e)
        {
            if (LeftBtn != null)
            {
                // Both buttons are disabled before the command runs, so a second tap cannot record
                // another answer for the same trial.
                LeftBtn.Enabled = false;
                RightBtn.Enabled = false;
            }
            ViewModel.LeftBtnCommand.Execute();
        }

        private void RightBtnClicked(object sender, EventArgs e)
        {
            if (RightBtn != null)
            {
                RightBtn.Enabled = false;
                LeftBtn.Enabled = false;
            }
            ViewModel.RightBtnCommand.Execute();
        }

        public override void OnDestroyView()
        {
            try
            {
                // ViewModel may already be null during teardown; failures are logged without
                // rethrowing so base.OnDestroyView still runs.
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
            }

            catch (Exception ex) { Ixvabex.Mobile.Core.DebugHelper.DebugException(ex, false); }

            base.OnDestroyView();
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ReactionTestViewModel vm = ViewModel;
            int resourceID;
            Android.Graphics.Drawables.Drawable drawable;

            switch (e.PropertyName)
            {
                case "ActionImageName":
                case "ActionImageAppeared":
                    if (vm.ActionImageAppeared)
                    {
                        // The image name is lowered to match Android drawable resource names;
                        // GetIdentifier returns 0 when nothing matches, which leads to the
                        // "Drawable not found" branch.
                        resourceID = Resources.GetIdentifier(vm.ActionImageNameLower.ToLower(), "drawable", Activity.PackageName);
                        drawable = resourceID != 0 ? Context.GetDrawable(resourceID) : null;

                        if (drawable != null)
                        {
                            this.ActionImageView.SetImageDrawable(drawable);

                            // If this is the inspection time test, we need to enable the buttons once we
                            // put up the masked inspection image
                            if (vm.ActionImageName == "InspectionTimeMasked" && ViewModel.Test.IsInspectionTime())
                            {
                                // The image, answer buttons, top bar and cancel button are brought
                                // to front in this order, so the cancel button ends up topmost.
                                ActionImageView.BringToFront();

                                LeftBtn.BringToFront();
                                RightBtn.BringToFront();

                                if (LeftBtn != null)
                                {
                                    LeftBtn.Enabled = true;

                                }
                                if (RightBtn != null)
                                {
                                    RightBtn.Enabled = true;
                                }

                                if(TopWrapper != null)
                                {
                                    TopWrapper.Visibility = ViewStates.Visible;
                                    TopWrapper.BringToFront();
                                }

                                CancelTestBtn.BringToFront();
                                CancelTestBtn.Enabled = true;
                            }
                            // Otherwise, we need to keep the buttons disabled until after the trial ends
                            else
                            {
                                // Any stimulus other than the inspection-time mask keeps the
                                // answer buttons disabled.
                                if (LeftBtn != null)
                                {
                                    LeftBtn.Enabled = false;
                                }
                                if (RightBtn != null)
                                {
                                    RightBtn.Enabled = false;
                                }

                            }
                        }
                        else
                        {
                            Console.WriteLine("Drawable not found! " + vm.ActionImageName);
                        }

                    }
                    else // !vm.ActionImageAppeared
                    {
                        // Hiding the stimulus always disables answering.
                        if (LeftBtn != null)
                        {
                            LeftBtn.Enabled = false;
                        }
                        if (RightBtn != null)
                        {
                            RightBtn.Enabled = false;
                        }
                    }
                    break;
            }
        }

        protected override void RefreshOnDrawListeners()
        {
            // The old listener is removed before a new one is added, so only one listener per view
            // ever writes the trial's refresh timing.
            View.ViewTreeObserver.RemoveOnDrawListener(OnDrawListener);
            // Any message sent to the handler invalidates the view, which forces another draw and
            // restarts the OnDraw loop.
            OnDrawListener = new ReactionTestOnDrawListener(ViewModel, View);
            View.ViewTreeObserver.AddOnDrawListener(OnDrawListener);
            ((ReactionTestOnDrawListener)OnDrawListener).mHandler.SendEmptyMessage(1);
        }

        protected override void RemoveOnDrawListeners()
        {
            // Null-conditional because this can run after the view is gone.
            View?.ViewTreeObserver?.RemoveOnDrawListener(OnDrawListener);
        }

        /// <summary>
        /// This is our custom OnDrawListener class for the ReactionTestViewModel. OnDraw is called immediately
        /// after the test image is drawn to the screen. We use the contents of this method to record the length
        /// of the monitor refresh on the current trial.
        /// </summary>
        private class ReactionTestOnDrawListener : Java.Lang.Object, ViewTreeObserver.IOnDrawListener
        {
            public MyHandler mHandler;
            private ReactionTestViewModel ViewModel { get; set; }
            private View View { get; set; }

            public ReactionTestOnDrawListener(TestViewModel viewModel, View view)
            {
                try
                {
                    // If the cast fails, ViewModel stays null and OnDraw will throw on its first
                    // access.
                    ViewModel = (ReactionTestViewModel)viewModel;
                }
                catch (Exception ex) { Ixvabex.Mobile.Core.DebugHelper.DebugException(ex, false); }

                mHandler = new MyHandler(view);
            }

            public void OnDraw()
            {
                // If the orange bg or the stim aren't showing, or if the current trial is set in the viewmodel,
                // or if the flood timer has run out, get out of this method.
                if ((!ViewModel.OrangeAppeared && !ViewModel.ActionImageAppeared) ||
                    (ViewModel.CurrentTrialRefreshCaptured && !ViewModel.Test.IsInspectionTime()) ||
                    ViewModel.NumberOfFramesSinceFirstStimShown >= ViewModel.StimulusNumberOfFrames + 1)
                {
                    // If the stim is showing or it's the inspection time test, send
                    // a message to the main activity to invalidate/redraw.
                    if (ViewModel.ActionImageAppeared || ViewModel.Test.IsInspectionTime())
                    {
                        // Keeps frames coming while the stimulus is shown so the next draw is
                        // counted.
                        mHandler.SendEmptyMessage(1);
                    }

                    return;
                }

                // If we are doing the inspection time test, use the frames while the flood
                // is visible to determine when to switch the image to the mask.
                if (ViewModel.Test.IsInspectionTime())
                {
                    // Increment the number of frames for the stim while flood is showing.
                    // When it hits the value of 'number of frames', switch the view to the mask.
                    // When the mask is visible, the code below the if block below will get executed
                    // and the flood will still be visible until the end of the refresh. This
                    // is how this specific implementation makes use of the flood.
                    if (ViewModel.ActionImageAppeared && ViewModel.ActionImageName != "InspectionTimeMasked" &&
                        ViewModel.NumberOfFramesSinceFirstStimShown < ViewModel.StimulusNumberOfFrames + 1)
                    {
                        // Counts only frames drawn while the unmasked stimulus is up, capped at
                        // StimulusNumberOfFrames + 1.
                        ViewModel.NumberOfFramesSinceFirstStimShown++;
                    }

                    // Setting the name raises ActionImageName in the fragment, which swaps in the
                    // mask drawable and enables the buttons.
                    if (ViewModel.NumberOfFramesSinceFirstStimShown >= ViewModel.StimulusNumberOfFrames + 1)
                    {
                        // The image has not yet been changed to mask renders, do just that
                        // since at this point the image has reached the value of 'number of frames'
                        ViewModel.ActionImageName = "InspectionTimeMasked"; // Inspection Mask
                        ViewModel.ScheduleInspectionTimeTestToEnd();
                    }
                }

                // The rest of the code executes now that:
                //   1) For the inspection time test -- now that the mask is visible.
                //   2) For all other reaction tests -- because the refresh for the
                //      current trial has not been captured yet.

                // Get the current milliseconds from 1970 based on current system time and take
                // the difference from when the stimulus was displayed.
                long milliseconds = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                // Delay in ms from when the stimulus was set to this draw. For example, if the
                // stimulus appeared at 1000 and the draw happened at 1016, the adjustment is 16.
                ViewModel.CurrentTrialRefreshAdjustmentMs = milliseconds - ViewModel.StimulusAppearedOnMs;
                // Marks the trial as captured, so later draws in the same trial return early for
                // non-inspection tests.
                ViewModel.CurrentTrialRefreshCaptured = true;

                mHandler.SendEmptyMessage(1);
            }
        }

        /// <summary>
        /// Allows us to pass a message from the OnDraw Listener to the main activity
        /// so that it can invalidate/redraw.
        /// </summary>
        private class MyHandler : Handler
        {
            /// <summary>
            /// MyHandler is created on the UI thread, so it uses that thread's looper and
            /// Invalidate runs there.
            /// </summary>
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

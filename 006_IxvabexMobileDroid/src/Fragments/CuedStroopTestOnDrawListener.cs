/*
 * Uses the view tree's draw pass to time the first drawn frame of a stimulus. Each OnDraw reads
 * and updates timing and frame fields on a CuedStroopTestViewModel. It then posts a message to a
 * handler that invalidates the view, so the next draw calls OnDraw again.
 */
using System;
using Android.OS;
using Android.Views;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    public class CuedStroopTestOnDrawListener : Java.Lang.Object, ViewTreeObserver.IOnDrawListener
    {
        private CuedStroopTestViewModel ViewModel { set; get; }
        private MyHandler mHandler;

        private View View { set; get; }

        /// <summary>
        /// A view model of another type is logged by the catch instead of thrown, and ViewModel
        /// stays unset.
        /// </summary>
        public CuedStroopTestOnDrawListener(TestViewModel viewModel, View view):base()
        {
            try
            {
                ViewModel = (CuedStroopTestViewModel)viewModel;
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
            }
            
            mHandler = new MyHandler(view);
        }

        public void OnDraw()
        {
            // Enters while a stimulus is up and fewer than StimulusNumberOfFrames + 1 frames are
            // counted. For tests other than InspectionTimeMasked it enters only until the refresh
            // delay is captured once; that test recomputes the delay on every counted frame.
            if ((ViewModel.OrangeAppeared || ViewModel.ActionImageAppeared) && (!ViewModel.CurrentTrialRefreshCaptured || ViewModel.Test == Tests.InspectionTimeMasked) && ViewModel.NumberOfFramesSinceFirstStimShown < (ViewModel.StimulusNumberOfFrames + 1))
            {
                if (ViewModel.Test == Tests.InspectionTimeMasked)
                {
                    // Example with StimulusNumberOfFrames 2: successive draws raise the count to
                    // 1, 2, then 3. On the third draw the count reaches the limit of 3, so the
                    // mask image name is set and the end of the test is scheduled.
                    if (ViewModel.ActionImageAppeared && ViewModel.ActionImageName != "InspectionTimeMasked" && ViewModel.NumberOfFramesSinceFirstStimShown < (ViewModel.StimulusNumberOfFrames + 1))
                    {
                        ViewModel.NumberOfFramesSinceFirstStimShown++;
                    }

                    if (ViewModel.NumberOfFramesSinceFirstStimShown >= (ViewModel.StimulusNumberOfFrames + 1))
                    {
                        ViewModel.ActionImageName = "InspectionTimeMasked";
                        ViewModel.ScheduleInspectionTimeTestToEnd();
                    }
                }

                long unixTimeMilliseconds = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                // Milliseconds from the recorded appearance time to this draw.
                ViewModel.CurrentTrialRefreshAdjustmentMs = unixTimeMilliseconds - ViewModel.StimulusAppearedOnMs;
                ViewModel.CurrentTrialRefreshCaptured = true;
                mHandler.SendEmptyMessage(1);
            }
            else
            {
                // Keeps invalidating so that draws, and this check, continue.
                if (ViewModel.ActionImageAppeared || ViewModel.Test == Tests.InspectionTimeMasked)
                {
                    mHandler.SendEmptyMessage(1);
                }
            }
        }

        /// <summary>
        /// Redraws the view for each message; the message code is never read.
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

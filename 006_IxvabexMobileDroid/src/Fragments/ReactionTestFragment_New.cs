/*
 * Runs the reaction-test screen: bindings to ReactionTestViewModel_New flags show or hide three
 * stimulus views, and the action image is loaded by name whenever the view model reports it. A
 * draw listener, installed by RefreshOnDrawListeners, records once per trial how many milliseconds
 * passed between the stimulus appearing and the first frame drawn while it is active. It then uses
 * MyHandler to invalidate the view and force further frames, and RemoveOnDrawListeners detaches
 * it.
 */
using System;
using System.ComponentModel;

using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), Resource.Id.fragmentContainer, true, PopBackStack = MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Pop_Single)]
    public class ReactionTestFragment_New : TestFragment<ReactionTestViewModel_New>
    {
        protected View ReactionBg { get; set; }
        protected View ReactionBgOrange { get; set; }
        protected ImageView ActionImageView { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_test, null);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // These views are looked up through the activity rather than the fragment view, so the
            // ids must be unique within the activity.
            ReactionBg = Activity.FindViewById(Resource.Id.reactionBg);
            ReactionBgOrange = Activity.FindViewById(Resource.Id.reactionBgOrange);
            ActionImageView = Activity.FindViewById<ImageView>(Resource.Id.actionImage);

            var set = this.CreateBindingSet<ReactionTestFragment_New, ReactionTestViewModel_New>();
            // BoolNegation turns each flag into a hidden state, so a false flag hides the view;
            // for example, OrangeAppeared = false keeps the orange background hidden.
            set.Bind(ReactionBg).For(p => p.BindHidden()).To(vm => vm.IsInactiveViewShown).WithConversion("BoolNegation");
            set.Bind(ReactionBgOrange).For(p => p.BindHidden()).To(vm => vm.OrangeAppeared).WithConversion("BoolNegation");
            set.Bind(ActionImageView).For(p => p.BindHidden()).To(vm => vm.ActionImageAppeared).WithConversion("BoolNegation");
            set.Apply();

            // The cancel button is kept fully opaque, enabled and on top so it stays tappable over
            // the full-screen reaction views.
            CancelTestBtn.Alpha = 1;
            CancelTestBtn.Enabled = true;
            CancelTestBtn.Visibility = ViewStates.Visible;
            CancelTestBtn.BringToFront();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            view.RequestLayout();
        }

        public override void OnDestroyView()
        {
            // Any exception while unsubscribing is logged, so base.OnDestroyView still runs.
            try
            {
                if (ViewModel != null)
                {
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
            var vm = this.ViewModel;

            switch (e.PropertyName)
            {
                case "ActionImageName":
                case "ActionImageAppeared":
                    // Nothing is loaded while the image is hidden; a name change takes effect when
                    // ActionImageAppeared next becomes true.
                    if (!vm.ActionImageAppeared)
                        return;

                    // GetIdentifier returns 0 for an unknown drawable name, which maps to null and
                    // is only logged, so the previous image stays in place.
                    var imageId = Resources.GetIdentifier(vm.ActionImageNameLower.ToLower(), "drawable", Activity.PackageName);
                    var drawable = imageId != 0 ? Context.GetDrawable(imageId) : null;

                    if (drawable != null)
                    {
                        ActionImageView.SetImageDrawable(drawable);
                    }
                    else
                    {
                        System.Console.WriteLine("Drawable not found! " + vm.ActionImageName);
                    }

                    break;
            }
        }

        class ReactionTestOnDrawListener : Java.Lang.Object, ViewTreeObserver.IOnDrawListener
        {
            public MyHandler mHandler;

            ReactionTestViewModel_New ViewModel { get; set; }

            View View { get; set; }

            public ReactionTestOnDrawListener(TestViewModel viewModel, View view)
            {
                try
                {
                    // A view model of another TestViewModel type fails the cast; the exception is
                    // logged and ViewModel stays unset.
                    ViewModel = (ReactionTestViewModel_New)viewModel;
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex);
                }
                
                mHandler = new MyHandler(view);
            }

            public void OnDraw()
            {
                if (!ViewModel.OrangeAppeared && !ViewModel.ActionImageAppeared)
                {
                    // We have NOT yet activated any target, so no reason to redraw.
                    return;
                }

                if (ViewModel.CurrentTrialRefreshCaptured)
                {
                    // We had already captured a redraw for this active trial, so proceed.
                    if (ViewModel.ActionImageAppeared)
                    {
                        // if action icon is showing draw it. 
                        // just use the handler to draw the icon, orange flash is black during the first frame
                        mHandler.SendEmptyMessage(1);
                    }
                    return;
                }

                // We had NOT already captured a redraw for this active trial, so let's do so now.
                // Capture how many milliseconds have elapsed between now and when the stimulus appeared.
                long timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                // The delay is measured only on the first qualifying frame of a trial: a stimulus
                // at 10,000 ms and a first draw at 10,017 ms gives 17. The captured flag then
                // stops later frames from overwriting it.
                ViewModel.CurrentTrialRefreshAdjustmentMs = timestamp - ViewModel.StimulusAppearedOnMs;
                ViewModel.CurrentTrialRefreshCaptured = true;

                mHandler.SendEmptyMessage(1);
            }
        }

        /// <summary>
        /// Any message, whatever its code, invalidates the stored view, which schedules another
        /// draw and so another OnDraw call.
        /// </summary>
        class MyHandler : Handler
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

        /// <summary>
        /// Removes the current listener first so repeated calls don't stack listeners, then sends a
        /// message so a frame is drawn at once with the new listener.
        /// </summary>
        protected override void RefreshOnDrawListeners()
        {
            View.ViewTreeObserver.RemoveOnDrawListener(OnDrawListener);
            OnDrawListener = new ReactionTestOnDrawListener(ViewModel, View);
            View.ViewTreeObserver.AddOnDrawListener(OnDrawListener);
            ((ReactionTestOnDrawListener)OnDrawListener).mHandler.SendEmptyMessage(1);
        }

        protected override void RemoveOnDrawListeners()
        {
            // Null-safe, so it can run after the view has been torn down.
            View?.ViewTreeObserver?.RemoveOnDrawListener(OnDrawListener);
        }
    }
}

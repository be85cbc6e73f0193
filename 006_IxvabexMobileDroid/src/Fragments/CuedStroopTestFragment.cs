/*
 * Shows one cued Stroop trial. On view creation, the cue and word labels are filled from the view
 * model's Stimulus, and the word is coloured by its enum value. The reaction background's hidden
 * state is bound to the negation of IsInactiveViewShown. The cancel button and both labels are
 * then raised to the front. After that, changes to IsShowingStimulus or IsTesting run the same
 * visibility rule. While the inactive view is shown, exactly one label is visible. Otherwise both
 * labels are hidden. The handler is attached in OnViewCreated and detached in OnDestroyView, so it
 * stops reaching the views once they are torn down.
 */
using System.ComponentModel;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;

using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.ViewModels;

using AR = Ixvabex.Mobile.Droid.Resource;
using Color = System.Drawing.Color;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", true)]
    public class CuedStroopTestFragment : TestFragment<CuedStroopTestViewModel>
    {
        protected View ReactionBg { get; set; }
        protected TextView CueLabel { get; set; }
        protected TextView StimulusLabel { get; set; }

        public CuedStroopTestOnDrawListener _onDrawListener { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The view returned by the base call is discarded in favour of this binding-inflated
            // layout.
            var view = this.BindingInflate(Resource.Layout.fragment_cuedStroopTest, null);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            ReactionBg = View.FindViewById(Resource.Id.reactionBg);
            CueLabel = View.FindViewById<TextView>(Resource.Id.cueLabel);
            StimulusLabel = View.FindViewById<TextView>(Resource.Id.stimulusLabel);

            var vm = ViewModel;

            // The label texts are set once, from the stimulus present at view creation. The
            // handler below only watches the two flags, so a later change to Stimulus does not
            // reach these labels.
            CueLabel.Text = vm.Stimulus.Cue;
            StimulusLabel.Text = vm.Stimulus.Word;

            // A colour value without a case here leaves the text colour from the layout.
            switch (vm.Stimulus.Color)
            {
                case Common.Libraries.TestData.CuedStroopColor.Black:
                    StimulusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#000000"));
                    break;
                case Common.Libraries.TestData.CuedStroopColor.Green:
                    StimulusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#A3E489"));
                    break;
                case Common.Libraries.TestData.CuedStroopColor.Red:
                    StimulusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#FF7A7A"));
                    break;
                case Common.Libraries.TestData.CuedStroopColor.Blue:
                    StimulusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#87C9FF"));
                    break;
            }


            // Both labels start visible, whatever the view-model flags say, until the first
            // IsShowingStimulus or IsTesting change runs the handler.
            CueLabel.Visibility = ViewStates.Visible;
            StimulusLabel.Visibility = ViewStates.Visible;

            var set = this.CreateBindingSet<CuedStroopTestFragment, CuedStroopTestViewModel>();
            // BindHidden receives the negated flag. When IsInactiveViewShown is true, the value is
            // false and the background shows. When it is false, the background is hidden.
            set.Bind(ReactionBg).For(p => p.BindHidden()).To(x => x.IsInactiveViewShown).WithConversion("BoolNegation");
            set.Apply();

            // CancelTestBtn comes from the base fragment. It is forced visible, enabled and fully
            // opaque, then raised in front of its siblings.
            CancelTestBtn.Alpha = 1;
            CancelTestBtn.Enabled = true;
            CancelTestBtn.Visibility = ViewStates.Visible;
            CancelTestBtn.BringToFront();

            // The labels are raised after the button, so if they share its parent the stimulus
            // label ends up topmost.
            CueLabel.Alpha = 1;
            CueLabel.BringToFront();

            StimulusLabel.Alpha = 1;
            StimulusLabel.BringToFront();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            view.RequestLayout();
        }

        public override void OnDestroyView()
        {
            // Any failure while unsubscribing is only logged, so base.OnDestroyView still runs.
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
            }
            catch (System.Exception ex)
            {
                DebugHelper.DebugException(ex, false);
            }

            base.OnDestroyView();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = ViewModel;

            // Both cases apply the same rule. For example, with IsInactiveViewShown true and
            // IsShowingStimulus false, the cue becomes visible and raised, and the stimulus
            // becomes invisible.
            switch (e.PropertyName)
            {
                case nameof(CuedStroopTestViewModel.IsShowingStimulus):

                    if (vm.IsInactiveViewShown)
                    {
                        if (vm.IsShowingStimulus)
                        {
                            CueLabel.Visibility = ViewStates.Invisible;
                            StimulusLabel.Visibility = ViewStates.Visible;
                            StimulusLabel.Alpha = 1;
                            StimulusLabel.BringToFront();
                        }
                        else
                        {
                            CueLabel.Visibility = ViewStates.Visible;
                            StimulusLabel.Visibility = ViewStates.Invisible;
                            CueLabel.Alpha = 1;
                            CueLabel.BringToFront();
                        }

                    }
                    else
                    {
                        // With the inactive view not shown, neither label is visible, whatever
                        // IsShowingStimulus is.
                        StimulusLabel.Visibility = ViewStates.Invisible;
                        CueLabel.Visibility = ViewStates.Invisible;
                    }

                    break;
                // Repeating the rule on IsTesting re-syncs the labels when the testing state
                // changes, even though IsShowingStimulus did not change.
                case nameof(CuedStroopTestViewModel.IsTesting):

                    if (vm.IsInactiveViewShown)
                    {
                        if (vm.IsShowingStimulus)
                        {
                            CueLabel.Visibility = ViewStates.Invisible;
                            StimulusLabel.Visibility = ViewStates.Visible;
                            StimulusLabel.Alpha = 1;
                            StimulusLabel.BringToFront();
                        }
                        else
                        {
                            CueLabel.Visibility = ViewStates.Visible;
                            StimulusLabel.Visibility = ViewStates.Invisible;
                            CueLabel.Alpha = 1;
                            CueLabel.BringToFront();
                        }
                    }
                    else
                    {
                        StimulusLabel.Visibility = ViewStates.Invisible;
                        CueLabel.Visibility = ViewStates.Invisible;
                    }

                    break;
            }
        }
    }
}

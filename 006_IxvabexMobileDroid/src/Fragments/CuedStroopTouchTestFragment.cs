/*
 * Shows the cued Stroop touch test: a cue word, a colored stimulus word and four colored buttons.
 * The labels and buttons are looked up once, and each button's Touch event goes straight to a view
 * model handler. From then on the fragment follows the view model through PropertyChanged. It
 * toggles which labels and buttons are visible and rewrites label text and color when the stimulus
 * changes. Handlers attached in OnViewCreated are detached in OnDestroyView.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Samples.Vision.Ocrreader;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// Shown in the fragmentContainer of the TestBackStackViewModel host and pushed onto the back
    /// stack.
    /// </summary>
    [MvvmCross.Platforms.Android.Presenters.Attributes.MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", addToBackStack:true, popBackStack:MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Pop)]
    public class CuedStroopTouchTestFragment : TestFragment<CuedStroopTouchTestViewModel>
    {

        protected TextView CueLabel { get; set; }

        protected TextView StimulusLabel { get; set; }

        protected Button BlueButton { get; set; }

        protected Button GreenButton { get; set; }

        protected Button RedButton { get; set; }

        protected Button YellowButton { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The inflated view is not attached to container here; Android attaches whatever this
            // method returns.
            var view = this.BindingInflate(Resource.Layout.fragment_cuedStroopTouchTest, null);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            
            base.OnViewCreated(view, savedInstanceState);
            
            // View is the one returned by OnCreateView, so these lookups depend on the ids in
            // fragment_cuedStroopTouchTest.
            CueLabel = View.FindViewById<TextView>(Resource.Id.cueLabel);
            StimulusLabel = View.FindViewById<TextView>(Resource.Id.stimulusLabel);
            BlueButton = View.FindViewById<Button>(Resource.Id.blueSquare);
            GreenButton = View.FindViewById<Button>(Resource.Id.greenSquare);
            RedButton = View.FindViewById<Button>(Resource.Id.redSquare);
            YellowButton = View.FindViewById<Button>(Resource.Id.yellowSquare);

            // Fills the labels from the current Stimulus before any PropertyChanged arrives, so
            // the first trial already shows its text and color.
            SetStimulusAndCue();

            // The same view model method groups are removed in OnDestroyView. Delegates compare
            // equal by target and method, so the removal matches these additions.
            RedButton.Touch += ViewModel.RedButtonClicked;
            BlueButton.Touch += ViewModel.BlueButtonClicked;
            GreenButton.Touch += ViewModel.GreenButtonClicked;
            YellowButton.Touch += ViewModel.YellowButtonClicked;

            // Makes the cancel button fully opaque, enabled and drawn above the test views.
            CancelTestBtn.Alpha = 1;
            CancelTestBtn.Enabled = true;
            CancelTestBtn.Visibility = ViewStates.Visible;
            CancelTestBtn.BringToFront();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnAttach(Context context)
        {
            // Blocks the calling thread for 500 ms before the fragment attaches.
            Task.Delay(500).Wait();
            base.OnAttach(context);
        }

        public override void OnDestroyView()
        {
            try
            {
                // Detaching is skipped when ViewModel is null. Any exception here is logged so
                // base.OnDestroyView still runs.
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

                    RedButton.Touch -= ViewModel.RedButtonClicked;
                    BlueButton.Touch -= ViewModel.BlueButtonClicked;
                    GreenButton.Touch -= ViewModel.GreenButtonClicked;
                    YellowButton.Touch -= ViewModel.YellowButtonClicked;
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
                // Both flags feed one decision. When not testing, both labels are hidden. When
                // testing, the stimulus shows while IsShowingStimulus is true and the cue shows
                // otherwise.
                case nameof(viewModel.IsShowingStimulus):
                case nameof(viewModel.IsTesting):
                    if (viewModel.IsTesting)
                    {
                        if (viewModel.IsShowingStimulus)
                        {
                            CueLabel.Visibility = ViewStates.Invisible;
                            StimulusLabel.Visibility = ViewStates.Visible;
                            
                        }
                        else
                        {
                            CueLabel.Visibility = ViewStates.Visible;
                            StimulusLabel.Visibility = ViewStates.Invisible;
                        }
                    }
                    else
                    {
                        CueLabel.Visibility = ViewStates.Invisible;
                        StimulusLabel.Visibility = ViewStates.Invisible;
                    }
                    break;
                // Instructions hide every button and label. Leaving them shows the buttons and the
                // cue, and the stimulus stays hidden until IsShowingStimulus changes.
                case nameof(viewModel.IsShowingInstructions):
                    if (viewModel.IsShowingInstructions)
                    {
                        BlueButton.Visibility = ViewStates.Invisible;
                        GreenButton.Visibility = ViewStates.Invisible;
                        RedButton.Visibility = ViewStates.Invisible;
                        YellowButton.Visibility = ViewStates.Invisible;
                        CueLabel.Visibility = ViewStates.Invisible;
                        StimulusLabel.Visibility = ViewStates.Invisible;
                    }
                    else
                    {
                        BlueButton.Visibility = ViewStates.Visible;
                        GreenButton.Visibility = ViewStates.Visible;
                        RedButton.Visibility = ViewStates.Visible;
                        YellowButton.Visibility = ViewStates.Visible;
                        CueLabel.Visibility = ViewStates.Visible;
                        StimulusLabel.Visibility = ViewStates.Invisible;
                    }
                    break;
                // A new stimulus replaces the label text and color.
                case nameof(viewModel.Stimulus):
                    SetStimulusAndCue();
                    break;
            }
        }

        /// <summary>
        /// Requires Stimulus to be set. The cue is shown in lower case and the word as given.
        /// </summary>
        private void SetStimulusAndCue()
        {
            var vm = ViewModel;

            CueLabel.Text = vm.Stimulus.Cue.ToLower();
            StimulusLabel.Text = vm.Stimulus.Word;
            // Each CuedStroopColor maps to a fixed hex text color. A value not listed keeps the
            // label's previous color.
            switch (vm.Stimulus.Color)
            {
                case CuedStroopColor.Blue:
                    StimulusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#87C9FF"));
                    break;
                case CuedStroopColor.Green:
                    StimulusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#A3E489"));
                    break;
                case CuedStroopColor.Red:
                    StimulusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#FF7A7A"));
                    break;
                case CuedStroopColor.Yellow:
                    StimulusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#FFF27E"));
                    break;
                case CuedStroopColor.White:
                    StimulusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
                    break;
            }
        }
    }
}

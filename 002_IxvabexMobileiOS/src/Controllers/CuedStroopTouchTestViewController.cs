/*
 * Presents the touch version of the cued Stroop test, in which the subject answers with four
 * coloured buttons. ViewDidLoad fills the cue and the word from Stimulus, binds Hidden on the
 * buttons and the cue to IsShowingInstructions, and layers the cancel button above the buttons.
 * ViewWillAppear subscribes the property handler and wires each button's TouchDown to its
 * view-model handler; ViewWillDisappear removes all five, so each addition and removal has to stay
 * paired. The property handler switches between cue and word during testing and redraws both when
 * Stimulus changes.
 */
using System;
using System.ComponentModel;
using CoreAnimation;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Extensions;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("CuedStroopTouchTest")]
    [MvxChildPresentation]
    [Register("CuedStroopTouchTestViewController")]
    public class CuedStroopTouchTestViewController : Controllers.TestViewController<CuedStroopTouchTestViewModel>
    {
        private CADisplayLink displayLink;

        public CuedStroopTouchTestViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewWillAppear(bool animated)
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // TouchDown answers on press, not release, so the response time is taken at first
            // contact. Like the property handler, these are removed in ViewWillDisappear.
            RedButton.TouchDown += ViewModel.RedButtonClicked;
            BlueButton.TouchDown += ViewModel.BlueButtonClicked;
            GreenButton.TouchDown += ViewModel.GreenButtonClicked;
            YellowButton.TouchDown += ViewModel.YellowButtonClicked;
            if (View != null)
            {
                // The background is set on every appearance, not only at load.
                View.BackgroundColor = UIColor.Clear.FromHexString("333333", 1);
            }
            // Base receives false, so the base appearance is treated as unanimated whatever
            // animated was.
            base.ViewWillAppear(false);
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The labels are filled from the Stimulus current at load; later stimuli arrive
            // through the Stimulus case of the property handler.
            SetStimulusAndCue();

            // The cue starts visible and the word hidden, but the IsShowingInstructions binding
            // applied below can still hide the cue.
            CueLabel.Hidden = false;
            StimulusLabel.Hidden = true;

            var set = this.CreateBindingSet<CuedStroopTouchTestViewController, CuedStroopTouchTestViewModel>();

            // All four buttons and the cue are hidden while instructions show and visible
            // otherwise; the word label is left to the property handler.
            set.Bind(BlueButton)
                .For(p => p.Hidden)
                .To(vm => vm.IsShowingInstructions);
            set.Bind(RedButton)
                .For(p => p.Hidden)
                .To(vm => vm.IsShowingInstructions);
            set.Bind(GreenButton)
                .For(p => p.Hidden)
                .To(vm => vm.IsShowingInstructions);
            set.Bind(YellowButton)
                .For(p => p.Hidden)
                .To(vm => vm.IsShowingInstructions);
            set.Bind(CueLabel)
                .For(p => p.Hidden)
                .To(vm => vm.IsShowingInstructions);

            set.Apply();

            CancelTestBtn.Enabled = true;
            View.BringSubviewToFront(CancelTestBtn);
            // Each SendSubviewToBack puts its button below every other subview, so Yellow ends
            // lowest and Blue highest of the four, with the cancel button above them all.
            View.SendSubviewToBack(BlueButton);
            View.SendSubviewToBack(RedButton);
            View.SendSubviewToBack(GreenButton);
            View.SendSubviewToBack(YellowButton);
        }

        public override void ViewWillDisappear(bool animated)
        {
            if (ViewModel != null)
            {
                // Removes exactly the five handlers added in ViewWillAppear, so that repeated
                // appearances do not stack them.
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                RedButton.TouchDown -= ViewModel.RedButtonClicked;
                BlueButton.TouchDown -= ViewModel.BlueButtonClicked;
                GreenButton.TouchDown -= ViewModel.GreenButtonClicked;
                YellowButton.TouchDown -= ViewModel.YellowButtonClicked;
            }
            base.ViewWillDisappear(animated);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsShowingStimulus):
                case nameof(ViewModel.IsTesting):
                    {
                        // The gate here is IsTesting. During testing, IsShowingStimulus picks cue
                        // or word; outside testing, both labels are hidden.
                        if (ViewModel.IsTesting)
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
                // A new trial's stimulus redraws the cue text and the word and its colour.
                case nameof(ViewModel.Stimulus):
                    SetStimulusAndCue();
                    break;
                default: break;
            }


        }

        /// <summary>
        /// Builds the cue as 30-point bold white attributed text, then sets the word's text and its
        /// colour from the stimulus colour.
        /// </summary>
        private void SetStimulusAndCue()
        {
            var attributedText = new NSMutableAttributedString();
            if (ViewModel.Stimulus.Cue.ToUpper() == "WORD")
            {
                attributedText = new NSMutableAttributedString(new NSAttributedString(ViewModel.Stimulus.Cue, font: UIFont.BoldSystemFontOfSize(30)));
            }
            else
            {
                attributedText = new NSMutableAttributedString(new NSAttributedString(ViewModel.Stimulus.Cue, font: UIFont.BoldSystemFontOfSize(30)));
            }

            CueLabel.AttributedText = attributedText;
            CueLabel.TextColor = UIColor.White;

            StimulusLabel.Text = ViewModel.Stimulus.Word;
            // Yellow is handled here as a fifth colour. A colour outside these five keeps the
            // label's previous colour, which after a Stimulus change is the colour of the previous
            // trial.
            switch (ViewModel.Stimulus.Color)
            {
                case CuedStroopColor.White:
                    StimulusLabel.TextColor = UIColor.White;
                    break;
                case CuedStroopColor.Green:
                    StimulusLabel.TextColor = UIColor.Clear.FromHexString("A3E489", 1);
                    break;
                case CuedStroopColor.Red:
                    StimulusLabel.TextColor = UIColor.Clear.FromHexString("F36A6A", 1);
                    break;
                case CuedStroopColor.Blue:
                    StimulusLabel.TextColor = UIColor.Clear.FromHexString("7FBEF0", 1);
                    break;
                case CuedStroopColor.Yellow:
                    StimulusLabel.TextColor = UIColor.Clear.FromHexString("FFF27E", 1);
                    break;
            }
        }

        [Outlet]
        private UILabel CueLabel { get; set; }

        [Outlet]
        private UILabel StimulusLabel { get; set; }

        [Outlet]
        private UIButton BlueButton { get; set; }

        [Outlet]
        private UIButton GreenButton { get; set; }

        [Outlet]
        private UIButton RedButton { get; set; }

        [Outlet]
        private UIButton YellowButton { get; set; }

        [Outlet]
        private UIButton GreyButton { get; set; }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}

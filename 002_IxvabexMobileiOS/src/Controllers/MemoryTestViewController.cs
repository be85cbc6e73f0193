/*
 * Drives a storyboard screen for a two-part memory test whose state lives in MemoryTestViewModel.
 * ViewDidLoad binds eight square buttons and three one-letter recall fields to view-model commands
 * and flags. ViewModel_PropertyChanged handles the changes that need direct UIKit calls: square
 * images, the z-order of WorkingMemoryView, the continue button title and the recall label image.
 * ViewWillAppear subscribes to property changes and to a text-change notification that moves focus
 * from one recall field to the next. ViewWillDisappear removes both, so the two methods must stay
 * paired across repeated appearances.
 */
using System.ComponentModel;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Foundation;
using UIKit;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.Binding.BindingContext;
using System;

namespace Ixvabex.Mobile.iOS.Controllers
{
    /// <summary>
    /// Presented as a child of the current navigation stack and built from the MemoryTest
    /// storyboard; the Register name is the class name the storyboard uses to create this
    /// controller.
    /// </summary>
    [MvxChildPresentation]
    [MvxFromStoryboard("MemoryTest")]
	[Register ("MemoryTestViewController")]
    public class MemoryTestViewController : TestViewController<MemoryTestViewModel>
    {
        /// <summary>
        /// Storyboard instantiation calls this handle constructor before outlets are connected, so
        /// view setup belongs in ViewDidLoad, not here.
        /// </summary>
        public MemoryTestViewController(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Token for the text-did-change observer. Null means no observer is active: ViewWillAppear
        /// checks for null before adding one, and ViewWillDisappear sets it back to null after
        /// disposing it.
        /// </summary>
        private NSObject _textDidChangeObserver;

        [Outlet]
        private UIImageView ActionImageView { get; set; }

        [Outlet]
        private UIView ActiveView { get; set; }

        [Outlet]
        private UIView InactiveView { get; set; }

        [Outlet]
        private UIView WorkingMemoryView { get; set; }

        /// <summary>
        /// Holds an image rather than text; ViewModel_PropertyChanged loads it from the bundle by
        /// DelayedRecallLabelName.
        /// </summary>
        [Outlet]
        private UIImageView DelayedRecallLabel { get; set; }

        [Outlet]
        private UITextField DelayedRecallText1 { get; set; }

        [Outlet]
        private UITextField DelayedRecallText2 { get; set; }

        [Outlet]
        private UITextField DelayedRecallText3 { get; set; }

        /// <summary>
        /// The eight square buttons share the same Hidden and Enabled bindings, but each has its
        /// own command and its own background image property in the view model.
        /// </summary>
        [Outlet]
        private UIButton Square1Button { get; set; }

        [Outlet]
        private UIButton Square2Button { get; set; }

        [Outlet]
        private UIButton Square3Button { get; set; }

        [Outlet]
        private UIButton Square4Button { get; set; }

        [Outlet]
        private UIButton Square5Button { get; set; }

        [Outlet]
        private UIButton Square6Button { get; set; }

        [Outlet]
        private UIButton Square7Button { get; set; }

        [Outlet]
        private UIButton Square8Button { get; set; }

        [Outlet]
        private UIButton ContinueButton { get; set; }

        /// <summary>
        /// Locks the screen to portrait, both for rotation and for how it is first presented.
        /// </summary>
        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The set collects every binding below, and none of them take effect until Apply at
            // the end of this method.
            var bindingset = this.CreateBindingSet<MemoryTestViewController, MemoryTestViewModel>();

            if (ContinueButton != null)
            {
                // Sets the starting title directly because the IsStep2Complete handler only runs
                // on a change, and only after ViewWillAppear subscribes it.
                ContinueButton.SetTitle(ViewModel.BeginTestText, UIControlState.Normal);

                // Colours depend on the app flavour. With neither flag set, the storyboard colours
                // stay.
                if (AppEnvironment.IsSports)
                {
                    ContinueButton.BackgroundColor = Utils.SportsButtonBackground;
                }
                else if (AppEnvironment.IsImpairment)
                {
                    ContinueButton.BackgroundColor = Utils.WorkforceButtonBackground;
                    ContinueButton.TintColor = Utils.WorkforceButtonTint;
                }
            }

            bindingset.Bind(DelayedRecallText1).For(p => p.Text).To(vm => vm.DelayedRecallText1);

            bindingset.Bind(DelayedRecallText2).For(p => p.Text).To(vm => vm.DelayedRecallText2);

            bindingset.Bind(DelayedRecallText3).For(p => p.Text).To(vm => vm.DelayedRecallText3);

            // The recall fields stay disabled until step 2 is complete. The same flag also
            // switches the continue title and focuses the first field in
            // ViewModel_PropertyChanged.
            bindingset.Bind(DelayedRecallText1).For(p => p.Enabled).To(vm => vm.IsStep2Complete);

            bindingset.Bind(DelayedRecallText2).For(p => p.Enabled).To(vm => vm.IsStep2Complete);

            bindingset.Bind(DelayedRecallText3).For(p => p.Enabled).To(vm => vm.IsStep2Complete);

            // The BoolNegation converter inverts the flag, so DelayedRecallShown true gives Hidden
            // false and the field is visible.
            bindingset.Bind(DelayedRecallText1).For(p => p.Hidden).To(vm => vm.DelayedRecallShown).WithConversion("BoolNegation");

            bindingset.Bind(DelayedRecallText2).For(p => p.Hidden).To(vm => vm.DelayedRecallShown).WithConversion("BoolNegation");

            bindingset.Bind(DelayedRecallText3).For(p => p.Hidden).To(vm => vm.DelayedRecallShown).WithConversion("BoolNegation");

            // Letters are typed in capitals, so the single-character answers are entered in one
            // case.
            DelayedRecallText1.AutocapitalizationType = UITextAutocapitalizationType.AllCharacters;
            DelayedRecallText2.AutocapitalizationType = UITextAutocapitalizationType.AllCharacters;
            DelayedRecallText3.AutocapitalizationType = UITextAutocapitalizationType.AllCharacters;

            DelayedRecallText1.ReturnKeyType = UIReturnKeyType.Done;
            DelayedRecallText2.ReturnKeyType = UIReturnKeyType.Done;
            DelayedRecallText3.ReturnKeyType = UIReturnKeyType.Done;

            // Each recall field takes at most one character; SetMaxLength shows how inserts,
            // deletions and replacements are counted.
            SetMaxLength(DelayedRecallText1, 1);
            SetMaxLength(DelayedRecallText2, 1);
            SetMaxLength(DelayedRecallText3, 1);

            bindingset.Bind(Square1Button).To(vm => vm.Square1Command);
            bindingset.Bind(Square2Button).To(vm => vm.Square2Command);
            bindingset.Bind(Square3Button).To(vm => vm.Square3Command);
            bindingset.Bind(Square4Button).To(vm => vm.Square4Command);
            bindingset.Bind(Square5Button).To(vm => vm.Square5Command);
            bindingset.Bind(Square6Button).To(vm => vm.Square6Command);
            bindingset.Bind(Square7Button).To(vm => vm.Square7Command);
            bindingset.Bind(Square8Button).To(vm => vm.Square8Command);

            // Squares hide when WorkingMemoryShown is false. ViewModel_PropertyChanged also moves
            // WorkingMemoryView in z-order on the same flag.
            bindingset.Bind(Square1Button).For(p => p.Hidden).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            bindingset.Bind(Square2Button).For(p => p.Hidden).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            bindingset.Bind(Square3Button).For(p => p.Hidden).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            bindingset.Bind(Square4Button).For(p => p.Hidden).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            bindingset.Bind(Square5Button).For(p => p.Hidden).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            bindingset.Bind(Square6Button).For(p => p.Hidden).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            bindingset.Bind(Square7Button).For(p => p.Hidden).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            bindingset.Bind(Square8Button).For(p => p.Hidden).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");

            // Visible squares can still be disabled by WorkingMemoryEnabled, and a disabled button
            // sends no taps to its square command.
            bindingset.Bind(Square1Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            bindingset.Bind(Square2Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            bindingset.Bind(Square3Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            bindingset.Bind(Square4Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            bindingset.Bind(Square5Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            bindingset.Bind(Square6Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            bindingset.Bind(Square7Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            bindingset.Bind(Square8Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);

            // The continue button runs ActionBtnCommand. Its title is set in code, not bound.
            bindingset.Bind(ContinueButton).For(p => p.Hidden).To(vm => vm.ActionButtonShown).WithConversion("BoolNegation");
            bindingset.Bind(ContinueButton).To(vm => vm.ActionBtnCommand);

            bindingset.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            // Subscribed on each appearance and removed in ViewWillDisappear, so the handler is
            // attached once while the screen is visible.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // This observer fires for every text field in the app, not only these three.
            // ChangesDetected filters by sender, so notifications from other fields fall through
            // every branch and do nothing. It is taken on each appearance, as ViewWillDisappear
            // disposes it.
            if (_textDidChangeObserver == null)
            {
                _textDidChangeObserver = UITextField.Notifications.ObserveTextFieldTextDidChange(ChangesDetected);
            }
        }

        /// <summary>
        /// Installs a ShouldChangeCharacters delegate that computes the length the text would have
        /// after the edit: the current length, plus the inserted length, minus the replaced range.
        /// With a limit of 1 and text "A", typing "B" gives 1+1-0=2 and is refused. Deleting gives
        /// 1+0-1=0 and is allowed. Selecting "A" and typing "B" gives 1+1-1=1 and is allowed. A
        /// paste longer than the limit is refused whole, not cut to fit.
        /// </summary>
        public void SetMaxLength(UITextField field, int length)
        {
            field.ShouldChangeCharacters = (textField, range, replacementString) =>
               (textField.Text.Length + replacementString.Length) - range.Length <= length;
        }

        /// <summary>
        /// Handles the view-model changes that need UIKit calls. Property names not listed here
        /// fall through with no effect, and the handler runs only between ViewWillAppear and
        /// ViewWillDisappear.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Each square's image property holds a bundle resource name, which is loaded and
                // set as the button's normal-state background.
                case nameof(MemoryTestViewModel.Square1Image):
                    Square1Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Square1Image), UIControlState.Normal);
                    break;
                case nameof(MemoryTestViewModel.Square2Image):
                    Square2Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Square2Image), UIControlState.Normal);
                    break;
                case nameof(MemoryTestViewModel.Square3Image):
                    Square3Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Square3Image), UIControlState.Normal);
                    break;
                case nameof(MemoryTestViewModel.Square4Image):
                    Square4Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Square4Image), UIControlState.Normal);
                    break;
                case nameof(MemoryTestViewModel.Square5Image):
                    Square5Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Square5Image), UIControlState.Normal);
                    break;
                case nameof(MemoryTestViewModel.Square6Image):
                    Square6Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Square6Image), UIControlState.Normal);
                    break;
                case nameof(MemoryTestViewModel.Square7Image):
                    Square7Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Square7Image), UIControlState.Normal);
                    break;
                case nameof(MemoryTestViewModel.Square8Image):
                    Square8Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Square8Image), UIControlState.Normal);
                    break;
                // Moves the square container above or below its sibling views, so it covers them
                // or sits behind them in step with the squares' Hidden binding.
                case nameof(MemoryTestViewModel.WorkingMemoryShown):
                    if (ViewModel.WorkingMemoryShown)
                    {
                        View.BringSubviewToFront(WorkingMemoryView);
                    }
                    else
                    {
                        View.SendSubviewToBack(WorkingMemoryView);
                    }
                    break;
                // Once step 2 completes, the button switches to the submit label and the keyboard
                // opens on the first recall field. Going back restores the begin label.
                case nameof(MemoryTestViewModel.IsStep2Complete):
                    if (ViewModel.IsStep2Complete)
                    {
                        ContinueButton.SetTitle(ViewModel.SubmitText, UIControlState.Normal);
                        DelayedRecallText1.BecomeFirstResponder();
                    }
                    else
                    {
                        ContinueButton.SetTitle(ViewModel.BeginTestText, UIControlState.Normal);
                    }
                    break;
                // A null or empty name hides the label. A non-empty name sets its image from the
                // bundle but does not change Hidden.
                case nameof(MemoryTestViewModel.DelayedRecallLabelName):
                    if (string.IsNullOrEmpty(ViewModel.DelayedRecallLabelName))
                    {
                        DelayedRecallLabel.Hidden = true;
                    }
                    else
                    {
                        DelayedRecallLabel.Image = UIImage.FromBundle(ViewModel.DelayedRecallLabelName);
                    }
                    break;
            }
        }

        /// <summary>
        /// Advances focus through the recall fields as each one gets a character: field 1 moves to
        /// field 2, field 2 moves to field 3, and field 3 closes the keyboard. A deletion that
        /// leaves a field empty does not move focus, because each branch checks for a non-zero
        /// length first.
        /// </summary>
        public void ChangesDetected(object sender, NSNotificationEventArgs nsNotificationEventArgs)
        {
            if (Equals(nsNotificationEventArgs.Notification.Object, DelayedRecallText1))
            {
                if (DelayedRecallText1.Text.Length > 0)
                {
                    DelayedRecallText2.BecomeFirstResponder();
                }
            }
            else if (Equals(nsNotificationEventArgs.Notification.Object, DelayedRecallText2))
            {
                if (DelayedRecallText2.Text.Length > 0)
                {
                    DelayedRecallText3.BecomeFirstResponder();
                }
            }
            else if (Equals(nsNotificationEventArgs.Notification.Object, DelayedRecallText3))
            {
                if (DelayedRecallText3.Text.Length > 0)
                {
                    DelayedRecallText3.ResignFirstResponder();
                }
            }
        }

        /// <summary>
        /// Undoes both subscriptions made in ViewWillAppear. Nulling the token lets the next
        /// appearance add a fresh observer.
        /// </summary>
        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);

            // The null check skips removing the handler when no view model is set.
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            if (_textDidChangeObserver != null)
            {
                _textDidChangeObserver.Dispose();
                _textDidChangeObserver = null;
            }
        }

        /// <summary>
        /// After the base release, disposes each outlet and sets it to null, so a repeated call
        /// finds nulls and skips every block.
        /// </summary>
        protected override void ReleaseDesignerOutlets()
        {
            base.ReleaseDesignerOutlets();

            if (ActionImageView != null)
            {
                ActionImageView.Dispose();
                ActionImageView = null;
            }

            if (CancelTestBtn != null)
            {
                CancelTestBtn.Dispose();
                CancelTestBtn = null;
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

            if (WorkingMemoryView != null)
            {
                WorkingMemoryView.Dispose();
                WorkingMemoryView = null;
            }

            if (DelayedRecallLabel != null)
            {
                DelayedRecallLabel.Dispose();
                DelayedRecallLabel = null;
            }

            if (DelayedRecallText1 != null)
            {
                DelayedRecallText1.Dispose();
                DelayedRecallText1 = null;
            }

            if (DelayedRecallText2 != null)
            {
                DelayedRecallText2.Dispose();
                DelayedRecallText2 = null;
            }

            if (DelayedRecallText3 != null)
            {
                DelayedRecallText3.Dispose();
                DelayedRecallText3 = null;
            }

            if (Square1Button != null)
            {
                Square1Button.Dispose();
                Square1Button = null;
            }

            if (Square2Button != null)
            {
                Square2Button.Dispose();
                Square2Button = null;
            }

            if (Square3Button != null)
            {
                Square3Button.Dispose();
                Square3Button = null;
            }

            if (Square4Button != null)
            {
                Square4Button.Dispose();
                Square4Button = null;
            }

            if (Square5Button != null)
            {
                Square5Button.Dispose();
                Square5Button = null;
            }

            if (Square6Button != null)
            {
                Square6Button.Dispose();
                Square6Button = null;
            }

            if (Square7Button != null)
            {
                Square7Button.Dispose();
                Square7Button = null;
            }

            if (Square8Button != null)
            {
                Square8Button.Dispose();
                Square8Button = null;
            }

            if (ContinueButton != null)
            {
                ContinueButton.Dispose();
                ContinueButton = null;
            }
        }
    }
}

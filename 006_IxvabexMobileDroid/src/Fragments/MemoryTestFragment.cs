/*
 * Runs the memory test screen on Android and ties its widgets to MemoryTestViewModel through
 * MvvmCross bindings. OnCreateView inflates the layout, then OnViewCreated looks up every widget,
 * binds text, enabled and hidden states and button commands, and subscribes to the view model's
 * PropertyChanged. Changes that the bindings don't cover (square images, the recall label image
 * and button captions) are handled in ViewModel_PropertyChanged by turning drawable names into
 * resource ids. Three single-character recall boxes pass focus forward as they fill, and
 * OnDestroyView removes the PropertyChanged handler added in OnViewCreated.
 */
using System;
using System.ComponentModel;
using Android.Content.Res;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views.Binders;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core;

namespace Ixvabex.Mobile.Droid.Fragments
{

    /// <summary>
    /// MvvmCross shows this fragment inside the "fragmentContainer" view of the host for
    /// TestBackStackViewModel, and the true argument adds the transaction to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", true)]
    public class MemoryTestFragment : TestFragment<MemoryTestViewModel>
    {
        /// <summary>
        /// Every widget property stays null until OnViewCreated fills it, so none may be used from
        /// OnCreateView.
        /// </summary>
        protected EditText DelayedRecallText1 { get; set; }
        protected EditText DelayedRecallText2 { get; set; }
        protected EditText DelayedRecallText3 { get; set; }
        /// <summary>
        /// The eight squares are handled identically; each has its own command and its own image
        /// property on the view model.
        /// </summary>
        protected Button Square1Button { get; set; }
        protected Button Square2Button { get; set; }
        protected Button Square3Button { get; set; }
        protected Button Square4Button { get; set; }
        protected Button Square5Button { get; set; }
        protected Button Square6Button { get; set; }
        protected Button Square7Button { get; set; }
        protected Button Square8Button { get; set; }
        protected Button ContinueButton { get; set; }
        protected ImageView DelayedRecallLabel { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is discarded; the view actually shown is the one BindingInflate
            // returns below, which carries the binding context.
            base.OnCreateView(inflater, container, savedInstanceState);

            // Passing null as the parent inflates without attaching; the fragment manager attaches
            // the returned view.
            var view = this.BindingInflate(Resource.Layout.fragment_memoryTest, null);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // this.View is the view returned from OnCreateView, so these lookups match ids in
            // fragment_memoryTest.
            DelayedRecallText1 = this.View.FindViewById<EditText>(Resource.Id.delayedRecallText1);
            DelayedRecallText2 = this.View.FindViewById<EditText>(Resource.Id.delayedRecallText2);
            DelayedRecallText3 = this.View.FindViewById<EditText>(Resource.Id.delayedRecallText3);
            Square1Button = this.View.FindViewById<Button>(Resource.Id.squareOne);
            Square2Button = this.View.FindViewById<Button>(Resource.Id.squareTwo);
            Square3Button = this.View.FindViewById<Button>(Resource.Id.squareThree);
            Square4Button = this.View.FindViewById<Button>(Resource.Id.squareFour);
            Square5Button = this.View.FindViewById<Button>(Resource.Id.squareFive);
            Square6Button = this.View.FindViewById<Button>(Resource.Id.squareSix);
            Square7Button = this.View.FindViewById<Button>(Resource.Id.squareSeven);
            Square8Button = this.View.FindViewById<Button>(Resource.Id.squareEight);
            ContinueButton = this.View.FindViewById<Button>(Resource.Id.continueButton);
            DelayedRecallLabel = this.View.FindViewById<ImageView>(Resource.Id.delayedRecallLabel);

            // Creating the BindingSet
            var set = this.CreateBindingSet<MemoryTestFragment, MemoryTestViewModel>();

            // Each recall box's text is tied to its own view model string.
            set.Bind(DelayedRecallText1).For(p => p.Text).To(vm => vm.DelayedRecallText1);
            set.Bind(DelayedRecallText2).For(p => p.Text).To(vm => vm.DelayedRecallText2);
            set.Bind(DelayedRecallText3).For(p => p.Text).To(vm => vm.DelayedRecallText3);
            // All three boxes share one flag, so they become editable together once
            // IsStep2Complete is true.
            set.Bind(DelayedRecallText1).For(p => p.Enabled).To(vm => vm.IsStep2Complete);
            set.Bind(DelayedRecallText2).For(p => p.Enabled).To(vm => vm.IsStep2Complete);
            set.Bind(DelayedRecallText3).For(p => p.Enabled).To(vm => vm.IsStep2Complete);

            // BoolNegation inverts the flag for BindHidden: the boxes are hidden while
            // DelayedRecallShown is false and shown when it is true.
            set.Bind(DelayedRecallText1).For(p => p.BindHidden()).To(vm => vm.DelayedRecallShown).WithConversion("BoolNegation");
            set.Bind(DelayedRecallText2).For(p => p.BindHidden()).To(vm => vm.DelayedRecallShown).WithConversion("BoolNegation");
            set.Bind(DelayedRecallText3).For(p => p.BindHidden()).To(vm => vm.DelayedRecallShown).WithConversion("BoolNegation");

            // These handlers only move focus; the typed text itself reaches the view model through
            // the bindings above.
            DelayedRecallText1.TextChanged += DelayedRecallText1_TextChanged;
            DelayedRecallText2.TextChanged += DelayedRecallText2_TextChanged;
            DelayedRecallText3.TextChanged += DelayedRecallText3_TextChanged;

            // A tap on each square runs that square's own command on the view model.
            set.Bind(Square1Button).To(vm => vm.Square1Command);
            set.Bind(Square2Button).To(vm => vm.Square2Command);
            set.Bind(Square3Button).To(vm => vm.Square3Command);
            set.Bind(Square4Button).To(vm => vm.Square4Command);
            set.Bind(Square5Button).To(vm => vm.Square5Command);
            set.Bind(Square6Button).To(vm => vm.Square6Command);
            set.Bind(Square7Button).To(vm => vm.Square7Command);
            set.Bind(Square8Button).To(vm => vm.Square8Command);

            // The squares are hidden unless WorkingMemoryShown is true.
            set.Bind(Square1Button).For(p => p.BindHidden()).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            set.Bind(Square2Button).For(p => p.BindHidden()).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            set.Bind(Square3Button).For(p => p.BindHidden()).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            set.Bind(Square4Button).For(p => p.BindHidden()).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            set.Bind(Square5Button).For(p => p.BindHidden()).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            set.Bind(Square6Button).For(p => p.BindHidden()).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            set.Bind(Square7Button).For(p => p.BindHidden()).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");
            set.Bind(Square8Button).For(p => p.BindHidden()).To(vm => vm.WorkingMemoryShown).WithConversion("BoolNegation");

            // Enabled is bound apart from visibility, so the squares can be on screen yet ignore
            // taps while WorkingMemoryEnabled is false.
            set.Bind(Square1Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            set.Bind(Square2Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            set.Bind(Square3Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            set.Bind(Square4Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            set.Bind(Square5Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            set.Bind(Square6Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            set.Bind(Square7Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);
            set.Bind(Square8Button).For(p => p.Enabled).To(vm => vm.WorkingMemoryEnabled);

            // ContinueButton and the inherited BeginTestBtn share one visibility flag, but only
            // ContinueButton runs ActionBtnCommand here.
            set.Bind(ContinueButton).For(p => p.BindHidden()).To(vm => vm.ActionButtonShown).WithConversion("BoolNegation");
            set.Bind(BeginTestBtn).For(p => p.BindHidden()).To(vm => vm.ActionButtonShown).WithConversion("BoolNegation");
            set.Bind(ContinueButton).To(vm => vm.ActionBtnCommand);

            // CancelTestBtn comes from the base fragment; its command lives on this view model.
            set.Bind(CancelTestBtn).To(vm => vm.CancelTestCommand);
            

            // None of the bindings above take effect until Apply is called.
            set.Apply();
            // Paired with the removal in OnDestroyView; without it, this handler would keep
            // running against the widgets of a destroyed view.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // The label starts visible; later IsShowingInstructions or DelayedRecallLabelName
            // changes decide whether it stays so.
            DelayedRecallLabel.Visibility = ViewStates.Visible;

            view.RequestLayout();

        }
        /// <summary>
        /// Removes the PropertyChanged handler before the base tears the view down; any exception
        /// is logged and swallowed so base.OnDestroyView still runs.
        /// </summary>
        public override void OnDestroyView()
        {
            try
            {
                if (this.ViewModel != null)
                {
                    this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                ex.DebugException();
            }
            base.OnDestroyView();
        }

        /// <summary>
        /// Typing one character, say "A", gives length 1 and sends focus to the second box; text of
        /// length 0 or 2, as from a paste, leaves focus where it is. The Enabled test keeps text
        /// set while the box is disabled from moving focus.
        /// </summary>
        private void DelayedRecallText1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((DelayedRecallText1.Text.Length == 1) && (DelayedRecallText1.Enabled))
            {
                DelayedRecallText2.RequestFocus();
            }
        }

        private void DelayedRecallText2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((DelayedRecallText2.Text.Length == 1) && (DelayedRecallText2.Enabled))
            {
                DelayedRecallText3.RequestFocus();
            }
        }

        /// <summary>
        /// The third box is last in the chain, so nothing receives focus after it.
        /// </summary>
        private void DelayedRecallText3_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Reacts to view model changes by name and updates widgets that have no binding for that
        /// state.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = this.ViewModel;
            // Stays 0 for any property name that no case handles.
            int resourceIdentifier = 0;

            switch (e.PropertyName)
            {
                case "Square1Image":

                    // Drawable resource names are lowercase, so the view model's name is
                    // lowercased before lookup; for example "Star" is looked up as the drawable
                    // "star" in this app's package.
                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.Square1Image.ToLower(), "drawable", Activity.PackageName);
                    Square1Button.SetBackgroundDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));

                    break;

                case "Square2Image":

                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.Square2Image.ToLower(), "drawable", Activity.PackageName);
                    Square2Button.SetBackgroundDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));

                    break;

                case "Square3Image":

                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.Square3Image.ToLower(), "drawable", Activity.PackageName);
                    Square3Button.SetBackgroundDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));

                    break;

                case "Square4Image":

                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.Square4Image.ToLower(), "drawable", Activity.PackageName);
                    Square4Button.SetBackgroundDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));

                    break;

                case "Square5Image":

                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.Square5Image.ToLower(), "drawable", Activity.PackageName);
                    Square5Button.SetBackgroundDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));

                    break;

                case "Square6Image":

                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.Square6Image.ToLower(), "drawable", Activity.PackageName);
                    Square6Button.SetBackgroundDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));

                    break;

                case "Square7Image":

                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.Square7Image.ToLower(), "drawable", Activity.PackageName);
                    Square7Button.SetBackgroundDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));

                    break;

                case "Square8Image":

                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.Square8Image.ToLower(), "drawable", Activity.PackageName);
                    Square8Button.SetBackgroundDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));

                    break;


                // While instructions are up the label is hidden whatever its name; return ends the
                // handler just as break would.
                case "IsShowingInstructions":
                    if (viewModel.IsShowingInstructions)
                    {
                        DelayedRecallLabel.Visibility = ViewStates.Invisible;
                        return;
                    }

                    // An empty or null label name also hides the label instead of looking up a
                    // drawable.
                    if (string.IsNullOrEmpty(viewModel.DelayedRecallLabelName))
                    {
                        DelayedRecallLabel.Visibility = ViewStates.Invisible;
                        return;
                    }

                    DelayedRecallLabel.Visibility = ViewStates.Visible;
                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.DelayedRecallLabelName.ToLower(), "drawable", Activity.PackageName);
                    DelayedRecallLabel.SetImageDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));
                    // BringToFront raises the label above its sibling views in the same parent so
                    // it is drawn on top.
                    DelayedRecallLabel.BringToFront();

                    break;


                // Same lookup as the instructions case, minus the instructions check, so a new
                // name shows even if instructions are still flagged.
                case "DelayedRecallLabelName":
                    if (string.IsNullOrEmpty(viewModel.DelayedRecallLabelName))
                    {
                        DelayedRecallLabel.Visibility = ViewStates.Invisible;
                        return;
                    }

                    DelayedRecallLabel.Visibility = ViewStates.Visible;
                    resourceIdentifier = this.Resources.GetIdentifier(viewModel.DelayedRecallLabelName.ToLower(), "drawable", Activity.PackageName);
                    DelayedRecallLabel.SetImageDrawable(ContextCompat.GetDrawable(Activity, resourceIdentifier));
                    DelayedRecallLabel.BringToFront();

                    break;


                // Both property names trigger the same refresh; the caption depends only on
                // IsStep2Complete, and WorkingMemoryShown merely prompts a recheck.
                case "IsStep2Complete":
                case "WorkingMemoryShown":

                    if (viewModel.IsStep2Complete)
                    {
                        // Both action buttons always receive the same caption, since only one of
                        // them is expected to be visible at a time.
                        ContinueButton.Text = "Submit";
                        BeginTestBtn.Text = "Submit";

                        
                    }
                    else
                    {
                        ContinueButton.Text = "Begin Test";
                        BeginTestBtn.Text = "Begin Test";
                    }

                    break;

            }

        }
    }
}

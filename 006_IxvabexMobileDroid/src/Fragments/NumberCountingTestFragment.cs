/*
 * Runs a number-counting test screen on Android, showing one of three square grids (15, 20 or 24
 * buttons) according to the view model's counting type. When the view is created, it looks up
 * every square button and picks the chosen grid's buttons in order. Each one is labelled with the
 * matching entry of the view model's sequence and given a touch handler that reports the square to
 * the view model and recolours it by the verdict returned. All grids start hidden; a
 * property-change listener reveals the chosen grid once the test reaches its countdown state, and
 * otherwise hides every grid and resets the squares. The listener is attached at the end of
 * OnViewCreated and detached in OnDestroyView, so the view model stops calling into the view once
 * it is torn down.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// The presentation attribute places this fragment in the container with id fragmentContainer,
    /// tied to TestBackStackViewModel, adds it to the back stack, and pops the back stack
    /// inclusively.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", true, null, null, null, null, null, null, false, null, "", MvxPopBackStack.Inclusive)]
    public class NumberCountingTestFragment : TestFragment<NumberCountingTestViewModel>
    {
        protected View ReactionBg { get; set; }
        protected View ReactionBgOrange { get; set; }
        protected ImageView ActionImageView { get; set; }

        /// <summary>
        /// The three grid containers. Each holds its own set of square buttons, and at most one of
        /// them is made visible at a time by ViewModel_PropertyChanged.
        /// </summary>
        protected LinearLayout NumberCounting15View { get; set; }
        protected LinearLayout NumberCounting20View { get; set; }
        protected LinearLayout NumberCounting24View { get; set; }

        /// <summary>
        /// Buttons of the active grid in square order: index i holds square i + 1. Set once in
        /// OnViewCreated and reused by SetAllButtonsToDefault.
        /// </summary>
        private List<Button> ButtonsList { get; set; }
        /// <summary>
        /// How many entries of ButtonsList, and of the view model's Sequence, are used. It matches
        /// the size of the chosen grid.
        /// </summary>
        private int ButtonCount { get; set; }

        /// <summary>
        /// Buttons of the 15-square grid. They are found in OnViewCreated, and only go into
        /// ButtonsList when the counting type is NumberCounting15.
        /// </summary>
        protected Button NC15Square1Button { get; set; }
        protected Button NC15Square2Button { get; set; }
        protected Button NC15Square3Button { get; set; }
        protected Button NC15Square4Button { get; set; }
        protected Button NC15Square5Button { get; set; }
        protected Button NC15Square6Button { get; set; }
        protected Button NC15Square7Button { get; set; }
        protected Button NC15Square8Button { get; set; }
        protected Button NC15Square9Button { get; set; }
        protected Button NC15Square10Button { get; set; }
        protected Button NC15Square11Button { get; set; }
        protected Button NC15Square12Button { get; set; }
        protected Button NC15Square13Button { get; set; }
        protected Button NC15Square14Button { get; set; }
        protected Button NC15Square15Button { get; set; }

        /// <summary>
        /// Buttons of the 20-square grid, used only when the counting type is NumberCounting20.
        /// </summary>
        protected Button NC20Square1Button { get; set; }
        protected Button NC20Square2Button { get; set; }
        protected Button NC20Square3Button { get; set; }
        protected Button NC20Square4Button { get; set; }
        protected Button NC20Square5Button { get; set; }
        protected Button NC20Square6Button { get; set; }
        protected Button NC20Square7Button { get; set; }
        protected Button NC20Square8Button { get; set; }
        protected Button NC20Square9Button { get; set; }
        protected Button NC20Square10Button { get; set; }
        protected Button NC20Square11Button { get; set; }
        protected Button NC20Square12Button { get; set; }
        protected Button NC20Square13Button { get; set; }
        protected Button NC20Square14Button { get; set; }
        protected Button NC20Square15Button { get; set; }
        protected Button NC20Square16Button { get; set; }
        protected Button NC20Square17Button { get; set; }
        protected Button NC20Square18Button { get; set; }
        protected Button NC20Square19Button { get; set; }
        protected Button NC20Square20Button { get; set; }

        /// <summary>
        /// Buttons of the 24-square grid, used only when the counting type is NumberCounting24.
        /// </summary>
        protected Button NC24Square1Button { get; set; }
        protected Button NC24Square2Button { get; set; }
        protected Button NC24Square3Button { get; set; }
        protected Button NC24Square4Button { get; set; }
        protected Button NC24Square5Button { get; set; }
        protected Button NC24Square6Button { get; set; }
        protected Button NC24Square7Button { get; set; }
        protected Button NC24Square8Button { get; set; }
        protected Button NC24Square9Button { get; set; }
        protected Button NC24Square10Button { get; set; }
        protected Button NC24Square11Button { get; set; }
        protected Button NC24Square12Button { get; set; }
        protected Button NC24Square13Button { get; set; }
        protected Button NC24Square14Button { get; set; }
        protected Button NC24Square15Button { get; set; }
        protected Button NC24Square16Button { get; set; }
        protected Button NC24Square17Button { get; set; }
        protected Button NC24Square18Button { get; set; }
        protected Button NC24Square19Button { get; set; }
        protected Button NC24Square20Button { get; set; }
        protected Button NC24Square21Button { get; set; }
        protected Button NC24Square22Button { get; set; }
        protected Button NC24Square23Button { get; set; }
        protected Button NC24Square24Button { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call's return value is discarded; the view actually used is the one
            // inflated on the next line.
            base.OnCreateView(inflater, container, savedInstanceState);
            // The layout is inflated through MvvmCross's binding inflater, so any bindings
            // declared in the layout attach to this fragment's view model. The parent is null, so
            // nothing is attached to the container here.
            View v = this.BindingInflate(Resource.Layout.fragment_numberCountingTest, null);
            return v;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Buttons of all three grids are looked up regardless of the counting type; the switch
            // below then decides which set is used.
            NumberCounting15View = this.View.FindViewById<LinearLayout>(Resource.Id.numberCounting15View);
            NumberCounting20View = this.View.FindViewById<LinearLayout>(Resource.Id.numberCounting20View);
            NumberCounting24View = this.View.FindViewById<LinearLayout>(Resource.Id.numberCounting24View);

            NC15Square1Button = this.View.FindViewById<Button>(Resource.Id.nc15squareOne);
            NC15Square2Button = this.View.FindViewById<Button>(Resource.Id.nc15squareTwo);
            NC15Square3Button = this.View.FindViewById<Button>(Resource.Id.nc15squareThree);
            NC15Square4Button = this.View.FindViewById<Button>(Resource.Id.nc15squarefour);
            NC15Square5Button = this.View.FindViewById<Button>(Resource.Id.nc15squareFive);
            NC15Square6Button = this.View.FindViewById<Button>(Resource.Id.nc15squareSix);
            NC15Square7Button = this.View.FindViewById<Button>(Resource.Id.nc15squareSeven);
            NC15Square8Button = this.View.FindViewById<Button>(Resource.Id.nc15squareEight);
            NC15Square9Button = this.View.FindViewById<Button>(Resource.Id.nc15squareNine);
            NC15Square10Button = this.View.FindViewById<Button>(Resource.Id.nc15squareTen);
            NC15Square11Button = this.View.FindViewById<Button>(Resource.Id.nc15squareEleven);
            NC15Square12Button = this.View.FindViewById<Button>(Resource.Id.nc15squareTwelve);
            NC15Square13Button = this.View.FindViewById<Button>(Resource.Id.nc15squareThirteen);
            NC15Square14Button = this.View.FindViewById<Button>(Resource.Id.nc15squareFourteen);
            NC15Square15Button = this.View.FindViewById<Button>(Resource.Id.nc15squareFifteen);

            NC20Square1Button = this.View.FindViewById<Button>(Resource.Id.nc20squareOne);
            NC20Square2Button = this.View.FindViewById<Button>(Resource.Id.nc20squareTwo);
            NC20Square3Button = this.View.FindViewById<Button>(Resource.Id.nc20squareThree);
            NC20Square4Button = this.View.FindViewById<Button>(Resource.Id.nc20squareFour);
            NC20Square5Button = this.View.FindViewById<Button>(Resource.Id.nc20squareFive);
            NC20Square6Button = this.View.FindViewById<Button>(Resource.Id.nc20squareSix);
            NC20Square7Button = this.View.FindViewById<Button>(Resource.Id.nc20squareSeven);
            NC20Square8Button = this.View.FindViewById<Button>(Resource.Id.nc20squareEight);
            NC20Square9Button = this.View.FindViewById<Button>(Resource.Id.nc20squareNine);
            NC20Square10Button = this.View.FindViewById<Button>(Resource.Id.nc20squareTen);
            NC20Square11Button = this.View.FindViewById<Button>(Resource.Id.nc20squareEleven);
            NC20Square12Button = this.View.FindViewById<Button>(Resource.Id.nc20squareTwelve);
            NC20Square13Button = this.View.FindViewById<Button>(Resource.Id.nc20squareThirteen);
            NC20Square14Button = this.View.FindViewById<Button>(Resource.Id.nc20squareFourteen);
            NC20Square15Button = this.View.FindViewById<Button>(Resource.Id.nc20squareFifteen);
            NC20Square16Button = this.View.FindViewById<Button>(Resource.Id.nc20squareSixteen);
            NC20Square17Button = this.View.FindViewById<Button>(Resource.Id.nc20squareSeventeen);
            NC20Square18Button = this.View.FindViewById<Button>(Resource.Id.nc20squareEighteen);
            NC20Square19Button = this.View.FindViewById<Button>(Resource.Id.nc20squareNineteen);
            NC20Square20Button = this.View.FindViewById<Button>(Resource.Id.nc20squareTwenty);

            NC24Square1Button = this.View.FindViewById<Button>(Resource.Id.nc24squareOne);
            NC24Square2Button = this.View.FindViewById<Button>(Resource.Id.nc24squareTwo);
            NC24Square3Button = this.View.FindViewById<Button>(Resource.Id.nc24squareThree);
            NC24Square4Button = this.View.FindViewById<Button>(Resource.Id.nc24squareFour);
            NC24Square5Button = this.View.FindViewById<Button>(Resource.Id.nc24squareFive);
            NC24Square6Button = this.View.FindViewById<Button>(Resource.Id.nc24squareSix);
            NC24Square7Button = this.View.FindViewById<Button>(Resource.Id.nc24squareSeven);
            NC24Square8Button = this.View.FindViewById<Button>(Resource.Id.nc24squareEight);
            NC24Square9Button = this.View.FindViewById<Button>(Resource.Id.nc24squareNine);
            NC24Square10Button = this.View.FindViewById<Button>(Resource.Id.nc24squareTen);
            NC24Square11Button = this.View.FindViewById<Button>(Resource.Id.nc24squareEleven);
            NC24Square12Button = this.View.FindViewById<Button>(Resource.Id.nc24squareTwelve);
            NC24Square13Button = this.View.FindViewById<Button>(Resource.Id.nc24squareThirteen);
            NC24Square14Button = this.View.FindViewById<Button>(Resource.Id.nc24squareFourteen);
            NC24Square15Button = this.View.FindViewById<Button>(Resource.Id.nc24squareFifteen);
            NC24Square16Button = this.View.FindViewById<Button>(Resource.Id.nc24squareSixteen);
            NC24Square17Button = this.View.FindViewById<Button>(Resource.Id.nc24squareSeventeen);
            NC24Square18Button = this.View.FindViewById<Button>(Resource.Id.nc24squareEighteen);
            NC24Square19Button = this.View.FindViewById<Button>(Resource.Id.nc24squareNineteen);
            NC24Square20Button = this.View.FindViewById<Button>(Resource.Id.nc24squareTwenty);
            NC24Square21Button = this.View.FindViewById<Button>(Resource.Id.nc24squareTwentyOne);
            NC24Square22Button = this.View.FindViewById<Button>(Resource.Id.nc24squareTwentyTwo);
            NC24Square23Button = this.View.FindViewById<Button>(Resource.Id.nc24squareTwentyThree);
            NC24Square24Button = this.View.FindViewById<Button>(Resource.Id.nc24squareTwentyFour);

            // Starts at 15, and each case of the switch below overwrites it with the size of the
            // chosen grid.
            ButtonCount = 15;

            // Builds ButtonsList in square order for the chosen grid. The list order is what links
            // a button to its square number and to its Sequence entry in the loop below.
            switch (ViewModel.NumberCountingType) {
                case NumberCountingType.NumberCounting15:
                    ButtonsList = new List<Button>()
                    {
                        NC15Square1Button,
                        NC15Square2Button,
                        NC15Square3Button,
                        NC15Square4Button,
                        NC15Square5Button,
                        NC15Square6Button,
                        NC15Square7Button,
                        NC15Square8Button,
                        NC15Square9Button,
                        NC15Square10Button,
                        NC15Square11Button,
                        NC15Square12Button,
                        NC15Square13Button,
                        NC15Square14Button,
                        NC15Square15Button
                    };
                    ButtonCount = 15;
                    break;
                case NumberCountingType.NumberCounting20:
                    ButtonsList = new List<Button>()
                    {
                        NC20Square1Button,
                        NC20Square2Button,
                        NC20Square3Button,
                        NC20Square4Button,
                        NC20Square5Button,
                        NC20Square6Button,
                        NC20Square7Button,
                        NC20Square8Button,
                        NC20Square9Button,
                        NC20Square10Button,
                        NC20Square11Button,
                        NC20Square12Button,
                        NC20Square13Button,
                        NC20Square14Button,
                        NC20Square15Button,
                        NC20Square16Button,
                        NC20Square17Button,
                        NC20Square18Button,
                        NC20Square19Button,
                        NC20Square20Button
                    };
                    ButtonCount = 20;
                    break;
                case NumberCountingType.NumberCounting24:
                    ButtonsList = new List<Button>()
                    {
                        NC24Square1Button,
                        NC24Square2Button,
                        NC24Square3Button,
                        NC24Square4Button,
                        NC24Square5Button,
                        NC24Square6Button,
                        NC24Square7Button,
                        NC24Square8Button,
                        NC24Square9Button,
                        NC24Square10Button,
                        NC24Square11Button,
                        NC24Square12Button,
                        NC24Square13Button,
                        NC24Square14Button,
                        NC24Square15Button,
                        NC24Square16Button,
                        NC24Square17Button,
                        NC24Square18Button,
                        NC24Square19Button,
                        NC24Square20Button,
                        NC24Square21Button,
                        NC24Square22Button,
                        NC24Square23Button,
                        NC24Square24Button
                    };
                    ButtonCount = 24;
                    break;
            }

            // All grids start hidden and are revealed only when the countdown state is reported.
            // Invisible, unlike Gone, keeps their space in the layout.
            NumberCounting15View.Visibility = Android.Views.ViewStates.Invisible;
            NumberCounting20View.Visibility = Android.Views.ViewStates.Invisible;
            NumberCounting24View.Visibility = Android.Views.ViewStates.Invisible;

            // A single binding set collects the bindings below. They take effect only when Apply
            // is called.
            var set = this.CreateBindingSet<NumberCountingTestFragment, NumberCountingTestViewModel>();

            // Example: with NumberCounting20, ButtonCount is 20. On the pass with i = 6, button
            // ButtonsList[6] shows Sequence[6] and later reports square 7 with that value.
            // Sequence must therefore hold at least ButtonCount entries.
            for (int i = 0; i < ButtonCount; i++)
            {
                // displayText, buttonNumber and button are declared inside the loop body, so each
                // touch handler captures its own square's values rather than the last iteration's.
                var displayText = ViewModel.Sequence[i];
                var buttonNumber = i + 1;
                var button = ButtonsList[i];
                button.Text = displayText.ToString();

                // report the touched square and assign the resulting background when it comes back
                button.Touch += async (object sender, View.TouchEventArgs e) =>
                {
                    // Only the finger-lift action goes on, so one press reports one click instead
                    // of one per down or move event.
                    if (e.Event.Action != MotionEventActions.Up)
                        return;
                    // The view model decides whether this square was the right one to press next.
                    // The returned value chooses the styling below.
                    var result = await ViewModel.SquareClicked(buttonNumber, displayText);

                    // A correct square gets the correct-square drawable and the highlight colour.
                    // It is then disabled so it cannot be pressed again until
                    // SetAllButtonsToDefault re-enables it.
                    if (result == true) {
                        // Drawables are looked up by name at run time. The name is lowercased
                        // because Android resource names are lowercase, and GetIdentifier returns
                        // 0 if no drawable of that name exists.
                        var squareDrawableId = Resources.GetIdentifier(ViewModel.CorrectSquareImageName.ToLower(), "drawable", Activity.PackageName);
                        button.Background = ContextCompat.GetDrawable(Activity, squareDrawableId);
                        button.SetTextColor(Color.ParseColor("#65CDBE"));
                        button.Enabled = false;
                    }
                    else
                    {
                        // A wrong square flashes the incorrect drawable with red text, then
                        // returns to the base look after half a second. It stays enabled so it can
                        // be pressed again.
                        var squareDrawableId = Resources.GetIdentifier(ViewModel.IncorrectSquareImageName.ToLower(), "drawable", Activity.PackageName);
                        button.Background = ContextCompat.GetDrawable(Activity, squareDrawableId);
                        button.SetTextColor(Color.Red);
                        await Task.Delay(500);
                        // The fragment may have been detached during the delay. Once Activity is
                        // null, the resource lookup and drawable load below cannot run, so the
                        // restore step is skipped.
                        if (Activity == null)
                            return;
                        var baseSquareDrawableId = Resources.GetIdentifier(ViewModel.BaseSquareImageName.ToLower(), "drawable", Activity.PackageName);
                        button.Background = ContextCompat.GetDrawable(Activity, baseSquareDrawableId);
                        button.SetTextColor(Color.Black);
                    }
                };
            }

            // Binds the cancel button to the view model's cancel command, then applies the set.
            // Apply must come after every Bind call on the set.
            set.Bind(CancelTestBtn).To(vm => vm.CancelTestCommand);

            set.Apply();

            // The cancel button is shown and raised above its siblings so the grid cannot cover
            // it. ViewModel_PropertyChanged repeats this when the countdown starts.
            CancelTestBtn.Visibility = ViewStates.Visible;
            CancelTestBtn.BringToFront();

            // Subscribed only after ButtonsList and ButtonCount are set, because the handler may
            // call SetAllButtonsToDefault, which reads both.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Asks for a fresh layout pass after the visibility and text changes above.
            view.RequestLayout();
        }

        public override void OnDestroyView()
        {
            // Detaches the handler subscribed in OnViewCreated, so later view model changes no
            // longer touch views that are being destroyed. Any exception here is logged and does
            // not stop base.OnDestroyView from running.
            try
            {
                if (ViewModel != null) {
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
            }
            catch (System.Exception ex)
            {
                Core.DebugHelper.DebugException(ex, false);
            }

            base.OnDestroyView();
        }

        /// <summary>
        /// Reacts to changes of the instructions and countdown flags, and to nothing else. Both
        /// flags lead to the same check of TestState, so the outcome depends only on the state at
        /// the moment of the change.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsShowingInstructions):
                case nameof(ViewModel.IsCountingDown):

                    // In the countdown state, only the grid matching the counting type becomes
                    // visible and the other two are hidden, in case a different one was shown
                    // earlier.
                    if (ViewModel.TestState == TestViewModel.TestStateEnum.CountingDown)
                    {
                        switch (ViewModel.NumberCountingType)
                        {
                            case NumberCountingType.NumberCounting15:
                                NumberCounting15View.Visibility = Android.Views.ViewStates.Visible;
                                NumberCounting20View.Visibility = Android.Views.ViewStates.Invisible;
                                NumberCounting24View.Visibility = Android.Views.ViewStates.Invisible;
                                break;
                            case NumberCountingType.NumberCounting20:
                                NumberCounting15View.Visibility = Android.Views.ViewStates.Invisible;
                                NumberCounting20View.Visibility = Android.Views.ViewStates.Visible;
                                NumberCounting24View.Visibility = Android.Views.ViewStates.Invisible;
                                break;
                            case NumberCountingType.NumberCounting24:
                                NumberCounting15View.Visibility = Android.Views.ViewStates.Invisible;
                                NumberCounting20View.Visibility = Android.Views.ViewStates.Invisible;
                                NumberCounting24View.Visibility = Android.Views.ViewStates.Visible;
                                break;
                        }
                    
                        // The cancel button is raised again so the newly shown grid does not sit
                        // above it.
                        CancelTestBtn.Visibility = ViewStates.Visible;
                        CancelTestBtn.BringToFront();
                    }
                    else
                    {
                        // In any state other than countdown, all grids are hidden and every square
                        // returns to its starting look, ready for the next run.
                        NumberCounting15View.Visibility = Android.Views.ViewStates.Invisible;
                        NumberCounting20View.Visibility = Android.Views.ViewStates.Invisible;
                        NumberCounting24View.Visibility = Android.Views.ViewStates.Invisible;

                        SetAllButtonsToDefault();
                    }
                    break;
            }
        }

        /// <summary>
        /// Undoes both touch outcomes for each of the first ButtonCount buttons in ButtonsList:
        /// base drawable, black text and enabled again. This clears correct squares, which were
        /// disabled, and any wrong-square colouring. It needs Activity to be non-null for the
        /// drawable lookup.
        /// </summary>
        private void SetAllButtonsToDefault ()
        {
            for (int i = 0; i < ButtonCount; i++)
            {
                var button = ButtonsList[i];
                // The same identifier is looked up on every pass, since the base drawable name
                // does not change inside the loop.
                var baseSquareImageID = Resources.GetIdentifier(ViewModel.BaseSquareImageName.ToLower(), "drawable", Activity.PackageName);
                button.Background = ContextCompat.GetDrawable(Activity, baseSquareImageID);
                button.SetTextColor(Color.Black);
                button.Enabled = true;
            }
        }
    }
}

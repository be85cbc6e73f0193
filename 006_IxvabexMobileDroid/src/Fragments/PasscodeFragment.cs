/*
 * Builds the passcode entry screen as an MvvmCross fragment shown inside the login host activity.
 * OnCreateView inflates the layout with binding support. OnViewCreated then finds each child view
 * and wires it to PasscodeViewModel through a single binding set. The ten digit keys and backspace
 * run view model commands, and six indicator images show how many digits are filled. The action
 * button takes its text, command and visibility from the view model, and none of these bindings
 * take effect until Apply runs at the end.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// The fragment is placed in the fragmentContainer of the activity hosting
    /// LogInBackStackViewModel and added to the back stack, with the Inclusive flag set for
    /// back-stack pops.
    /// </summary>
    [MvxFragmentPresentation(
        activityHostViewModelType: typeof(LogInBackStackViewModel),
        fragmentContentId: "fragmentContainer",
        addToBackStack: true,
        popBackStackImmediateFlag: MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Inclusive)]
    public class PasscodeFragment : BaseFragment<PasscodeViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is discarded; the view this method returns is the one inflated on
            // the next line.
            base.OnCreateView(inflater, container, savedInstanceState);

            // BindingInflate inflates through the MvvmCross binding context so the layout can take
            // part in binding; passing null means the view is created without a parent.
            var view = this.BindingInflate(Resource.Layout.fragment_passcode, null);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // View is the view returned by OnCreateView, so these lookups can only run once
            // creation has finished, which is why they live in OnViewCreated.
            var passcode = View.FindViewById<EditText>(Resource.Id.passcode);
            var instructions = View.FindViewById<TextView>(Resource.Id.instructions);

            var digitOneFilled = View.FindViewById<ImageView>(Resource.Id.digitOneFilled);
            var digitTwoFilled = View.FindViewById<ImageView>(Resource.Id.digitTwoFilled);
            var digitThreeFilled = View.FindViewById<ImageView>(Resource.Id.digitThreeFilled);
            var digitFourFilled = View.FindViewById<ImageView>(Resource.Id.digitFourFilled);
            var digitFiveFilled = View.FindViewById<ImageView>(Resource.Id.digitFiveFilled);
            var digitSixFilled = View.FindViewById<ImageView>(Resource.Id.digitSixFilled);

            var keyOne = View.FindViewById<Button>(Resource.Id.keyOne);
            var keyTwo = View.FindViewById<Button>(Resource.Id.keyTwo);
            var keyThree = View.FindViewById<Button>(Resource.Id.keyThree);
            var keyFour = View.FindViewById<Button>(Resource.Id.keyFour);
            var keyFive = View.FindViewById<Button>(Resource.Id.keyFive);
            var keySix = View.FindViewById<Button>(Resource.Id.keySix);
            var keySeven = View.FindViewById<Button>(Resource.Id.keySeven);
            var keyEight = View.FindViewById<Button>(Resource.Id.keyEight);
            var keyNine = View.FindViewById<Button>(Resource.Id.keyNine);
            var keyZero = View.FindViewById<Button>(Resource.Id.keyZero);

            var backspace = View.FindViewById<Button>(Resource.Id.backspace);
            var actionButton = View.FindViewById<Button>(Resource.Id.action);

            var set = this.CreateBindingSet<PasscodeFragment, PasscodeViewModel>();

            set.Bind(passcode)
                .To(vm => vm.Passcode);

            set.Bind(instructions)
                .To(vm => vm.InstructionDisplay);

            // BoolNegation inverts each flag, so an indicator is hidden while its HasDigit flag is
            // false; for example, with two digits entered only the first two filled images are
            // visible.
            set.Bind(digitOneFilled)
                .For(p => p.BindHidden())
                .To(vm => vm.HasDigitOne).WithConversion("BoolNegation");

            set.Bind(digitTwoFilled)
                .For(p => p.BindHidden())
                .To(vm => vm.HasDigitTwo).WithConversion("BoolNegation");

            set.Bind(digitThreeFilled)
                .For(p => p.BindHidden())
                .To(vm => vm.HasDigitThree).WithConversion("BoolNegation");

            set.Bind(digitFourFilled)
                .For(p => p.BindHidden())
                .To(vm => vm.HasDigitFour).WithConversion("BoolNegation");

            set.Bind(digitFiveFilled)
                .For(p => p.BindHidden())
                .To(vm => vm.HasDigitFive).WithConversion("BoolNegation");

            set.Bind(digitSixFilled)
                .For(p => p.BindHidden())
                .To(vm => vm.HasDigitSix).WithConversion("BoolNegation");

            // With no For clause, each key's default click binding runs the command for its digit.
            set.Bind(keyOne)
                .To(vm => vm.KeyOneCommand);

            set.Bind(keyTwo)
                .To(vm => vm.KeyTwoCommand);

            set.Bind(keyThree)
                .To(vm => vm.KeyThreeCommand);

            set.Bind(keyFour)
                .To(vm => vm.KeyFourCommand);

            set.Bind(keyFive)
                .To(vm => vm.KeyFiveCommand);

            set.Bind(keySix)
                .To(vm => vm.KeySixCommand);

            set.Bind(keySeven)
                .To(vm => vm.KeySevenCommand);

            set.Bind(keyEight)
                .To(vm => vm.KeyEightCommand);

            set.Bind(keyNine)
                .To(vm => vm.KeyNineCommand);

            set.Bind(keyZero)
                .To(vm => vm.KeyZeroCommand);

            set.Bind(backspace)
                .To(vm => vm.BackspaceCommand);

            // Three bindings target the same button: its text, its click command, and its
            // visibility.
            set.Bind(actionButton)
                .For(b => b.Text)
                .To(vm => vm.ActionButtonDisplay);

            set.Bind(actionButton)
                .To(vm => vm.ActionBtnCommand);

            // Unlike the digit indicators there is no negation here, so the action button is
            // hidden whenever IsInitialCode is true.
            set.Bind(actionButton)
                .For(p => p.BindHidden())
                .To(vm => vm.IsInitialCode);

            // Apply activates every binding declared on the set.
            set.Apply();
        }
    }
}

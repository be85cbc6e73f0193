/*
 * Presents a code-entry screen: one field bound to the view model's whole Code, five digit fields
 * bound to Digit1Text through Digit5Text, and an error message and progress bar driven by
 * view-model flags. After OnCreateView inflates the layout, OnViewCreated looks up each widget by
 * id, focuses the code field with the keyboard open, and applies one binding set. The lookups must
 * come first because the focus call, the touch-blocker handler and the bindings all use these
 * properties.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Services;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(BaselineBackStackViewModel),
        "fragmentContainer", true)]
    public class BaselineCodeFragment : BaseFragment<BaselineCodeViewModel>
    {
        EditText CodeEditText { get; set; }
        EditText CodeOneEditText { get; set; }
        EditText CodeTwoEditText { get; set; }
        EditText CodeThreeEditText { get; set; }
        EditText CodeFourEditText { get; set; }
        EditText CodeFiveEditText { get; set; }
        TextView ErrorMessageTextView { get; set; }
        ProgressBar ProgressBar { get; set; }
        Button TouchBlockerButton { get; set; }

        #region View

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate is used instead of the plain inflater so MvvmCross can attach any
            // bindings declared in the layout to this fragment's ViewModel.
            return this.BindingInflate(Resource.Layout.fragment_baselineCode, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbarManage(true);
            // The fragment's root View is set only after OnCreateView returns, so these lookups
            // belong here rather than in OnCreateView.
            CodeEditText = View.FindViewById<EditText>(Resource.Id.code);
            CodeOneEditText = View.FindViewById<EditText>(Resource.Id.codeOne);
            CodeTwoEditText = View.FindViewById<EditText>(Resource.Id.codeTwo);
            CodeThreeEditText = View.FindViewById<EditText>(Resource.Id.codeThree);
            CodeFourEditText = View.FindViewById<EditText>(Resource.Id.codeFour);
            CodeFiveEditText = View.FindViewById<EditText>(Resource.Id.codeFive);
            ErrorMessageTextView = View.FindViewById<TextView>(Resource.Id.errorMessage);
            ProgressBar = View.FindViewById<ProgressBar>(Resource.Id.progressBar);
            TouchBlockerButton = View.FindViewById<Button>(Resource.Id.touchBlocker);

            UIService.FocusAndShowKeyboard(Activity, CodeEditText);

            // A tap on the touch blocker moves focus back to the code field and reopens the
            // keyboard.
            TouchBlockerButton.Click += (sender, e) =>
            {
                UIService.FocusAndShowKeyboard(Activity, CodeEditText);
            };

            var set = this.CreateBindingSet<BaselineCodeFragment, BaselineCodeViewModel>();
            // TitleTextView and CancelButton are not declared in this class; they come from the
            // base fragment, and tapping CancelButton runs DismissCommand.
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Bind(CancelButton).To(vm => vm.DismissCommand);
            set.Bind(CodeEditText).To(vm => vm.Code);
            set.Bind(CodeOneEditText).To(vm => vm.Digit1Text);
            set.Bind(CodeTwoEditText).To(vm => vm.Digit2Text);
            set.Bind(CodeThreeEditText).To(vm => vm.Digit3Text);
            set.Bind(CodeFourEditText).To(vm => vm.Digit4Text);
            set.Bind(CodeFiveEditText).To(vm => vm.Digit5Text);
            set.Bind(ErrorMessageTextView).For(p => p.Text).To(vm => vm.ErrorMessage);
            // BoolNegation inverts the flag before it controls hiding. When IsCodeInvalid is true,
            // hidden becomes false, so the error text shows only while the code is invalid; the
            // progress bar below follows IsAuthenticating in the same way.
            set.Bind(ErrorMessageTextView).For(p => p.BindHidden()).To(vm => vm.IsCodeInvalid).WithConversion("BoolNegation", null);
            set.Bind(ProgressBar).For(p => p.BindHidden()).To(vm => vm.IsAuthenticating).WithConversion("BoolNegation", null);
            // None of these bindings take effect until Apply runs, so it must stay after the last
            // Bind.
            set.Apply();
        }

        #endregion

        #region Event Handlers

        void TouchBlockerButton_Click(object sender, EventArgs e)
        {
            UIService.FocusAndShowKeyboard(Activity, CodeEditText);
        }

        #endregion
    }
}

/*
 * Binds the reset-password layout to ResetPasswordViewModel: the email field, the submit button
 * and the return-to-login button. There is no toolbar setup, and the fragment keeps no state of
 * its own.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// Forgot-password screen, opened from login into its own back stack activity.
    /// </summary>
    [MvxFragmentPresentation(typeof(ResetPasswordBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class ResetPasswordFragment : BaseFragment<ResetPasswordViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_resetPassword, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // These views are found in the layout returned by OnCreateView.
            var email = View.FindViewById<EditText>(Resource.Id.email);
            var submit = View.FindViewById<Button>(Resource.Id.submitResetPassword);
            var returnToLogin = View.FindViewById<Button>(Resource.Id.returnToLogin);

            var set = this.CreateBindingSet<ResetPasswordFragment, ResetPasswordViewModel>();
            // The binding is two-way by default for an EditText, so the typed address is already
            // in Email when the submit command runs.
            set.Bind(email).To(vm => vm.Email);
            set.Bind(submit).To(vm => vm.SubmitResetPasswordCommand);
            // Going back to login is a command on the view model, not a back press handled here.
            set.Bind(returnToLogin).To(vm => vm.ReturnToLoginCommand);
            set.Apply();
        }
    }
}

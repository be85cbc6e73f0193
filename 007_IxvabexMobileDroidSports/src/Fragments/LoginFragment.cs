using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// First screen of the login back stack. Sign-in is email first: the password field and the
    /// change-email link show only once the view model says the email signs in with a password.
    /// </summary>
    [MvxFragmentPresentation(typeof(LogInBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class LoginFragment : BaseFragment<LoginViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_login, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var email = View.FindViewById<EditText>(Resource.Id.email);
            var password = View.FindViewById<EditText>(Resource.Id.password);
            var login = View.FindViewById<Button>(Resource.Id.login);
            var changeEmail = View.FindViewById<Button>(Resource.Id.changeEmail);
            var forgotPassword = View.FindViewById<Button>(Resource.Id.forgotPassword);
            var baselineSession = View.FindViewById<Button>(Resource.Id.baselineSession);

            var set = this.CreateBindingSet<LoginFragment, LoginViewModel>();
            set.Bind(email).To(vm => vm.Email);
            set.Bind(password).To(vm => vm.Password);

            set.Bind(login).To(vm => vm.LoginPressedCommand);
            set.Bind(forgotPassword).To(vm => vm.ForgotPasswordCommand);
            set.Bind(changeEmail).To(vm => vm.ChangeEmailCommand);
            set.Bind(baselineSession).To(vm => vm.TakeBaselineSessionCommand);

            // Once the password is showing the email is locked, and the password field and the
            // change-email link appear.
            set.Bind(email).For(p => p.Enabled).To(vm => vm.IsPasswordShowing).WithConversion("BoolNegation");
            set.Bind(password).For(p => p.BindHidden()).To(vm => vm.IsPasswordShowing).WithConversion("BoolNegation");
            set.Bind(changeEmail).For(p => p.BindHidden()).To(vm => vm.IsPasswordShowing).WithConversion("BoolNegation");
            set.Apply();
        }
    }
}

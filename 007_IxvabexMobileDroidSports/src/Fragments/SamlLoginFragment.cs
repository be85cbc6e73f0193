using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// Single sign-on page on the login back stack, for an email whose organization signs in
    /// through SAML. The page reports the assertion, then the token, through the native bridge.
    /// </summary>
    [MvxFragmentPresentation(typeof(LogInBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class SamlLoginFragment : BaseWebViewFragment<SamlLoginViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragmentwebview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            LoadWebView(ViewModel.LoginUrl, null);

            SetupToolbarManage(true);
            CancelButton.Click += (sender, e) => ViewModel.Cancel();

            var set = this.CreateBindingSet<SamlLoginFragment, SamlLoginViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Apply();
        }

        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
            if (e.Command == "samlReceived")
            {
                // The same web view then loads the token URL, which sends back mobileTokenReceived.
                WebView?.LoadUrl(ViewModel.GetTokenUrl(e.Payload));
            }

            if (e.Command == "mobileTokenReceived")
            {
                ViewModel.SamlAccountJson = e.Payload;
                ViewModel.HandleLogin();
            }

            if (e.Command == "cancelLogin")
            {
                ViewModel.CancelWithMessage(e.Payload);
            }

            if (e.Command == "loginWithPassword")
            {
                ViewModel.LoginWithPassword();
            }
        }
    }
}

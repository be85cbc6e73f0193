using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// Shows the about page under the More tab, beside HelpFragment.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainTabViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class AboutFragment : BaseWebViewFragment<AboutViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The view model's Url already carries a query string, so the platform is appended
            // with "&".
            LoadWebView(ViewModel.Url + "&os=android", null);

            SetupToolbar(true);

            var set = this.CreateBindingSet<AboutFragment, AboutViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Apply();
        }
    }
}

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
    /// Shows the help pages at the view model's Url under the More tab. Setup also uses this class
    /// to find the Sports view assembly.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainTabViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class HelpFragment : BaseWebViewFragment<HelpViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            LoadWebView(ViewModel.Url, null);

            SetupToolbar(true);

            var set = this.CreateBindingSet<HelpFragment, HelpViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Apply();
        }
    }
}

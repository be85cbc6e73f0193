using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// An announcement page shown as a popup over whatever is on screen; Done records it as shown
    /// and closes it.
    /// </summary>
    [MvxFragmentPresentation(typeof(StaticPopupBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class MobileWebviewFragment : BaseWebViewFragment<MobileWebviewViewModel>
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

            SetupToolbarManage(false);
            CancelButton.Visibility = ViewStates.Gone;

            var set = this.CreateBindingSet<MobileWebviewFragment, MobileWebviewViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Bind(SaveButton).For(b => b.Text).To(vm => vm.CancelText);
            set.Bind(SaveButton).To(vm => vm.DoneCommand);
            set.Apply();
        }
    }
}

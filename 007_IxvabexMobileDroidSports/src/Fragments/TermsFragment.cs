using System;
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
    /// Terms page on the login back stack, shown after sign-in. Agree is enabled only once the page
    /// has loaded, so the terms cannot be accepted unseen.
    /// </summary>
    [MvxFragmentPresentation(typeof(LogInBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class TermsFragment : BaseWebViewFragment<TermsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragmentwebview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SetupToolbarManage(false);
            CancelButton.Text = "Disagree";
            SaveButton.Text = "Agree";

            var set = this.CreateBindingSet<TermsFragment, TermsViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Bind(SaveButton).To(vm => vm.AgreeCommand);
            set.Bind(CancelButton).To(vm => vm.DisagreeCommand);
            set.Apply();

            // After Apply, since a command binding may set Enabled from CanExecute.
            SaveButton.Enabled = false;

            LoadWebView(ViewModel.Url, PageLoaded);
        }

        private void PageLoaded(object sender, EventArgs e)
        {
            SaveButton.Enabled = true;
        }
    }
}

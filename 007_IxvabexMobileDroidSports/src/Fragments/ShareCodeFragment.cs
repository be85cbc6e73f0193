/*
 * Shows a bundled share page in the web view and keeps it fed with ViewModel.Json. UpdateData
 * calls the page's window.updateData once loading finishes, and again whenever the view model
 * raises a change for Json. The Cancel and Share toolbar buttons are bound to view model commands,
 * and the Json handler lives from OnViewCreated to OnDestroyView.
 */
using System;
using System.ComponentModel;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// Share page opened from the session detail screen. Cancel closes it; Share hands the link to
    /// the system share sheet.
    /// </summary>
    [MvxFragmentPresentation(typeof(SessionDetailBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class ShareCodeFragment : BaseWebViewFragment<ShareCodeViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragmentwebview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Both pages are local assets, and which one loads depends only on
            // AppEnvironment.IsImpairment.
            var url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readychecksharecode.html" : "file:///android_asset/WebViews/dist/swaysharecode.html";
            // UpdateData is passed as the load callback, so the first push waits for the load
            // instead of running now.
            LoadWebView(url, UpdateData);

            SetupToolbarManage(false);
            // The label is set in code rather than bound, so it is the same whatever the view
            // model holds.
            SaveButton.Text = "Share";
            // Users with only one profile get no Share button.
            if (App.IsSingleProfileUser)
            {
                SaveButton.Visibility = ViewStates.Gone;
            }

            var set = this.CreateBindingSet<ShareCodeFragment, ShareCodeViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Bind(CancelButton).To(vm => vm.DismissCommand);
            set.Bind(SaveButton).To(vm => vm.ShareCodeLinkCommand);
            set.Apply();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnDestroyView()
        {
            if (ViewModel != null)
            {
                // Removing the handler stops Json changes from reaching a web view that is gone,
                // and keeps a recreated view from adding a second handler.
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            base.OnDestroyView();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
        }

        /// <summary>
        /// The optional sender and event arguments let it serve as the load callback and also be
        /// called directly with no arguments.
        /// </summary>
        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // Json is inserted as script, not as a quoted string, so it must be valid JavaScript;
            // a null Json yields window.updateData() with no argument.
            WebView?.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);
        }
    }
}

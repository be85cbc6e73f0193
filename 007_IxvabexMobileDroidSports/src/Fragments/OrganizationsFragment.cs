/*
 * Lists organizations in a bundled WebView page and reports the user's choice to the view model.
 * The page is picked by AppEnvironment.IsImpairment and loaded with UpdateData as its data
 * callback. Later changes to the view model's Json are pushed again through a PropertyChanged
 * subscription, which OnDestroyView removes. The only command handled is "orgSelected", whose
 * integer payload goes to SelectOrganization.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Webkit;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// The fragment is hosted under LogInBackStackViewModel and added to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(LogInBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class OrganizationsFragment : BaseWebViewFragment<OrganizationsViewModel>
    {
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_random_url_view, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            string url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readycheckorganizations.html" : "file:///android_asset/WebViews/dist/swayorganizations.html";
            LoadWebView(url, UpdateData);
            SetupToolbarManage();
            // Both toolbar buttons are hidden on this screen. The null checks mean a layout
            // without these buttons still works.
            if (SaveButton != null)
            {
                SaveButton.Visibility = ViewStates.Gone;
            }

            if (CancelButton != null)
            {
                CancelButton.Visibility = ViewStates.Gone;
                CancelButton.Click += (sender, e) =>
                {
                    Activity.OnBackPressed();
                };
            }

            var set = this.CreateBindingSet<OrganizationsFragment, OrganizationsViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);

            set.Apply();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnDestroyView()
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            base.OnDestroyView();
        }

        protected override void OnJsCommandReceived(object sender, JsCommand command)
        {
            if (command.Command == "orgSelected")
            {
                string payload = command.Payload;
                // The payload must be a bare JSON integer; for example, "42" gives 42. Anything
                // else makes JsonConvert throw, and nothing here catches it.
                int orgSelected = JsonConvert.DeserializeObject<int>(payload);
                ViewModel.SelectOrganization(orgSelected);
            }
        }
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the "Json" property triggers a refresh; other changes are ignored.
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }
        }

        /// <summary>
        /// This does nothing until the WebView exists and Json is non-empty. Otherwise it calls
        /// window.updateData with Json inserted as a raw literal.
        /// </summary>
        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            if (WebView == null || string.IsNullOrEmpty(ViewModel.Json))
            {
                return;
            }

            string jsMethod = $"window.updateData({ViewModel.Json})";

            WebView.EvaluateJavascript(jsMethod, null);
        }
    }
}

/*
 * Shows the profile list in a bundled WebView page, lets the user pick a profile, and then leaves
 * the screen. PresentationAttribute decides the host for each request, so the same fragment can
 * sit on either the main tab back stack or the test builder back stack. Data moves as on the other
 * web screens: Json is pushed through window.updateData at load and on every Json change, and the
 * subscription is removed in OnDestroyView. The toolbar Save button becomes an "Actions" button
 * bound to ShowActionsCommand. A "profileSelected" command awaits the view model's handling before
 * going back.
 */
using System;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;
using MvvmCross.ViewModels;
using System.ComponentModel;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// Because the class implements IMvxOverridePresentationAttribute, MvvmCross asks
    /// PresentationAttribute for each request, and the result from there decides the host.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainTabViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class ProfilesFragment : BaseWebViewFragment<ProfilesViewModel>, IMvxOverridePresentationAttribute
    {
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_random_url_view, null);
        }

        /// <summary>
        /// The host is MainTabViewModel only when the request's PresentationValues hold
        /// "BackStackViewModel" equal to "MainTabViewModel". Every other case falls through to
        /// TestBuilderBackStackViewModel: a null request, null values, a missing key, or another
        /// value such as "Other".
        /// </summary>
        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            if (request?.PresentationValues != null)
            {
                // ContainsKey is checked before indexing so a missing key falls through instead of
                // throwing.
                if (request.PresentationValues.ContainsKey("BackStackViewModel") &&
                    request.PresentationValues["BackStackViewModel"] == "MainTabViewModel")
                {
                    return new MvxFragmentPresentationAttribute(typeof(MainTabViewModel),
                            Resource.Id.fragmentContainer, addToBackStack: true);
                }
            }

            return new MvxFragmentPresentationAttribute(typeof(TestBuilderBackStackViewModel),
                Resource.Id.fragmentContainer, addToBackStack: true);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            string url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readycheckprofileslist.html" : "file:///android_asset/WebViews/dist/swayprofileslist.html";
            LoadWebView(url, UpdateData);
            SetupToolbarManage();
            SaveButton.Text = "Actions";
            // Invisible hides the Actions button but keeps its space in the toolbar, unlike Gone.
            // This happens for single-profile users and when the list is shown for code creation.
            if (App.IsSingleProfileUser || ViewModel.IsShownForCodeCreation)
            {
                SaveButton.Visibility = ViewStates.Invisible;
            }

            CancelButton.Text = "Back";
            var set = this.CreateBindingSet<ProfilesFragment, ProfilesViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            // Binding the button straight to a command makes a click execute ShowActionsCommand;
            // no separate click handler is needed.
            set.Bind(SaveButton).To(vm => vm.ShowActionsCommand);

            CancelButton.Click += (sender, e) =>
            {
                Activity.OnBackPressed();
            };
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

        /// <summary>
        /// This is async void, so the base caller does not wait for it. Commands other than
        /// "profileSelected" are ignored.
        /// </summary>
        protected override async void OnJsCommandReceived(object sender, JsCommand command)
        {
            if (command.Command == "profileSelected")
            {
                string payload = command.Payload;
                var profile = JsonConvert.DeserializeObject<ProfileListModel>(payload);
                // Selection handling is awaited, so the screen is only popped on the UI thread
                // after it finishes.
                await ViewModel.HandleProfileSelected(profile);
                // Activity is checked for null twice, so nothing happens if the fragment has been
                // detached by the time selection finishes.
                Activity?.RunOnUiThread(() => Activity?.OnBackPressed());
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }
        }

        /// <summary>
        /// Works like the other screens' UpdateData: it skips when there is no WebView or Json is
        /// empty, and inserts Json into the script as a raw literal.
        /// </summary>
        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            if (WebView == null || string.IsNullOrEmpty(ViewModel.Json))
            {
                return;
            }

            string jsMethod = $"window.updateData({ViewModel.Json})";

            WebView.EvaluateJavascript(jsMethod, null);

            // After the data is sent, the WebView is raised above its sibling views in the same
            // parent.
            WebView.BringToFront();
        }
    }
}

/*
 * Shows one session's details in a local HTML page inside a WebView and keeps the page and the
 * view model in step both ways. When the view model's JSON properties change, each one is pushed
 * into the page through its matching window.update function. UpdateAllData sends the
 * session-related set in a fixed order and is handed to LoadWebView as its callback. The page
 * talks back through OnJsCommandReceived with commands whose JSON payloads Json.NET turns into
 * arguments for view-model calls. The PropertyChanged subscription made in OnViewCreated is
 * removed in OnDestroyView.
 */
using System;
using System.ComponentModel;
using Android.Webkit;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;
using View = Android.Views.View;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    [MvxFragmentPresentation(typeof(SessionDetailBackStackViewModel), "fragmentContainer", true)]
    public class SessionDetailFragment : BaseWebViewFragment<SessionDetailViewModel>
    {
        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.fragmentwebview, null);
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The page is chosen by AppEnvironment.IsImpairment: the readycheck page when it is
            // true, the sway page otherwise.
            string uri = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readychecksessiondetail.html" : "file:///android_asset/WebViews/dist/swaysessiondetail.html";
            // UpdateAllData has an EventArgs-style signature with default arguments. This lets it
            // serve as LoadWebView's callback and also be called with no arguments.
            LoadWebView(uri, UpdateAllData);
            SetupToolbarManage(false);

            SaveButton.Text = "Actions";
            CancelButton.Text = "Back";
            // Back reuses the activity's own back handling instead of navigating through the view
            // model.
            this.CancelButton.Click += (sender, e) =>
            {
                Activity.OnBackPressed();
            };

            var set = this.CreateBindingSet<SessionDetailFragment, SessionDetailViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            // Binding the button to the command makes a tap on "Actions" run ShowActionsCommand.
            set.Bind(SaveButton).To(vm => vm.ShowActionsCommand);
            set.Apply();

            // This is subscribed after the bindings are applied and removed in OnDestroyView. That
            // stops the view model from calling into this fragment's WebView once the view is
            // gone.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }
        public override void OnDestroyView()
        {
            // The null check keeps teardown from throwing when no view model was ever attached.
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            base.OnDestroyView();
        }

        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
            if (e.Command == "profileSelected")
            {
                var arg = e.Payload;
                // The payload is a bare JSON number, for example "42", which becomes profileId 42.
                int profileId = JsonConvert.DeserializeObject<int>(arg);
                ViewModel.ShowProfile(profileId);
            }
            else if (e.Command == "excludeIncludeResults")
            {
                var arg = e.Payload;
                // The payload is one JSON object. Its ids, shouldExclude, profileId and
                // profileTestId fields are passed to the view model unchanged.
                UpdateIsExcludedModel result = JsonConvert.DeserializeObject<UpdateIsExcludedModel>(arg);
                ViewModel.UpdateProfileTestResultsIsExcluded(result.ids, result.shouldExclude, result.profileId, result.profileTestId);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The JSON text is spliced straight into the script as the argument. For example, Json
            // {"a":1} produces window.updateData({"a":1}). A null value is skipped, so no call is
            // made without data.
            if (e.PropertyName == "Json" && ViewModel.Json != null)
            {
                WebView?.EvaluateJavascript("window.updateData(" + ViewModel.Json + ")", null);
            }
            if (e.PropertyName == "SessionJson" && ViewModel.SessionJson != null)
            {
                WebView?.EvaluateJavascript("window.updateSession(" + ViewModel.SessionJson + ")", null);
            }
            if (e.PropertyName == "OriginalProfilesJson" && ViewModel.OriginalProfilesJson != null)
            {
                WebView.EvaluateJavascript("window.updateOriginalProfiles(" + ViewModel.OriginalProfilesJson + ")", null);
            }
            if (e.PropertyName == "OriginalProfileAveragesJson" && ViewModel.OriginalProfileAveragesJson != null)
            {
                WebView.EvaluateJavascript("window.updateOriginalProfileAverages(" + ViewModel.OriginalProfileAveragesJson + ")", null);
            }
            if (e.PropertyName == "UpdateProfilesJson" && ViewModel.UpdateProfilesJson != null)
            {
                WebView.EvaluateJavascript("window.updateProfiles(" + ViewModel.UpdateProfilesJson + ")", null);
            }
        }
        /// <summary>
        /// Does nothing until the WebView exists and SessionJson is non-empty. It then sends
        /// session, original profiles, profile averages and profiles, in that order. Json and
        /// updateData are not part of this batch; they are pushed only when they change.
        /// </summary>
        private void UpdateAllData(object sender = null, EventArgs eventArgs = null)
        {
            if (WebView == null || string.IsNullOrEmpty(ViewModel.SessionJson))
            {
                return;
            }

            WebView?.EvaluateJavascript("window.updateSession(" + ViewModel.SessionJson + ")", null);
            WebView.EvaluateJavascript("window.updateOriginalProfiles(" + ViewModel.OriginalProfilesJson + ")", null);
            WebView.EvaluateJavascript("window.updateOriginalProfileAverages(" + ViewModel.OriginalProfileAveragesJson + ")", null);
            WebView.EvaluateJavascript("window.updateProfiles(" + ViewModel.UpdateProfilesJson + ")", null);
        }
    }
}

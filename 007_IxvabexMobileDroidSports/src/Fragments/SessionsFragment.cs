/*
 * Shows the session list in a local HTML page inside a WebView. The view model's Json and
 * SessionsJson are pushed into the page through window.updateData and window.updateSessions, both
 * when they change and, for Json, through the LoadWebView callback. The page sends back commands
 * to open a session or to create a group or individual session. The toolbar keeps only the
 * "Actions" button, and hides it too for single-profile users. The PropertyChanged subscription
 * made in OnViewCreated is removed in OnDestroyView.
 */
using System;
using System.ComponentModel;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Realms;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using MvvmCross;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    [MvxFragmentPresentation(typeof(MainTabViewModel), "fragmentContainer", true)]
    public class SessionsFragment : BaseWebViewFragment<SessionsViewModel>
    {
        private LinearLayout WebViewContainer { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.fragmentwebview, null);
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            string uri = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readychecksessions.html" : "file:///android_asset/WebViews/dist/swaysessions.html";
            LoadWebView(uri, UpdateData);
            SetupToolbarManage(false);

            SaveButton.Text = "Actions";
            // Single-profile users get no "Actions" button. Its binding is still applied below.
            if (App.IsSingleProfileUser)
            {
                SaveButton.Visibility = ViewStates.Gone;
            }
            CancelButton.Visibility = ViewStates.Gone;

            // With the smallest initial scale plus overview mode and a wide viewport, the page
            // starts zoomed out so its layout width fits the screen.
            WebView.SetInitialScale(1);
            WebView.Settings.LoadWithOverviewMode = true;
            WebView.Settings.UseWideViewPort = true;

            var set = this.CreateBindingSet<SessionsFragment, SessionsViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Bind(SaveButton).To(vm => vm.ShowActionsCommand);
            set.Apply();

            // This is removed in OnDestroyView, so the view model stops driving this fragment's
            // WebView after the view is destroyed.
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

        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
            if (e.Command == "sessionSelected")
            {
                var arg = e.Payload;
                // The payload is one session serialized as JSON, turned into a SessionModel for
                // the view model.
                SessionModel sessionModel = JsonConvert.DeserializeObject<SessionModel>(arg);
                ViewModel.ShowSession(sessionModel);
            }
            else if (e.Command == "createGroupSession")
            {
                ViewModel.CreateGroupSession();
            }
            else if (e.Command == "createIndividualSession")
            {
                ViewModel.CreateIndividualSession();
            }
        }

        /// <summary>
        /// Each property has its own page function: Json goes to updateData and SessionsJson goes
        /// to updateSessions.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }
            if (e.PropertyName == "SessionsJson")
            {
                UpdateSessionsData();
            }
        }
        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // Returns early while Json is null or empty, so updateData is never called without
            // data.
            if (WebView == null || string.IsNullOrEmpty(ViewModel.Json))
            {
                return;
            }

            WebView.EvaluateJavascript("window.updateData(" + ViewModel.Json + ")", null);
        }

        /// <summary>
        /// Public and callable with no arguments. It checks only that the WebView exists. A null
        /// SessionsJson concatenates as empty text, which gives window.updateSessions().
        /// </summary>
        public void UpdateSessionsData(object sender = null, EventArgs eventArgs = null)
        {
            if (WebView == null)
            {
                return;
            }

            WebView.EvaluateJavascript("window.updateSessions(" + ViewModel.SessionsJson + ")", null);
        }
    }
}

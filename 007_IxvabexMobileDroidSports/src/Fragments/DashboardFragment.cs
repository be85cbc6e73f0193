/*
 * Shows the dashboard web page, picking one of two bundled pages by AppEnvironment.IsImpairment,
 * and keeps it in step with DashboardViewModel. Data flows outward through UpdateData, which maps
 * each JSON property of the view model to a window function on the page. UpdateData runs for every
 * section through UpdateAllData, which is handed to LoadWebView, and for one property at a time
 * from PropertyChanged. Commands from the page flow inward through OnJsCommandReceived, which
 * turns profile and session selections, search text and an organization switch into view model
 * calls.
 */
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Sports;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Droid;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;
using System;
using System.ComponentModel;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    [MvxFragmentPresentation(typeof(MainTabViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class DashboardFragment : BaseWebViewFragment<DashboardViewModel>
    {
        private LinearLayout WebViewContainer { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readycheckdashboard.html" : "file:///android_asset/WebViews/dist/swaydashboard.html";
            LoadWebView(url, UpdateAllData);

            var bindingSet = this.CreateBindingSet<DashboardFragment, DashboardViewModel>();
            // No bindings are declared, so the set is applied empty and the page is fed only
            // through UpdateData.
            bindingSet.Apply();

            // This subscription is removed in OnDestroyView, so property changes stop arriving
            // once the view is gone.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnDestroyView()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnDestroyView();
        }

        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
            var payload = e.Payload;

            // The checks are separate ifs rather than else-if, so each command is compared against
            // all four names, and a command matching none of them is ignored.
            if (e.Command == "profileSelected")
            {
                // Only the ProfileId of the deserialized RecentTestModel is used.
                var recentTest = JsonConvert.DeserializeObject<RecentTestModel>(payload);
                ViewModel.ShowProfile(recentTest.ProfileId);
            }

            if (e.Command == "sessionSelected")
            {
                var session = JsonConvert.DeserializeObject<Core.Models.SessionModel>(payload);
                ViewModel.ShowSession(session);
            }

            if (e.Command == "searchChanged")
            {
                // The raw payload string is passed on without being deserialized.
                ViewModel.SearchChanged(payload);
            }

            if (e.Command == "switchOrganization")
            {
                ViewModel.ShowActions();
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateData(e.PropertyName, false);
        }

        private void UpdateAllData(object sender = null, EventArgs eventArgs = null)
        {
            // Environment data is refreshed before the bulk update, and it is refreshed even when
            // the first-sync check in UpdateData stops the bulk update.
            UpdateEnvironmentDataJson();
            UpdateData(null, true);
        }

        private void UpdateData(string propertyName, bool updateAll)
        {
            if (WebView == null)
                return;

            // A full refresh is skipped until the first sync completes. A later
            // IsFirstSyncComplete change arrives with updateAll false, so it pushes only
            // updateFirstSyncComplete. The other sections are sent when their own properties
            // change or when UpdateAllData runs again.
            if (updateAll && !ViewModel.IsFirstSyncComplete)
                return;

            // Each property's JSON text is inserted directly into the script as the function
            // argument, so it must be a valid JavaScript value. For example, a SearchJson change
            // sends only window.updateSearch(...), while updateAll sends all seven calls in this
            // order.
            if (updateAll || propertyName == nameof(ViewModel.Json))
                WebView?.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);

            if (updateAll || propertyName == nameof(ViewModel.SearchJson))
                WebView?.EvaluateJavascript($"window.updateSearch({ViewModel.SearchJson})", null);

            if (updateAll || propertyName == nameof(ViewModel.RecentTestsJson))
                WebView?.EvaluateJavascript($"window.updateRecentTests({ViewModel.RecentTestsJson})", null);

            if (updateAll || propertyName == nameof(ViewModel.OpenEventsJson))
                WebView?.EvaluateJavascript($"window.updateOpenEvents({ViewModel.OpenEventsJson})", null);

            if (updateAll || propertyName == nameof(ViewModel.RecentSessionsJson))
                WebView?.EvaluateJavascript($"window.updateSessions({ViewModel.RecentSessionsJson})", null);

            if (updateAll || propertyName == nameof(ViewModel.DashboardStatsJson))
                WebView?.EvaluateJavascript($"window.updateStatsData({ViewModel.DashboardStatsJson})", null);

            // The bool is serialized so that the page receives a literal true or false.
            if (updateAll || propertyName == nameof(ViewModel.IsFirstSyncComplete))
                WebView?.EvaluateJavascript($"window.updateFirstSyncComplete({JsonConvert.SerializeObject(ViewModel.IsFirstSyncComplete)})", null);
        }
    }
}

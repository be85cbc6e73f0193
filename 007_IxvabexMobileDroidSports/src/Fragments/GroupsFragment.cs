/*
 * Shows the group list in a bundled web page, chosen by AppEnvironment.IsImpairment, and sets up
 * the WebView itself rather than through a web view base class. OnViewCreated creates the
 * JsCommandInterface bridge and an IxvabexWebViewClient whose FinishedLoading event pushes
 * ViewModel.Json. It then loads the page and subscribes to bridge commands and to view model
 * changes; OnDestroyView removes both subscriptions. A groupSelected command opens the profiles
 * for that group. Json and IsFirstSyncComplete changes are forwarded to window.updateData and
 * window.updateFirstSyncComplete.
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
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    [MvxFragmentPresentation(typeof(MainTabViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class GroupsFragment : BaseFragment<GroupsViewModel>
    {
        /// <summary>
        /// Set once the view exists and null before OnViewCreated, which is why both update methods
        /// check it.
        /// </summary>
        public WebView WebView { get; set; }
        private JsCommandInterface JsCommandInterface { get; set; }
        private LinearLayout WebViewContainer { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // A new bridge is created for each view, and OnDestroyView detaches the handler from
            // the bridge in use.
            JsCommandInterface = new JsCommandInterface();

            var webClient = new IxvabexWebViewClient();
            webClient.FinishedLoading += UpdateData;

            var url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readycheckgroupslist.html" : "file:///android_asset/WebViews/dist/swaygroupslist.html";

            WebView = this.View.FindViewById<Android.Webkit.WebView>(Resource.Id.webView);
            // JavaScript, the client and the bridge are all set before LoadUrl, so the loaded page
            // can reach _nativeBridge and the load-finished handler is already in place.
            WebView.Settings.JavaScriptEnabled = true;
            WebView.SetWebViewClient(webClient);
            WebView.AddJavascriptInterface(JsCommandInterface, "_nativeBridge");
            WebView.LoadUrl(url);

            SetupToolbarManage(false);

            SaveButton.Text = "Actions";
            // Single-profile users get no Actions button, and the cancel button is hidden for
            // everyone.
            if (App.IsSingleProfileUser)
            {
                SaveButton.Visibility = ViewStates.Gone;
            }

            CancelButton.Visibility = ViewStates.Gone;

            // Together these three settings start the page zoomed out so that its wide layout fits
            // the screen width.
            WebView.SetInitialScale(1);
            WebView.Settings.LoadWithOverviewMode = true;
            WebView.Settings.UseWideViewPort = true;

            JsCommandInterface.CommandReceived += JsCommandInterface_CommandReceived;

            var bindingSet = this.CreateBindingSet<GroupsFragment, GroupsViewModel>();
            bindingSet.Bind(TitleTextView).To(vm => vm.Title);
            bindingSet.Bind(SaveButton).To(vm => vm.ShowActionsCommand);

            bindingSet.Apply();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnDestroyView()
        {
            JsCommandInterface.CommandReceived -= JsCommandInterface_CommandReceived;

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            
            base.OnDestroyView();
        }

        protected void JsCommandInterface_CommandReceived(object sender, JsCommand e)
        {
            // Bridge calls arrive off the UI thread, so the view model and navigation work is run
            // through RunOnUiThread.
            Activity.RunOnUiThread(() =>
            {
                if (e.Command == "groupSelected")
                {
                    var payload = e.Payload;
                    // The payload is deserialized into a NonRealmGroupModel, and the whole object
                    // is passed to ShowProfiles.
                    var group = JsonConvert.DeserializeObject<NonRealmGroupModel>(payload);
                    ViewModel.ShowProfiles(group);
                }
            });
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
            if (e.PropertyName == nameof(ViewModel.IsFirstSyncComplete))
            {
                UpdateFirstSyncComplete();
            }
        }

        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // An empty Json is skipped because inserting it would call window.updateData() with no
            // argument; this also covers FinishedLoading firing before any data exists.
            if (WebView == null || string.IsNullOrEmpty(ViewModel.Json))
                return;

            WebView.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);
        }

        public async Task UpdateFirstSyncComplete(object sender = null, EventArgs eventArgs = null)
        {
            if (WebView == null)
            {
                return;
            }

            // Serializing the bool gives the script a literal true or false.
            WebView.EvaluateJavascript($"window.updateFirstSyncComplete({JsonConvert.SerializeObject(ViewModel.IsFirstSyncComplete)})", null);
        }
    }
}

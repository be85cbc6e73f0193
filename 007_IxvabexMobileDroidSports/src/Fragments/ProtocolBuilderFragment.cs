/*
 * Hosts the protocol builder page in a WebView and turns its submit result into a builder update
 * on the view model. The page is loaded with UpdateData as its data callback, and later Json
 * changes are pushed again through a PropertyChanged subscription that OnDestroyView removes. The
 * toolbar Submit button asks the page to submit. The page's "saveBuilder" command carries a JSON
 * model, and its TestAndCodeBuilder goes to UpdateTestBuilder before the screen pops.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Webkit;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// The fragment is hosted under TestBuilderBackStackViewModel and added to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBuilderBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class ProtocolBuilderFragment : BaseWebViewFragment<Ixvabex.Mobile.Core.ViewModels.ProtocolBuilderViewModel>
    {
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_random_url_view, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Both branches name the same page, so AppEnvironment.IsImpairment does not change
            // what loads here.
            string url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/protocolbuilder.html" : "file:///android_asset/WebViews/dist/protocolbuilder.html";
            LoadWebView(url, UpdateData);
            SetupToolbarManage();
            SaveButton.Text = "Submit";
            CancelButton.Text = "Back";
            var set = this.CreateBindingSet<ProtocolBuilderFragment, Ixvabex.Mobile.Core.ViewModels.ProtocolBuilderViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            // Back and Submit use click handlers; only the title goes through the binding set.
            CancelButton.Click += (sender, e) =>
            {
                Activity.OnBackPressed();
            };
            SaveButton.Click += (sender, e) =>
            {
                TriggerSubmit();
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

        protected override void OnJsCommandReceived(object sender, JsCommand command)
        {
            // Commands other than "saveBuilder" are ignored.
            if (command.Command == "saveBuilder")
            {
                string payload = command.Payload;
                // There is no try/catch here, so a payload that fails to deserialize throws out of
                // this handler.
                var protocolBuilderJsonModel = JsonConvert.DeserializeObject<TestAndCodeBuilderJsonModel>(payload);
                ViewModel.UpdateTestBuilder(protocolBuilderJsonModel.TestAndCodeBuilder);
                // The screen pops only after UpdateTestBuilder has returned.
                Activity.OnBackPressed();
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
        /// Unlike the other web screens, this has no empty check. A null or empty Json gives
        /// window.updateData() with no argument, and a missing WebView skips the call through the
        /// null-conditional.
        /// </summary>
        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            WebView?.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);
        }

        /// <summary>
        /// Optional event-style parameters match UpdateData. The null-conditional makes this do
        /// nothing before the WebView exists.
        /// </summary>
        private void TriggerSubmit(object sender = null, EventArgs eventArgs = null)
        {
            WebView?.EvaluateJavascript("window.submitClicked()", null);
        }
    }
}

/*
 * Hosts a bundled HTML page in a web view and keeps it in step with the view model in both
 * directions. The view model's Json string goes into the page through window.updateData. This
 * happens through the callback passed to LoadWebView and again whenever the Json property changes.
 * Commands sent back from the page arrive in OnJsCommandReceived: a saved payload is deserialized
 * into a TestAndCodeBuilderModel and handed to the view model, and the select commands start
 * navigation. The PropertyChanged subscription made in OnViewCreated is removed in OnDestroyView,
 * so a destroyed view is no longer pushed updates.
 */
using System.ComponentModel;
using Acr.UserDialogs;
using AndroidX.Fragment.App;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;

using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using Realms;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// Shown inside the fragmentContainer view of the TestBuilderBackStackViewModel host and added
    /// to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBuilderBackStackViewModel), "fragmentContainer", true)]
    public class CodeBuilderFragment : BaseWebViewFragment<CodeBuilderViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The layout is inflated through MvvmCross binding inflation so bindings declared in
            // it attach to this fragment's view model, and it is not attached to the container
            // here.
            return this.BindingInflate(Resource.Layout.fragment_code_builder, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            string url = (this.AppEnvironment.IsImpairment) ? @"file:///android_asset/WebViews/dist/codebuilder.html" : "file:///android_asset/WebViews/dist/codebuilder.html";
            // UpdateData is given as the load callback so the page receives the current Json, not
            // only later changes.
            LoadWebView(url, UpdateData);
            this.SetupToolbarManage(false);
            this.SaveButton.Visibility = ViewStates.Visible;
            this.CancelButton.Text = "Back";
            this.SaveButton.Text = "Save";

            var set = this.CreateBindingSet<CodeBuilderFragment, CodeBuilderViewModel>();
            set.Bind(this.TitleTextView).To(vm => vm.Title);
            // Only the title goes through the binding set, which takes effect at Apply; the two
            // buttons call the view model directly from plain click handlers.
            this.CancelButton.Click += (sender, e) => this.ViewModel.DismissCommand.ExecuteAsync();
            this.SaveButton.Click += (sender, e) => this.ViewModel.SaveCode();
            set.Apply();

            // Subscribe to the 'Json' property of the ViewModel
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnDestroyView()
        {
            // The null check keeps unsubscribing from throwing when no view model was ever set.
            if (ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            base.OnDestroyView();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored, so the page is only re-sent data when
            // Json itself changes.
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                this.UpdateData();
            }
        }

        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // Json is inserted as raw text, so it must already be a valid script expression; a
            // Json of {"a":1} becomes window.updateData({"a":1}). If the web view is gone, the
            // null-conditional skips the call.
            var js = "window.updateData(" + this.ViewModel.Json + ")";
            this.WebView?.EvaluateJavascript(js, null);
        }

        /// <summary>
        /// Each command is tested on its own and unknown commands fall through with no effect.
        /// </summary>
        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
            if (e.Command == "saveBuilder")
            {
                string json = e.Payload;

                TestAndCodeBuilderModel codeModel = JsonConvert.DeserializeObject<TestAndCodeBuilderModel>(json);
                this.ViewModel.UpdateTestBuilder(codeModel);
           }

            if (e.Command == "selectProfile")
            {
                this.ViewModel.GoToProfilesList();
            }

            if (e.Command == "selectProtocol")
            {
                this.ViewModel.GoToProtocolBuilder();
            }

            if (e.Command == "selectEvent")
            {
                this.ViewModel.GoToEventBuilder();
            }
        }
    }
}

/*
 * Hosts the test builder page in a WebView, with Continue and Cancel in the toolbar. Cancel awaits
 * the view model's dismiss command; Continue calls ContinueToTests and then clears IsSaveClicked.
 * The page sends commands back: "saveBuilder" carries the edited builder as JSON, while
 * "selectProtocol" and "selectEvent" switch to other builders. The view model's Json is pushed
 * into the page through window.updateData, through the LoadWebView callback and whenever it
 * changes.
 */
using System;
using System.ComponentModel;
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
using Realms;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    [MvxFragmentPresentation(typeof(TestBuilderBackStackViewModel), "fragmentContainer", true)]
    public class TestBuilderFragment : BaseWebViewFragment<TestBuilderViewModel>
    {
        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.fragmentwebview, null);
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The same testbuilder.html page is loaded whatever the environment.
            string uri = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/testbuilder.html" : "file:///android_asset/WebViews/dist/testbuilder.html";
            LoadWebView(uri, UpdateData);
            SetupToolbarManage(false);

            SaveButton.Text = "Continue";
            CancelButton.Text = "Cancel";
            // Only the title is bound. The buttons get click handlers instead of command bindings,
            // and Apply runs after those handlers are attached.
            var set = this.CreateBindingSet<TestBuilderFragment, TestBuilderViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);

            // The async lambda awaits the dismiss command.
            this.CancelButton.Click += async (sender, e) =>
            {
                await ViewModel.DismissCommand.ExecuteAsync();
            };

            this.SaveButton.Click += (sender, e) =>
            {
                ViewModel.ContinueToTests();
                // IsSaveClicked is set to false after ContinueToTests returns.
                ViewModel.IsSaveClicked = false;
            };

            set.Apply();
            // This is removed in OnDestroyView, so a view model that outlives this view stops
            // pushing data into its WebView.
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
            if (e.Command == "saveBuilder")
            {
                var arg = e.Payload;
                // The payload wraps the builder in a TestAndCodeBuilder property, and only that
                // inner object is passed on.
                TestAndCodeBuilderJsonModel builderModel = JsonConvert.DeserializeObject<TestAndCodeBuilderJsonModel>(arg);
                ViewModel.UpdateTestBuilder(builderModel.TestAndCodeBuilder);
            }
            else if (e.Command == "selectProtocol")
            {
                ViewModel.GoToProtocolBuilder();
            }
            else if (e.Command == "selectEvent")
            {
                ViewModel.GoToEventBuilder();
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }
        }
        /// <summary>
        /// Skips the call while the WebView is null. Unlike the other pages' update methods, it
        /// does not check Json, so a null Json concatenates as empty text.
        /// </summary>
        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            WebView?.EvaluateJavascript("window.updateData(" + ViewModel.Json + ")", null);
        }
    }
}

/*
 * Shows the session step list as a bundled web page inside the test back stack, under a native
 * toolbar whose title is bound to the view model and whose cancel button dismisses. The page's
 * button commands are turned into view model commands. The view model's Json is pushed to
 * window.updateData once the page loads and again on each change.
 */
using System;
using System.ComponentModel;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// The step list of a test session, at the bottom of the test back stack; each test it opens is
    /// pushed on top and pops back here when done.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class BaselineProcedureFragment : BaseWebViewFragment<BaselineProcedureViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Only the step data is pushed on load; no environment data is sent to this page.
            LoadWebView("file:///android_asset/WebViews/dist/baselineprocedure.html", UpdateData);

            SetupToolbarManage(true);
            CancelButton.Text = ViewModel.CancelButtonLabel;
            // Runs the same command as the page's cancelButton command.
            CancelButton.Click += (sender, e) => ViewModel.DismissCommand.Execute();

            var set = this.CreateBindingSet<BaselineProcedureFragment, BaselineProcedureViewModel>();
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

        /// <summary>
        /// Called on the UI thread by the base class; any command name not listed here is ignored.
        /// </summary>
        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
            if (e.Command == "nextButton")
            {
                ViewModel.ShowNextCommand.Execute();
            }
            else if (e.Command == "cancelButton")
            {
                ViewModel.DismissCommand.Execute();
            }
            else if (e.Command == "hardwareVerification")
            {
                ViewModel.HardwareVerificationCommand.Execute();
            }
            else if (e.Command == "retrySync")
            {
                // retrySync calls the view model method directly rather than going through a
                // command.
                ViewModel.RetryTestUpload();
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
        }

        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // Json is spliced into the script as is, so it must be a JavaScript literal; with no
            // webView in the layout, nothing runs.
            WebView?.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);
        }
    }
}

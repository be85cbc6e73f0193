/*
 * Runs multi-factor sign-in through a bundled web page, one of two chosen by
 * AppEnvironment.IsImpairment, backed by MultiFactorAuthViewModel. The page uses one command to
 * ask for a code to be sent and another to submit the code it collects. The view model's results
 * come back as SuccessfulMfaSend and SuccessfulMfaSubmit changes, each forwarded to its own window
 * function. Json changes and the LoadWebView callback refresh the page through window.updateData.
 * PropertyChanged is subscribed in OnViewCreated and removed in OnDestroyView.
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
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;
using System;
using System.ComponentModel;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    [MvxFragmentPresentation(typeof(LogInBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class MultiFactorAuthFragment : BaseWebViewFragment<MultiFactorAuthViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readycheckmultifactorauth.html" : "file:///android_asset/WebViews/dist/swaymultifactorauth.html";
            LoadWebView(url, UpdateData);

            SetupToolbarManage(false);

            SaveButton.Visibility = ViewStates.Gone;
            // When a cancel button exists, it is labelled and wired to ViewModel.Cancel; otherwise
            // this step is skipped.
            if (CancelButton != null)
            {
                CancelButton.Text = "Cancel";
                CancelButton.Click += (sender, e) => ViewModel.Cancel();
            }

            var bindingSet = this.CreateBindingSet<MultiFactorAuthFragment, MultiFactorAuthViewModel>();
            bindingSet.Bind(TitleTextView).To(vm => vm.Title);

            bindingSet.Apply();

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
            if (e.Command == "sendMfaCode")
            {
                var dataJson = e.Payload;

                // The payload is a JSON boolean, for example "true", and is passed on as
                // isInitial.
                var isInitial = JsonConvert.DeserializeObject<bool>(dataJson);
                ViewModel.RequestMfaCode(isInitial);
            }

            if (e.Command == "submitMfaCode")
            {
                var value = e.Payload;

                // The payload is a JSON string literal, so it arrives with surrounding quotes, and
                // deserializing removes them before SubmitMfaCode.
                var mfaCode = JsonConvert.DeserializeObject<string>(value);
                ViewModel.SubmitMfaCode(mfaCode);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }

            // Both result flags are serialized to JSON so the page receives the literal value; for
            // a true flag the call is window.updateSendRequestResponse(true).
            if (e.PropertyName == nameof(ViewModel.SuccessfulMfaSend))
            {
                var payload = JsonConvert.SerializeObject(ViewModel.SuccessfulMfaSend);
                WebView?.EvaluateJavascript($"window.updateSendRequestResponse({payload})", null);
            }

            if (e.PropertyName == nameof(ViewModel.SuccessfulMfaSubmit))
            {
                var payload = JsonConvert.SerializeObject(ViewModel.SuccessfulMfaSubmit);
                WebView.EvaluateJavascript($"window.updateSubmitRequestResponse({payload})", null);
            }
        }

        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // This method serves both the LoadWebView callback and Json changes, and Json is
            // inserted as raw script text, so it must be valid JSON.
            WebView?.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);
        }
    }
}

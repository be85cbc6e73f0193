/*
 * Hosts the change-password web page in the shared WebView fragment and passes data between it and
 * ChangePasswordViewModel. The page is loaded in OnViewCreated, and UpdateData is handed to
 * LoadWebView so it can tell the page whether to show a cancel button. A changePassword command
 * from the page is deserialized and passed to SubmitPasswordChange. When the view model raises
 * IsChangeSuccessful, the result goes back through window.changePasswordComplete. The
 * PropertyChanged subscription made in OnViewCreated is removed in OnDestroyView.
 */
using Android.Runtime;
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
    public class ChangePasswordFragment : BaseWebViewFragment<ChangePasswordViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var url = "file:///android_asset/WebViews/dist/changepassword.html";
            LoadWebView(url, UpdateData);

            SetupToolbarManage(false);

            // The native save button stays hidden, so a submission can only come through the
            // page's changePassword command; the native cancel button calls ViewModel.Cancel.
            SaveButton.Visibility = ViewStates.Gone;
            CancelButton.Text = "Cancel";

            var bindingSet = this.CreateBindingSet<ChangePasswordFragment, ChangePasswordViewModel>();
            bindingSet.Bind(TitleTextView).To(vm => vm.Title);

            CancelButton.Click += (sender, e) => ViewModel.Cancel();

            bindingSet.Apply();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnDestroyView()
        {
            // The unsubscribe is guarded so that tearing down a view with no view model skips it
            // instead of dereferencing null.
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            
            base.OnDestroyView();
        }

        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
            if (e.Command == "changePassword")
            {
                var dataJson = e.Payload;

                // The payload is JSON whose fields map to OldPassword, NewPassword and
                // ConfirmNewPassword. All three are forwarded unchanged, and no check is made on
                // them here.
                var model = JsonConvert.DeserializeObject<ChangePasswordViewModel.ChangePasswordSubmitModel>(dataJson);
                ViewModel.SubmitPasswordChange(model.OldPassword, model.NewPassword, model.ConfirmNewPassword);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.IsChangeSuccessful))
            {
                // For example, a true result becomes {"isChangeSuccessful":true}, which is
                // inserted as the argument of the page function.
                var payload = JsonConvert.SerializeObject(new { isChangeSuccessful = ViewModel.IsChangeSuccessful });
                WebView?.EvaluateJavascript($"window.changePasswordComplete({payload})", null);
            }
        }

        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // The flag is inverted, so when IsFromMoreTab is true the page receives
            // {"showCancelButton":false}.
            var payload = JsonConvert.SerializeObject(new { showCancelButton = !ViewModel.IsFromMoreTab });
            WebView?.EvaluateJavascript($"window.updateData({payload})", null);
        }
    }
}

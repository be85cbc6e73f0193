/*
 * Edits an event in a bundled web page and returns the edited ProfileEvent to
 * EventBuilderViewModel. The view model's Json is pushed to the page through window.updateData by
 * the LoadWebView callback and again whenever Json changes. The native Save button asks the page
 * to submit, and the page's saveEvent command carries the event back, after which the fragment
 * navigates back. PropertyChanged is subscribed in OnViewCreated and removed in OnDestroyView.
 */
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using Android.Views;
using System;
using System.ComponentModel;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Sports;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;
using Newtonsoft.Json.Linq;
using Ixvabex.Mobile.Core.Entities;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
   [MvxFragmentPresentation(typeof(TestBuilderBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class EventBuilderFragment : BaseWebViewFragment<EventBuilderViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/eventbuilder.html" : "file:///android_asset/WebViews/dist/eventbuilder.html";
            LoadWebView(url, UpdateData);

            SetupToolbarManage(false);

            SaveButton.Text = "Save";
            CancelButton.Text = "Cancel";

            var bindingSet = this.CreateBindingSet<EventBuilderFragment, EventBuilderViewModel>();
            bindingSet.Bind(TitleTextView).To(vm => vm.Title);

            // Cancel goes back without calling the view model, so no data from the page is sent to
            // it.
            CancelButton.Click += (sender, e) => { Activity.OnBackPressed(); };
            // Save reads nothing natively: it calls window.submitClicked, and the edited event
            // reaches the view model only through the saveEvent command.
            SaveButton.Click += (sender, e) => TriggerSubmit();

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
            if (e.Command == "saveEvent")
            {
                var dataJson = e.Payload;

                var updatedEvent = JsonConvert.DeserializeObject<ProfileEvent>(dataJson);

                // UpdateEvent runs before OnBackPressed, so the view model holds the edited event
                // before this fragment is popped.
                ViewModel.UpdateEvent(updatedEvent);
                Activity.OnBackPressed();
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Json changes redraw the page; all other property changes are ignored.
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData(null, null);
            }
        }

        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // Json is inserted as raw script text, so it has to be valid JSON for the page call to
            // receive a value.
            WebView?.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);
        }

        private void TriggerSubmit(object sender = null, EventArgs eventArgs = null)
        {
            WebView?.EvaluateJavascript($"window.submitClicked()", null);
        }
    }
}

/*
 * Shows an event in a bundled web page and keeps it in sync with EventManagerViewModel. The view
 * model's Json is sent through window.updateData by the LoadWebView callback and on each Json
 * change. A saveEvent command from the page is deserialized into a ProfileEvent and handed to
 * UpdateEvent. The native buttons take new roles: the right one, labelled Actions, is bound to
 * ShowActionsCommand, and the left one goes back.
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
   [MvxFragmentPresentation(typeof(EventManagerBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class EventManagerFragment : BaseWebViewFragment<EventManagerViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/eventmanager.html" : "file:///android_asset/WebViews/dist/eventmanager.html";
            LoadWebView(url, UpdateData);

            SetupToolbarManage(false);

            SaveButton.Visibility = ViewStates.Visible;
            SaveButton.Text = "Actions";
            CancelButton.Text = "Back";

            var bindingSet = this.CreateBindingSet<EventManagerFragment, EventManagerViewModel>();
            bindingSet.Bind(TitleTextView).To(vm => vm.Title);
            // Binding the button to a command makes a tap run ShowActionsCommand, so no Click
            // handler is added for it here.
            bindingSet.Bind(SaveButton).To(vm => vm.ShowActionsCommand);

            // Back leaves through the activity's back handling and sends nothing from the page.
            CancelButton.Click += (sender, e) => { Activity.OnBackPressed(); };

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

                // Unlike a save in EventBuilderFragment, the fragment stays open after the update.
                // If the view model then raises Json, ViewModel_PropertyChanged redraws the page.
                ViewModel.UpdateEvent(updatedEvent);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData(null, null);
            }
        }

        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // The Json text goes straight into the script as the argument, so it has to be a valid
            // JavaScript value.
            WebView?.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);
        }
    }
}

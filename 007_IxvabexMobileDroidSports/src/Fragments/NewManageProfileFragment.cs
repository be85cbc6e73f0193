/*
 * Shows a profile editing form that is drawn by a bundled HTML page inside a WebView, and passes
 * data between that page and the view model. Once the view exists, the fragment loads one of two
 * local pages, chosen by AppEnvironment.IsImpairment, and hands UpdateData to LoadWebView. It also
 * re-sends the view model's Json to the page whenever that property changes, and drops this
 * subscription in OnDestroyView. The toolbar Save button asks the page to submit. A "saveProfile"
 * command from the page carries a JSON profile that goes to the view model, and "cancelButton"
 * dismisses the screen.
 */
using System;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels.Abstract;

using Android.Webkit;
using Newtonsoft.Json;
using Ixvabex.Mobile.Droid.Web;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// The fragment goes into fragmentContainer under the BaselineBackStackViewModel host and is
    /// added to the back stack, so Back pops it.
    /// </summary>
    [MvxFragmentPresentation(typeof(BaselineBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class NewManageProfileFragment: BaseWebViewFragment<NewManageProfileViewModel>
    {
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The base result is discarded; the view actually used is the bound layout inflated
            // below, with no parent passed.
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_random_url_view, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            string url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readycheckmanageprofile.html" : "file:///android_asset/WebViews/dist/swaymanageprofile.html";
            LoadWebView(url, UpdateData);
            SetupToolbarManage();
            // An existing profile gets a visible Save button. A new profile hides it with Gone,
            // which also removes its layout space.
            if (!ViewModel.IsNewProfile)
            {
                SaveButton.Visibility = ViewStates.Visible;
                SaveButton.Text = "Save";
            }
            else
            {
                SaveButton.Visibility = ViewStates.Gone;
            }

            CancelButton.Text = "Cancel";
            // The binding set covers only the title; the toolbar buttons are wired with plain
            // click handlers below.
            var set = this.CreateBindingSet<NewManageProfileFragment, NewManageProfileViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            CancelButton.Click += (sender, e) =>
            {
                Activity.OnBackPressed();
            };
            SaveButton.Click += (sender, e) =>
            {
                TriggerSubmit();
            };

            set.Apply();
            // OnViewCreated runs each time the view is created, so this subscription must be
            // removed in OnDestroyView to avoid stacking duplicate handlers.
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
        /// This only asks the page to submit and ignores the script result. The view model changes
        /// only when a "saveProfile" command later arrives in OnJsCommandReceived. Without a
        /// WebView it does nothing.
        /// </summary>
        private void TriggerSubmit()
        {
            if (WebView == null)
            {
                return;
            }

            const string jsMethod = "window.submitClicked()";

            WebView.EvaluateJavascript(jsMethod, null);
        }

		/// <summary>
		/// Commands are matched by exact string; any other command name is ignored.
		/// </summary>
		protected override void OnJsCommandReceived(object sender, JsCommand command)
		{
			if (command.Command == "saveProfile")
			{
				string payload = command.Payload;
				try
				{
					// Only JsonReaderException is caught here; any other exception from
					// deserializing or saving is not handled in this method.
					ManageProfileProfile manageProfile = JsonConvert.DeserializeObject<ManageProfileProfile>(payload);
					ViewModel.SaveProfile(manageProfile);
				}
				catch (JsonReaderException e)
                {
                    // e.Path is the JSON path of the token that failed to read. It is placed
                    // inside a single-quoted script string so the page can show the message, and
                    // nothing is saved.
                    WebView.EvaluateJavascript($"window.showError('{e.Path} has an invalid value')", null);
                    return;
                }
			}

            if (command.Command == "cancelButton")
            {
                ViewModel.DismissCommand.Execute();
            }
		}

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property name is compared as a literal, so only a change raised for "Json"
            // refreshes the page.
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }
        }

        /// <summary>
        /// The optional sender and EventArgs let this run as an event-style callback for
        /// LoadWebView and also be called with no arguments. Json is placed into the script as a
        /// raw expression, so it must be a valid JSON literal. For example, Json {"name":"A"} gives
        /// window.updateData({"name":"A"}). Null or empty Json skips the call.
        /// </summary>
        private void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            if (WebView == null || string.IsNullOrEmpty(ViewModel.Json))
            {
                return;
            }

            string jsMethod = $"window.updateData({ViewModel.Json})";

            WebView.EvaluateJavascript(jsMethod, null);
        }
    }
}

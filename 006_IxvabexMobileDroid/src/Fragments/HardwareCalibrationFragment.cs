/*
 * Hosts the hardware calibration screen as a bundled HTML page in a web view. Commands from the
 * page start calibration or finish the screen through the view model. Each SensorCalibrationStatus
 * change is sent back to the page as JSON through window.updateData.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvvmCross.Platforms.Android.Presenters.Attributes.MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", addToBackStack:true, popBackStack:MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Pop)]
    public class HardwareCalibrationFragment : BaseWebViewFragment<HardwareCalibrationViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // Blocks the UI thread for 20 ms before the page is loaded.
            System.Threading.Tasks.Task.Delay(20).Wait();
            
            var url = $"file:///android_asset/WebViews/dist/hardwarecalibration.html";
            // UpdateData is handed to LoadWebView as a callback, which is why it takes optional
            // sender and event arguments.
            LoadWebView(url, UpdateData);

            // The toolbar is set up and then set to Gone, so it takes no space above the page.
            SetupToolbar(false);
            if (Toolbar != null)
            {
                Toolbar.Visibility = ViewStates.Gone;
            }
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.OnViewCreated(view, savedInstanceState);
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only calibration status changes are forwarded; all other property changes are
                // ignored here.
                case nameof(ViewModel.SensorCalibrationStatus):
                    UpdateData(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Commands other than these two are ignored.
        /// </summary>
        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
            if (e.Command == "startCalibration")
            {
                ViewModel.StartCalibration();
            }

            if (e.Command == "doneClicked")
            {
                ViewModel.OkayClicked();
            }
        }

        public void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // Returns without sending anything while no web view exists.
            if (WebView == null)
            {
                return;
            }

            // Example: a status whose enum value is 2 produces
            // window.updateData({"sensorCalibrationStatus":2}). The page receives the status as a
            // number, not a name.
            var updateData = new
            {
                sensorCalibrationStatus = (int)ViewModel.SensorCalibrationStatus
            };
            var json = JsonConvert.SerializeObject(updateData);
            WebView.EvaluateJavascript($"window.updateData({json})", null);
        }
    }
}

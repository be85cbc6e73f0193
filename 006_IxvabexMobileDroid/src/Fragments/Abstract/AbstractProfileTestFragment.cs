/*
 * Shows a profile test in a web page chosen by AppEnvironment.IsImpairment and keeps that page in
 * step with the view model. Once the page has loaded, environment data and the view model's Json
 * are pushed, and each later Json change pushes Json again. The PropertyChanged subscription made
 * in OnViewCreated is removed in OnDestroyView.
 */
using System;
using System.ComponentModel;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Fragments.Abstract
{
    /// <summary>
    /// Shows one profile test on the profile test page. Subclasses handle the page's commands by
    /// overriding JsCommandInterface_CommandReceived, which is called off the UI thread.
    /// </summary>
    public abstract class AbstractProfileTestFragment<T> : BaseWebViewFragment<T>, IProfileTestFragment where T : AbstractProfileTestViewModel
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var url = AppEnvironment.IsImpairment ? "file:///android_asset/WebViews/dist/readycheckprofiletest.html" : "file:///android_asset/WebViews/dist/swaynewprofiletest.html";
            // UpdateAllData runs only after loading finishes, when window.updateData and
            // window.updateEnvironmentData exist.
            LoadWebView(url, UpdateAllData);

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

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
        }

        private void UpdateAllData(object sender = null, EventArgs eventArgs = null)
        {
            UpdateEnvironmentDataJson();
            UpdateData();
        }

        private void UpdateData()
        {
            // Nothing is sent while the layout has no webView or Json is null or empty.
            if (WebView == null || string.IsNullOrEmpty(ViewModel.Json))
            {
                return;
            }

            // Json goes into the script text as is, so it must already be a JavaScript literal.
            WebView.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);
        }
    }
}

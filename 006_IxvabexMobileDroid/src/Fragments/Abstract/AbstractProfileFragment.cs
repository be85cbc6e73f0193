/*
 * Shows the view model's profile in a web page. When the page at WebViewUrl finishes loading, it
 * gets the environment settings and then the current Json. After that, each change to Json is
 * pushed again. The PropertyChanged handler is attached in OnViewCreated and removed in
 * OnDestroyView, so a destroyed view gets no pushes.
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
    /// Shows a profile on the web page at WebViewUrl (set by the subclass) and pushes the view
    /// model's Json to it whenever it changes.
    /// </summary>
    public abstract class AbstractProfileFragment<T> : BaseWebViewFragment<T> where T : AbstractProfileViewModel
    {
        protected string WebViewUrl { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Runs after the base call so View exists for the webView lookup. UpdateAllData waits
            // for the page to load, so window.updateData is defined first.
            LoadWebView(WebViewUrl, UpdateAllData);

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
        /// Runs after each data push, for pages whose images depend on the profile's history.
        /// </summary>
        protected virtual void AdjustImageSizing()
        {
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
            // Environment settings go before the data, so the page has them when updateData runs.
            UpdateEnvironmentDataJson();
            UpdateData();
        }

        private void UpdateData()
        {
            // Nothing is sent if the layout has no webView or there is no Json yet.
            if (WebView == null || string.IsNullOrEmpty(ViewModel.Json))
            {
                return;
            }

            // The Json is inserted as a script literal, for example window.updateData({"a":1}).
            WebView.EvaluateJavascript($"window.updateData({ViewModel.Json})", null);
            AdjustImageSizing();
        }
    }
}

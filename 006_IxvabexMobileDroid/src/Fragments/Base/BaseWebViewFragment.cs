using System;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Webkit;
using MvvmCross;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Droid.Web;

namespace Ixvabex.Mobile.Droid.Fragments.Base
{
    /// <summary>
    /// Base for fragments that show a bundled web page in the layout's webView. The page talks back
    /// through "_nativeBridge"; its commands reach OnJsCommandReceived on the UI thread.
    /// </summary>
    public abstract class BaseWebViewFragment<T> : BaseFragment<T> where T : class, IMvxViewModel
    {
        public WebView WebView { get; set; }

        protected JsCommandInterface JsCommandInterface { get; set; }

        /// <summary>
        /// Call once the view exists. onLoaded runs when the page has finished loading, so the page's
        /// window functions exist before any data is pushed.
        /// </summary>
        protected void LoadWebView(string url, EventHandler onLoaded)
        {
            WebView = View.FindViewById<WebView>(Resource.Id.webView);
            if (WebView == null)
            {
                return;
            }

            var webViewClient = new IxvabexWebViewClient();
            if (onLoaded != null)
            {
                webViewClient.FinishedLoading += onLoaded;
            }

            JsCommandInterface = new JsCommandInterface();
            JsCommandInterface.CommandReceived += JsCommandInterface_CommandReceived;

            WebView.Settings.JavaScriptEnabled = true;
            WebView.SetWebViewClient(webViewClient);
            WebView.SetInitialScale(1);
            WebView.Settings.LoadWithOverviewMode = true;
            WebView.Settings.UseWideViewPort = true;
            WebView.Settings.TextZoom = 100;
            WebView.AddJavascriptInterface(JsCommandInterface, "_nativeBridge");
            WebView.LoadUrl(url);
        }

        /// <summary>
        /// Bridge calls arrive off the UI thread; this moves them onto it.
        /// </summary>
        protected virtual void JsCommandInterface_CommandReceived(object sender, JsCommand e)
        {
            Activity?.RunOnUiThread(() => OnJsCommandReceived(sender, e));
        }

        protected virtual void OnJsCommandReceived(object sender, JsCommand e)
        {
        }

        /// <summary>
        /// Sends the account and organization settings the pages read to window.updateEnvironmentData.
        /// </summary>
        public void UpdateEnvironmentDataJson()
        {
            var appService = Mvx.IoCProvider.Resolve<AppService>();
            var organization = appService.GetCurrentOrganization();
            var organizations = appService.GetAllOrganizations();
            var account = appService.GetCurrentAccount();
            var environmentDataJson = new EnvironmentDataJsonObject
            {
                IsSingleProfileUser = appService.IsSingleProfileUser,
                StatusBarHeightPx = 0,
                IsMetric = organization?.IsMetric ?? false,
                IsCovidOrg = organization?.EnableCovid19Screening ?? false,
                HasMultipleOrgs = organizations.Any() && organizations.Count() > 1,
                IsAssessment = (appService.CurrentBaselineSession?.BaselineSessionTypeId).IsAssessment(),
                AccountTypeId = account?.AccountTypeId,
                IsSafetyCoach = appService.IsSafetyCoach
            };

            WebView?.EvaluateJavascript($"window.updateEnvironmentData({JsonConvert.SerializeObject(environmentDataJson)})", null);
        }

        public override void OnDestroyView()
        {
            if (JsCommandInterface != null)
            {
                JsCommandInterface.CommandReceived -= JsCommandInterface_CommandReceived;
            }

            base.OnDestroyView();
        }
    }
}

using System;
using Android.Webkit;

namespace Ixvabex.Mobile.Droid.Web
{
    /// <summary>
    /// Raises FinishedLoading once a page has loaded, so data is pushed only when the page's
    /// window functions exist.
    /// </summary>
    public class IxvabexWebViewClient : WebViewClient
    {
        public event EventHandler FinishedLoading;

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            FinishedLoading?.Invoke(this, EventArgs.Empty);
        }
    }
}

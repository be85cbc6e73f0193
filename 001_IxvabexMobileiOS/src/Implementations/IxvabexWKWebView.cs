/*
 * Extends WKWebView with a name, a flag set on dispose, JavaScript evaluation that logs script
 * errors at debug level and swallows thrown exceptions, and URL loading that sends strings that
 * are not web addresses to bundled HTML files.
 */
using System;
using CoreGraphics;
using Foundation;
using Microsoft.Extensions.Logging;
using MvvmCross;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Managers;
using UIKit;
using WebKit;

namespace Ixvabex.Mobile.iOS.Implementations
{
    public class IxvabexWKWebView : WKWebView
    {
        public string Name;
        private ILogger<IxvabexWKWebView> Log;
        public bool IsDisposed;

        public IxvabexWKWebView(string name, CGRect frame, WKWebViewConfiguration configuration) : base(frame, configuration)
        {
            // The MvvmCross container must hold an ILoggerFactory before any instance is built, or
            // this resolve fails in the constructor.
            Log = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<IxvabexWKWebView>();

            Name = name;
        }

        /// <summary>
        /// Each read builds a new callback; it ignores the result and logs only when evaluation
        /// reports an error.
        /// </summary>
        public WKJavascriptEvaluationResult LogOnErrorJsHandler =>
            new WKJavascriptEvaluationResult((result, error) =>
            {
                if (error != null)
                    Log.LogDebug("Javscript Error: " + error.UserInfo?.DescriptionInStringsFileFormat);
            });

        public void RunJavaScriptWithLogging(string javascript)
        {
            try
            {
                EvaluateJavaScript(javascript, LogOnErrorJsHandler);
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex, false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            IsDisposed = true;
            base.Dispose(disposing);
        }

        public void LoadUrl(string url)
        {
            // Any string starting with http, including https, loads as a remote URL; otherwise a
            // name like help resolves to help.html in the main bundle.
            var nsUrl = url.StartsWith("http") ? new NSUrl(url) : NSBundle.MainBundle.GetUrlForResource(url, "html");
            LoadRequest(new NSUrlRequest(nsUrl));
        }
    }
}

// Stand-in for Xamarin.iOS WebKit (not served here): plain web view types the iOS views use; nothing loads or runs.
using System;
using CoreGraphics;
using Foundation;
using UIKit;

namespace WebKit
{
    [Flags]
    public enum WKDataDetectorTypes : ulong { None = 0, PhoneNumber = 1, Link = 2, All = ulong.MaxValue }

    public delegate void WKJavascriptEvaluationResult(NSObject result, NSError error);

    public class WKNavigation : NSObject
    {
    }

    public class WKScriptMessage : NSObject
    {
        public NSObject Body { get; set; }
        public string Name { get; set; }
    }

    public interface IWKScriptMessageHandler
    {
        void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
    }

    public class WKUserContentController : NSObject
    {
        public void AddScriptMessageHandler(IWKScriptMessageHandler scriptMessageHandler, string name)
        {
        }

        public void RemoveScriptMessageHandler(string name)
        {
        }
    }

    public class WKWebViewConfiguration : NSObject
    {
        public WKUserContentController UserContentController { get; set; } = new WKUserContentController();
        public WKDataDetectorTypes DataDetectorTypes { get; set; }
        public bool SuppressesIncrementalRendering { get; set; }
    }

    public interface IWKNavigationDelegate
    {
    }

    public class WKNavigationDelegate : NSObject, IWKNavigationDelegate
    {
        public virtual void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
        }

        public virtual void ContentProcessDidTerminate(WKWebView webView)
        {
        }
    }

    public class WKWebView : UIView
    {
        public WKWebView(IntPtr handle) : base(handle)
        {
        }

        public WKWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame)
        {
            Configuration = configuration;
        }

        public WKWebViewConfiguration Configuration { get; }
        public IWKNavigationDelegate NavigationDelegate { get; set; }
        public UIScrollView ScrollView { get; } = new UIScrollView();
        public string Title { get; set; }
        public bool Opaque { get; set; }
        public NSUrl Url { get; set; }

        /// <summary>
        /// This stub only records the request's URL and loads nothing, so no navigation delegate
        /// callback follows, whereas WebKit starts loading and calls DidFinishNavigation when the
        /// load finishes.
        /// </summary>
        public WKNavigation LoadRequest(NSUrlRequest request)
        {
            Url = request.Url;
            return new WKNavigation();
        }

        public WKNavigation Reload()
        {
            return new WKNavigation();
        }

        /// <summary>
        /// The completion handler is never called in this stub, whereas WebKit calls it once the
        /// script has run.
        /// </summary>
        public void EvaluateJavaScript(string javascript, WKJavascriptEvaluationResult completionHandler)
        {
        }
    }
}

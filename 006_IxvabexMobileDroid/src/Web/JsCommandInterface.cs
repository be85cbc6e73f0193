using System;
using Android.Webkit;
using Java.Interop;

namespace Ixvabex.Mobile.Droid.Web
{
    /// <summary>
    /// The object a page reaches as window._nativeBridge. Calls arrive on the web view's background
    /// thread, so handlers move to the UI thread before touching views.
    /// </summary>
    public class JsCommandInterface : Java.Lang.Object
    {
        public event EventHandler<JsCommand> CommandReceived;

        [JavascriptInterface]
        [Export("postMessage")]
        public void PostMessage(string command, string payload)
        {
            CommandReceived?.Invoke(this, new JsCommand { Command = command, Payload = payload });
        }
    }
}

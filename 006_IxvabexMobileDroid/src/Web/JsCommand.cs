namespace Ixvabex.Mobile.Droid.Web
{
    /// <summary>
    /// A command a bundled web page sends through the "_nativeBridge" object: a name and a payload,
    /// usually JSON.
    /// </summary>
    public class JsCommand
    {
        public string Command { get; set; }

        public string Payload { get; set; }
    }
}

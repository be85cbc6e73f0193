// Stand-in for Mono.Android's Android.Views, Android.Widget, Android.Webkit and Android.Graphics (not served here): plain types the views compile against.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class MotionEvent
    {
        public MotionEventActions Action { get; set; }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotFocusable = 8,
        KeepScreenOn = 128,
        Fullscreen = 1024
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public float ScreenBrightness { get; set; }

        public int CopyFrom(WindowManagerLayoutParams o)
        {
            // Only ScreenBrightness is copied and 0 is returned, while Android's copyFrom copies
            // every set field and returns a mask of what changed.
            ScreenBrightness = o?.ScreenBrightness ?? ScreenBrightness;
            return 0;
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnDrawListener
        {
            void OnDraw();
        }

        /// <summary>
        /// Listeners are kept, but OnDraw is never called here, while Android calls each one before
        /// every draw.
        /// </summary>
        private readonly List<IOnDrawListener> _onDrawListeners = new List<IOnDrawListener>();

        public void AddOnDrawListener(IOnDrawListener listener)
        {
            _onDrawListeners.Add(listener);
        }

        public void RemoveOnDrawListener(IOnDrawListener listener)
        {
            _onDrawListeners.Remove(listener);
        }
    }

    public class View : Java.Lang.Object
    {
        public View()
        {
        }

        public View(Android.Content.Context context)
        {
            Context = context;
        }

        public Android.Content.Context Context { get; set; }

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public float Alpha { get; set; } = 1;

        public int Height { get; set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public Android.Content.Res.Resources Resources => Context?.Resources ?? new Android.Content.Res.Resources();

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public class TouchEventArgs : EventArgs
        {
            public bool Handled { get; set; }
            public MotionEvent Event { get; set; }
        }

        /// <summary>
        /// Both overloads always give null here, while Android searches the view and its children
        /// for the id.
        /// </summary>
        public virtual View FindViewById(int id) => null;

        public virtual T FindViewById<T>(int id) where T : View => null;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void BringToFront()
        {
        }

        public void RequestLayout()
        {
        }

        public void Invalidate()
        {
        }

        public bool RequestFocus() => true;

        public Android.Graphics.Drawables.Drawable Background { get; set; }

        /// <summary>
        /// Background is left unchanged here, while Android replaces it with a color drawable.
        /// </summary>
        public void SetBackgroundColor(Android.Graphics.Color color)
        {
        }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
        }

        public Android.OS.IBinder WindowToken => null;
    }

    public class ViewGroup : View
    {
        public ViewGroup()
        {
        }

        public ViewGroup(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// No children are tracked, so the count is always 0 and GetChildAt gives null, unlike
        /// Android.
        /// </summary>
        public int ChildCount => 0;

        public View GetChildAt(int index) => null;

    }

    public class LayoutInflater : Java.Lang.Object
    {
        public static LayoutInflater From(Android.Content.Context context) => new LayoutInflater();

        /// <summary>
        /// Both overloads ignore the resource and the root and return an empty ViewGroup, so
        /// nothing is attached to root.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) => new ViewGroup();

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => new ViewGroup();
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        bool IsChecked { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        void RemoveItem(int id);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }

        public bool IsChecked { get; set; }

        public string Title { get; set; }
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem { ItemId = itemId, Title = title };
            Items.Add(item);
            return item;
        }

        public void RemoveItem(int id)
        {
            Items.RemoveAll(i => i.ItemId == id);
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    [Flags]
    public enum ShowFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;

        public bool ShowSoftInput(View view, ShowFlags flags) => true;
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        private string _text;

        public TextView()
        {
        }

        public TextView(Android.Content.Context context) : base(context)
        {
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // This fires on every set with start 0, before 0 and after equal to the new
                // length, while Android reports the old text's length as before.
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(value ?? string.Empty, 0, 0, (value ?? string.Empty).Length));
            }
        }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public void SetTextColor(Android.Graphics.Color color)
        {
        }
    }



    public class EditText : TextView
    {
    }

    public class Button : TextView
    {
    }

    public class CompoundButton : Button
    {
        public bool Checked { get; set; }
    }

    public class Switch : CompoundButton
    {
    }

    public class ImageView : Android.Views.View
    {
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
        }
    }

    public class ImageButton : ImageView
    {
    }

    public class ProgressBar : Android.Views.View
    {
        public int Progress { get; set; }

        public int Max { get; set; }
    }

    public class FrameLayout : Android.Views.ViewGroup
    {
    }

    public class LinearLayout : Android.Views.ViewGroup
    {
    }

    public class RelativeLayout : Android.Views.ViewGroup
    {
    }

    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Android.Content.Context context, Android.Views.View anchor)
        {
        }

        public Android.Views.IMenu Menu { get; } = new Android.Views.Menu();

        /// <summary>
        /// MenuItemClick is never raised here, and Inflate and Show do nothing, so no menu appears
        /// as it would on Android.
        /// </summary>
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, Android.Views.IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public Android.Views.IMenuItem Item { get; }
        }

        public void Inflate(int menuRes)
        {
        }

        public void Show()
        {
        }
    }
}

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool LoadWithOverviewMode { get; set; }

        public bool UseWideViewPort { get; set; }

        public int TextZoom { get; set; } = 100;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : Android.Views.ViewGroup
    {
        private WebViewClient _client;

        public WebView()
        {
        }

        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
        }

        public void SetWebViewClient(WebViewClient client)
        {
            _client = client;
        }

        public void SetInitialScale(int scaleInPercent)
        {
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
        }

        /// <summary>
        /// There is no page to load here: the client hears at once that loading finished.
        /// </summary>
        public void LoadUrl(string url)
        {
            Url = url;
            _client?.OnPageFinished(this, url);
        }

        /// <summary>
        /// The callback is never called here, while Android passes it the script's result.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));

        public static Color ParseColor(string colorString)
        {
            // Only hex is read, with or without '#'. A color name makes Convert.ToUInt32 throw
            // FormatException, while Android accepts names such as red. Six digits, as in #336699,
            // get alpha FF added, giving 0xFF336699.
            var hex = colorString.TrimStart('#');
            var value = Convert.ToUInt32(hex, 16);
            if (hex.Length == 6)
            {
                value |= 0xFF000000;
            }
            return new Color(unchecked((int)value));
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}

// Stand-in for Xamarin.iOS UIKit (not served here): plain types and members the iOS views call; properties keep what is set, methods do nothing; UIApplication.Main launches the registered app delegate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace UIKit
{
    public class UIResponder : NSObject
    {
        public UIResponder()
        {
        }

        public UIResponder(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Always true, even for a plain view; UIKit returns false for a responder that cannot
        /// become first responder, which is the default.
        /// </summary>
        public virtual bool BecomeFirstResponder()
        {
            return true;
        }

        public virtual bool ResignFirstResponder()
        {
            return true;
        }
    }

    public struct UIEdgeInsets
    {
        public UIEdgeInsets(nfloat top, nfloat left, nfloat bottom, nfloat right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public static readonly UIEdgeInsets Zero = new UIEdgeInsets();
        public nfloat Top;
        public nfloat Left;
        public nfloat Bottom;
        public nfloat Right;
    }

    public class UIView : UIResponder
    {
        private readonly List<UIView> _subviews = new List<UIView>();

        public UIView()
        {
        }

        public UIView(IntPtr handle) : base(handle)
        {
        }

        public UIView(CGRect frame)
        {
            // Only Frame is stored: Bounds and Center stay empty, where UIKit derives both from
            // the frame.
            Frame = frame;
        }

        public CGRect Frame { get; set; }
        public CGRect Bounds { get; set; }
        public CGPoint Center { get; set; }
        public bool Hidden { get; set; }
        public nfloat Alpha { get; set; } = 1;
        public virtual UIColor BackgroundColor { get; set; }
        public UIColor TintColor { get; set; }
        public bool UserInteractionEnabled { get; set; } = true;
        public bool ClipsToBounds { get; set; }
        public UIViewAutoresizing AutoresizingMask { get; set; }
        public CALayer Layer { get; } = new CALayer();
        public UIView Superview { get; private set; }
        public UIView[] Subviews => _subviews.ToArray();
        public nint Tag { get; set; }
        public UIWindow Window { get; set; }
        public bool TranslatesAutoresizingMaskIntoConstraints { get; set; }
        public NSLayoutXAxisAnchor LeadingAnchor { get; } = new NSLayoutXAxisAnchor();
        public NSLayoutXAxisAnchor TrailingAnchor { get; } = new NSLayoutXAxisAnchor();
        public NSLayoutYAxisAnchor TopAnchor { get; } = new NSLayoutYAxisAnchor();
        public NSLayoutYAxisAnchor BottomAnchor { get; } = new NSLayoutYAxisAnchor();

        public virtual void AddSubview(UIView view)
        {
            // A view that already has a superview is not taken out of the old one's list, and
            // adding it twice lists it twice; UIKit first removes it from its current superview.
            view.Superview = this;
            _subviews.Add(view);
        }

        /// <summary>
        /// Subview order is never changed by this method or by SendSubviewToBack.
        /// </summary>
        public void BringSubviewToFront(UIView view)
        {
        }

        public void SendSubviewToBack(UIView view)
        {
        }

        public void InsertSubview(UIView view, nint atIndex)
        {
            // atIndex is ignored: the view is appended last, as with AddSubview.
            AddSubview(view);
        }

        public void RemoveFromSuperview()
        {
            Superview?._subviews.Remove(this);
            Superview = null;
        }

        public bool EndEditing(bool force)
        {
            return true;
        }

        public void SetNeedsLayout()
        {
        }

        public void AddGestureRecognizer(UIGestureRecognizer gestureRecognizer)
        {
        }

        /// <summary>
        /// Duration is ignored and the block runs at once; in the overloads below the completion
        /// also runs straight after it, before Animate returns, instead of when the animation ends.
        /// </summary>
        public static void Animate(double duration, Action animation)
        {
            animation?.Invoke();
        }

        public static void Animate(double duration, Action animation, Action completion)
        {
            animation?.Invoke();
            completion?.Invoke();
        }

        public static void Animate(double duration, double delay, UIViewAnimationOptions options, Action animation, Action completion)
        {
            animation?.Invoke();
            completion?.Invoke();
        }
    }

    public class NSLayoutConstraint : NSObject
    {
        public bool Active { get; set; }
        public nfloat Constant { get; set; }
    }

    public class NSLayoutAnchor<AnchorType> : NSObject
    {
        /// <summary>
        /// The constraint is tied to no anchor, so setting Active lays nothing out.
        /// </summary>
        public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor<AnchorType> anchor)
        {
            return new NSLayoutConstraint();
        }

        public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor<AnchorType> anchor, nfloat constant)
        {
            return new NSLayoutConstraint { Constant = constant };
        }
    }

    public class NSLayoutXAxisAnchor : NSLayoutAnchor<NSLayoutXAxisAnchor>
    {
    }

    public class NSLayoutYAxisAnchor : NSLayoutAnchor<NSLayoutYAxisAnchor>
    {
    }

    public class UIWindow : UIView
    {
        public UIWindow()
        {
        }

        public UIWindow(CGRect frame) : base(frame)
        {
        }

        public UIViewController RootViewController { get; set; }

        public void MakeKeyAndVisible()
        {
        }
    }

    public class UIControl : UIView
    {
        public UIControl()
        {
        }

        public UIControl(IntPtr handle) : base(handle)
        {
        }

        public UIControl(CGRect frame) : base(frame)
        {
        }

        public bool Enabled { get; set; } = true;

        public event EventHandler TouchUpInside;
        public event EventHandler TouchDown;
        public event EventHandler ValueChanged;
        public event EventHandler EditingChanged;
        public event EventHandler EditingDidEnd;

        /// <summary>
        /// Does nothing, and nothing in this class raises TouchUpInside or the other events, so
        /// handlers attached to them never run.
        /// </summary>
        public void AddTarget(EventHandler notification, UIControlEvent events)
        {
        }
    }

    public class UIButton : UIControl
    {
        private readonly Dictionary<UIControlState, string> _titles = new Dictionary<UIControlState, string>();

        public UIButton()
        {
        }

        public UIButton(IntPtr handle) : base(handle)
        {
        }

        public UIButton(CGRect frame) : base(frame)
        {
        }

        public UILabel TitleLabel { get; } = new UILabel();
        public UIImageView ImageView { get; } = new UIImageView();
        public UIEdgeInsets ContentEdgeInsets { get; set; }

        public string Title(UIControlState state)
        {
            // A state with no title gives null; UIKit falls back to the Normal title. SetTitle
            // also leaves TitleLabel.Text unchanged.
            return _titles.TryGetValue(state, out var title) ? title : null;
        }

        public void SetTitle(string title, UIControlState forState)
        {
            _titles[forState] = title;
        }

        public void SetTitleColor(UIColor color, UIControlState forState)
        {
        }

        public void SetTitleShadowColor(UIColor color, UIControlState forState)
        {
        }

        public void SetBackgroundImage(UIImage image, UIControlState forState)
        {
        }
    }

    public class UILabel : UIView
    {
        public UILabel()
        {
        }

        public UILabel(IntPtr handle) : base(handle)
        {
        }

        public UILabel(CGRect frame) : base(frame)
        {
        }

        public string Text { get; set; }
        public NSAttributedString AttributedText { get; set; }
        public UIFont Font { get; set; }
        public UIColor TextColor { get; set; }
        public UIColor HighlightedTextColor { get; set; }
        public CGSize ShadowOffset { get; set; }
        public UITextAlignment TextAlignment { get; set; }

        public void SizeToFit()
        {
        }
    }

    public class UITextField : UIControl
    {
        public UITextField()
        {
        }

        public UITextField(IntPtr handle) : base(handle)
        {
        }

        public UITextField(CGRect frame) : base(frame)
        {
        }

        public string Text { get; set; }
        public UIFont Font { get; set; }
        public UIColor TextColor { get; set; }
        public UITextAlignment TextAlignment { get; set; }
        public UIKeyboardType KeyboardType { get; set; }
        public UIReturnKeyType ReturnKeyType { get; set; }
        public UITextAutocapitalizationType AutocapitalizationType { get; set; }
        public UIView InputView { get; set; }
        public UIView InputAccessoryView { get; set; }
        public UITextFieldCondition ShouldReturn { get; set; }
        public UITextFieldChange ShouldChangeCharacters { get; set; }

        public static class Notifications
        {
            public static NSObject ObserveTextFieldTextDidChange(EventHandler<NSNotificationEventArgs> handler)
            {
                // The handler is never called; the returned NSObject is only a token.
                return new NSObject();
            }
        }
    }

    public delegate bool UITextFieldCondition(UITextField textField);

    public delegate bool UITextFieldChange(UITextField textField, NSRange range, string replacementString);

    public interface IUITextFieldDelegate
    {
    }

    public interface IUIWebViewDelegate
    {
    }

    public static class UIGraphics
    {
        public static void BeginImageContextWithOptions(CGSize size, bool opaque, nfloat scale)
        {
        }

        public static void RectFill(CGRect rect)
        {
        }

        /// <summary>
        /// Returns a new empty image whatever was drawn: its CGImage is null and its Size is zero.
        /// </summary>
        public static UIImage GetImageFromCurrentImageContext()
        {
            return new UIImage();
        }

        public static void EndImageContext()
        {
        }
    }

    public class UIScrollView : UIView
    {
        public UIScrollView()
        {
        }

        public UIScrollView(IntPtr handle) : base(handle)
        {
        }

        public UIScrollView(CGRect frame) : base(frame)
        {
        }

        public bool Bounces { get; set; }
        public bool ScrollEnabled { get; set; } = true;
        public UIEdgeInsets ContentInset { get; set; }
        public UIScrollViewContentInsetAdjustmentBehavior ContentInsetAdjustmentBehavior { get; set; }
        public bool ShowsHorizontalScrollIndicator { get; set; } = true;
        public bool ShowsVerticalScrollIndicator { get; set; } = true;
        public nfloat DecelerationRate { get; set; }

        public static nfloat DecelerationRateNormal => 0.998f;
    }

    public class UITextStorage : NSObject
    {
        public event EventHandler DidProcessEditing;
    }

    public class UITextView : UIScrollView
    {
        public UITextView()
        {
        }

        public UITextView(IntPtr handle) : base(handle)
        {
        }

        public string Text { get; set; }
        public UIFont Font { get; set; }
        public UIColor TextColor { get; set; }
        public UITextStorage TextStorage { get; } = new UITextStorage();

        public event EventHandler Changed;
    }

    public class UIImage : NSObject
    {
        public UIImage()
        {
        }

        public UIImage(CGImage cgImage)
        {
            CGImage = cgImage;
        }

        public CGImage CGImage { get; }
        public CGSize Size { get; set; }

        public static UIImage FromBundle(string name)
        {
            // Any name, even one with no image, gives a new empty image; UIKit returns null when
            // no image by that name is found.
            return new UIImage();
        }
    }

    public class UIImageView : UIView
    {
        public UIImageView()
        {
        }

        public UIImageView(IntPtr handle) : base(handle)
        {
        }

        public UIImageView(UIImage image)
        {
            Image = image;
        }

        public UIImage Image { get; set; }
    }

    public class UIActivityIndicatorView : UIView
    {
        public UIActivityIndicatorView()
        {
        }

        public UIActivityIndicatorView(IntPtr handle) : base(handle)
        {
        }

        public UIActivityIndicatorViewStyle ActivityIndicatorViewStyle { get; set; }
        public UIColor Color { get; set; }

        public void StartAnimating()
        {
        }

        public void StopAnimating()
        {
        }
    }

    public class UIDatePicker : UIControl
    {
        public UIDatePicker()
        {
        }

        public UIDatePicker(IntPtr handle) : base(handle)
        {
        }

        public NSDate Date { get; set; } = new NSDate();
        public NSDate MinimumDate { get; set; }
        public NSDate MaximumDate { get; set; }
        public NSLocale Locale { get; set; }
        public NSTimeZone TimeZone { get; set; }
        public UIDatePickerMode Mode { get; set; }
        public UIDatePickerStyle PreferredDatePickerStyle { get; set; }
    }

    public class UIProgressView : UIView
    {
        public UIProgressView()
        {
        }

        public UIProgressView(IntPtr handle) : base(handle)
        {
        }

        public float Progress { get; set; }
    }

    public class UISwitch : UIControl
    {
        public UISwitch()
        {
        }

        public UISwitch(IntPtr handle) : base(handle)
        {
        }

        public bool On { get; set; }
    }

    public class UISlider : UIControl
    {
        public float Value { get; set; }
    }

    public class UIStepper : UIControl
    {
        public double Value { get; set; }
    }

    public class UIPageControl : UIControl
    {
        public nint Pages { get; set; }
    }

    public class UISearchBar : UIView
    {
        public UISearchBar()
        {
        }

        public UISearchBar(IntPtr handle) : base(handle)
        {
        }

        public string Text { get; set; }
        public IUISearchBarDelegate Delegate { get; set; }

        public event EventHandler<UISearchBarTextChangedEventArgs> TextChanged;
    }

    public class UISearchBarTextChangedEventArgs : EventArgs
    {
    }

    public interface IUISearchBarDelegate
    {
    }

    public class UISearchBarDelegate : NSObject, IUISearchBarDelegate
    {
        public virtual void TextChanged(UISearchBar searchBar, string searchText)
        {
        }
    }

    public class UIToolbar : UIView
    {
        public UIToolbar()
        {
        }

        public UIToolbar(CGRect frame) : base(frame)
        {
        }

        public UIBarStyle BarStyle { get; set; }
        public bool Translucent { get; set; }
        public UIBarButtonItem[] Items { get; set; }

        public void SizeToFit()
        {
        }

        public void SetItems(UIBarButtonItem[] items, bool animated)
        {
            Items = items;
        }
    }

    public class UIWebView : UIView
    {
        public UIWebView()
        {
        }

        public UIWebView(IntPtr handle) : base(handle)
        {
        }

        public UIScrollView ScrollView { get; } = new UIScrollView();
        public bool MediaPlaybackRequiresUserAction { get; set; }
        public IUIWebViewDelegate Delegate { get; set; }
        public UIWebLoaderControl ShouldStartLoad { get; set; }

        public event EventHandler LoadFinished;
        public event EventHandler<UIWebErrorArgs> LoadError;

        public void LoadRequest(NSUrlRequest request)
        {
        }
    }

    public delegate bool UIWebLoaderControl(UIWebView webView, NSUrlRequest request, UIWebViewNavigationType navigationType);

    public class UIWebErrorArgs : EventArgs
    {
        public NSError Error { get; set; }
    }

    public class UIBarItem : NSObject
    {
        public string Title { get; set; }
        public UIImage Image { get; set; }
        public bool Enabled { get; set; } = true;
        public nint Tag { get; set; }
    }

    public class UIBarButtonItem : UIBarItem
    {
        public UIBarButtonItem()
        {
        }

        public UIBarButtonItem(string title, UIBarButtonItemStyle style, EventHandler handler)
        {
            Title = title;
            if (handler != null)
            {
                Clicked += handler;
            }
        }

        public UIBarButtonItem(UIBarButtonSystemItem systemItem, EventHandler handler)
        {
            if (handler != null)
            {
                Clicked += handler;
            }
        }

        public UIBarButtonItem(UIBarButtonSystemItem systemItem)
        {
        }

        public UIColor TintColor { get; set; }

        public event EventHandler Clicked;
    }

    public class UITabBarItem : UIBarItem
    {
        public string BadgeValue { get; set; }
    }

    public class UINavigationItem : NSObject
    {
        public string Title { get; set; }
        public bool HidesBackButton { get; set; }
        public UIBarButtonItem LeftBarButtonItem { get; set; }
        public UIBarButtonItem RightBarButtonItem { get; set; }
        public UIBarButtonItem[] LeftBarButtonItems { get; set; }
        public UIBarButtonItem[] RightBarButtonItems { get; set; }

        public void SetRightBarButtonItem(UIBarButtonItem item, bool animated)
        {
            RightBarButtonItem = item;
        }

        public void SetLeftBarButtonItems(UIBarButtonItem[] items, bool animated)
        {
            LeftBarButtonItems = items;
        }

        public void SetRightBarButtonItems(UIBarButtonItem[] items, bool animated)
        {
            RightBarButtonItems = items;
        }
    }

    public class UIStringAttributes
    {
        public UIColor ForegroundColor { get; set; }
        public UIFont Font { get; set; }
    }

    public class UIBarAppearance : NSObject
    {
        public UIColor BackgroundColor { get; set; }
        public UIImage ShadowImage { get; set; }

        public void ConfigureWithOpaqueBackground()
        {
        }
    }

    public class UINavigationBarAppearance : UIBarAppearance
    {
        public UIStringAttributes TitleTextAttributes { get; set; }
    }

    public class UITabBarAppearance : UIBarAppearance
    {
    }

    public class UINavigationBar : UIView
    {
        public UINavigationBar()
        {
        }

        public bool Translucent { get; set; }
        public UIColor BarTintColor { get; set; }
        public UIStringAttributes TitleTextAttributes { get; set; }
        public UIImage ShadowImage { get; set; }
        public UINavigationBarAppearance StandardAppearance { get; set; }
        public UINavigationBarAppearance ScrollEdgeAppearance { get; set; }

        public static UINavigationBarAppearance Appearance { get; } = new UINavigationBarAppearance();

        public static UINavigationBarAppearance AppearanceWhenContainedIn(params Type[] containers)
        {
            return new UINavigationBarAppearance();
        }

        public class UINavigationBarAppearance : UIAppearance
        {
            public UIColor BarTintColor { get; set; }
            public UIColor TintColor { get; set; }
            public UIStringAttributes TitleTextAttributes { get; set; }
            public UIImage ShadowImage { get; set; }
            public UIKit.UINavigationBarAppearance StandardAppearance { get; set; }
            public UIKit.UINavigationBarAppearance ScrollEdgeAppearance { get; set; }
        }
    }

    public class UIAppearance : NSObject
    {
    }

    public class UITabBar : UIView
    {
        public UITabBarItem[] Items { get; set; } = new UITabBarItem[0];
        public UIColor BarTintColor { get; set; }
        public bool Translucent { get; set; }

        public static UITabBarAppearance Appearance { get; } = new UITabBarAppearance();

        public class UITabBarAppearance : UIAppearance
        {
            public UIKit.UITabBarAppearance StandardAppearance { get; set; }
            public UIKit.UITabBarAppearance ScrollEdgeAppearance { get; set; }
        }
    }

    public class UIColor : NSObject
    {
        public UIColor()
        {
        }

        /// <summary>
        /// The components are discarded, so every UIColor is alike; FromRGB(255, 128, 0) still
        /// divides to about 1, 0.502 and 0 before they are dropped.
        /// </summary>
        public UIColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
        }

        public CGColor CGColor => new CGColor();

        public static UIColor Clear => new UIColor(0, 0, 0, 0);
        public static UIColor White => new UIColor(1, 1, 1, 1);
        public static UIColor Black => new UIColor(0, 0, 0, 1);
        public static UIColor Red => new UIColor(1, 0, 0, 1);

        public static UIColor FromRGB(nfloat red, nfloat green, nfloat blue)
        {
            return new UIColor(red, green, blue, 1);
        }

        public static UIColor FromRGB(int red, int green, int blue)
        {
            return new UIColor(red / 255f, green / 255f, blue / 255f, 1);
        }

        public static UIColor FromRGBA(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            return new UIColor(red, green, blue, alpha);
        }

        public static UIColor FromRGBA(int red, int green, int blue, int alpha)
        {
            return new UIColor(red / 255f, green / 255f, blue / 255f, alpha / 255f);
        }

        public static UIColor FromDisplayP3(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            return new UIColor(red, green, blue, alpha);
        }

        public void SetFill()
        {
        }
    }

    public class UIFont : NSObject
    {

        public static UIFont SystemFontOfSize(nfloat size)
        {
            // Size and weight are ignored here and in the overloads below.
            return new UIFont();
        }

        public static UIFont SystemFontOfSize(nfloat size, UIFontWeight weight)
        {
            return new UIFont();
        }

        public static UIFont BoldSystemFontOfSize(nfloat size)
        {
            return new UIFont();
        }
    }

    public class UIScreen : NSObject
    {
        public static UIScreen MainScreen { get; } = new UIScreen();

        /// <summary>
        /// Fixed at 375 by 667 points whatever device runs the app.
        /// </summary>
        public CGRect Bounds { get; set; } = new CGRect(0, 0, 375, 667);
        public nfloat Brightness { get; set; } = 1;
    }

    public class UIDevice : NSObject
    {
        public static UIDevice CurrentDevice { get; } = new UIDevice();

        public string SystemVersion { get; set; } = "16.0";
        public string Name { get; set; } = "iPhone";
        public NSUuid IdentifierForVendor { get; } = new NSUuid();

        public bool CheckSystemVersion(int major, int minor)
        {
            // With the fixed "16.0" version, CheckSystemVersion(13, 0) gives true and (17, 0)
            // gives false; a version without a dot, such as "16", is read as "16.0".
            return new Version(SystemVersion.Contains('.') ? SystemVersion : SystemVersion + ".0") >= new Version(major, minor);
        }

        public void SetValueForKey(NSObject value, NSString key)
        {
        }
    }

    public class NSUuid : NSObject
    {
        /// <summary>
        /// A new random GUID per instance, so IdentifierForVendor changes on each run, where iOS
        /// keeps it for the app's vendor across launches.
        /// </summary>
        private readonly Guid _value = Guid.NewGuid();

        public override string ToString()
        {
            return _value.ToString().ToUpperInvariant();
        }
    }

    public interface IUIApplicationDelegate
    {
    }

    public class UIApplicationDelegate : UIResponder, IUIApplicationDelegate
    {
        public virtual UIWindow Window { get; set; }

        public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
        {
            return true;
        }

        public virtual void RegisteredForRemoteNotifications(UIApplication application, NSData deviceToken)
        {
        }

        public virtual void FailedToRegisterForRemoteNotifications(UIApplication application, NSError error)
        {
        }

        public virtual void DidReceiveRemoteNotification(UIApplication application, NSDictionary userInfo, Action<UIBackgroundFetchResult> completionHandler)
        {
        }

        public virtual void ReceiveMemoryWarning(UIApplication application)
        {
        }

        public virtual void OnResignActivation(UIApplication application)
        {
        }

        public virtual void DidEnterBackground(UIApplication application)
        {
        }

        public virtual void OnActivated(UIApplication application)
        {
        }

        public virtual bool OpenUrl(UIApplication app, NSUrl url, NSDictionary options)
        {
            return false;
        }

        public virtual bool ContinueUserActivity(UIApplication application, NSUserActivity userActivity, UIApplicationRestorationHandler completionHandler)
        {
            return false;
        }
    }

    public delegate void UIApplicationRestorationHandler(NSObject[] uiResponderRestorableObjects);

    public class UIUserNotificationSettings : NSObject
    {
        public static UIUserNotificationSettings GetSettingsForTypes(UIUserNotificationType types, NSSet categories)
        {
            return new UIUserNotificationSettings();
        }
    }

    public class UIApplication : UIResponder
    {
        public static readonly NSString DidBecomeActiveNotification = new NSString("UIApplicationDidBecomeActiveNotification");

        public static UIApplication SharedApplication { get; } = new UIApplication();

        public UIWindow KeyWindow { get; set; } = new UIWindow();
        public bool IdleTimerDisabled { get; set; }
        public CGRect StatusBarFrame { get; set; } = new CGRect(0, 0, 375, 20);
        public IUIApplicationDelegate Delegate { get; set; }

        /// <summary>
        /// Does what the phone does with the delegate name: creates the class registered under it
        /// ([Register], looked up in the caller's assembly, then in every loaded one), launches it
        /// (FinishedLaunching) and activates it (OnActivated). There is no run loop here: it
        /// returns once the delegate is active.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Main(string[] args, string principalClassName, string delegateClassName)
        {
            // args and principalClassName are unused and FinishedLaunching gets null options; if
            // no type matches, First throws InvalidOperationException.
            var delegateType = new[] { Assembly.GetCallingAssembly() }.Concat(AppDomain.CurrentDomain.GetAssemblies())
                .SelectMany(a => a.GetTypes())
                .First(t => typeof(UIApplicationDelegate).IsAssignableFrom(t) && t.GetCustomAttribute<RegisterAttribute>(false)?.Name == delegateClassName);
            Console.WriteLine($"UIApplication.Main: {delegateClassName} -> {delegateType.FullName}");
            var applicationDelegate = (UIApplicationDelegate)Activator.CreateInstance(delegateType);
            SharedApplication.Delegate = applicationDelegate;
            applicationDelegate.FinishedLaunching(SharedApplication, null);
            applicationDelegate.OnActivated(SharedApplication);
        }

        public bool OpenUrl(NSUrl url)
        {
            // Always false here, as is CanOpenUrl; the overload below calls its completion at once
            // with false.
            return false;
        }

        public void OpenUrl(NSUrl url, NSDictionary options, Action<bool> completion)
        {
            completion?.Invoke(false);
        }

        public bool CanOpenUrl(NSUrl url)
        {
            return false;
        }

        public void RegisterUserNotificationSettings(UIUserNotificationSettings notificationSettings)
        {
        }
    }

    public class UIStoryboard : NSObject
    {
        public static UIStoryboard FromName(string name, NSBundle storyboardBundleOrNil)
        {
            return new UIStoryboard();
        }

        public UIViewController InstantiateViewController(string identifier)
        {
            // Always null, whereas UIKit returns a new controller for a known identifier and
            // throws for an unknown one.
            return null;
        }
    }

    public class UIGestureRecognizer : NSObject
    {
        public bool CancelsTouchesInView { get; set; } = true;
    }

    public class UITapGestureRecognizer : UIGestureRecognizer
    {
        /// <summary>
        /// The action is dropped, so a tap never calls it.
        /// </summary>
        public UITapGestureRecognizer(Action action)
        {
        }
    }

    public class UIPresentationController : NSObject
    {
        public UIView SourceView { get; set; }
    }

    public class UIPopoverPresentationController : UIPresentationController
    {
        public UIColor BackgroundColor { get; set; }
        public NSObject WeakDelegate { get; set; }
        public CGRect SourceRect { get; set; }
    }
}

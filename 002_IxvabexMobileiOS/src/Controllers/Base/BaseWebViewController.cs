/*
 * Shows a web page in a WKWebView on iOS and connects it to native code in both directions. The
 * generic base controller gets its web view from a caller-supplied factory, places it in its own
 * view, sizes it around the status, navigation and tab bars, and installs a fresh navigation
 * delegate. It also registers itself under the script message name "bridge". When a navigation
 * finishes, the delegate's callback pushes a JSON block of account and organization flags into the
 * page through window.updateEnvironmentData. Pages post dictionaries with a "command" and an
 * optional JSON "payload" that trigger haptics, a language change or a native date picker, whose
 * picks go back through window.datePickerSelected. The delegate reloads the page when its content
 * process dies and, on app activation, reloads or resets the app when the page has no title.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CoreGraphics;
using Foundation;
using JavaScriptCore;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.iOS.Helpers;
using UIKit;
using WebKit;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Controllers.Base
{
    /// <summary>
    /// Generic base for web-backed screens, where T is the view model type. Implementing
    /// IWKScriptMessageHandler lets this controller receive the page's "bridge" messages, but only
    /// between DoLoadWebView registering it and ViewWillDisappear removing it.
    /// </summary>
    public abstract class BaseWebViewController<T> : BaseViewController<T>,
        IWKScriptMessageHandler where T : BaseViewModel
    {
        /// <summary>
        /// Derived screens supply the reaction to view model property changes. In this class the
        /// handler is only detached, in ViewWillDisappear; nothing here attaches it.
        /// </summary>
        protected abstract void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// Hidden text field used only to host the date picker. Making it first responder makes
        /// UIKit slide in its InputView (the picker) and InputAccessoryView (the toolbar) as if
        /// they were a keyboard. One instance per controller is reused for every picker request.
        /// </summary>
        UITextField datepickerTextField = new UITextField();
        /// <summary>
        /// Set by DoLoadWebView from the factory only while it is still null, so a view already
        /// assigned here (for example through the outlet) is kept over a new factory result.
        /// </summary>
        [Outlet]
        protected Implementations.IxvabexWKWebView WebView { get; set; }

        /// <summary>
        /// Last environment JSON sent to the page, rewritten on every call to
        /// UpdateEnvironmentDataJson.
        /// </summary>
        string EnvironmentJson { get; set; }

        /// <summary>
        /// Resolved from the IoC container in every constructor, and resolved again in
        /// LoadWebView's retry path if it has become null.
        /// </summary>
        protected Implementations.WebViewHolder webViewHolder { get; set; }

        /// <summary>
        /// Loading spinner; it is hidden by the navigation-finished callback that DoLoadWebView
        /// installs.
        /// </summary>
        public UIActivityIndicatorView ActivityIndicator { get; set; }

        /// <summary>
        /// All three constructors resolve the web view holder the same way, so the field is set no
        /// matter how UIKit or code creates the controller.
        /// </summary>
        protected BaseWebViewController()
        {
            webViewHolder = Mvx.IoCProvider.Resolve<Implementations.WebViewHolder>();
        }

        protected BaseWebViewController(IntPtr handle) : base(handle)
        {
            webViewHolder = Mvx.IoCProvider.Resolve<Implementations.WebViewHolder>();
        }

        protected BaseWebViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {
            webViewHolder = Mvx.IoCProvider.Resolve<Implementations.WebViewHolder>();
        }

        /// <summary>
        /// Builds the spinner before calling base.ViewDidLoad, so anything that base call starts
        /// can already find ActivityIndicator in place.
        /// </summary>
        public override void ViewDidLoad()
        {
            ActivityIndicator = new UIActivityIndicatorView();
            ActivityIndicator.Alpha = 1;
            // Uses the Large style on iOS 13 and newer, and Medium otherwise.
            if (UIDevice.CurrentDevice.CheckSystemVersion(13, 0))
            {
                ActivityIndicator.ActivityIndicatorViewStyle = UIActivityIndicatorViewStyle.Large;
            }
            else
            {
                ActivityIndicator.ActivityIndicatorViewStyle = UIActivityIndicatorViewStyle.Medium;
            }
            // Centered on the view at load time; the flexible margin and size flags let it follow
            // the view when its bounds change.
            ActivityIndicator.Center = View.Center;
            ActivityIndicator.StartAnimating();
            ActivityIndicator.AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin |
                                             UIViewAutoresizing.FlexibleWidth |
                                             UIViewAutoresizing.FlexibleRightMargin |
                                             UIViewAutoresizing.FlexibleTopMargin |
                                             UIViewAutoresizing.FlexibleHeight |
                                             UIViewAutoresizing.FlexibleBottomMargin;
            View.AddSubview(ActivityIndicator);
            // Brought to the front so it stays above any subviews added before it.
            View.BringSubviewToFront(ActivityIndicator);
            base.ViewDidLoad();
        }

        /// <summary>
        /// Detaches the property-change handler, then removes the "bridge" message handler. The
        /// removal matters because WKUserContentController holds its handlers strongly, and it
        /// means messages stop until LoadWebView registers the controller again. Errors from the
        /// removal are swallowed so the disappearance still completes.
        /// </summary>
        public override void ViewWillDisappear(bool animated)
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            try
            {
                if (WebView != null)
                {
                    WebView?.Configuration.UserContentController.RemoveScriptMessageHandler("bridge");
                }
            }
            catch (Exception)
            {
            }

            base.ViewWillDisappear(animated);
        }

        /// <summary>
        /// Entry point for messages posted by the page. A body that is not a dictionary is ignored.
        /// Each command is tested in its own if with an exact, case-sensitive string match, so at
        /// most one branch runs and unknown commands do nothing.
        /// </summary>
        public virtual void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            var receivedBody = message.Body as NSDictionary;
            if (receivedBody == null)
            {
                return;
            }
            var command = receivedBody.ObjectForKey(new NSString("command")).ToString();

            if (command == "debugOnApp")
            {
                var payload = receivedBody.ObjectForKey(new NSString("payload")).ToString();
            }

            // Haptic commands swallow every exception, including unsupported-device errors, so a
            // device without haptics silently does nothing.
            if (command == "hapticFeedbackClick")
            {
                try
                {
                    HapticFeedback.Perform(HapticFeedbackType.Click);
                }
                catch (FeatureNotSupportedException)
                {
                }
                catch (Exception)
                {
                }
            }

            if (command == "hapticFeedbackLongPress")
            {
                try
                {
                    HapticFeedback.Perform(HapticFeedbackType.LongPress);
                }
                catch (FeatureNotSupportedException)
                {
                }
                catch (Exception)
                {
                }
            }

            // The payload is JSON deserialized into ChangeLanguageRequestObject, and its
            // LanguageCode is handed to the view model. Because T is constrained to BaseViewModel,
            // the type test succeeds whenever ViewModel is non-null.
            if (command == "changeLanguage")
            {
                var payload = receivedBody.ObjectForKey(new NSString("payload")).ToString();
                var requestObject = JsonConvert.DeserializeObject<ChangeLanguageRequestObject>(payload);

                if (ViewModel != null)
                {
                    if (ViewModel is BaseViewModel baseViewModel)
                    {
                        baseViewModel.ChangeLanguage(requestObject.LanguageCode);
                    }
                }
            }
            // Lets the page dismiss the picker through the same path as the toolbar's Done button.
            if (command == "closeDatePicker")
            {
                DatePickDoneClick();
            }

            // Builds a new picker for every request and reuses the shared hidden text field to
            // show it. Every failure in this branch ends in the outer catch blocks, which report
            // to App Center and send nothing back to the page.
            if (command == "triggerDatePicker")
            {
                try
                {
                    var payload = receivedBody.ObjectForKey(new NSString("payload")).ToString();
                    var requestObject = JsonConvert.DeserializeObject<DatePickerRequestObject>(payload);

                    // The picker is pinned to the bottom of the screen and is 216 points tall; on
                    // a screen 844 points high its top edge is at 844 - 216 = 628.
                    var pickerHeight = 216;
                    var currentDatePicker = new UIDatePicker();
                    currentDatePicker.Frame = new CGRect(0,
                        UIScreen.MainScreen.Bounds.Height - pickerHeight,
                        View.Bounds.Size.Width,
                        pickerHeight);

                    // Picks the picker locale from the app language: "ES" maps to es_US, "FR" to
                    // fr, and any other code, including null, falls back to en_US.
                    if (App.CurrentLanguageCode == "ES")
                    {
                        currentDatePicker.Locale = new NSLocale("es_US");
                    }
                    else if (App.CurrentLanguageCode == "FR")
                    {
                        currentDatePicker.Locale = new NSLocale("fr");
                    }
                    else
                    {
                        currentDatePicker.Locale = new NSLocale("en_US");
                    }

                    currentDatePicker.Mode = UIDatePickerMode.Date;
                    currentDatePicker.BackgroundColor = UIColor.White;
                    // Sets the picker's time zone to GMT, so the day it shows and returns is the
                    // UTC calendar day.
                    currentDatePicker.TimeZone = NSTimeZone.FromGMT(0);
                    // Each of Date, MaximumDate and MinimumDate is applied only when the request
                    // supplies it; a missing bound leaves that side of the picker unrestricted.
                    if (requestObject.Date != null)
                    {
                        if (requestObject.Date != null)
                        {
                            currentDatePicker.Date = (NSDate)(requestObject.Date ?? default(DateTime));
                        }
                    }
                    if (requestObject.MaximumDate != null)
                    {
                        currentDatePicker.MaximumDate = (NSDate)(requestObject.MaximumDate ?? default(DateTime));
                    }
                    if (requestObject.MinimumDate != null)
                    {
                        currentDatePicker.MinimumDate = (NSDate)(requestObject.MinimumDate ?? default(DateTime));
                    }

                    // Uses the inline calendar style on iOS 16 and newer and wheels on 13.4
                    // through 15.x; below 13.4 the style is left at the system default.
                    if (UIDevice.CurrentDevice.CheckSystemVersion(16, 0))
                    {
                        currentDatePicker.PreferredDatePickerStyle = UIDatePickerStyle.Inline;
                    }
                    else if (UIDevice.CurrentDevice.CheckSystemVersion(13, 4))
                    {
                        currentDatePicker.PreferredDatePickerStyle = UIDatePickerStyle.Wheels;
                    }
                   

                            
                    try
                    {
                        // Sends a date on every ValueChanged, not only on Done. The chosen date is
                        // written back into the same request object, and the whole object is
                        // serialized to window.datePickerSelected, so the page gets its own
                        // request fields back with Date updated.
                        currentDatePicker.AddTarget((sender, args) =>
                        {
                            var date = (DateTime)currentDatePicker.Date;
                            DateTime.SpecifyKind(date, DateTimeKind.Local);
                            requestObject.Date = date;
                            WebView?.RunJavaScriptWithLogging("window.datePickerSelected(" +
                                                     JsonConvert.SerializeObject(requestObject) + ")");
                        }, UIControlEvent.ValueChanged);
                    }
                    catch (Exception dateTargetEx)
                    {
                        // Each guarded step reports to App Center twice: first the real exception,
                        // then a marker exception naming the step. Both carry the iOS version as a
                        // property.
                        var errorProperties = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(dateTargetEx, errorProperties);
                        var ex = new Exception("Happened in currentDatePicker.AddTarget");
                        var dictProps2 = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, dictProps2);
                    }

                    // Assigning the picker as InputView is what makes it appear in place of the
                    // keyboard when the hidden field becomes first responder.
                    datepickerTextField.InputView = currentDatePicker;

                    // Builds the accessory toolbar above the picker. Each button is created in its
                    // own try, so a failure names the exact step in its report while the rest of
                    // the setup continues.
                    var toolbar = new UIToolbar();
                    toolbar.BarStyle = UIBarStyle.Default;
                    toolbar.Translucent = true;
                    toolbar.SizeToFit();
                    UIBarButtonItem doneButton = null;
                    UIBarButtonItem spaceButton = null;
                    UIBarButtonItem cancelButton = null;
                    try
                    {
                        // Done and Cancel both just resign the hidden field, which hides the
                        // picker. Cancel sends nothing to the page, so any date already sent
                        // through ValueChanged stays sent.
                        doneButton = new UIBarButtonItem("Done", UIBarButtonItemStyle.Plain, (sender, args) =>
                        {
                            DatePickDoneClick();
                        });
                    }
                    catch (Exception buttonEx)
                    {
                        var errorProperties = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(buttonEx, errorProperties);
                        var ex = new Exception("Happened in doneButton");
                        var dictProps2 = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, dictProps2);
                    }
                    try
                    {
                        spaceButton = new UIBarButtonItem(UIBarButtonSystemItem.FlexibleSpace);
                    }
                    catch (Exception buttonEx)
                    {
                        var errorProperties = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(buttonEx, errorProperties);
                        var ex = new Exception("Happened in spaceButton");
                        var dictProps2 = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, dictProps2);
                    }
                    try
                    {
                        cancelButton = new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
                        {
                            DatePickCancelClick();
                        });
                    }
                    catch (Exception buttonEx)
                    {
                        var errorProperties = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(buttonEx, errorProperties);
                        var ex = new Exception("Happened in cancelButton");
                        var dictProps2 = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, dictProps2);
                    }

                    try
                    {
                        // Array order puts Cancel on the left, the flexible space in the middle
                        // and Done on the right.
                        toolbar.SetItems(new UIBarButtonItem[] { cancelButton, spaceButton, doneButton }, false);
                    }
                    catch (Exception buttonEx)
                    {
                        var errorProperties = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(buttonEx, errorProperties);
                        var ex = new Exception("Happened in SetItems");
                        var dictProps2 = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, dictProps2);
                    }


                    toolbar.UserInteractionEnabled = true;
                    datepickerTextField.InputAccessoryView = toolbar;
                    // The field is added to the view on each request and then made first
                    // responder, which presents the picker and toolbar.
                    View.AddSubview(datepickerTextField);
                    datepickerTextField.BecomeFirstResponder();
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    var dictProps2 = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                    };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(fnsEx, dictProps2);
                }
                catch (Exception ex)
                {
                    var dictProps2 = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "deviceVersion", UIDevice.CurrentDevice.SystemVersion }
                    };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, dictProps2);
                }
            }
        }

        /// <summary>
        /// Dismisses the picker by resigning the hidden field; the page has already received the
        /// selected date through the ValueChanged handler.
        /// </summary>
        void DatePickDoneClick()
        {
            var formatter = new NSDateFormatter();
            formatter.DateStyle = NSDateFormatterStyle.Medium;
            formatter.TimeStyle = NSDateFormatterStyle.None;

            datepickerTextField.ResignFirstResponder();
        }
        /// <summary>
        /// Dismisses the picker the same way as Done and sends nothing to the page.
        /// </summary>
        void DatePickCancelClick()
        {
            datepickerTextField.ResignFirstResponder();
        }

        /// <summary>
        /// Public entry for screens to show their page. If the first DoLoadWebView throws, the
        /// catch re-resolves the holder when it is null and makes one more attempt; an exception
        /// from that second attempt goes to the caller.
        /// </summary>
        protected void LoadWebView(Func<Implementations.IxvabexWKWebView> webViewFunc, Action onLoadAction, bool isNavHidden = false)
        {
            var retryAmount = 0;
            try
            {
                DoLoadWebView(webViewFunc, onLoadAction, isNavHidden);
            }
            catch (Exception)
            {
                if (retryAmount < 1)
                {
                    retryAmount++;
                    //We have to do this for the new api for IOS where the WebView cannot be used on multiple view controllers
                    //THe WebViewHolder ensures that the correct webview is used for the current page
                    if (webViewHolder == null)
                    {
                        webViewHolder = Mvx.IoCProvider.Resolve<Implementations.WebViewHolder>();
                    }
                    DoLoadWebView(webViewFunc, onLoadAction, isNavHidden);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Does the actual setup for LoadWebView. The factory is called on every load, but its
        /// result only replaces WebView when WebView is still null. A null result logs, shows an
        /// error alert and returns with nothing attached or registered.
        /// </summary>
        void DoLoadWebView(Func<Implementations.IxvabexWKWebView> webViewFunc, Action onLoadAction, bool isNavHidden)
        {
            //We have to do this for the new api for IOS where the WebView cannot be used on multiple view controllers
            //THe WebViewHolder ensures that the correct webview is used for the current page
            var localWebView = webViewFunc.Invoke();

            if (localWebView == null)
            {
                DebugHelper.DebugException(new Exception("webview is null in LoadWebview"), false);
                ViewModel.ShowErrorAlert("Uh oh. Something went wrong. Please close out of Ixvabex Medical and re-open.", "Error");
                return;
            }
            if (WebView == null)
            {
                WebView = localWebView;
            }
            // Installs a new delegate on every load and then disposes the previous one, which
            // removes that delegate's app-activation observer; otherwise old delegates would keep
            // reacting to activation. The finish callback refreshes the environment JSON, runs the
            // caller's onLoadAction, hides the spinner and clears the scroll insets so page
            // content starts at the very top of the frame.
            var oldDelegate = WebView.NavigationDelegate as IxvabexWebViewDelegate;
            WebView.NavigationDelegate = new IxvabexWebViewDelegate(() =>
            {
                UpdateEnvironmentDataJson();
                onLoadAction.Invoke();
                ActivityIndicator.Hidden = true;
                if (WebView != null)
                {
                    WebView.ScrollView.ContentInset = UIEdgeInsets.Zero;
                    WebView.ScrollView.ContentInsetAdjustmentBehavior = UIScrollViewContentInsetAdjustmentBehavior.Never;
                }
            }, () =>
            {
                // Reset callback used by the delegate on app activation: it resets the main tab
                // view model only when there is no current baseline session.
                if (App.CurrentBaselineSession == null)
                {
                    ViewModel.ResetMainTabViewModel();
                }

            }, WebView.Name, WebView);
            oldDelegate?.Dispose();
            // A web view can belong to only one superview, so it is taken from wherever it was
            // before being added here. Errors are logged and loading goes on.
            try
            {
                //Remove from a different view controller, please. This has to be valid for the newer IOS api
                if (WebView.Superview != null)
                {
                    WebView.RemoveFromSuperview();
                }
                if (View != null)
                {
                    View.AddSubview(WebView);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex, false);
            }

            // The frame is cleared here and set again by the layout branch below.
            if (WebView != null)
            {
                WebView.Frame = CGRect.Empty;
            }
            else
            {
                WebView = localWebView;
            }

            // Portrait with the nav bar hidden starts the frame one status-bar height above the
            // top and makes it that much taller. With a 47-point status bar on an 844-point
            // screen, y is -47 and the height is 891. Other orientations fill the screen exactly.
            if (isNavHidden)
            {
                var statusBarHeight = (int)UIApplication.SharedApplication.StatusBarFrame.Size.Height;

                if (InterfaceOrientation == UIInterfaceOrientation.Portrait)
                {
                    WebView.Frame = new CGRect(0, 0 - statusBarHeight,
                        UIScreen.MainScreen.Bounds.Width,
                        UIScreen.MainScreen.Bounds.Height + statusBarHeight);
                }
                else
                {
                    WebView.Frame = new CGRect(0, 0,
                        UIScreen.MainScreen.Bounds.Width,
                        UIScreen.MainScreen.Bounds.Height);
                }
            }
            else
            {
                // With the nav bar shown, the frame height is the key window height minus the
                // navigation and tab bars. For example, 844 - 44 - 83 = 717; a missing bar counts
                // as 0.
                var statusBarHeight = (int)UIApplication.SharedApplication.StatusBarFrame.Size.Height;
                var navHeight = NavigationController?.NavigationBar?.Frame.Height ?? 0;
                var tabHeight = TabBarController?.TabBar?.Frame.Height ?? 0;

                WebView.Frame = new CGRect(0, 0,
                    UIApplication.SharedApplication.KeyWindow.Bounds.Size.Width,
                    UIApplication.SharedApplication.KeyWindow.Bounds.Size.Height - navHeight - tabHeight);

            }
            WebView.Alpha = 1;

            // Registers this controller for the page's "bridge" messages. Errors are logged and
            // not rethrown, so if registration fails the page still shows but
            // DidReceiveScriptMessage is never called.
            try
            {
                WebView.Configuration.UserContentController.AddScriptMessageHandler(this, "bridge");
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e, false);
            }
        }

        /// <summary>
        /// Public so other code can push fresh flags; DoLoadWebView's finish callback also calls it
        /// after every completed navigation. Every value is read from AppService through the IoC
        /// container.
        /// </summary>
        public void UpdateEnvironmentDataJson()
        {
            // The height of the status bar frame is used in both orientations. The
            // value goes to the page as StatusBarHeightPx.
            int statusBarHeight = (int)UIApplication.SharedApplication.StatusBarFrame.Size.Height;
            var organizations = Mvx.IoCProvider.Resolve<AppService>().GetAllOrganizations();
            var account = Mvx.IoCProvider.Resolve<AppService>().GetCurrentAccount();

            // When there is no current organization, the organization flags fall back to false,
            // except EnableSportsProfileProperties, which falls back to true. HasMultipleOrgs is
            // true only for two or more organizations, and IsAssessment is false without a
            // baseline session.
            var environmentObject = new EnvironmentDataJsonObject
            {
                IsSingleProfileUser = Mvx.IoCProvider.Resolve<AppService>().IsSingleProfileUser,
                StatusBarHeightPx = statusBarHeight,
                IsMetric = Mvx.IoCProvider.Resolve<AppService>().GetCurrentOrganization()?.IsMetric ?? false,
                IsCovidOrg = Mvx.IoCProvider.Resolve<AppService>().GetCurrentOrganization()?.EnableCovid19Screening ?? false,
                HasMultipleOrgs = organizations.Any() && organizations.Count() > 1,
                IsAssessment = Mvx.IoCProvider.Resolve<AppService>().CurrentBaselineSession?.BaselineSessionTypeId.IsAssessment() ?? false,
                AccountTypeId = account?.AccountTypeId,
                IsSafetyCoach = Mvx.IoCProvider.Resolve<AppService>().IsSafetyCoach,
                EnableSportsProfileProperties = Mvx.IoCProvider.Resolve<AppService>().GetCurrentOrganization()?.EnableSportsProfileProperties ?? true,
                IsIxvabexVisaEnabled = Mvx.IoCProvider.Resolve<AppService>().GetCurrentOrganization()?.IsIxvabexVisaEnabled ?? false,
                EnablePatientAccountCreation = Mvx.IoCProvider.Resolve<AppService>().GetCurrentOrganization()?.EnablePatientAccountCreation ?? false,
                LanguageCode = Mvx.IoCProvider.Resolve<AppService>().CurrentLanguageCode
            };

            // JSON is valid object-literal syntax, so the serialized text is placed directly as
            // the argument of the JavaScript call.
            EnvironmentJson = JsonConvert.SerializeObject(environmentObject);

            WebView?.RunJavaScriptWithLogging($"window.updateEnvironmentData({EnvironmentJson})");

        }
    }

    /// <summary>
    /// Navigation delegate that forwards each finished navigation to OnFinish. It also recovers
    /// blank pages when the app becomes active and when the web content process terminates.
    /// Disposing it detaches its notification observer.
    /// </summary>
    public class IxvabexWebViewDelegate : WKNavigationDelegate
    {
        Action OnFinish { get; }
        Action ResetEntireApp { get; }
        string WebViewName { get; }
        WKWebView WebView { get; }
        NSObject ActiveObserver { get; set; }
        /// <summary>
        /// Creation time in UTC, used by ContentProcessDidTerminate for its 60-minute window on the
        /// baseline procedure view.
        /// </summary>
        DateTime CreateDateUtc { get; set; }

        public IxvabexWebViewDelegate(Action onFinish, Action resetEntireApp, string webViewName, WKWebView webview)
        {
            OnFinish = onFinish;
            WebViewName = webViewName;
            CreateDateUtc = DateTime.UtcNow;
            ResetEntireApp = resetEntireApp;
            WebView = webview;

            // Keeps the token returned by the block-based observer so Dispose can remove exactly
            // this registration.
            ActiveObserver = NSNotificationCenter.DefaultCenter.AddObserver(UIApplication.DidBecomeActiveNotification, OnDidBecomeActive);
        }

        /// <summary>
        /// On activation, an empty page title means the page content is gone. With no baseline
        /// session the whole app is reset; otherwise the page is reloaded. A non-empty title leaves
        /// everything as it is, and exceptions are logged only.
        /// </summary>
        async void OnDidBecomeActive(NSNotification a_notification)
        {
            try
            {
                if (string.IsNullOrEmpty(WebView?.Title))
                {
                    if (Mvx.IoCProvider.Resolve<AppService>().CurrentBaselineSession == null)
                    {
                        ResetEntireApp.Invoke();
                    }
                    else
                    {
                        if (WebView != null)
                        {
                            // Reload only starts loading, so OnFinish runs here right away and
                            // usually runs again from DidFinishNavigation once the reload
                            // completes.
                            WebView?.Reload();
                            OnFinish.Invoke();
                        }

                    }
                }
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e, false);
            }
        }

        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            // Called by WebKit for each completed navigation, including reloads started by this
            // delegate.
            OnFinish.Invoke();
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the activation observer so a replaced delegate no longer reloads or resets
            // on activation.
            NSNotificationCenter.DefaultCenter.RemoveObserver(ActiveObserver);
            base.Dispose(disposing);
        }

        /// <summary>
        /// WebKit calls this when the page's content process dies, which leaves the page blank.
        /// Each path reloads and calls OnFinish. The first branch covers an empty title, or the
        /// view named BaselineProcedureWebView within 60 minutes of this delegate's creation, and
        /// logs any reload failure. On the other path a failure falls to the outer catch, which
        /// reloads once more.
        /// </summary>
        public override void ContentProcessDidTerminate(WKWebView webView)
        {
            try
            {
                if (string.IsNullOrEmpty(webView.Title) ||
                    (WebViewName != null && WebViewName == "BaselineProcedureWebView" &&
                     DateTime.UtcNow < CreateDateUtc.AddMinutes(60)))
                {
                    try
                    {
                        webView.Reload();
                        OnFinish.Invoke();
                    }
                    catch (Exception e)
                    {
                        DebugHelper.DebugException(e, false);
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(webView.Title))
                    {
                        try
                        {
                            webView.Reload();
                            OnFinish.Invoke();
                        }
                        catch (Exception e)
                        {
                            DebugHelper.DebugException(e, false);
                        }
                    }
                    else
                    {
                        webView.Reload();
                        OnFinish.Invoke();
                    }
                }
            }
            catch (Exception)
            {
                webView.Reload();
                OnFinish.Invoke();
            }
        }
    }
}

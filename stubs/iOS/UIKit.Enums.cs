// Stand-in for Xamarin.iOS UIKit (not served here): the enums the iOS views use.
using System;

namespace UIKit
{
    public enum UIActivityIndicatorViewStyle { WhiteLarge, White, Gray, Medium = 100, Large = 101 }
    public enum UIBackgroundFetchResult { NewData, NoData, Failed }
    public enum UIBarButtonItemStyle { Plain, Bordered, Done }
    public enum UIBarButtonSystemItem { Done, Cancel, Edit, Save, Add, FlexibleSpace, FixedSpace, Compose, Reply, Action }
    public enum UIBarStyle { Default, Black }
    [Flags] public enum UIControlEvent : ulong { TouchDown = 1, TouchUpInside = 1 << 6, ValueChanged = 1 << 12, EditingChanged = 1 << 17 }
    [Flags] public enum UIControlState : ulong { Normal = 0, Highlighted = 1, Disabled = 2, Selected = 4 }
    public enum UIDatePickerMode { Time, Date, DateAndTime, CountDownTimer }
    public enum UIDatePickerStyle { Automatic, Wheels, Compact, Inline }
    public enum UIFontWeight { Regular, Medium, Semibold, Bold }
    public enum UIInterfaceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeRight = 3, LandscapeLeft = 4 }
    [Flags] public enum UIInterfaceOrientationMask : ulong { Portrait = 2, LandscapeLeft = 16, LandscapeRight = 8, PortraitUpsideDown = 4, Landscape = LandscapeLeft | LandscapeRight, All = Portrait | Landscape | PortraitUpsideDown, AllButUpsideDown = Portrait | Landscape }
    public enum UIKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, Url, NumberPad, PhonePad, NamePhonePad, EmailAddress, DecimalPad }
    /// <summary>
    /// This stub has no BlurOverFullScreen (8), which UIKit defines between Popover and None.
    /// </summary>
    public enum UIModalPresentationStyle { FullScreen = 0, PageSheet, FormSheet, CurrentContext, Custom, OverFullScreen, OverCurrentContext, Popover, None = -1, Automatic = -2 }
    public enum UIReturnKeyType { Default, Go, Google, Join, Next, Route, Search, Send, Yahoo, Done }
    public enum UIScrollViewContentInsetAdjustmentBehavior { Automatic, ScrollableAxes, Never, Always }
    public enum UIStatusBarStyle { Default, LightContent, BlackOpaque, DarkContent }
    public enum UITableViewCellAccessory { None, DisclosureIndicator, DetailDisclosureButton, Checkmark }
    public enum UITableViewStyle { Plain, Grouped }
    public enum UITextAlignment { Left, Center, Right, Justified, Natural }
    public enum UITextAutocapitalizationType { None, Words, Sentences, AllCharacters }
    [Flags] public enum UIUserNotificationType : ulong { None = 0, Badge = 1, Sound = 2, Alert = 4 }
    [Flags] public enum UIViewAnimationOptions : ulong { CurveEaseInOut = 0, CurveLinear = 3 << 16 }
    [Flags] public enum UIViewAutoresizing : ulong { None = 0, FlexibleLeftMargin = 1, FlexibleWidth = 2, FlexibleRightMargin = 4, FlexibleTopMargin = 8, FlexibleHeight = 16, FlexibleBottomMargin = 32 }
    public enum UIWebViewNavigationType { LinkClicked, FormSubmitted, BackForward, Reload, FormResubmitted, Other }
}

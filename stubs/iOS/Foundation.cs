// Stand-in for Xamarin.iOS Foundation (not served here): plain types and members the iOS views call; no behaviour.
using System;
using System.Collections.Generic;
using UIKit;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute()
        {
        }

        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, bool isWrapper)
        {
            Name = name;
            IsWrapper = isWrapper;
        }

        public string Name { get; set; }
        public bool IsWrapper { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OutletAttribute : ExportAttribute
    {
        public OutletAttribute()
        {
        }

        public OutletAttribute(string name) : base(name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute()
        {
        }

        public ActionAttribute(string selector) : base(selector)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    public class NSObject : IDisposable
    {
        public NSObject()
        {
        }

        public NSObject(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; protected set; }

        public virtual void AwakeFromNib()
        {
        }

        /// <summary>
        /// Runs the action at once on the calling thread in this stub, whereas Xamarin.iOS runs it
        /// on the main UI thread.
        /// </summary>
        public void InvokeOnMainThread(Action action)
        {
            action?.Invoke();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class NSString : NSObject
    {
        private readonly string _value;

        public NSString(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }

        public static implicit operator string(NSString value)
        {
            return value?._value;
        }

        public static explicit operator NSString(string value)
        {
            return new NSString(value);
        }
    }

    public class NSNumber : NSObject
    {
        /// <summary>
        /// The value is dropped in this stub, unlike Foundation, where the number keeps it.
        /// </summary>
        public NSNumber(double value)
        {
        }

        public static implicit operator NSNumber(int value)
        {
            return new NSNumber(value);
        }

        public static implicit operator NSNumber(double value)
        {
            return new NSNumber(value);
        }

        public static implicit operator NSNumber(float value)
        {
            return new NSNumber(value);
        }
    }

    public class NSDictionary : NSObject
    {
        /// <summary>
        /// Always gives null in this stub, whatever was stored, while a real NSDictionary returns
        /// the object kept under the key.
        /// </summary>
        public NSObject ObjectForKey(NSObject key)
        {
            return null;
        }

        public NSObject this[NSObject key] => ObjectForKey(key);

        public NSObject this[string key] => ObjectForKey(new NSString(key));

        /// <summary>
        /// Always an empty string here, not the dictionary's entries as in Foundation.
        /// </summary>
        public string DescriptionInStringsFileFormat => "";
    }

    public class NSSet : NSObject
    {
    }

    public class NSData : NSObject
    {
    }

    public class NSError : NSObject
    {
        public NSDictionary UserInfo { get; set; }
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string url)
        {
            AbsoluteString = url;
        }

        public string AbsoluteString { get; }

        public static NSUrl FromFilename(string path)
        {
            return new NSUrl("file://" + path);
        }

        public static NSUrl FromString(string url)
        {
            return new NSUrl(url);
        }

        /// <summary>
        /// The base URL is ignored here, while Foundation resolves the path against it.
        /// </summary>
        public static NSUrl CreateFileUrl(string path, NSUrl relativeToUrl)
        {
            return FromFilename(path);
        }

        public override string ToString()
        {
            return AbsoluteString;
        }
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public NSUrl Url { get; }
    }

    public class NSIndexPath : NSObject
    {
        public int Row { get; set; }
        public int Section { get; set; }
    }

    public class NSNotification : NSObject
    {
        public string Name { get; set; }
        public NSObject Object { get; set; }
    }

    public class NSNotificationEventArgs : EventArgs
    {
        public NSNotification Notification { get; set; }
    }

    public class NSNotificationCenter : NSObject
    {
        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        /// <summary>
        /// The callback is never stored or called in this stub, so no notification ever arrives,
        /// unlike the real center.
        /// </summary>
        public NSObject AddObserver(NSString name, Action<NSNotification> notify)
        {
            return new NSObject();
        }

        public void RemoveObserver(NSObject observer)
        {
        }
    }

    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        public NSUrl GetUrlForResource(string name, string fileExtension)
        {
            return NSUrl.FromFilename(PathForResource(name, fileExtension));
        }

        /// <summary>
        /// Always returns a path under the app's base directory, even for a missing file, whereas
        /// the real bundle returns null when no such resource exists.
        /// </summary>
        public string PathForResource(string name, string ofType)
        {
            return System.IO.Path.Combine(AppContext.BaseDirectory, name + "." + ofType);
        }
    }

    public class NSDate : NSObject
    {
        private readonly DateTime _value;

        public NSDate()
        {
            _value = DateTime.UtcNow;
        }

        private NSDate(DateTime value)
        {
            _value = value;
        }

        public static NSDate DistantFuture => new NSDate(new DateTime(4001, 1, 1, 0, 0, 0, DateTimeKind.Utc));

        public NSDate AddSeconds(double seconds)
        {
            return new NSDate(_value.AddSeconds(seconds));
        }

        public static explicit operator DateTime(NSDate date)
        {
            return date._value;
        }

        public static explicit operator NSDate(DateTime date)
        {
            return new NSDate(date.ToUniversalTime());
        }
    }

    public class NSLocale : NSObject
    {
        public NSLocale(string identifier)
        {
        }
    }

    public class NSTimeZone : NSObject
    {
        /// <summary>
        /// The offset is ignored here, unlike Foundation, which builds a zone with that offset from
        /// GMT.
        /// </summary>
        public static NSTimeZone FromGMT(nint seconds)
        {
            return new NSTimeZone();
        }
    }

    public enum NSDateFormatterStyle
    {
        None,
        Short,
        Medium,
        Long,
        Full
    }

    public class NSDateFormatter : NSObject
    {
        public NSDateFormatterStyle DateStyle { get; set; }
        public NSDateFormatterStyle TimeStyle { get; set; }
    }

    public class NSOperationQueue : NSObject
    {
        public static NSOperationQueue CurrentQueue { get; } = new NSOperationQueue();
    }

    public enum NSRunLoopMode
    {
        Default,
        Common
    }

    public class NSRunLoop : NSObject
    {
        public static NSRunLoop Main { get; } = new NSRunLoop();
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        public double SystemUptime => Environment.TickCount64 / 1000.0;
    }

    public class NSUserActivity : NSObject
    {
        public NSUrl WebPageUrl { get; set; }
    }

    public struct NSRange
    {
        public NSRange(nint location, nint length)
        {
            Location = location;
            Length = length;
        }

        public nint Location;
        public nint Length;
    }

    public class NSAttributedString : NSObject
    {
        public NSAttributedString(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Font and colours are dropped in this stub, so only the text is kept, while Foundation
        /// stores them as attributes.
        /// </summary>
        public NSAttributedString(string str, UIFont font = null, UIColor foregroundColor = null, UIColor backgroundColor = null)
        {
            Value = str;
        }

        public string Value { get; }

        public override string ToString()
        {
            return Value;
        }
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() : base("")
        {
        }

        public NSMutableAttributedString(NSAttributedString other) : base(other?.Value)
        {
        }
    }
}

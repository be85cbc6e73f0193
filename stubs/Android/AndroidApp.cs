// Stand-in for Mono.Android's Android.App, Android.Content(.PM/.Res), Android.OS, Android.Net, Android.Provider and Android.Manifest (not served here): plain types the views compile against.
using System;
using System.Collections.Generic;

namespace Android
{
    /// <summary>
    /// Android types the views compile against. They include constants and flag values, and a
    /// Context whose GetSystemService hands out a new plain object for each call. The Intent keeps
    /// action, data, type and flags but drops extras and categories, and the Activity's lifecycle
    /// and view methods do nothing.
    /// </summary>
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessNotificationPolicy = "android.permission.ACCESS_NOTIFICATION_POLICY";
            public const string Camera = "android.permission.CAMERA";
            public const string Flashlight = "android.permission.FLASHLIGHT";
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        KeyboardHidden = 32,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// Always false here, for any id, where Android throws for an id that names no resource.
        /// </summary>
        public bool GetBoolean(int id) => false;

        /// <summary>
        /// Always 0, which Android returns only when no resource of that name exists.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => 0;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        NoHistory = 1073741824,
        NewTask = 268435456,
        ClearTop = 67108864
    }

    public class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string SensorService = "sensor";

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Res.Resources Resources { get; } = new Res.Resources();

        public virtual string PackageName => "ixvabex.mobile";

        public virtual Context ApplicationContext => this;

        /// <summary>
        /// A plain service object for the names the app asks for; null for any other.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AudioService:
                    return new Android.Media.AudioManager();
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case NotificationService:
                    return new Android.App.NotificationManager();
                case SensorService:
                    return new Android.Hardware.SensorManager();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Does nothing here; Android starts the activity the intent describes.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
        }

        public Graphics.Drawables.Drawable GetDrawable(int id) => new Graphics.Drawables.Drawable();
    }

    public class ContextWrapper : Context
    {
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Returns the given url and stores nothing; Android returns the uri of the new row.
        /// </summary>
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => url;

        /// <summary>
        /// Everything written goes to Stream.Null and is dropped.
        /// </summary>
        public System.IO.Stream OpenOutputStream(Android.Net.Uri uri) => System.IO.Stream.Null;
    }

    public class ContentValues : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void Put(string key, string value)
        {
            _values[key] = value;
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string ExtraStream = "android.intent.extra.STREAM";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public Intent AddCategory(string category) => this;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value) => this;

        public Intent PutExtra(string name, Java.Lang.Object value) => this;

        /// <summary>
        /// Returns the target itself; Android wraps it in a new chooser intent.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => target;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public bool AutoVerify { get; set; }
        public string[] Categories { get; set; }
        public string[] DataHosts { get; set; }
        public string DataPathPrefix { get; set; }
        public string DataScheme { get; set; }
    }

    public class Application : Android.Content.ContextWrapper
    {
        private static Android.Content.Context _context;

        public Application()
        {
            _context = this;
        }

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
            _context = this;
        }

        /// <summary>
        /// The running application, or a bare context when none was created.
        /// </summary>
        public static Android.Content.Context Context => _context ?? (_context = new Android.Content.Context());

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Android.Content.ContextWrapper
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public Android.Content.Intent Intent { get; set; }

        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }

        public Android.Views.View CurrentFocus { get; set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Android.Content.Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
        }

        public virtual void SetContentView(int layoutResID)
        {
        }

        public virtual T FindViewById<T>(int id) where T : Android.Views.View => null;

        public virtual Android.Views.View FindViewById(int id) => null;

        /// <summary>
        /// Runs the action at once on the calling thread; Android posts it to the UI thread when
        /// called from another thread.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            action();
        }

        /// <summary>
        /// Always Granted for any permission, and RequestPermissions does nothing, so
        /// OnRequestPermissionsResult is never called here.
        /// </summary>
        public Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Content.PM.Permission.Granted;

        public void RequestPermissions(string[] permissions, int requestCode)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public Android.Views.LayoutInflater LayoutInflater { get; } = new Android.Views.LayoutInflater();
    }

    public class Service : Android.Content.ContextWrapper
    {
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }

    public class Notification : Java.Lang.Object
    {
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        Mutable = 33554432,
        UpdateCurrent = 134217728
    }

    public class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        public void PutAll(Bundle bundle)
        {
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        Q = 29,
        S = 31
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at S (31) whatever the host, so any check for O, P or Q or later passes.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.GetTempPath());
    }

    public static class SystemClock
    {
        public static long ElapsedRealtimeNanos() => System.Diagnostics.Stopwatch.GetTimestamp() * (1000000000L / System.Diagnostics.Stopwatch.Frequency);
    }

    public class Message : Java.Lang.Object
    {
        public int What { get; set; }
    }

    public class Handler : Java.Lang.Object
    {
        public virtual void HandleMessage(Message msg)
        {
        }

        public bool SendEmptyMessage(int what)
        {
            // Handles the message at once on the caller's thread; Android queues it for the
            // handler's looper.
            HandleMessage(new Message { What = what });
            return true;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _uriString;

        private Uri(string uriString)
        {
            _uriString = uriString;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _uriString;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Same fixed string for any resolver and name.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) => "android-stand-in";
        }

        public static class System
        {
            public const string ScreenBrightness = "screen_brightness";

            /// <summary>
            /// 255 for any resolver and name.
            /// </summary>
            public static int GetInt(Android.Content.ContentResolver resolver, string name) => 255;
        }
    }

    public static class MediaStore
    {
        public interface IMediaColumns
        {
            const string DisplayName = "_display_name";
            const string MimeType = "mime_type";
        }

        public static class Files
        {
            public static Android.Net.Uri GetContentUri(string volumeName) => Android.Net.Uri.Parse("content://media/" + volumeName + "/file");
        }
    }
}

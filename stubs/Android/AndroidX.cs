// Stand-in for the AndroidX, Google.Android.Material, Firebase and AndroidHUD bindings (not served here): plain types the views compile against.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        public Android.App.Activity Activity { get; set; }

        public Context Context => Activity;

        public View View { get; set; }

        public Android.Content.Res.Resources Resources => Activity?.Resources ?? new Android.Content.Res.Resources();

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnSaveInstanceState(Android.OS.Bundle outState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public void StartActivity(Intent intent)
        {
            Activity?.StartActivity(intent);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        /// <summary>
        /// Transactions record nothing here: Replace attaches no fragment and the commit runs no
        /// fragment lifecycle, unlike AndroidX, where the commit schedules both.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => this;

        public int CommitAllowingStateLoss() => 0;
    }

    public class FragmentManager : Java.Lang.Object
    {
        public FragmentTransaction BeginTransaction() => new FragmentTransaction();
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager { get; } = new FragmentManager();

        public virtual Java.Lang.Object OnRetainCustomNonConfigurationInstance() => null;
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Always gives opaque black, whatever the id, while AndroidX returns the color resource's
        /// value.
        /// </summary>
        public static int GetColor(Context context, int id) => unchecked((int)0xFF000000);

        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => new Android.Graphics.Drawables.Drawable();
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder(Context context, string channelId)
            {
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetContentTitle(string title) => this;

            public Builder SetContentText(string text) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetTimeoutAfter(long durationMs) => this;

            public Builder SetContentIntent(Android.App.PendingIntent intent) => this;

            public Android.App.Notification Build() => new Android.App.Notification();
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>
        /// Posts nothing here, while the real NotificationManagerCompat shows the notification.
        /// </summary>
        public void Notify(int id, Android.App.Notification notification)
        {
        }
    }
}

namespace AndroidX.Lifecycle
{
    public interface ILifecycleObserver
    {
    }

    public class Lifecycle : Java.Lang.Object
    {
        private readonly List<ILifecycleObserver> _observers = new List<ILifecycleObserver>();

        /// <summary>
        /// Observers are stored but never notified, so methods marked OnPause or OnStart never run
        /// here.
        /// </summary>
        public void AddObserver(ILifecycleObserver observer)
        {
            _observers.Add(observer);
        }

        public class Event : Java.Lang.Object
        {
            [AttributeUsage(AttributeTargets.Method)]
            public sealed class OnPauseAttribute : Attribute
            {
            }

            [AttributeUsage(AttributeTargets.Method)]
            public sealed class OnStartAttribute : Attribute
            {
            }
        }
    }

    public class ProcessLifecycleOwner : Java.Lang.Object
    {
        private static readonly ProcessLifecycleOwner _instance = new ProcessLifecycleOwner();

        public static ProcessLifecycleOwner Get() => _instance;

        public Lifecycle Lifecycle { get; } = new Lifecycle();
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public abstract class Adapter : Java.Lang.Object
        {
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : ViewGroup
    {
        private int _selectedItemId;

        public IMenu Menu { get; } = new Menu();

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }

        /// <summary>
        /// Selecting an item raises NavigationItemSelected, as a tap does.
        /// </summary>
        public int SelectedItemId
        {
            get { return _selectedItemId; }
            set
            {
                _selectedItemId = value;
                NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, new MenuItem { ItemId = value, IsChecked = true }));
            }
        }
    }

    public class BottomNavigationMenuView : ViewGroup
    {
    }

    public class BottomNavigationItemView : global::Android.Widget.FrameLayout
    {
        public IMenuItem ItemData { get; set; } = new MenuItem();

        public void SetLabelVisibilityMode(int labelVisibilityMode)
        {
        }

        public void SetChecked(bool @checked)
        {
        }
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Context context) => new FirebaseApp();
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Always null here, even for messages that carry a notification payload.
        /// </summary>
        public Notification GetNotification() => null;

        public class Notification : Java.Lang.Object
        {
            public string Title { get; set; }

            public string Body { get; set; }
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

namespace AndroidHUD
{
    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        /// <summary>
        /// Show and Dismiss display and hide nothing here, where the library shows and removes a
        /// progress overlay.
        /// </summary>
        public void Show(Context context, string status = null, int progress = -1, Acr.UserDialogs.MaskType maskType = Acr.UserDialogs.MaskType.Black)
        {
        }

        public void Dismiss(Context context = null)
        {
        }
    }
}

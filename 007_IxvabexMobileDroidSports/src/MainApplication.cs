using System;
using Android.App;
using Android.Runtime;
using MvvmCross.Droid.Support.V7.AppCompat;
using AndroidX.Lifecycle;
using Xamarin.Essentials;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports;
using MvvmCross;
using Firebase;
using Android.OS;
using Plugin.FirebasePushNotification;
using Android.Content;
using AndroidX.Core.App;
using Java.Interop;

namespace Ixvabex.Mobile.Droid.Sports
{
	[Application]
 //For design time view rendering, use this code
#if DEBUG
    [Preserve(AllMembers = true)]
#endif
	public class MainApplication : MvxAppCompatApplication<Setup, App>, ILifecycleObserver
	{
		public MainApplication() { }

		public override void OnCreate()
		{
			base.OnCreate();

			try
			{
				FirebaseApp.InitializeApp(this);

				if ((int)Build.VERSION.SdkInt >= 26)
				{
					FirebasePushNotificationManager.DefaultNotificationChannelId = "FirebasePushNotificationChannel";
					FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
				}

			}
			catch (Exception)
			{
			}
		}

        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		[Lifecycle.Event.OnPause]
		[Export]
		public void Pause()
		{
			Mvx.IoCProvider.TryResolve(out AppService service);

			service?.Pause();
		}

		[Lifecycle.Event.OnStart]
		[Export]
		public void Started()
		{
			Mvx.IoCProvider.TryResolve(out AppService service);

			service?.Resume();
		}
	}
}

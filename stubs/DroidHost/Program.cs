// Stands in for the Android device: starts the Android app head (007) as the system does, on a fresh
// store (MainApplication.OnCreate, then the launcher SplashActivity's OnCreate and OnResume), prints
// the managers its Setup registered, and ends once the first screen is shown (up to 30 s).
using System;
using System.Reflection;
using Ixvabex.Hosts;
using Ixvabex.Mobile.Droid.Activities;
using Ixvabex.Mobile.Droid.Sports;
using MvvmCross.Platforms.Android.Presenters;

namespace Ixvabex.DroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Environment.SetEnvironmentVariable("IXVABEX_PLATFORM", "Android");
            return HeadHost.Run("droidhost", () =>
            {
                Console.WriteLine("host: MainApplication.OnCreate");
                new MainApplication().OnCreate();
                // The launcher activity ([Activity(MainLauncher = true)]); the system calls its protected lifecycle methods.
                Console.WriteLine("host: SplashActivity.OnCreate, OnResume");
                var splash = new SplashActivity();
                Lifecycle(splash, "OnCreate", new object[] { null });
                Lifecycle(splash, "OnResume", new object[0]);
            }, presenter => ((MvxAndroidViewPresenter)presenter).Shown);
        }

        private static void Lifecycle(object activity, string name, object[] arguments)
        {
            activity.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(activity, arguments);
        }
    }
}

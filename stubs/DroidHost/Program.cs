// Stands in for the Android device: starts the Android app head (007) as the system does, on a fresh
// store (MainApplication.OnCreate, then the launcher SplashActivity's OnCreate and OnResume), prints
// the managers its Setup registered, and ends once the first screen is shown (up to 30 s).
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Droid.Activities;
using Ixvabex.Mobile.Droid.Sports;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;

namespace Ixvabex.DroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "ixvabex-droidhost-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("IXVABEX_DATA_DIR", dataDir);
            Environment.SetEnvironmentVariable("IXVABEX_PLATFORM", "Android");
            // The sign-in screen needs no server; what the app fetches at start stays on loopback (start.sh's port).
            Environment.SetEnvironmentVariable("IXVABEX_API_BASE_URL", Environment.GetEnvironmentVariable("IXVABEX_API_BASE_URL") ?? "http://127.0.0.1:5080");
            try
            {
                Console.WriteLine("host: MainApplication.OnCreate");
                new MainApplication().OnCreate();
                // The launcher activity ([Activity(MainLauncher = true)]); the system calls its protected lifecycle methods.
                Console.WriteLine("host: SplashActivity.OnCreate, OnResume");
                var splash = new SplashActivity();
                Lifecycle(splash, "OnCreate", new object[] { null });
                Lifecycle(splash, "OnResume", new object[0]);

                foreach (var type in new[] { typeof(IUserDialogs), typeof(IShareManager), typeof(IMotionManager), typeof(IMotionManager_Original),
                    typeof(IDeviceManager), typeof(IHudManager), typeof(IAppEnvironment) })
                {
                    Console.WriteLine($"IoC: {type.Name} -> {Mvx.IoCProvider.Resolve(type).GetType().FullName}");
                }

                var presenter = (MvxAndroidViewPresenter)Mvx.IoCProvider.Resolve<IMvxViewPresenter>();
                var clock = Stopwatch.StartNew();
                while (presenter.Shown.Count == 0 && clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(100);
                }
                Console.WriteLine(presenter.Shown.Count == 0 ? "no view model shown" : $"first screen: {presenter.Shown[0]}");
                return presenter.Shown.Count == 0 || presenter.Shown[0].Contains(" no ") ? 1 : 0;
            }
            finally
            {
                // The app's timers may still be writing its store as the host ends.
                try { Directory.Delete(dataDir, true); } catch (IOException) { }
            }
        }

        private static void Lifecycle(object activity, string name, object[] arguments)
        {
            activity.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(activity, arguments);
        }
    }
}

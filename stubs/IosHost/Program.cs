// Stands in for the iPhone: launches the iOS app head (002) from its own Application.Main on a fresh
// store, prints the managers its Setup registered, and ends once the first screen is shown (up to 30 s).
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Services;
using MvvmCross;
using MvvmCross.Platforms.Ios.Presenters;
using MvvmCross.Presenters;

namespace Ixvabex.IosHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "ixvabex-ioshost-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("IXVABEX_DATA_DIR", dataDir);
            // The sign-in screen needs no server; what the app fetches at start stays on loopback (start.sh's port).
            Environment.SetEnvironmentVariable("IXVABEX_API_BASE_URL", Environment.GetEnvironmentVariable("IXVABEX_API_BASE_URL") ?? "http://127.0.0.1:5080");
            try
            {
                // As the phone runs the app: the head's Main, which hands its delegate name to UIApplication.Main.
                Console.WriteLine("host: Ixvabex.Mobile.iOS.Sports.Application.Main");
                typeof(Mobile.iOS.Sports.Application).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });

                foreach (var type in new[] { typeof(IUserDialogs), typeof(IShareManager), typeof(IMotionManager), typeof(IMotionManager_Original),
                    typeof(IDeviceManager), typeof(IHudManager), typeof(IAppEnvironment) })
                {
                    Console.WriteLine($"IoC: {type.Name} -> {Mvx.IoCProvider.Resolve(type).GetType().FullName}");
                }

                var presenter = (MvxIosViewPresenter)Mvx.IoCProvider.Resolve<IMvxViewPresenter>();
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
    }
}

// Shared by stubs/IosHost and stubs/DroidHost, which stand in for the phone: starts an app head on a
// fresh store, prints the managers its Setup registered, and ends once the first screen is shown
// (up to 30 s): exit code 0, or 1 when none was shown or the presenter found no view for it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Acr.UserDialogs;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Services;
using MvvmCross;
using MvvmCross.Presenters;

namespace Ixvabex.Hosts
{
    public static class HeadHost
    {
        public static int Run(string name, Action start, Func<IMvxViewPresenter, List<string>> shownBy)
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "ixvabex-" + name + "-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("IXVABEX_DATA_DIR", dataDir);
            // The sign-in screen needs no server; what the app fetches at start stays on loopback (start.sh's port).
            Environment.SetEnvironmentVariable("IXVABEX_API_BASE_URL", Environment.GetEnvironmentVariable("IXVABEX_API_BASE_URL") ?? "http://127.0.0.1:5080");
            try
            {
                start();

                foreach (var type in new[] { typeof(IUserDialogs), typeof(IShareManager), typeof(IMotionManager), typeof(IMotionManager_Original),
                    typeof(IDeviceManager), typeof(IHudManager), typeof(IAppEnvironment) })
                {
                    Console.WriteLine($"IoC: {type.Name} -> {Mvx.IoCProvider.Resolve(type).GetType().FullName}");
                }

                var shown = shownBy(Mvx.IoCProvider.Resolve<IMvxViewPresenter>());
                var clock = Stopwatch.StartNew();
                while (shown.Count == 0 && clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(100);
                }
                Console.WriteLine(shown.Count == 0 ? "no view model shown" : $"first screen: {shown[0]}");
                return shown.Count == 0 || shown[0].Contains(" no ") ? 1 : 0;
            }
            finally
            {
                // The app's timers may still be writing its store as the host ends.
                try { Directory.Delete(dataDir, true); } catch (IOException) { }
            }
        }
    }
}

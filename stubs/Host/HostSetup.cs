// Stands in for the phone's platform layer: what the platform Setup and MvvmCross do at launch.
using System.IO;
using Acr.UserDialogs;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports;
using Ixvabex.Mobile.Core.Sports.Services;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Logging.LogProviders;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace Ixvabex.Host
{
    public static class HostSetup
    {
        public static HostPresenter Presenter { get; private set; }

        /// <summary>
        /// Makes a fresh IoC, registers what the platform Setup registers, creates the app, runs
        /// App.Initialize and the registered app start. Dialog answers are read from input
        /// (the console when null).
        /// </summary>
        public static void Initialize(TextReader input = null)
        {
            var ioc = MvxIoCProvider.Initialize();
            ConsoleUserDialogs.Input = input;

            var logProvider = new ConsoleLogProvider();
            ioc.RegisterSingleton<IMvxLogProvider>(logProvider);
            ioc.RegisterSingleton<IMvxLog>(logProvider.GetLogFor("Mvx"));
            var loader = new MvxDefaultViewModelLoader();
            ioc.RegisterSingleton<IMvxViewModelLoader>(loader);
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(loader));

            ioc.RegisterSingleton<IUserDialogs>(new ConsoleUserDialogs());
            ioc.RegisterType<IShareManager, HostShareManager>();
            ioc.RegisterSingleton<IMotionManager>(new HostMotionManager());
            ioc.RegisterSingleton<IMotionManager_Original>(new HostMotionManager_Original());
            ioc.RegisterSingleton<IDeviceManager>(new HostDeviceManager());
            ioc.RegisterSingleton<IHudManager>(new HostHudManager());

            // As the Setups do: a package name containing "beta" gets the dev environment.
            if (AppInfo.PackageName.ToLower().Contains("beta"))
            {
                ioc.RegisterSingleton<IAppEnvironment>(() => new SportsDevEnvironment());
            }
            else
            {
                ioc.RegisterSingleton<IAppEnvironment>(() => new SportsEnvironment());
            }

            Presenter = new HostPresenter();
            ioc.RegisterSingleton<IMvxViewPresenter>(Presenter);

            var app = new App();
            ioc.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();
            ioc.Resolve<IMvxAppStart>().StartAsync().GetAwaiter().GetResult();
        }
    }
}

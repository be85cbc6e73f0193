/*
 * Configures MvvmCross for the Android app. It registers platform services in the IoC container,
 * chooses an app environment from the package name, and lists the assemblies that hold views and
 * view models. InitializeIoC calls the base first so Mvx.IoCProvider exists before anything is
 * registered.
 */
using System.Collections.Generic;
using System.Reflection;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Droid.Support.V7.AppCompat;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Sports.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Droid.Fragments;
using Ixvabex.Mobile.Droid.Implementations.Managers;
using Ixvabex.Mobile.Droid.Sports.Managers;
using Xamarin.Essentials;
using Ixvabex.Mobile.Core.Sports;
using System;
using Android.Content;

namespace Ixvabex.Mobile.Droid.Sports
{
    public class Setup : MvxAppCompatSetup<App>
    {
        protected override IMvxIoCProvider InitializeIoC()
        {
            base.InitializeIoC();

            // Registered with a factory, so UserDialogs.Instance is read on first resolve rather
            // than now.
            Mvx.IoCProvider.RegisterSingleton<IUserDialogs>(() => UserDialogs.Instance);

            // RegisterType gives a new ShareManager on every resolve, while the managers below are
            // single instances created here.
            Mvx.IoCProvider.RegisterType<IShareManager, ShareManager>();
            Mvx.IoCProvider.RegisterSingleton<IMotionManager>(new MotionManager());
            Mvx.IoCProvider.RegisterSingleton<IMotionManager_Original>(new MotionManager_Original());
            Mvx.IoCProvider.RegisterSingleton<IDeviceManager>(new DeviceManager());
            Mvx.IoCProvider.RegisterSingleton<IHudManager>(new HudManager());

            // UserDialogs gets a function rather than an activity, so each dialog uses whatever
            // activity is on top when it is shown.
            UserDialogs.Init(() =>
            {
                System.Console.WriteLine("-------------------- INITIALIZING USERDIALOGS in SplashActivity ---------------------");
                return Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            });

            var packageName = AppInfo.PackageName.ToLower();
            // Lowercasing makes the match case-insensitive, so a package name containing Beta or
            // BETA also selects SportsDevEnvironment; any other name selects SportsEnvironment.
            if(packageName.Contains("beta"))
            {
                Mvx.IoCProvider.RegisterSingleton<Core.Services.IAppEnvironment>(() => new SportsDevEnvironment());
            }
            else
            {
                Mvx.IoCProvider.RegisterSingleton<Core.Services.IAppEnvironment>(() => new SportsEnvironment());
            }

            return Mvx.IoCProvider;
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new ViewPresenter(AndroidViewAssemblies);
        }

        public override IEnumerable<Assembly> GetViewAssemblies()
        {
            var viewAssemblies = new List<Assembly>();

            // Add base project Assembly
            viewAssemblies.AddRange(base.GetViewAssemblies());

            // Add base project Sports Assembly
            viewAssemblies.Add(typeof(Fragments.HelpFragment).Assembly);

            // The result combines the base view assemblies with the assembly of HelpFragment, so
            // views from both are found.
            return viewAssemblies.ToArray();
        }

        public override IEnumerable<Assembly> GetViewModelAssemblies()
        {
            var viewModelAssemblies = new List<Assembly>();

            // Add ViewModels from base project
            viewModelAssemblies.Add(typeof(HelpViewModel).Assembly);

            // Add ViewModels from core Sports project
            viewModelAssemblies.Add(typeof(ProfilesViewModel).Assembly);

            // Unlike the view list, no base assemblies are added here; only the assemblies of
            // HelpViewModel and ProfilesViewModel are searched for view models.
            return viewModelAssemblies.ToArray();
        }
    }
}

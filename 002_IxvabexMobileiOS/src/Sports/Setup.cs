/*
 * Configures MvvmCross for the Sports app. The IoC container receives the shared managers, an
 * IAppEnvironment chosen from the package name, and a singleton WebViewHolder. Logging goes
 * through Serilog at Debug level, a custom ViewPresenter shows views, and view lookup scans an
 * extra assembly while view models come from two named assemblies. AppDelegate resolves the
 * registered environment after the base launch to pick its App Center token.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Platforms.Ios.Core;
using MvvmCross.Platforms.Ios.Presenters;
using UIKit;
using Ixvabex.Mobile.Core.Sports;
using Ixvabex.Mobile.Core.Sports.Services;
using Ixvabex.Mobile.iOS.Sports.Controllers;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using Ixvabex.Mobile.iOS.Implementations;

namespace Ixvabex.Mobile.iOS.Sports
{
    public class Setup : MvxIosSetup<App>
    {
        protected override IMvxIoCProvider InitializeIoC()
        {
            base.InitializeIoC();

            Mvx.IoCProvider.RegisterManagers();
            // The check lowercases the package name, so "beta" in any letter case selects
            // SportsDevEnvironment; every other package name gets SportsEnvironment.
            if (AppInfo.PackageName.ToLower().Contains("beta"))
            {
                Mvx.IoCProvider.RegisterSingleton<IAppEnvironment>(() =>new SportsDevEnvironment()); //Staging
            }
            else
            {
                Mvx.IoCProvider.RegisterSingleton<IAppEnvironment>(() => new SportsEnvironment());
            }
            
            // A single WebViewHolder is shared by every web view controller, including the one
            // CodeBuilderViewController resolves.
            Mvx.IoCProvider.RegisterSingleton<WebViewHolder>(()=>new WebViewHolder());
       
            return Mvx.IoCProvider;
        }

        protected override ILoggerProvider CreateLogProvider()
        {
            var log = new Serilog.Extensions.Logging.SerilogLoggerProvider();
            return log;
        }

        protected override ILoggerFactory CreateLogFactory()
        {
            // This sets the static Serilog logger, which the factory below falls back to because
            // it is given a null logger. The false argument stops the factory from disposing that
            // static logger.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()

                .MinimumLevel.Debug()
                .CreateLogger();

            var loggerFactory = new Serilog.Extensions.Logging.SerilogLoggerFactory(null, false);

            return loggerFactory;
        }

 

        protected override IMvxIosViewPresenter CreateViewPresenter() => new ViewPresenter(ApplicationDelegate, Window);


        public override IEnumerable<Assembly> GetViewAssemblies()
        {
            var assemblies = new List<Assembly>();
            assemblies.AddRange(base.GetViewAssemblies());
            // The assembly containing MainTabBarController is added so MvvmCross can find its
            // controllers alongside the base view assemblies.
            assemblies.Add(typeof(MainTabBarController).Assembly);
            return assemblies.ToArray();
        }

        public override IEnumerable<Assembly> GetViewModelAssemblies()
        {
            List<Assembly> assemblies = new List<Assembly>();
            // Unlike GetViewAssemblies, this list does not include the base result, so view models
            // are looked up only in these two assemblies.
            assemblies.Add(typeof(HelpViewModel).Assembly);
            assemblies.Add(typeof(ProfilesViewModel).Assembly);
            return assemblies.ToArray();
        }
    }
}

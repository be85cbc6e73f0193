/*
 * Sets up process-wide state at startup, before any screen opens: the Realm module, default JSON
 * settings, version tracking, the TLS protocol and the MvvmCross container. The core base types
 * ProtocolService, TestingService and AppService are bound to their Sports subclasses, so shared
 * code that asks for the base type gets the sports behavior. AppStart then receives
 * SportsAppService through its constructor.
 */
using MvvmCross;
using MvvmCross.IoC;
using Newtonsoft.Json;
using System.Net;
using Ixvabex.Common.Libraries;
using Ixvabex.Mobile.Core.Sports.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.Services;
using MvvmCross.Plugin.Messenger;
using AutoMapper;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Utils;

namespace Ixvabex.Mobile.Core.Sports
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            #region Initialize

            RealmModuleInitializer.Initialize();

            // Applies to every JsonConvert call made without explicit settings, such as UsersJson
            // in CodeBuilderViewModel. Properties therefore serialize in camelCase (AccountId
            // becomes accountId) and dates as UTC ISO strings.
            JsonConvert.DefaultSettings = () =>
            {
                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.None,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                };

                return settings;
            };

            Xamarin.Essentials.VersionTracking.Track();

            // The assignment replaces the whole protocol set, so TLS 1.2 is the only protocol
            // allowed for ServicePointManager-based connections.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            Mvx.IoCProvider.RegisterSingleton<ProtocolService>(() => new SportsProtocolService());
            Mvx.IoCProvider.RegisterSingleton<TestingService>(() => new SportsTestingService());
            Mvx.IoCProvider.RegisterSingleton(() => new TestAndCodeBuilderService());
            Mvx.IoCProvider.RegisterSingleton(() => new AlertsService());
            Mvx.IoCProvider.RegisterSingleton(() => new ApiAuthenticationService());
            Mvx.IoCProvider.RegisterSingleton<AppService>(() => new SportsAppService());
            Mvx.IoCProvider.RegisterSingleton(() => new DataService(false));
            Mvx.IoCProvider.RegisterSingleton<IViewModelTypeResolver>(() => new ViewModelTypeResolver());
            Mvx.IoCProvider.RegisterSingleton(() => new NavigationWrapper());
            Mvx.IoCProvider.RegisterSingleton(() => new SettingsService());
            Mvx.IoCProvider.RegisterSingleton(() => new SyncService());
            Mvx.IoCProvider.RegisterSingleton(() => new MvxMessengerHub());

            Mvx.IoCProvider.RegisterSingleton<IMapper>(() => AutoMapperSetup.Setup());

            LibrarySetup.SetStaticLogger((ex) => DebugHelper.DebugException(ex, false));

            // AppStart decides the first screen after this method returns.
            RegisterCustomAppStart<AppStart>();

            #endregion
        }
    }
}

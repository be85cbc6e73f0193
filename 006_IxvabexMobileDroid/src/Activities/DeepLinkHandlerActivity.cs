/*
 * Receives https links to portal.example under /gotoapp and hands them on to AppService. OnCreate
 * initialises Xamarin.Essentials, starts App Center analytics and crash reporting with the prod or
 * dev token, and stores the link in AppService.DeepLinkUrl. OnNewIntent stores links that reach
 * the running single-task instance. OnResume lets AppService act on the stored link, opens the
 * login screen with a cleared stack if it was not handled, then finishes itself after one second.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Droid.Activities
{
    /// <summary>
    /// SingleTask means a second link reaches the running instance through OnNewIntent rather than
    /// through a new activity.
    /// </summary>
    [Activity(
        Theme = "@style/AppTheme.Splash",
        Icon = "@mipmap/icon",
        LaunchMode = LaunchMode.SingleTask,
        Exported = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
            Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
            DataScheme = "https",
            DataHosts = new[] { "portal.example" },
            DataPathPrefix = "/gotoapp",
            AutoVerify = true)]
    public class DeepLinkHandlerActivity : MvxAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Platform.Init(this, bundle);

            // Set up logger
            var environment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
            // The token, and so the App Center app that receives data, depends only on
            // IsTargetingProd.
            if (environment.IsTargetingProd)
            {
                Microsoft.AppCenter.AppCenter.Start(environment.AndroidProdAppCenterToken, typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            }
            else
            {
                Microsoft.AppCenter.AppCenter.Start(environment.AndroidDevAppCenterToken, typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            }

            // Without link data DeepLinkUrl keeps whatever value it held before.
            if (this.Intent?.Data != null)
            {
                var appService = Mvx.IoCProvider.Resolve<AppService>();
                appService.DeepLinkUrl = this.Intent?.Data?.ToString();
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            var appService = Mvx.IoCProvider.Resolve<AppService>();
            // Handle the deeplink - if it isn't handled, go to login screen
            if (!await appService.HandleDeepLinkRedirect())
            {
                var navigator = Mvx.IoCProvider.Resolve<NavigationWrapper>();
                // The bundle holds string flags read by the navigation layer; by their values they
                // ask for the login view as root with the navigation stack cleared.
                await navigator.Navigate<LoginViewModel>(new MvxBundle(new System.Collections.Generic.Dictionary<string, string> {
                    { "TransitionModeKey", "TransitionModeSetRootViewController" },
                    { "NavigationModeKey", "NavigationModeClearStack" }
                }));
            }
            
            // Finish runs one second after either path, whether or not the link was handled.
            await System.Threading.Tasks.Task.Delay(1000);
            Finish();
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent?.Data != null)
            {
                var appService = Mvx.IoCProvider.Resolve<AppService>();
                appService.DeepLinkUrl = intent?.Data?.ToString();
            }
        }
    }
}

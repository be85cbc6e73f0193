/*
 * Launcher splash screen. It initializes Xamarin.Essentials, starts App Center analytics and crash
 * reporting with the prod or dev token, and closes itself on any resume after the first.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Droid.Support.V7.AppCompat;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Android;


using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Droid.Services;
using Xamarin.Essentials;



namespace Ixvabex.Mobile.Droid.Activities
{
    /// <summary>
    /// As MainLauncher it must be exported so the launcher can start it. NoHistory keeps it out of
    /// the back stack, and it stays in portrait.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/AppTheme.Splash", Icon = "@mipmap/icon", ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
    public class SplashActivity : MvxSplashScreenAppCompatActivity
    {
        public SplashActivity()
            : base(0)
        {

        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Xamarin.Essentials needs this call with the activity before its APIs are used.
            Platform.Init(this, bundle);

            var appEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
            // IsTargetingProd picks the token, and either way the same Analytics and Crashes
            // services are started.
            if (appEnvironment.IsTargetingProd)
            {
                AppCenter.Start(appEnvironment.AndroidProdAppCenterToken, typeof(Analytics), typeof(Crashes));
            }
            else
            {
                AppCenter.Start(appEnvironment.AndroidDevAppCenterToken, typeof(Analytics), typeof(Crashes));
            }
        }
        protected override void OnResume()
        {
            base.OnResume();

            // HasLoaded is shared state. The first resume sets it, and any later resume finishes
            // the splash, so returning here closes it instead of showing it again.
            if (UIService.HasLoaded)
            {
                Finish();
            }
            else
            {
                UIService.HasLoaded = true;
            }
        }
    }
}

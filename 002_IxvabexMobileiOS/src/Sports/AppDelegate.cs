/*
 * Acts as the iOS application delegate for the Sports app. On launch it styles the navigation and
 * tab bars, configures Firebase messaging and lets MvvmCross start the app through the base
 * FinishedLaunching. It then starts App Center with a token chosen by the resolved environment.
 * Remote-notification callbacks are forwarded to the Firebase push plugin, activation changes
 * pause and resume AppService, and incoming URLs and universal-link activities are stored on
 * AppService as DeepLinkUrl. IAppEnvironment and AppService come from the MvvmCross IoC container,
 * which Setup fills during the base launch.
 */
using System;
using Foundation;
using MvvmCross;
using MvvmCross.Platforms.Ios.Core;
using Ixvabex.Mobile.Core.Sports;
using UIKit;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.iOS.Sports.Implementations;

using MvvmCross.Commands;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.Services;
using Ixvabex.Mobile.iOS.Controllers.Sports;
using Plugin.FirebasePushNotification;
using Ixvabex.Common.Libraries;
using Firebase.CloudMessaging;
using UserNotifications;

namespace Ixvabex.Mobile.iOS.Sports
{
	[Register ("AppDelegate")]
	public class AppDelegate : MvxApplicationDelegate<Setup, App>
	{
        public override bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
        {
                      
            // Appearance proxies only affect bars created afterwards, so styling runs before the
            // base launch creates the first controllers.
            SetupAppearance();
            try
            {
                Firebase.Core.App.Configure();
                // Push notifications are presented with an alert and a badge; sound is not part of
                // the option set.
                FirebasePushNotificationManager.CurrentNotificationPresentationOption = UNNotificationPresentationOptions.Alert | UNNotificationPresentationOptions.Badge;
                Messaging.SharedInstance.ShouldEstablishDirectChannel = true;
                // Disabling the idle timer keeps the device from auto-locking while the app is
                // running.
                UIApplication.SharedApplication.IdleTimerDisabled = true;
             
                // The base call runs MvvmCross setup, including Setup.InitializeIoC, so the
                // IAppEnvironment resolve below must come after it.
                var result = base.FinishedLaunching(application, launchOptions);

                var env = Mvx.IoCProvider.Resolve<IAppEnvironment>();
                if (env.IsTargetingProd)
                {
                    AppCenter.Start(env.iOSProdAppCenterToken, typeof(Analytics), typeof(Crashes));
                }
                else
                {
                    AppCenter.Start(env.iOSDevAppCenterToken, typeof(Analytics), typeof(Crashes));
                }

                return result;
            }
            catch (Exception e)
            {
                // Any exception in the launch sequence is logged and the method falls through to
                // return false instead of the base result.
                DebugHelper.DebugException(e);
            }

            return false;
        }

        public override void RegisteredForRemoteNotifications(UIApplication application, NSData deviceToken)
        {
            FirebasePushNotificationManager.DidRegisterRemoteNotifications(deviceToken);
        }

        public override void FailedToRegisterForRemoteNotifications(UIApplication application, NSError error)
        {
            FirebasePushNotificationManager.RemoteNotificationRegistrationFailed(error);
        }

        public override void DidReceiveRemoteNotification(UIApplication application, NSDictionary userInfo,
            Action<UIBackgroundFetchResult> completionHandler)
        {
            FirebasePushNotificationManager.DidReceiveMessage(userInfo);

            Console.WriteLine(userInfo); //print userInfo in console
            // The completion handler is called with NewData for every message, whatever it
            // contains, so UIKit always gets its one callback per delivery.
            completionHandler(UIBackgroundFetchResult.NewData);
        }

        public override void ReceiveMemoryWarning(UIApplication application)

        {
            try
            {

                // Each low-memory warning is recorded both as a Crashes error and as an Analytics
                // event; exceptions thrown while reporting are caught here.
                Crashes.TrackError(new System.Exception("Low Memory Warning."));
                Analytics.TrackEvent("Low Memory Warning");

                Console.WriteLine("--------------- LOW MEMORY WARNING -------------");

            }
            catch (System.Exception e)
            {

            }
        }



        public override void OnResignActivation(UIApplication application)

        {
            // Pairs with OnActivated: AppService is paused whenever the app stops being active and
            // resumed when it becomes active again, so DidEnterBackground adds nothing.
            Mvx.IoCProvider.Resolve<AppService>().Pause();
        }

        public override void DidEnterBackground(UIApplication application)
        {

        }

        public override void OnActivated(UIApplication application)
        {
            Mvx.IoCProvider.Resolve<AppService>().Resume();
        }

        

        public override bool OpenUrl (UIApplication app, NSUrl url, NSDictionary options)
        {
            if (url != null)
            {
                // Only the absolute URL string is kept for AppService to act on later. The method
                // returns true for every URL, including a null one.
                Mvx.IoCProvider.Resolve<AppService>().DeepLinkUrl = url?.AbsoluteString;
            }
            return true;
        }
		
		
        public override bool ContinueUserActivity(UIApplication application, NSUserActivity userActivity, UIApplicationRestorationHandler completionHandler)
        {
            // Universal links arrive as a user activity carrying WebPageUrl and feed the same
            // DeepLinkUrl as OpenUrl. Activities without a web page URL are ignored but still
            // report true.
            var url =  userActivity?.WebPageUrl;
            if (url != null)
            {
                Mvx.IoCProvider.Resolve<AppService>().DeepLinkUrl = url?.AbsoluteString;
            }

		    return true;
        }
        
        private void SetupAppearance()
        {
            // This older-style appearance applies only to navigation bars inside a
            // BaseNavController, using the configured nav bar colour and a shadow image built from
            // the primary colour.
            UINavigationBar.UINavigationBarAppearance aUi = UINavigationBar.AppearanceWhenContainedIn(typeof(BaseNavController));
            aUi.BarTintColor = Extensions.Extensions.FromHexString(UIColor.Clear, ColorSettings.Instance.NavBarColor);
            aUi.TintColor = UIColor.White;
            aUi.TitleTextAttributes = new UIStringAttributes {ForegroundColor = UIColor.White};
            aUi.ShadowImage = Extensions.Extensions.FromHexString(UIColor.Clear, ColorSettings.Instance.PrimaryColorHex).AsPtImage(3);
            // From iOS 15, bars use appearance objects, and the scroll-edge appearance is
            // otherwise transparent. Setting both standard and scroll-edge to the same opaque
            // appearance keeps the bars coloured at every scroll position. This block applies to
            // all bars, not only those inside a BaseNavController.
            if (UIDevice.CurrentDevice.CheckSystemVersion(15, 0))
            {
                var tabBarAppearance = new UITabBarAppearance();
                tabBarAppearance.ConfigureWithOpaqueBackground();

                UITabBar.Appearance.StandardAppearance = tabBarAppearance;
                UITabBar.Appearance.ScrollEdgeAppearance = tabBarAppearance;

                var navbarAppearance = new UINavigationBarAppearance();
                navbarAppearance.ConfigureWithOpaqueBackground();
               
                navbarAppearance.BackgroundColor = Extensions.Extensions.FromHexString(UIColor.Clear,ColorSettings.Instance.NavBarColor);
                navbarAppearance.TitleTextAttributes = new UIStringAttributes {ForegroundColor = UIColor.White};
                navbarAppearance.ShadowImage = Extensions.Extensions.FromHexString(UIColor.Clear,ColorSettings.Instance.PrimaryColorHex).AsPtImage(3);
                UINavigationBar.Appearance.StandardAppearance = navbarAppearance;
                UINavigationBar.Appearance.ScrollEdgeAppearance = navbarAppearance;
            }
        }

       
    }
}

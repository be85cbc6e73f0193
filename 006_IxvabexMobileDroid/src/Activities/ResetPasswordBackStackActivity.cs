/*
 * Back-stack activity for the reset-password view model that keeps the user on its first screen
 * and can show the lock screen on resume.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Activities.Base;

namespace Ixvabex.Mobile.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTask, Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ResetPasswordBackStackActivity : BaseMvvmBackStackActivity<ResetPasswordBackStackViewModel>
    {
        public override void OnBackPressed()
        {
            // At the root fragment, or with an empty stack, back is ignored, so the base never
            // finishes the activity from here.
            if (BackStack.Count > 1)
            {
               base.OnBackPressed(); 
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();

            Mvx.IoCProvider.TryResolve(out AppService appService);
            // Checks only while no fragment has been pushed yet.
            if (BackStack.Count == 0 && appService.IsLocked)
            {
                // IsLocked is cleared before the await, so a resume that arrives while the lock
                // screen is being shown does not request it again.
                appService.IsLocked = false;
                await appService.ShowLockScreenAsync();
            }
        }
    }
}

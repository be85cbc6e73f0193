/*
 * Runs the log-in flow on the back-stack base. It stops Back from leaving the last screen, and it
 * shows the lock screen on resume when nothing is stacked and the app is locked.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

using Microsoft.AppCenter.Analytics;
using Android.Content;
using Android.Views;
using MvvmCross;
using Ixvabex.Mobile.Core.Services;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region LogInBackStackActivity
    [Activity(LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class LogInBackStackActivity : BaseMvvmBackStackActivity<LogInBackStackViewModel>
    {
        public override void OnBackPressed()
        {
            // Back is passed to the base only when more than one entry is stacked, so with one or
            // zero entries pressing Back does nothing.
            if (BackStack.Count > 1)
            {
                base.OnBackPressed();
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();

            Mvx.IoCProvider.TryResolve(out AppService app);
            // IsLocked is cleared before the lock screen is awaited, so a second resume during
            // that await finds it false and does not show it again.
            if (BackStack.Count == 0 && app.IsLocked)
            {
                app.IsLocked = false;
                await app.ShowLockScreenAsync(null);
            }
        }
    }
    #endregion
}

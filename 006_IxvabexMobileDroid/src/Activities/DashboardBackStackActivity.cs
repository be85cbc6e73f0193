/*
 * Registers the dashboard screen as an activity on the shared back-stack base, with
 * DashboardBackStackViewModel as its view model.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region DashboardBackStackActivity
    /// <summary>
    /// Because Orientation and ScreenSize are listed, a rotation keeps this instance instead of
    /// recreating it; no other app can launch it.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DashboardBackStackActivity : BaseMvvmBackStackActivity<DashboardBackStackViewModel>
    {
    }
    #endregion
}

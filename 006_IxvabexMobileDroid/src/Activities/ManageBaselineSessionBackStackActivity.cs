/*
 * Registers the baseline-session management screen as an activity on the shared back-stack base,
 * typed to ManageBaselineSessionBackStackViewModel.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region ManageBaselineSessionBackStackActivity
    /// <summary>
    /// SingleTask keeps a single instance; the listed configuration changes mean rotation reuses it
    /// instead of recreating it.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ManageBaselineSessionBackStackActivity : BaseMvvmBackStackActivity<ManageBaselineSessionBackStackViewModel>
    {
    }
    #endregion
}

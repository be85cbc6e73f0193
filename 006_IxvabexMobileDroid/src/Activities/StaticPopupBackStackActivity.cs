/*
 * Registers the static popup screen as an activity on the shared back-stack base, typed to
 * StaticPopupBackStackViewModel.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region StaticPopupBackStackActivity
    /// <summary>
    /// One instance that only this app can start; rotation does not recreate it.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class StaticPopupBackStackActivity : BaseMvvmBackStackActivity<StaticPopupBackStackViewModel>
    {
    }
    #endregion
}

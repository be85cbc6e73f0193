/*
 * Registers the new-profile management screen as an activity on the shared back-stack base, typed
 * to NewManageProfileBackStackViewModel.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region NewManageProfileBackStackActivity
    /// <summary>
    /// Not exported, and limited to one instance; orientation and screen-size changes do not
    /// recreate it.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class NewManageProfileBackStackActivity : BaseMvvmBackStackActivity<NewManageProfileBackStackViewModel>
    {
    }
    #endregion
}

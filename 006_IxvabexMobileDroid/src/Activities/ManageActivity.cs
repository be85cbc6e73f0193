/*
 * Registers the manage screen as an activity on the shared back-stack base, using ManageViewModel.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;
using Google.Android.Material.BottomNavigation;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region ManageActivity 
    /// <summary>
    /// Only one instance exists, it cannot be launched by other apps, and it survives rotation
    /// without being recreated.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ManageActivity : BaseMvvmBackStackActivity<ManageViewModel>
    {
    }
    #endregion
}

using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region ProfilesBackStackActivity
    /// <summary>
    /// SingleTask gives one instance. Orientation and ScreenSize are listed, so a rotation does
    /// not recreate the activity.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ProfilesBackStackActivity : BaseMvvmBackStackActivity<ProfilesBackStackViewModel>
    {
    }
    #endregion
}

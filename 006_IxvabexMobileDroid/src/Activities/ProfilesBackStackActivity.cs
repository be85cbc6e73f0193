using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region ProfilesBackStackActivity
    /// <summary>
    /// SingleTask gives one instance. Only Orientation is listed, so a screen size change on its
    /// own still recreates the activity.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation)]
    public class ProfilesBackStackActivity : BaseMvvmBackStackActivity<ProfilesBackStackViewModel>
    {
    }
    #endregion
}

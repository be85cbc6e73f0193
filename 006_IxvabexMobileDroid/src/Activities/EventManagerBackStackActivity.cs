using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region EventManagerBackStackActivity
    /// <summary>
    /// NoHistory removes this activity once the user leaves it, so it is never returned to through
    /// Back. Only orientation and screen size changes skip recreation.
    /// </summary>
    [Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class EventManagerBackStackActivity : BaseMvvmBackStackActivity<EventManagerBackStackViewModel>
    {
    }
    #endregion
}

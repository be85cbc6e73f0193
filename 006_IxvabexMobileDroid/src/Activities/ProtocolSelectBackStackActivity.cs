using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region ProtocolSelectBackStackActivity
    /// <summary>
    /// NoHistory removes the activity once the user leaves, so Back never returns to protocol
    /// selection. Only orientation and screen size changes skip recreation.
    /// </summary>
    [Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ProtocolSelectBackStackActivity : BaseMvvmBackStackActivity<ProtocolSelectBackStackViewModel>
    {
    }
    #endregion
}

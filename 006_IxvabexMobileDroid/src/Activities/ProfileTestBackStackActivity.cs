/*
 * Single-pane back-stack activity for ProfileTestBackStackViewModel; push, pop and rotation
 * behaviour come unchanged from BaseMvvmBackStackActivity, and the activity is not exported.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Activities.Base;

namespace Ixvabex.Mobile.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTask, Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ProfileTestBackStackActivity : BaseMvvmBackStackActivity<ProfileTestBackStackViewModel>
    {
    }
}

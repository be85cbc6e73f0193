/*
 * Registers the test builder screen as an activity on the shared back-stack base, with
 * TestBuilderBackStackViewModel.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;

using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Activities
{
    #region TestBuilderBackStackActivity
    /// <summary>
    /// NoHistory drops it once the user leaves, so Back never lands on it again; rotation reuses
    /// the instance.
    /// </summary>
    [Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTask, Theme = "@style/AppTheme", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class TestBuilderBackStackActivity : BaseMvvmBackStackActivity<TestBuilderBackStackViewModel>
    {
    }
    #endregion
}

/*
 * Full-screen back-stack activity for TestBackStackViewModel that allows rotation and sends most
 * back presses to view-model commands instead of popping directly.
 */
using Ixvabex.Mobile.Core.ViewModels;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Ixvabex.Mobile.Droid.Activities.Base;
using Ixvabex.Mobile.Droid.Fragments.Abstract;

namespace Ixvabex.Mobile.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTask, Exported = false, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class TestBackStackActivity : BaseMvvmBackStackActivity<TestBackStackViewModel>
    {
        /// <summary>
        /// ConfigChanges omits Orientation here, so rotating recreates the activity, and the base
        /// class carries the stack across through UIService.
        /// </summary>
        protected override bool RotationAllowed => true;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.Window.ClearFlags(WindowManagerFlags.Fullscreen);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Full-screen mode is set after base setup and cleared again in OnDestroy.
            this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
        }

        /// <summary>
        /// With an empty stack the base pop finishes the activity. An IProfileTestFragment on top
        /// runs DismissCommand; any other top fragment runs BackConfirmCommand.
        /// </summary>
        public override void OnBackPressed()
        {
            if (BackStack.Count == 0)
            {
                base.OnBackPressed();
            }
            else if (BackStack.Peek() as IProfileTestFragment != null)
            {
                base.ViewModel.DismissCommand.Execute();
            }
            else
            {
                base.ViewModel.BackConfirmCommand.Execute();
            }
        }
    }
}

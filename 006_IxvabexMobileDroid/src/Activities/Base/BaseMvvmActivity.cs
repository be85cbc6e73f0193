using Android.Content.PM;
using Android.OS;
using AndroidX.Fragment.App;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Droid.Implementations;

namespace Ixvabex.Mobile.Droid.Activities.Base
{
    /// <summary>
    /// Base of the activities that host fragments. Subclasses keep the fragment stacks; the presenter
    /// pushes and pops through INavigationManager.
    /// </summary>
    public abstract class BaseMvvmActivity<T> : MvxAppCompatActivity<T>, INavigationManager where T : class, IMvxViewModel
    {
        /// <summary>
        /// When false the activity stays in portrait.
        /// </summary>
        protected virtual bool RotationAllowed => false;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (!RotationAllowed)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }
        }

        public abstract void PushFragment(Fragment fragment, bool shouldAnimate = true, bool addToBackStack = true);

        public abstract void PopFragment(bool shouldAnimate = true);

        public abstract void ClearBackStack();

        public virtual void FinishActivity()
        {
            Finish();
        }

        /// <summary>
        /// Only tab activities have tabs; elsewhere this does nothing.
        /// </summary>
        public virtual void SwitchTab(int position, bool showTabRootFragment = false)
        {
        }
    }
}

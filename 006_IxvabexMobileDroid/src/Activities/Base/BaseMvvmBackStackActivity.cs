/*
 * Keeps an in-memory stack of fragments for a single-pane activity and shows whichever fragment is
 * on top through UIService.ReplaceFragment. Pushing adds a fragment and shows it. Popping removes
 * the top and shows the new top; when one fragment or none is left, the activity finishes instead.
 * Back presses go straight to popping. Across a configuration change the stack is parked in
 * UIService.BackStackRotationHolder by OnRetainCustomNonConfigurationInstance and taken back in
 * the next OnCreate, so the same fragment objects are reused.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Views;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Droid.Fragments;
using Ixvabex.Mobile.Droid.Implementations;
using Ixvabex.Mobile.Droid.Services;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Droid.Activities.Base
{
    [Activity(Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTask,  ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class BaseMvvmBackStackActivity<T> : BaseMvvmActivity<T> where T : class, IMvxViewModel
    {
        /// <summary>
        /// The top of this stack is meant to be the fragment on screen; PushFragment and
        /// PopFragment keep the two in step.
        /// </summary>
        public Stack<AndroidX.Fragment.App.Fragment> BackStack { get; set; } = new Stack<AndroidX.Fragment.App.Fragment>();
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_baseBackStack);
            //Get the stack back if it exists from onretainNonConfInstance
            if (UIService.BackStackRotationHolder != null)
            {
                // Adopts the stack saved before the configuration change instead of starting
                // empty.
                BackStack = UIService.BackStackRotationHolder;
                // Clearing the holder stops a later, unrelated OnCreate from picking up this same
                // stack.
                UIService.BackStackRotationHolder = null;
            }
        }

        public override Java.Lang.Object OnRetainCustomNonConfigurationInstance()
        {
           
            // Parked in the shared holder before the activity is torn down, so the recreated
            // instance can read it back in OnCreate.
            UIService.BackStackRotationHolder = this.BackStack;
            return base.OnRetainCustomNonConfigurationInstance();
        }

        public override void OnBackPressed()
        {
            PopFragment();
        }

        public override void PushFragment(AndroidX.Fragment.App.Fragment fragment, bool shouldAnimate = true, bool addToBackStack = true)
        {
            // With addToBackStack false the fragment is shown but not recorded, so popping later
            // goes back past it.
            if (addToBackStack)
            {
                BackStack.Push(fragment);
            }

            AndroidX.Fragment.App.FragmentTransaction fragmentTransaction = SupportFragmentManager.BeginTransaction();

            // Count > 1 means this is not the root fragment: with an empty stack, one push gives 1
            // and no animation; the second push gives 2 and animates.
            if (shouldAnimate && BackStack.Count > 1)
            {
                UIService.AddPushAnimation(fragmentTransaction);
            }
            UIService.ReplaceFragment(fragmentTransaction, fragment);
        }

        public override void PopFragment(bool shouldAnimate = true)
        {
            // With only the root left, popping would leave nothing to Peek, so the whole activity
            // closes.
            if (BackStack.Count <= 1)
            {
                Finish();
                return;
            }
            BackStack.Pop();
            AndroidX.Fragment.App.FragmentTransaction fragmentTransaction = SupportFragmentManager.BeginTransaction();
            if (shouldAnimate)
            {
                UIService.AddPopAnimation(fragmentTransaction);
            }

            // Shows the fragment that is now on top, the one below the fragment just removed.
            UIService.ReplaceFragment(fragmentTransaction, BackStack.Peek());

   
        }

        public override void ClearBackStack()
        {
            BackStack.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }

}

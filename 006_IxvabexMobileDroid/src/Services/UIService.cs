using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;

namespace Ixvabex.Mobile.Droid.Services
{
    /// <summary>
    /// Small UI helpers shared by the activities and fragments.
    /// </summary>
    public static class UIService
    {
        /// <summary>
        /// Set once the splash screen has resumed for the first time.
        /// </summary>
        public static bool HasLoaded { get; set; }

        /// <summary>
        /// Holds a back stack activity's fragments while it is recreated on rotation.
        /// </summary>
        public static Stack<Fragment> BackStackRotationHolder { get; set; }

        public static void AddPushAnimation(FragmentTransaction fragmentTransaction)
        {
            // Push shows at once; going back from the pushed fragment slides it out.
            fragmentTransaction.SetCustomAnimations(Resource.Animation.no_animation, Resource.Animation.no_animation, Resource.Animation.slide_out_fade_in, Resource.Animation.slide_out_right);
        }

        public static void AddPopAnimation(FragmentTransaction fragmentTransaction)
        {
            fragmentTransaction.SetCustomAnimations(Resource.Animation.slide_out_fade_in, Resource.Animation.slide_out_right, Resource.Animation.no_animation, Resource.Animation.no_animation);
        }

        /// <summary>
        /// Puts the fragment into the container (fragmentContainer when containerViewId is 0) and
        /// commits; state loss is allowed because pushes can come after the activity saved its state.
        /// </summary>
        public static void ReplaceFragment(FragmentTransaction fragmentTransaction, Fragment fragment, int containerViewId = 0)
        {
            fragmentTransaction.Replace(containerViewId == 0 ? Resource.Id.fragmentContainer : containerViewId, fragment);
            fragmentTransaction.CommitAllowingStateLoss();
        }

        public static void DismissKeyboard(Activity activity, View view = null)
        {
            var windowToken = (view ?? activity?.CurrentFocus)?.WindowToken;
            var inputMethodManager = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (windowToken != null && inputMethodManager != null)
            {
                inputMethodManager.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
            }
        }

        public static void FocusAndShowKeyboard(Activity activity, EditText editText)
        {
            if (editText == null)
            {
                return;
            }
            editText.RequestFocus();
            var inputMethodManager = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            inputMethodManager?.ShowSoftInput(editText, ShowFlags.Implicit);
        }

        /// <summary>
        /// Shows a collapsed view (height 0 or gone) and hides an expanded one. The change is
        /// immediate; duration is not used.
        /// </summary>
        public static void ToggleExpand(View view, int duration)
        {
            if (view.Visibility == ViewStates.Gone || view.Height == 0)
            {
                view.Visibility = ViewStates.Visible;
            }
            else
            {
                view.Visibility = ViewStates.Gone;
            }
            view.RequestLayout();
        }
    }
}

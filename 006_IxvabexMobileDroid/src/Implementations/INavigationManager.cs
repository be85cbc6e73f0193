/*
 * Navigation contract for fragment-hosting activities: show a fragment, pop it, clear the stack,
 * finish the activity and switch tabs.
 */
using AndroidX.Fragment.App;
using Google.Android.Material.BottomNavigation;

namespace Ixvabex.Mobile.Droid.Implementations
{
    public interface INavigationManager
    {
        void PushFragment(Fragment fragment, bool shouldAnimate = true, bool addToBackStack = true);
        void PopFragment(bool shouldAnimate = true);
        void ClearBackStack();
        void FinishActivity();
        void SwitchTab(int position, bool showTabRootFragment);
    }
}

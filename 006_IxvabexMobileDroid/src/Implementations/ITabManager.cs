/*
 * Adds tab-specific pushes and tab bar control to INavigationManager; BaseMvvmTabActivity
 * implements it with one fragment stack per tab.
 */
using AndroidX.Fragment.App;
using Google.Android.Material.BottomNavigation;

namespace Ixvabex.Mobile.Droid.Implementations
{
    public interface ITabManager : INavigationManager
    {
        BottomNavigationView Tabbar { get; set; }
        void PushFragment(int tabTag, Fragment fragment, bool shouldAnimate = true, bool addToBackStack = true);
        void DisableShiftMode();
        void ToggleTabbar();
        void HideTabbar();
        void ShowTabbar();
    }
}

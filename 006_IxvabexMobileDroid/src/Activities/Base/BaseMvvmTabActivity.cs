/*
 * Keeps one fragment stack per bottom-navigation tab and routes push, pop and clear to the stack
 * of CurrentTab, while every tab's fragments are shown through the same UIService.ReplaceFragment
 * call. TabBackStacks is both searched by TabTag and indexed directly by tab tag, so entry n must
 * carry TabTag n. PresentInitialFragmentIfNeeded briefly switches CurrentTab so that a callback
 * using the plain PushFragment overload fills another tab's empty stack. The remaining members
 * show, hide or toggle the tab bar and use Java reflection to turn off the bar's shift mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments;
using Ixvabex.Mobile.Droid.Services;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.BottomNavigation;
using Plugin.LocalNotifications.InAppNotifications;
using Ixvabex.Mobile.Droid.Implementations;
using Xamarin.Essentials;
using Java.Lang.Reflect;
using Ixvabex.Mobile.Droid.Fragments.Abstract;
using AndroidX.RecyclerView.Widget;

namespace Ixvabex.Mobile.Droid.Activities.Base
{
    /// <summary>
    /// Pairs a tab's tag with the stack of fragments opened in that tab, top being the visible one.
    /// </summary>
    public class TabFragments
    {
        public Stack<Fragment> Fragments { get; set; } = new Stack<Fragment>();
        public int TabTag { get; set; }
    }

    public class BaseMvvmTabActivity<T> : BaseMvvmActivity<T>, ITabManager where T : class, IMvxViewModel
    {
        protected IAppEnvironment AppEnvironment;
        /// <summary>
        /// Looked up as TabBackStacks[tag] in PushFragment, PopFragment and ClearBackStack, so list
        /// position and TabTag must match.
        /// </summary>
        protected List<TabFragments> TabBackStacks { get; } = new List<TabFragments>();
        public BaseMvvmTabActivity()
        {
            AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
        }

        protected int CurrentTab { get; set; }
        public BottomNavigationView Tabbar { get; set; }

        /// <summary>
        /// Acts only when moving to another tab whose stack is empty. Example: CurrentTab 0,
        /// nextTabTag 2 with no fragments sets CurrentTab to 2, lets presentFragment push into tab
        /// 2, then restores 0.
        /// </summary>
        protected void PresentInitialFragmentIfNeeded(int nextTabTag, Action presentFragment)
        {
            if (CurrentTab != nextTabTag && TabBackStacks[nextTabTag].Fragments.Count == 0)
            {
                int currentTabTag = CurrentTab;
                CurrentTab = nextTabTag;
                presentFragment();
                CurrentTab = currentTabTag;
            }
        }

        public override void OnBackPressed()
        {
            PopFragment();
        }

        public override void PushFragment(Fragment fragment, bool shouldAnimate = true, bool addToBackStack = true)
        {
            PushFragment(CurrentTab, fragment, shouldAnimate, addToBackStack);
        }

        public void PushFragment(int tabTag, Fragment fragment, bool shouldAnimate = true, bool addToBackStack = true)
        {
            if (addToBackStack)
            {
                // If no entry has this tag the push is skipped silently, but the direct index
                // below still needs tabTag to be a valid position.
                TabFragments tabFragment = TabBackStacks.FirstOrDefault(s => s.TabTag == tabTag);
                tabFragment?.Fragments.Push(fragment);
            }

            FragmentTransaction fragmentTransaction = SupportFragmentManager.BeginTransaction();

            // The tab's root fragment (count 1 after the push) appears without the push animation.
            if (shouldAnimate && TabBackStacks[tabTag].Fragments.Count > 1)
            {
                UIService.AddPushAnimation(fragmentTransaction);
            }
            UIService.ReplaceFragment(fragmentTransaction, fragment);
        }

        public override void PopFragment(bool shouldAnimate = true)
        {
            Stack<Fragment> tabBackStack = TabBackStacks[CurrentTab].Fragments;
            // At a tab's root fragment back closes the activity rather than emptying the stack.
            if (tabBackStack.Count <= 1)
            {
                Finish();
                return;
            }

            try
            {
                tabBackStack.Pop();
            }
            catch (InvalidOperationException)
            {
                // go to home screen without crashing
                var startMain = new Intent(Intent.ActionMain);
                startMain.AddCategory(Intent.CategoryHome);
                startMain.SetFlags(ActivityFlags.ClearTop);
                StartActivity(startMain);
            }


            FragmentTransaction fragmentTransaction = SupportFragmentManager.BeginTransaction();

            if (shouldAnimate)
            {
                // SetCustomAnimations takes enter, exit, popEnter and popExit; the last two are
                // set to no_animation.
                fragmentTransaction
                     .SetCustomAnimations(
                         Resource.Animation.slide_out_fade_in, Resource.Animation.slide_out_right, Resource.Animation.no_animation, Resource.Animation.no_animation);
            }

            // Shows the new top of the current tab's stack.
            UIService.ReplaceFragment(fragmentTransaction, tabBackStack.Peek());

            GC.Collect();
        }

        /// <summary>
        /// Assumes the bar's first child is its menu view and sets its private mShiftingMode field
        /// to false through Java reflection. Each item then gets label visibility mode 1 and has
        /// its checked state re-applied from its menu item. A missing field or denied access is
        /// logged through DebugHelper and not rethrown.
        /// </summary>
        public void DisableShiftMode()
        {
            if (Tabbar == null) return;
            BottomNavigationMenuView menuView = (BottomNavigationMenuView)Tabbar.GetChildAt(0);
            try
            {
                Field shiftingMode = menuView.Class.GetDeclaredField("mShiftingMode");
                shiftingMode.Accessible = true;
                shiftingMode.SetBoolean(menuView, false);
                shiftingMode.Accessible = false;
                for (int i = 0; i < menuView.ChildCount; i++)
                {
                    BottomNavigationItemView item = (BottomNavigationItemView)menuView.GetChildAt(i);
                    if (item != null)
                    {
                        item.SetLabelVisibilityMode(1);
                        item.SetChecked(item.ItemData.IsChecked);
                    }
                }

            }
            catch (Java.Lang.NoSuchFieldException e)
            {
                DebugHelper.DebugException(e);
            }
            catch (Java.Lang.IllegalAccessException e)
            {
                DebugHelper.DebugException(e);
            }
        }

        /// <summary>
        /// Empties only the current tab's stack; other tabs keep theirs.
        /// </summary>
        public override void ClearBackStack()
        {
            TabBackStacks[CurrentTab].Fragments.Clear();
            GC.Collect();
        }

        public void HideTabbar()
        {
            if (Tabbar == null) return;
            Tabbar.Visibility = ViewStates.Gone;
        }

        public void ShowTabbar()
        {
            if (Tabbar == null) return;
            Tabbar.Visibility = ViewStates.Visible;

        }

        /// <summary>
        /// Any visibility other than Gone, Invisible included, leads to hiding.
        /// </summary>
        public void ToggleTabbar()
        {
            if (Tabbar == null) return;
            if (Tabbar.Visibility == ViewStates.Gone)
            {
                ShowTabbar();
            }
            else
            {
                HideTabbar();
            }
        }
    }
}

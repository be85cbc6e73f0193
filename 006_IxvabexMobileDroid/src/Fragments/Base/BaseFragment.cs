/*
 * Base class for MvvmCross fragments. OnCreate resolves the app, environment and log services, and
 * OnPause hides the keyboard. The Setup helpers look up toolbar views from the fragment's inflated
 * View and wire the back arrow, the search toggle, the manage buttons and the up/down controls.
 * Because the helpers read View, they work only after the fragment's view exists.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using MvvmCross;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;

using MvvmCross.Droid.Support.V4;

using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Services;
using Ixvabex.Mobile.Droid.Implementations;

using MvvmCross.Logging;

namespace Ixvabex.Mobile.Droid.Fragments.Base
{
    /// <summary>
    /// Subclasses pick the toolbar helper that matches their layout. Each helper casts the views it
    /// looks up, so a layout must contain those ids with the matching widget types.
    /// </summary>
    public abstract class BaseFragment<T> : MvxFragment<T> where T : class, IMvxViewModel
    {
        protected AppService App { get; set; }

        protected IAppEnvironment AppEnvironment { get; set; }

        protected IMvxLog Log { get; set; }

        protected RelativeLayout Toolbar { get; set; }

        protected TextView TitleTextView { get; set; }

        protected TextView SubtitleTextView { get; set; }

        protected Button CancelButton { get; set; }

        protected Button SaveButton { get; set; }

        protected EditText SearchEditText { get; set; }

        protected Button ToolbarUpButton { get; set; }

        protected Button ToolbarDownButton { get; set; }

        /// <summary>
        /// App, AppEnvironment and Log are resolved here and stay null until this runs, so they
        /// cannot be used in constructors or field initializers.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            App = Mvx.IoCProvider.Resolve<AppService>();
            AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
            Log = Mvx.IoCProvider.Resolve<IMvxLog>();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            try
            {
                outState.PutAll(outState);
            }
            catch (Exception ex)
            {
            }

            base.OnSaveInstanceState(outState);
        }

        public override void OnPause()
        {
            base.OnPause();
            // The keyboard is dismissed whenever the fragment pauses, so it does not stay open
            // over the next screen.
            UIService.DismissKeyboard(Activity);
        }

        /// <summary>
        /// Toolbar and TitleTextView are always set. The back arrow is shown and wired only on
        /// request, and its click goes to the activity's OnBackPressed, so the host activity
        /// decides whether Back does anything.
        /// </summary>
        protected void SetupToolbar(bool showBackArrow = false)
        {
            Toolbar = (RelativeLayout)View.FindViewById(Resource.Id.toolbar);
            TitleTextView = (TextView)View.FindViewById(Resource.Id.toolbarTitle);

            if (showBackArrow)
            {
                ImageButton toolbarBack = (ImageButton)View.FindViewById(Resource.Id.toolbarBack);
                toolbarBack.Visibility = ViewStates.Visible;
                // Every call adds another Click handler, so calling this twice on one view makes a
                // tap invoke OnBackPressed twice.
                toolbarBack.Click += (sender, e) =>
                {
                    Activity.OnBackPressed();
                };
                // With the arrow shown, the title's left padding is set to zero and the other
                // three sides are kept.
                TitleTextView.SetPadding(0, TitleTextView.PaddingTop, TitleTextView.PaddingRight, TitleTextView.PaddingBottom);
            }
        }

        /// <summary>
        /// Builds on SetupToolbar and wires a search field that expands and collapses under the
        /// toolbar.
        /// </summary>
        protected void SetupToolbarSearch(bool showBackArrow = false)
        {
            SetupToolbar(showBackArrow);

            Button toolbarSearch = (Button)View.FindViewById(Resource.Id.toolbarSearch);
            RelativeLayout toolbarSearchWrapperRelativeLayout = (RelativeLayout)View.FindViewById(Resource.Id.toolbarSearchWrapper);
            Button clearSearch = (Button)View.FindViewById(Resource.Id.clearSearch);

            SearchEditText = (EditText)View.FindViewById(Resource.Id.search);

            toolbarSearch.Click += (sender, e) =>
            {
                // The wrapper's height is read before ToggleExpand runs, so a height of 0 means
                // collapsed: opening focuses the field and shows the keyboard, while closing
                // clears the text and hides the keyboard.
                if (toolbarSearchWrapperRelativeLayout.Height == 0)
                {
                    UIService.FocusAndShowKeyboard(Activity, SearchEditText);
                }
                else
                {
                    SearchEditText.Text = string.Empty;
                    UIService.DismissKeyboard(Activity, SearchEditText);
                }
                UIService.ToggleExpand(toolbarSearchWrapperRelativeLayout, 400);

                // Only hosts that implement ITabManager get their tab bar toggled along with the
                // search field; other hosts are left alone.
                var tabActivity = Activity as ITabManager;
                if (tabActivity != null)
                {
                    tabActivity.ToggleTabbar();
                }
            };

            // Clearing empties the text but leaves the search field expanded.
            clearSearch.Click += (sender, e) =>
            {
                SearchEditText.Text = string.Empty;
            };
        }

        /// <summary>
        /// Unlike the other helpers, this does not call SetupToolbar, so no back arrow is wired.
        /// The Save button is removed from layout only when hideSave is true.
        /// </summary>
        protected void SetupToolbarManage(bool hideSave = false)
        {
            Toolbar = (RelativeLayout)View.FindViewById(Resource.Id.toolbar);
            TitleTextView = (TextView)View.FindViewById(Resource.Id.toolbarTitle);
            CancelButton = (Button)View.FindViewById(Resource.Id.toolbarCancel);
            SaveButton = (Button)View.FindViewById(Resource.Id.toolbarSave);

            if (hideSave)
            {
                SaveButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Adds the subtitle and the up/down buttons on top of SetupToolbar. The subtitle's left
        /// padding is zeroed whether or not the back arrow is shown.
        /// </summary>
        protected void SetupToolbarUpDown(bool showBackArrow = false)
        {
            SetupToolbar(showBackArrow);

            SubtitleTextView = (TextView)View.FindViewById(Resource.Id.toolbarSubtitle);
            SubtitleTextView.SetPadding(0, SubtitleTextView.PaddingTop, SubtitleTextView.PaddingRight, SubtitleTextView.PaddingBottom);

            ToolbarUpButton = (Button)View.FindViewById(Resource.Id.toolbarUp);
            ToolbarDownButton = (Button)View.FindViewById(Resource.Id.toolbarDown);
        }
    }
}

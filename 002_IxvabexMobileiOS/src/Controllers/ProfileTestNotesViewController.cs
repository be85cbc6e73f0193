/*
 * Shows a notes editor, presented modally inside a navigation controller, whose text view, title
 * and cancel and save buttons are bound to the view model's Notes, Title, DismissCommand and
 * SaveCommand. On load the text view is sized to fill the view with scrolling turned off. When the
 * screen appears, the tab bar is hidden and the keyboard is raised on the text view. When it goes
 * away, the appearance callbacks of whatever controller the main tab bar shows are invoked by
 * hand.
 */
using System;
using Foundation;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("ProfileTestNotes")]
    [MvxModalPresentation(WrapInNavigationController = true)]
    [Register(nameof(ProfileTestNotesViewController))]
    public class ProfileTestNotesViewController : BaseViewController<ProfileTestNotesViewModel>
    {
        [Outlet] UIBarButtonItem CancelButton { get; set; }
        [Outlet]  UIBarButtonItem SaveButton { get; set; }
        [Outlet]  UITextView Notes { get; set; }
        
        public ProfileTestNotesViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            
            var screenRect = View.Bounds;
        
            // Copies the view's bounds field by field, so the text view fills the whole controller
            // view from its own origin.
            var notesRect = new CoreGraphics.CGRect(screenRect.X, screenRect.Y, screenRect.Width, screenRect.Height);
        
            // With scrolling off, the text view does not scroll its content inside itself.
            Notes.ScrollEnabled = false;
            Notes.Frame = notesRect;
            NavigationController.SetNavigationBarHidden(false, false);
            
            var set = this.CreateBindingSet<ProfileTestNotesViewController, ProfileTestNotesViewModel>();

            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

            set.Bind(CancelButton).To(vm => vm.DismissCommand);
            set.Bind(SaveButton).To(vm => vm.SaveCommand);

            set.Bind(Notes).For(p => p.Text).To(vm => vm.Notes);

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            // TabBarController is null when this controller is not under a tab bar; the
            // null-conditional skips hiding in that case.
            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = true;
            }

            base.ViewWillAppear(animated);
        }
        
        public override async void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
            // Making the text view first responder brings up the keyboard as soon as the modal is
            // on screen.
            Notes.BecomeFirstResponder();
        }

        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                // The cast throws if the root view controller is not a MainTabBarController, and
                // KeyWindow may be null; either failure lands in the catch below and is only
                // logged, so disappearance still completes.
                var mainTabBarController = (MainTabBarController)UIApplication.SharedApplication.KeyWindow.RootViewController;

                var selectedViewController = mainTabBarController?.VisibleUIViewController;

                if (selectedViewController != null)
                {
                    // Both callbacks are called directly on the controller under the modal, so its
                    // appearance logic runs again after the notes screen closes.
                    selectedViewController.ViewWillAppear(true);
                    selectedViewController.ViewDidAppear(true);
                }
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e, false);
            }


            base.ViewDidDisappear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
        
    }
}

// Stand-in for Xamarin.iOS UIKit (not served here): view controllers, table views and their sources; plain members, no behaviour.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;

namespace UIKit
{
    public class UIViewController : UIResponder
    {
        private UIView _view;

        public UIViewController()
        {
        }

        public UIViewController(IntPtr handle) : base(handle)
        {
        }

        public UIViewController(string nibName, NSBundle bundle)
        {
        }

        public UIView View
        {
            // View builds a bare UIView on first read and never calls ViewDidLoad, which UIKit
            // runs when a controller's view is first loaded.
            get { return _view ?? (_view = new UIView()); }
            set { _view = value; }
        }

        public virtual string Title { get; set; }
        public UINavigationItem NavigationItem { get; } = new UINavigationItem();
        public UINavigationController NavigationController { get; set; }
        public UITabBarController TabBarController { get; set; }
        public UITabBarItem TabBarItem { get; set; } = new UITabBarItem();
        public UIViewController PresentedViewController { get; set; }
        public UIModalPresentationStyle ModalPresentationStyle { get; set; }
        public UIPopoverPresentationController PopoverPresentationController { get; } = new UIPopoverPresentationController();
        public UIStoryboard Storyboard { get; set; }
        public bool HidesBottomBarWhenPushed { get; set; }
        public virtual UIInterfaceOrientation InterfaceOrientation => UIInterfaceOrientation.Portrait;
        public virtual bool DisablesAutomaticKeyboardDismissal => false;
        public CGSize PreferredContentSize { get; set; }
        public bool IsMovingFromParentViewController { get; set; }
        public bool IsBeingDismissed { get; set; }

        public virtual void ViewDidLoad()
        {
        }

        public virtual void ViewWillAppear(bool animated)
        {
        }

        public virtual void ViewDidAppear(bool animated)
        {
        }

        public virtual void ViewWillDisappear(bool animated)
        {
        }

        public virtual void ViewDidDisappear(bool animated)
        {
        }

        public virtual void ViewDidUnload()
        {
        }

        public virtual void ViewWillLayoutSubviews()
        {
        }

        public virtual void ViewDidLayoutSubviews()
        {
        }

        public virtual void DidMoveToParentViewController(UIViewController parent)
        {
        }

        public virtual void DidRotate(UIInterfaceOrientation fromInterfaceOrientation)
        {
        }

        public virtual UIStatusBarStyle PreferredStatusBarStyle()
        {
            return UIStatusBarStyle.Default;
        }

        public virtual bool PrefersStatusBarHidden()
        {
            return false;
        }

        public virtual UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }

        public virtual UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }

        public virtual bool ShouldAutorotate()
        {
            return true;
        }

        public void SetNeedsStatusBarAppearanceUpdate()
        {
        }

        public virtual void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action completionHandler)
        {
            // The completion runs at once, before this returns, and no appearance methods are
            // called on either controller; UIKit runs it only after the presentation finishes.
            PresentedViewController = viewControllerToPresent;
            completionHandler?.Invoke();
        }

        public virtual void DismissViewController(bool animated, Action completionHandler)
        {
            // PresentedViewController is left as it was, where UIKit clears it once the dismissal
            // is done; the completion runs at once.
            completionHandler?.Invoke();
        }

        public static void AttemptRotationToDeviceOrientation()
        {
        }
    }

    public class UINavigationController : UIViewController
    {
        private readonly List<UIViewController> _stack = new List<UIViewController>();

        public UINavigationController()
        {
        }

        public UINavigationController(IntPtr handle) : base(handle)
        {
        }

        public UINavigationController(UIViewController rootViewController)
        {
            PushViewController(rootViewController, false);
        }

        public UINavigationBar NavigationBar { get; } = new UINavigationBar();
        public bool NavigationBarHidden { get; set; }

        public UIViewController[] ViewControllers
        {
            get { return _stack.ToArray(); }
            // Controllers set here keep their old NavigationController, unlike those added by
            // PushViewController; in UIKit every controller in the stack reports this one.
            set
            {
                _stack.Clear();
                _stack.AddRange(value);
            }
        }

        public UIViewController TopViewController => _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
        public UIViewController VisibleViewController => PresentedViewController ?? TopViewController;

        public virtual void PushViewController(UIViewController viewController, bool animated)
        {
            viewController.NavigationController = this;
            _stack.Add(viewController);
        }

        public void SetViewControllers(UIViewController[] controllers, bool animated)
        {
            ViewControllers = controllers;
        }

        public void SetNavigationBarHidden(bool hidden, bool animated)
        {
            NavigationBarHidden = hidden;
        }
    }

    public class UITabBarController : UIViewController
    {
        public UITabBarController()
        {
        }

        public UITabBarController(IntPtr handle) : base(handle)
        {
        }

        public UITabBar TabBar { get; } = new UITabBar();
        public UIViewController[] ViewControllers { get; set; }
        public UIViewController SelectedViewController { get; set; }

        public void SetViewControllers(UIViewController[] viewControllers, bool animated)
        {
            ViewControllers = viewControllers;
        }
    }

    public class UIAlertController : UIViewController
    {
    }

    public class UIActivityViewController : UIViewController
    {
        public UIActivityViewController(NSObject[] activityItems, UIActivity[] applicationActivities)
        {
        }

        public NSString[] ExcludedActivityTypes { get; set; }
        public UIActivityViewControllerCompletion CompletionWithItemsHandler { get; set; }
    }

    public delegate void UIActivityViewControllerCompletion(NSString activityType, bool completed, NSExtensionItem[] returnedItems, NSError error);

    public class UIActivity : NSObject
    {
    }

    public class NSExtensionItem : NSObject
    {
    }

    public class UIDocumentInteractionControllerDelegate : NSObject
    {
        public virtual UIViewController ViewControllerForPreview(UIDocumentInteractionController controller)
        {
            return null;
        }

        public virtual UIView ViewForPreview(UIDocumentInteractionController controller)
        {
            return null;
        }
    }

    public class UIDocumentInteractionController : NSObject
    {
        public UIDocumentInteractionController()
        {
        }

        public static UIDocumentInteractionController FromUrl(NSUrl url)
        {
            return new UIDocumentInteractionController { Url = url };
        }

        public NSUrl Url { get; set; }
        public string Name { get; set; }
        public UIDocumentInteractionControllerDelegate Delegate { get; set; }

        /// <summary>
        /// Always false, so no preview is shown and the delegate's methods are never called.
        /// </summary>
        public bool PresentPreview(bool animated)
        {
            return false;
        }
    }

    public interface IUITableViewDataSource
    {
    }

    public interface IUITableViewDelegate
    {
    }

    public class UITableViewSource : NSObject, IUITableViewDataSource, IUITableViewDelegate
    {
        public UITableViewSource()
        {
        }

        public UITableViewSource(IntPtr handle) : base(handle)
        {
        }

        public virtual nint NumberOfSections(UITableView tableView)
        {
            return 1;
        }

        public virtual nint RowsInSection(UITableView tableview, nint section)
        {
            return 0;
        }

        public virtual UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            return null;
        }

        public virtual void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
        }

        public virtual nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath)
        {
            return 44;
        }

        public virtual nfloat GetHeightForHeader(UITableView tableView, nint section)
        {
            return 0;
        }

        public virtual UIView GetViewForHeader(UITableView tableView, nint section)
        {
            return null;
        }

        public virtual string TitleForHeader(UITableView tableView, nint section)
        {
            return null;
        }
    }

    public class UITableViewDelegate : NSObject, IUITableViewDelegate
    {
        public virtual void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
        }
    }

    public class UITableViewDataSource : NSObject, IUITableViewDataSource
    {
        public virtual nint RowsInSection(UITableView tableView, nint section)
        {
            return 0;
        }

        public virtual UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            return null;
        }
    }

    public class UITableView : UIScrollView
    {
        public UITableView()
        {
        }

        public UITableView(IntPtr handle) : base(handle)
        {
        }

        public UITableView(CGRect frame, UITableViewStyle style) : base(frame)
        {
        }

        public UITableViewSource Source { get; set; }
        public IUITableViewDelegate Delegate { get; set; }
        public UIView TableHeaderView { get; set; }
        public NSIndexPath IndexPathForSelectedRow { get; set; }

        /// <summary>
        /// VisibleCells is always empty and ReloadData below never asks Source for rows or cells,
        /// so no cell is ever built in this stub, unlike UIKit.
        /// </summary>
        public UITableViewCell[] VisibleCells => new UITableViewCell[0];

        public void ReloadData()
        {
        }

        public void BeginUpdates()
        {
        }

        public void EndUpdates()
        {
        }

        public void DeselectRow(NSIndexPath indexPath, bool animated)
        {
        }

        public UITableViewCell CellAt(NSIndexPath indexPath)
        {
            return null;
        }

        public UITableViewCell DequeueReusableCell(string identifier)
        {
            return null;
        }

        public UITableViewCell DequeueReusableCell(NSString identifier)
        {
            return null;
        }

        /// <summary>
        /// Returns null, where the UIKit overload taking an index path always returns a cell and
        /// fails if no cell is registered for the identifier.
        /// </summary>
        public UITableViewCell DequeueReusableCell(string identifier, NSIndexPath indexPath)
        {
            return null;
        }
    }

    public class UITableViewCell : UIView
    {
        public UITableViewCell()
        {
        }

        public UITableViewCell(IntPtr handle) : base(handle)
        {
        }


        public UILabel TextLabel { get; } = new UILabel();
        public UIImageView ImageView { get; } = new UIImageView();
        public UITableViewCellAccessory Accessory { get; set; }
    }

    public class UITableViewController : UIViewController
    {
        public UITableViewController()
        {
        }

        public UITableViewController(IntPtr handle) : base(handle)
        {
        }

        public UITableViewController(UITableViewStyle withStyle)
        {
        }

        public UITableViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {
        }

        public UITableView TableView { get; set; } = new UITableView();

        public virtual nint NumberOfSections(UITableView tableView)
        {
            return 1;
        }

        public virtual nint RowsInSection(UITableView tableView, nint section)
        {
            return 0;
        }

        public virtual UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            return null;
        }

        public virtual void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
        }

        public virtual nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath)
        {
            return 44;
        }
    }

    public interface IUIPopoverPresentationControllerDelegate
    {
    }
}

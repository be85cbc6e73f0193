// Stand-in for the MvvmCross iOS platform (not served here): view, table, tab-bar and navigation bases, the presenter, Setup and the app delegate; plain, with only Setup's start-up and the presenter's view lookup joined.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Foundation;
using Microsoft.Extensions.Logging;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Logging.LogProviders;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Ios.Presenters;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using UIKit;

namespace MvvmCross.Platforms.Ios.Views
{
    public interface IMvxIosView : IMvxView, IMvxBindingContextOwner
    {
    }

    public class MvxViewController : UIViewController, IMvxIosView
    {
        public MvxViewController()
        {
        }

        public MvxViewController(IntPtr handle) : base(handle)
        {
        }

        public MvxViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {
        }

        /// <summary>
        /// ViewModel and DataContext are stored separately in this stub, so setting one leaves the
        /// other unchanged, whereas in MvvmCross ViewModel reads and writes DataContext.
        /// </summary>
        public IMvxViewModel ViewModel { get; set; }
        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }

    public class MvxViewController<TViewModel> : MvxViewController where TViewModel : class, IMvxViewModel
    {
        public MvxViewController()
        {
        }

        public MvxViewController(IntPtr handle) : base(handle)
        {
        }

        public MvxViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {
        }

        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }

    public class MvxTableViewController : UITableViewController, IMvxIosView
    {
        public MvxTableViewController()
        {
        }

        public MvxTableViewController(IntPtr handle) : base(handle)
        {
        }

        public MvxTableViewController(UITableViewStyle style) : base(style)
        {
        }

        public MvxTableViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {
        }

        public IMvxViewModel ViewModel { get; set; }
        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }

    public class MvxTableViewController<TViewModel> : MvxTableViewController where TViewModel : class, IMvxViewModel
    {
        public MvxTableViewController()
        {
        }

        public MvxTableViewController(IntPtr handle) : base(handle)
        {
        }

        public MvxTableViewController(UITableViewStyle style) : base(style)
        {
        }

        public MvxTableViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {
        }

        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }

    public class MvxTabBarViewController : UITabBarController, IMvxIosView
    {
        public MvxTabBarViewController()
        {
        }

        public MvxTabBarViewController(IntPtr handle) : base(handle)
        {
        }

        public IMvxViewModel ViewModel { get; set; }
        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }

    public class MvxTabBarViewController<TViewModel> : MvxTabBarViewController where TViewModel : class, IMvxViewModel
    {
        public MvxTabBarViewController()
        {
        }

        public MvxTabBarViewController(IntPtr handle) : base(handle)
        {
        }

        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }

    public class MvxNavigationController : UINavigationController
    {
        public MvxNavigationController()
        {
        }

        public MvxNavigationController(IntPtr handle) : base(handle)
        {
        }

        public MvxNavigationController(UIViewController rootViewController) : base(rootViewController)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFromStoryboardAttribute : Attribute
    {
        public MvxFromStoryboardAttribute(string storyboardName = null)
        {
            StoryboardName = storyboardName;
        }

        public string StoryboardName { get; set; }
    }
}

namespace MvvmCross.Platforms.Ios.Binding.Views
{
    public class MvxTableViewCell : UITableViewCell, IMvxBindingContextOwner
    {
        public MvxTableViewCell()
        {
        }

        public MvxTableViewCell(IntPtr handle) : base(handle)
        {
        }

        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }

    public abstract class MvxBaseTableViewSource : UITableViewSource
    {
        protected MvxBaseTableViewSource(UITableView tableView)
        {
            TableView = tableView;
        }

        protected UITableView TableView { get; }

        public ICommand SelectionChangedCommand { get; set; }

        public virtual void ReloadTableData()
        {
            TableView?.ReloadData();
        }

        protected abstract object GetItemAt(NSIndexPath indexPath);

        protected abstract UITableViewCell GetOrCreateCellFor(UITableView tableView, NSIndexPath indexPath, object item);

        public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
            var item = GetItemAt(indexPath);
            if (SelectionChangedCommand != null && SelectionChangedCommand.CanExecute(item))
            {
                SelectionChangedCommand.Execute(item);
            }
        }

        public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            var item = GetItemAt(indexPath);
            var cell = GetOrCreateCellFor(tableView, indexPath, item);
            if (cell is IMvxBindingContextOwner owner)
            {
                owner.BindingContext.DataContext = item;
            }
            return cell;
        }
    }

    public abstract class MvxTableViewSource : MvxBaseTableViewSource
    {
        private IEnumerable _itemsSource;

        protected MvxTableViewSource(UITableView tableView) : base(tableView)
        {
        }

        public virtual IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            // Only reloads the table in this stub, with no subscription to collection-change
            // events, so later additions or removals in the collection do not show until the
            // source is set again, unlike MvvmCross, which listens to those events.
            set
            {
                _itemsSource = value;
                ReloadTableData();
            }
        }

        protected override object GetItemAt(NSIndexPath indexPath)
        {
            return ItemsSource?.Cast<object>().ElementAtOrDefault((int)indexPath.Row);
        }

        public override nint RowsInSection(UITableView tableview, nint section)
        {
            return ItemsSource?.Cast<object>().Count() ?? 0;
        }
    }
}

namespace MvvmCross.Platforms.Ios.Binding.Views.Gestures
{
}

namespace MvvmCross.Platforms.Ios.Binding
{
    public static class MvxIosPropertyBindingExtensions
    {
        public static string BindTitle(this UIButton button)
        {
            return "Title";
        }
    }
}

namespace MvvmCross.Platforms.Ios.Presenters.Attributes
{
    using MvvmCross.Presenters.Attributes;

    public class MvxRootPresentationAttribute : MvxBasePresentationAttribute
    {
        public bool WrapInNavigationController { get; set; }
    }

    public class MvxChildPresentationAttribute : MvxBasePresentationAttribute
    {
        public bool Animated { get; set; } = true;
    }

    public class MvxModalPresentationAttribute : MvxBasePresentationAttribute
    {
        public bool WrapInNavigationController { get; set; }
        public bool Animated { get; set; } = true;
        public UIModalPresentationStyle ModalPresentationStyle { get; set; } = UIModalPresentationStyle.FullScreen;
    }

    public class MvxTabPresentationAttribute : MvxBasePresentationAttribute
    {
        public bool WrapInNavigationController { get; set; }
        public string TabName { get; set; }
        public string TabIconName { get; set; }
    }
}

namespace MvvmCross.Platforms.Ios.Presenters
{
    using MvvmCross.Presenters.Attributes;

    public interface IMvxIosViewPresenter : IMvxViewPresenter
    {
    }

    public class MvxIosViewPresenter : IMvxIosViewPresenter
    {
        public MvxIosViewPresenter(IUIApplicationDelegate applicationDelegate, UIWindow window)
        {
            ApplicationDelegate = applicationDelegate;
            Window = window;
        }

        protected IUIApplicationDelegate ApplicationDelegate { get; }
        protected UIWindow Window { get; }
        public List<UIViewController> ModalViewControllers { get; set; } = new List<UIViewController>();

        /// <summary>
        /// What Show printed, in order, for the host to read.
        /// </summary>
        public List<string> Shown { get; } = new List<string>();

        /// <summary>
        /// Prints the view model and the view that the Setup's view lookup finds for it; no view is
        /// created here.
        /// </summary>
        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = Mvx.IoCProvider.Resolve<IMvxViewsContainer>().GetViewType(request.ViewModelType);
            Shown.Add($"{request.ViewModelType.Name} -> {viewType?.Name ?? "no view"}");
            Console.WriteLine(Shown.Last());
            return Task.FromResult(viewType != null);
        }

        /// <summary>
        /// Does nothing and always reports false in this stub, unlike MvvmCross, which applies the
        /// hint.
        /// </summary>
        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Closes nothing and always reports false in this stub, while the MvvmCross presenter
        /// dismisses the view model's view.
        /// </summary>
        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            return Task.FromResult(false);
        }

        protected virtual MvxNavigationController CreateNavigationController(UIViewController viewController)
        {
            return new MvxNavigationController(viewController);
        }

        protected virtual Task<bool> CloseModalViewController(UIViewController viewController, MvxModalPresentationAttribute attribute)
        {
            ModalViewControllers.Remove(viewController);
            viewController.DismissViewController(attribute.Animated, null);
            return Task.FromResult(true);
        }
    }
}

namespace MvvmCross.Platforms.Ios.Presenters.Navigation
{
}

namespace MvvmCross.Platforms.Ios.Views.Presenters
{
}

namespace MvvmCross.Presenters.PresentationHints
{
}

namespace MvvmCross.Platforms.Ios.Core
{
    /// <summary>
    /// Joins the platform to the app: the IoC, logging, the presenter, navigation and the app, in the
    /// order the real Setup takes them, and the view lookup from GetViewAssemblies; the app delegate
    /// then runs the app start. View models are not scanned here.
    /// </summary>
    public abstract class MvxIosSetup
    {
        protected IMvxApplicationDelegate ApplicationDelegate { get; private set; }
        protected UIWindow Window { get; private set; }

        public virtual void PlatformInitialize(IMvxApplicationDelegate applicationDelegate, UIWindow window)
        {
            ApplicationDelegate = applicationDelegate;
            Window = window;
        }

        public virtual void Initialize()
        {
            var ioc = InitializeIoC();
            var mvxLogProvider = new ConsoleLogProvider();
            ioc.RegisterSingleton<IMvxLogProvider>(mvxLogProvider);
            ioc.RegisterSingleton<IMvxLog>(mvxLogProvider.GetLogFor("Mvx"));
            var logFactory = CreateLogFactory();
            if (logFactory != null)
            {
                ioc.RegisterSingleton<ILoggerFactory>(logFactory);
                var logProvider = CreateLogProvider();
                if (logProvider != null)
                {
                    ioc.RegisterSingleton<ILoggerProvider>(logProvider);
                }
            }
            ioc.RegisterSingleton<IMvxViewsContainer>(new MvxViewsContainer(GetViewAssemblies()));
            var presenter = CreateViewPresenter();
            ioc.RegisterSingleton<IMvxIosViewPresenter>(presenter);
            ioc.RegisterSingleton<IMvxViewPresenter>(presenter);
            ioc.RegisterSingleton<IMvxViewModelLoader>(new MvxDefaultViewModelLoader());
            ioc.RegisterSingleton<IMvxNavigationService>(() => new MvxNavigationService(ioc.Resolve<IMvxViewModelLoader>()));
            var app = CreateApp();
            ioc.RegisterSingleton<IMvxApplication>(app);
            Console.WriteLine($"Setup: {app.GetType().FullName}.Initialize");
            app.Initialize();
        }

        protected virtual IMvxIoCProvider InitializeIoC()
        {
            return MvxIoCProvider.Initialize();
        }

        protected virtual ILoggerProvider CreateLogProvider()
        {
            return null;
        }

        protected virtual ILoggerFactory CreateLogFactory()
        {
            return null;
        }

        protected virtual IMvxIosViewPresenter CreateViewPresenter()
        {
            return new MvxIosViewPresenter(ApplicationDelegate, Window);
        }

        protected abstract IMvxApplication CreateApp();

        public virtual IEnumerable<Assembly> GetViewAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        public virtual IEnumerable<Assembly> GetViewModelAssemblies()
        {
            return new Assembly[0];
        }
    }

    public abstract class MvxIosSetup<TApplication> : MvxIosSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp()
        {
            return new TApplication();
        }

        public override IEnumerable<Assembly> GetViewModelAssemblies()
        {
            return new[] { typeof(TApplication).Assembly };
        }
    }

    public interface IMvxApplicationDelegate : IUIApplicationDelegate
    {
    }

    public abstract class MvxApplicationDelegate : UIApplicationDelegate, IMvxApplicationDelegate
    {
        public override bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
        {
            Window = new UIWindow(UIScreen.MainScreen.Bounds);
            var setup = CreateSetup();
            setup.PlatformInitialize(this, Window);
            setup.Initialize();
            RunAppStart(launchOptions);
            Window.MakeKeyAndVisible();
            return true;
        }

        protected virtual void RunAppStart(object hint = null)
        {
            if (Mvx.IoCProvider.TryResolve<IMvxAppStart>(out var start))
            {
                start.Start(hint);
            }
        }

        protected abstract MvxIosSetup CreateSetup();
    }

    public abstract class MvxApplicationDelegate<TMvxIosSetup, TApplication> : MvxApplicationDelegate
        where TMvxIosSetup : MvxIosSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected override MvxIosSetup CreateSetup()
        {
            return new TMvxIosSetup();
        }
    }
}

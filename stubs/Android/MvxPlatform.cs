// Stand-in for the MvvmCross Android platform (MvvmCross.Platforms.Android, MvvmCross.Droid.Support.*; not served here): views, setup, application, presenter and presentation attributes, plain, with the setup, the splash screen's app start and the presenter's view lookup joined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>
    /// The activity last created or resumed.
    /// </summary>
    public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    public interface IMvxAndroidView : IMvxView, IMvxAndroidBindingContextOwner
    {
    }

    internal static class MvxAndroidViewHelpers
    {
        public static void SetTopActivity(Activity activity)
        {
            // Only an instance of MvxAndroidCurrentTopActivity is updated. The activity is set
            // from OnCreate and OnResume and is never cleared.
            if (Mvx.IoCProvider.TryResolve(out IMvxAndroidCurrentTopActivity top) && top is MvxAndroidCurrentTopActivity current)
            {
                current.Activity = activity;
            }
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    public class MvxFragment : AndroidX.Fragment.App.Fragment, IMvxView, IMvxAndroidBindingContextOwner, IMvxLayoutInflaterHolder
    {
        public MvxFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(Context);

        public IMvxViewModel ViewModel
        {
            get { return BindingContext.DataContext as IMvxViewModel; }
            set { BindingContext.DataContext = value; }
        }
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public class MvxAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity, IMvxAndroidView, IMvxLayoutInflaterHolder
    {
        public MvxAppCompatActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get { return BindingContext.DataContext as IMvxViewModel; }
            set { BindingContext.DataContext = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxAndroidViewHelpers.SetTopActivity(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            MvxAndroidViewHelpers.SetTopActivity(this);
        }
    }

    public class MvxAppCompatActivity<TViewModel> : MvxAppCompatActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }

    /// <summary>
    /// Runs the application's setup if nothing has yet, and once it is initialized runs the app
    /// start on resume (if nothing has started it), as the platform's splash screen does.
    /// </summary>
    public class MvxSplashScreenAppCompatActivity : MvxAppCompatActivity
    {
        public MvxSplashScreenAppCompatActivity(int resourceId = 0)
        {
            ResourceId = resourceId;
        }

        protected int ResourceId { get; }

        protected override void OnCreate(Bundle bundle)
        {
            // Setup runs synchronously here, before base.OnCreate, so the base can record the top
            // activity in the new IoC. With no factory registered it does nothing, and the app
            // start in OnResume is skipped.
            MvxAndroidSetupSingleton.EnsureInitialized();
            base.OnCreate(bundle);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (MvxAndroidSetupSingleton.IsInitialized && Mvx.IoCProvider.TryResolve(out IMvxAppStart startup) && !startup.IsStarted)
            {
                startup.Start();
            }
        }
    }

    /// <summary>
    /// Creates the setup (TMvxAndroidSetup) and runs it on OnCreate.
    /// </summary>
    public abstract class MvxAppCompatApplication<TMvxAndroidSetup, TApplication> : Application
        where TMvxAndroidSetup : MvxAppCompatSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxAppCompatApplication()
        {
        }

        protected MvxAppCompatApplication(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            MvxAndroidSetupSingleton.Register(() => new TMvxAndroidSetup());
            MvxAndroidSetupSingleton.EnsureInitialized();
        }
    }

    public static class MvxAndroidSetupSingleton
    {
        private static Func<IMvxSetup> _factory;
        private static IMvxSetup _setup;

        public static bool IsInitialized => _setup != null;

        public static void Register(Func<IMvxSetup> factory)
        {
            _factory = factory;
        }

        public static void EnsureInitialized()
        {
            // The factory runs at most once, so a later Register has no effect. Before any
            // Register, this returns without running setup.
            if (_setup != null || _factory == null)
            {
                return;
            }
            _setup = _factory();
            _setup.Initialize();
        }
    }

    public interface IMvxSetup
    {
        void Initialize();
    }

    /// <summary>
    /// Builds the IoC, the navigation service, the application (Initialize), the view lookup from
    /// GetViewAssemblies and the presenter, registered as IMvxViewPresenter.
    /// </summary>
    public abstract class MvxAppCompatSetup<TApplication> : IMvxSetup where TApplication : class, IMvxApplication, new()
    {
        protected IEnumerable<Assembly> AndroidViewAssemblies => GetViewAssemblies();

        public virtual void Initialize()
        {
            InitializeIoC();
            var application = new TApplication();
            Mvx.IoCProvider.RegisterSingleton<IMvxApplication>(application);
            Console.WriteLine($"Setup: {application.GetType().FullName}.Initialize");
            application.Initialize();
            // The view lookup is registered after application.Initialize, so it cannot be resolved
            // during that call.
            Mvx.IoCProvider.RegisterSingleton<IMvxViewsContainer>(new MvxViewsContainer(GetViewAssemblies()));
            var presenter = CreateViewPresenter();
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
        }

        protected virtual IMvxIoCProvider InitializeIoC()
        {
            var ioc = MvxIoCProvider.Initialize();
            ioc.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
            var logProvider = new MvvmCross.Logging.LogProviders.ConsoleLogProvider();
            ioc.RegisterSingleton<MvvmCross.Logging.IMvxLogProvider>(logProvider);
            ioc.RegisterSingleton<MvvmCross.Logging.IMvxLog>(logProvider.GetLogFor("Mvx"));
            IMvxViewModelLoader loader = new MvxDefaultViewModelLoader();
            ioc.RegisterSingleton(loader);
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(loader));
            return ioc;
        }

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new MvxAppCompatViewPresenter(AndroidViewAssemblies);
        }

        /// <summary>
        /// The Setup's assembly and the Android libraries it references (those built on Mono.Android),
        /// which an Android app has loaded from its package at start.
        /// </summary>
        public virtual IEnumerable<Assembly> GetViewAssemblies()
        {
            var assembly = GetType().Assembly;
            // Only direct references are loaded, and each one must load or Assembly.Load throws.
            // The Setup's own assembly comes first.
            return new[] { assembly }.Concat(assembly.GetReferencedAssemblies().Select(Assembly.Load)
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Activity).Assembly.GetName().Name))).ToArray();
        }

        public virtual IEnumerable<Assembly> GetViewModelAssemblies()
        {
            return new[] { typeof(TApplication).Assembly };
        }
    }

    public class MvxAppCompatViewPresenter : MvxAndroidViewPresenter
    {
        public MvxAppCompatViewPresenter(IEnumerable<Assembly> androidViewAssemblies) : base(androidViewAssemblies)
        {
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    /// <summary>
    /// Finds the view for a view model with the Setup's view lookup, prints both (a fragment with
    /// the activity that hosts it) and hands the view on to ShowActivity or ShowFragment by its
    /// presentation attribute; those show nothing here.
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            AndroidViewAssemblies = androidViewAssemblies?.ToList() ?? new List<Assembly>();
        }

        protected IList<Assembly> AndroidViewAssemblies { get; }

        /// <summary>
        /// What Show printed, in order, for the host to read.
        /// </summary>
        public List<string> Shown { get; } = new List<string>();

        protected Activity CurrentActivity => Mvx.IoCProvider.TryResolve(out IMvxAndroidCurrentTopActivity top) ? top.Activity : null;

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType);
            if (viewType == null)
            {
                Print($"{request.ViewModelType.Name} -> no view");
                return Task.FromResult(false);
            }
            var attribute = GetPresentationAttribute(viewType, request);
            if (attribute is MvxFragmentPresentationAttribute fragmentAttribute)
            {
                var hostType = fragmentAttribute.ActivityHostViewModelType == null ? null : GetViewType(fragmentAttribute.ActivityHostViewModelType);
                Print($"{request.ViewModelType.Name} -> {viewType.Name} in {hostType?.Name ?? "no host activity"}");
                return ShowFragment(viewType, fragmentAttribute, request);
            }
            Print($"{request.ViewModelType.Name} -> {viewType.Name}");
            return ShowActivity(viewType, attribute as MvxActivityPresentationAttribute, request);
        }

        private void Print(string line)
        {
            Shown.Add(line);
            Console.WriteLine(line);
        }

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            // ChangePresentation and Close act on nothing and report true.
            return Task.FromResult(true);
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            return Task.FromResult(true);
        }

        protected virtual Task<bool> ShowActivity(Type view, MvxActivityPresentationAttribute attribute, MvxViewModelRequest request)
        {
            return Task.FromResult(true);
        }

        protected virtual Task<bool> ShowFragment(Type view, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            return Task.FromResult(true);
        }

        protected virtual Type GetViewType(Type viewModelType)
        {
            return Mvx.IoCProvider.Resolve<IMvxViewsContainer>().GetViewType(viewModelType);
        }

        protected virtual MvxBasePresentationAttribute GetPresentationAttribute(Type viewType, MvxViewModelRequest request)
        {
            // A view with a parameterless constructor is created just to ask for its attribute,
            // and that instance is not disposed. A null answer falls back to the declared
            // attribute.
            if (typeof(IMvxOverridePresentationAttribute).IsAssignableFrom(viewType) && viewType.GetConstructor(Type.EmptyTypes) != null)
            {
                var overridden = ((IMvxOverridePresentationAttribute)Activator.CreateInstance(viewType)).PresentationAttribute(request);
                if (overridden != null)
                {
                    return overridden;
                }
            }
            // When a view has no attribute, fragment views too get an activity attribute and go to
            // ShowActivity, while MvvmCross's presenter gives fragment types a fragment attribute.
            return viewType.GetCustomAttributes<MvxBasePresentationAttribute>(true).FirstOrDefault()
                ?? new MvxActivityPresentationAttribute();
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    public enum MvxPopBackStack
    {
        Inclusive,
        Pop,
        Pop_Single
    }

    public class MvxActivityPresentationAttribute : MvxBasePresentationAttribute
    {
    }

    public class MvxFragmentPresentationAttribute : MvxBasePresentationAttribute
    {
        /// <summary>
        /// The animation and transition-style arguments are not stored, and this class has no
        /// properties for them as MvvmCross's does.
        /// </summary>
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, string fragmentContentId = null, bool addToBackStack = false,
            string enterAnimation = null, string exitAnimation = null, string popEnterAnimation = null, string popExitAnimation = null,
            string transitionStyle = null, Type fragmentHostViewType = null, bool isCacheableFragment = false, string tag = null,
            string popBackStackImmediateName = "", MvxPopBackStack popBackStackImmediateFlag = MvxPopBackStack.Inclusive,
            MvxPopBackStack popBackStack = MvxPopBackStack.Inclusive)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentResourceName = fragmentContentId;
            AddToBackStack = addToBackStack;
            FragmentHostViewType = fragmentHostViewType;
            IsCacheableFragment = isCacheableFragment;
            Tag = tag;
            PopBackStackImmediateName = popBackStackImmediateName;
            PopBackStackImmediateFlag = popBackStackImmediateFlag;
            PopBackStack = popBackStack;
        }

        /// <summary>
        /// Properties not set here keep their defaults, so PopBackStackImmediateName is null rather
        /// than the other constructor's empty string.
        /// </summary>
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType, int fragmentContentId, bool addToBackStack = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; set; }
        public int FragmentContentId { get; set; }
        public string FragmentContentResourceName { get; set; }
        public bool AddToBackStack { get; set; }
        public Type FragmentHostViewType { get; set; }
        public bool IsCacheableFragment { get; set; }
        public string Tag { get; set; }
        public string PopBackStackImmediateName { get; set; }
        public MvxPopBackStack PopBackStackImmediateFlag { get; set; }
        public MvxPopBackStack PopBackStack { get; set; }
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    using AndroidX.RecyclerView.Widget;

    public class MvxRecyclerView : global::AndroidX.RecyclerView.Widget.RecyclerView
    {
        public MvxRecyclerAdapter Adapter { get; set; }

        public System.Collections.IEnumerable ItemsSource
        {
            get { return Adapter?.ItemsSource; }
            set
            {
                // With no adapter, the value is dropped and the getter returns null, while
                // MvvmCross's view creates its own adapter, so the items are kept.
                if (Adapter != null)
                {
                    Adapter.ItemsSource = value;
                }
            }
        }
    }

    public class MvxRecyclerAdapter : global::AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext)
        {
            BindingContext = bindingContext;
        }

        protected IMvxAndroidBindingContext BindingContext { get; }

        public System.Collections.IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// Walks the items from the start on each call. A position past the end, such as 5 of 3
        /// items, gives null.
        /// </summary>
        public object GetItem(int position) => ItemsSource?.Cast<object>().ElementAtOrDefault(position);

        public override global::AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            // Inflates resource 0, ignoring any item template, and gives the new holder its own
            // binding context.
            return new MvxRecyclerViewHolder(LayoutInflater.From(parent.Context).Inflate(0, parent, false), itemBindingContext);
        }

        /// <summary>
        /// Sets the item as the holder's data context, which runs its delayed bindings.
        /// </summary>
        public override void OnBindViewHolder(global::AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            if (holder is MvxRecyclerViewHolder mvxHolder)
            {
                mvxHolder.DataContext = GetItem(position);
            }
        }
    }

    public class MvxRecyclerViewHolder : global::AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder, IMvxBindingContextOwner
    {
        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView)
        {
            BindingContext = context;
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }
}

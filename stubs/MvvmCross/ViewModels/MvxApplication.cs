// Stand-in for MvvmCross (not served here): the application and its start.
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Registers IMvxAppStart as a singleton built through the IoC on first resolve.
        /// </summary>
        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(() => Mvx.IoCProvider.IoCConstruct<TMvxAppStart>());
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
        Task StartAsync(object hint = null);
        bool IsStarted { get; }
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        private int _startHasCommenced;

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }
        protected IMvxNavigationService NavigationService { get; }

        public bool IsStarted => _startHasCommenced != 0;

        public void Start(object hint = null)
        {
            StartAsync(hint).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs NavigateToFirstViewModel once; later calls do nothing.
        /// </summary>
        public async Task StartAsync(object hint = null)
        {
            if (Interlocked.CompareExchange(ref _startHasCommenced, 1, 0) == 1)
            {
                return;
            }
            // The hint goes straight to NavigateToFirstViewModel. MvvmCross first runs
            // ApplicationStartup, which calls the application's Startup with the hint.
            await NavigateToFirstViewModel(hint);
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }
}

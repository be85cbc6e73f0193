// Stand-in for MvvmCross (not served here): the static entry point to the IoC container.
using System.Threading;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        private static IMvxIoCProvider _ioCProvider;

        /// <summary>
        /// The container made by the last MvxIoCProvider.Initialize(); one is made on first use if none was.
        /// </summary>
        public static IMvxIoCProvider IoCProvider
        {
            get
            {
                if (_ioCProvider == null)
                {
                    Interlocked.CompareExchange(ref _ioCProvider, new MvxIoCProvider(), null);
                }
                return _ioCProvider;
            }
            internal set { _ioCProvider = value; }
        }
    }
}

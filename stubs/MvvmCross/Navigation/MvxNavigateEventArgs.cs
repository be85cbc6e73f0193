// Stand-in for MvvmCross (not served here): navigation event arguments (passed as null by the core).
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation.EventArguments
{
    public interface IMvxNavigateEventArgs
    {
        IMvxViewModel ViewModel { get; }
    }
}

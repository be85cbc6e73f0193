/*
 * View model with no state, commands or behaviour beyond what BaseViewModel provides.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Base;
using MvvmCross.Navigation;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class ShareProfileBackStackViewModel : BaseViewModel
    {
        public ShareProfileBackStackViewModel()
        {

        }
    }
}

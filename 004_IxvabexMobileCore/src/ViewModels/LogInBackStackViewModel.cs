/*
 * Holds no state or commands of its own beyond what BaseViewModel provides.
 */
using MvvmCross.Commands;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class LogInBackStackViewModel : BaseViewModel
    {
        public LogInBackStackViewModel()
        {
        }
    }
}

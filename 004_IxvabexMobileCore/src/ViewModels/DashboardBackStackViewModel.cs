/*
 * Back-stack view model with no members beyond BaseViewModel.
 */
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class DashboardBackStackViewModel : BaseViewModel
    {
        public DashboardBackStackViewModel()
        {
        }
    }
}

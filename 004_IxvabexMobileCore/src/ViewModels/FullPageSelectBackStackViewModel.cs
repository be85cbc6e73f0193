/*
 * Back-stack view model that adds nothing to BaseViewModel beyond a constructor.
 */
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class FullPageSelectBackStackViewModel : BaseViewModel
    {
        public FullPageSelectBackStackViewModel()
        {
        }
    }
}

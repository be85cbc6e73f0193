/*
 * Empty back-stack view model; it declares nothing beyond a constructor over BaseViewModel.
 */
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class EventManagerBackStackViewModel : BaseViewModel
    {
        public EventManagerBackStackViewModel()
        {
        }
    }
}

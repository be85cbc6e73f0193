/*
 * Empty view model that adds no members to BaseViewModel.
 */
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class ManageBaselineSessionBackStackViewModel : BaseViewModel
    {
    }
}

using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    /// <summary>
    /// Host of the Android activity that stacks the StaticPopup screens; it holds no state.
    /// </summary>
    public class StaticPopupBackStackViewModel : BaseViewModel
    {
    }
}

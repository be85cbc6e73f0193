using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    /// <summary>
    /// Host of the Android activity that stacks the ResetPassword screens; it holds no state.
    /// </summary>
    public class ResetPasswordBackStackViewModel : BaseViewModel
    {
    }
}

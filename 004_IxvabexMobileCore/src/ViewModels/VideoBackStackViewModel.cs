/*
 * A parameterless view model with no state of its own, relying only on the BaseViewModel services.
 */
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class VideoBackStackViewModel : BaseViewModel
    {
        public VideoBackStackViewModel() : base()
        {
        }
    }
}

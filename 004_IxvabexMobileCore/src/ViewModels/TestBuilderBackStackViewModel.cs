/*
 * A view model with no state or commands beyond those of BaseViewModel.
 */
using MvvmCross.Commands;

namespace Ixvabex.Mobile.Core.ViewModels
{
	public class TestBuilderBackStackViewModel : ViewModels.Base.BaseViewModel
    {
		public TestBuilderBackStackViewModel()
		{
		}
	}
}

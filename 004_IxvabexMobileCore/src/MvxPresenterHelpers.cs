/*
 * Loads a view model for a navigation request through the MvvmCross view model loader resolved
 * from the IoC container, with an overload that also passes a typed parameter.
 */
using MvvmCross;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.Views;
using MvvmCross.Navigation;


using MvvmCross.ViewModels;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding;

namespace Ixvabex.Mobile.Core
{
	public static class MvxPresenterHelpers
	{	
		public static IMvxViewModel LoadViewModel(MvxViewModelRequest request)
		{
			var viewModelLoader = Mvx.IoCProvider.Resolve<IMvxViewModelLoader>();
			// Null is passed for both remaining arguments, so neither saved state nor navigation
			// args reach the loader.
			var viewModel = viewModelLoader.LoadViewModel(request, null, null);
			return viewModel;
		}

		public static IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter parameter)
		{
			var viewModelLoader = Mvx.IoCProvider.Resolve<IMvxViewModelLoader>();
			var viewModel = viewModelLoader.LoadViewModel(request, parameter, null, null);
			return viewModel;
		}
	}
}

/*
 * Forwards navigation requests to the MvvmCross navigation service, adding one step for requests
 * that name a view model by type. Both collaborators are resolved from the MvvmCross IoC container
 * when the wrapper is constructed, and every member then awaits a single call on the navigation
 * service. Overloads that take a Type or a TViewModel generic first pass that type through
 * vmResolver.ResolveType and navigate to whatever type it returns. Overloads that take a path or
 * an existing view-model instance skip the resolver and forward their arguments unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Ixvabex.Mobile.Core.Services
{
    public class NavigationWrapper
    {
        /// <summary>
        /// Every method forwards to this service, which is assigned only in the constructor.
        /// </summary>
        IMvxNavigationService Navigation;
        /// <summary>
        /// Used only by the overloads that name a view model by Type or by generic argument, never
        /// by the path or instance overloads.
        /// </summary>
        IViewModelTypeResolver vmResolver;

        /// <summary>
        /// Both services must already be registered with Mvx.IoCProvider before a wrapper is
        /// created, so a missing registration fails here rather than at the first navigation call.
        /// </summary>
        public NavigationWrapper()
        {
            Navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            vmResolver = Mvx.IoCProvider.Resolve<IViewModelTypeResolver>();
        }

        /// <summary>
        /// A path is passed through as given, so the resolver plays no part in route-based checks.
        /// </summary>
        public async Task<bool> CanNavigate(string path)
        {
            return await Navigation.CanNavigate(path);
        }

        /// <summary>
        /// Resolving the type here, as Navigate&lt;TViewModel&gt; also does, means the check is
        /// made against the same type that navigation would actually open.
        /// </summary>
        public async Task<bool> CanNavigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            var viewModelType = vmResolver.ResolveType<TViewModel>();
            return await Navigation.CanNavigate(viewModelType);
        }

        /// <summary>
        /// The argument is overwritten with the resolved type, so the service never sees the type
        /// the caller passed in.
        /// </summary>
        public async Task<bool> CanNavigate(Type viewModelType)
        {
            viewModelType = vmResolver.ResolveType(viewModelType);
            return await Navigation.CanNavigate(viewModelType);
        }

        /// <summary>
        /// Presentation hints, closing and instance navigation all act on objects the caller
        /// already holds, so these overloads forward without consulting the resolver.
        /// </summary>
        public async Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default)
        {
            return await Navigation.ChangePresentation(hint, cancellationToken);
        }

        public async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            return await Navigation.Close(viewModel, cancellationToken);
        }

        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            return await Navigation.Close(viewModel, result, cancellationToken);
        }

        /// <summary>
        /// The instance is already built, so there is no type to resolve and it is handed to the
        /// service as is.
        /// </summary>
        public async Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return await Navigation.Navigate(viewModel, presentationBundle, cancellationToken);
        }

        public async Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return await Navigation.Navigate(viewModel, param, presentationBundle, cancellationToken);
        }

        /// <summary>
        /// TResult is the value the opened view model returns when it closes, and the awaited task
        /// completes with it.
        /// </summary>
        public async Task<TResult> Navigate<TResult>(IMvxViewModelResult<TResult> viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return await Navigation.Navigate(viewModel, presentationBundle, cancellationToken);
        }

        public async Task<TResult> Navigate<TParameter, TResult>(IMvxViewModel<TParameter, TResult> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return await Navigation.Navigate(viewModel, param, presentationBundle, cancellationToken);
        }

        /// <summary>
        /// The Type overloads replace viewModelType with the resolver's answer before navigating,
        /// for example a requested base type is swapped for whatever type ResolveType returns for
        /// it.
        /// </summary>
        public async Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            viewModelType = vmResolver.ResolveType(viewModelType);
            return await Navigation.Navigate(viewModelType, presentationBundle, cancellationToken);
        }

        public async Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            viewModelType = vmResolver.ResolveType(viewModelType);
            return await Navigation.Navigate(viewModelType, param, presentationBundle, cancellationToken);
        }

        /// <summary>
        /// A Type carries no result type, so TResult is given explicitly to the service to pick its
        /// result-returning overload.
        /// </summary>
        public async Task<TResult> Navigate<TResult>(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            viewModelType = vmResolver.ResolveType(viewModelType);
            return await Navigation.Navigate<TResult>(viewModelType, presentationBundle, cancellationToken);
        }

        public async Task<TResult> Navigate<TParameter, TResult>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            viewModelType = vmResolver.ResolveType(viewModelType);
            return await Navigation.Navigate<TParameter, TResult>(viewModelType, param, presentationBundle, cancellationToken);
        }

        /// <summary>
        /// Path overloads bypass the resolver, so a path and the equivalent Type call may open
        /// different view models when the resolver substitutes one.
        /// </summary>
        public async Task<bool> Navigate(string path, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return await Navigation.Navigate(path, presentationBundle, cancellationToken);
        }

        public async Task<bool> Navigate<TParameter>(string path, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return await Navigation.Navigate(path, param, presentationBundle, cancellationToken);
        }

        public async Task<TResult> Navigate<TResult>(string path, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return await Navigation.Navigate<TResult>(path, presentationBundle, cancellationToken);
        }

        public async Task<TResult> Navigate<TParameter, TResult>(string path, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return await Navigation.Navigate<TParameter, TResult>(path, param, presentationBundle, cancellationToken);
        }

        /// <summary>
        /// The constraint on TViewModel is checked by the compiler against the requested type only;
        /// the resolved type that is actually navigated is not checked against it here.
        /// </summary>
        public async Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, System.Threading.CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            var viewModelType = vmResolver.ResolveType<TViewModel>();
            return await Navigation.Navigate(viewModelType, presentationBundle, cancellationToken);
        }

        public async Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModelType = vmResolver.ResolveType<TViewModel>();
            return await Navigation.Navigate(viewModelType, param, presentationBundle, cancellationToken);
        }

        /// <summary>
        /// TResult comes from the IMvxViewModelResult constraint on TViewModel, but the service
        /// receives only the resolved Type and the explicit TResult.
        /// </summary>
        public async Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModelResult<TResult>
        {
            var viewModelType = vmResolver.ResolveType<TViewModel>();
            return await Navigation.Navigate<TResult>(viewModelType, presentationBundle, cancellationToken);
        }

        /// <summary>
        /// This overload combines the other two generic forms, sending param to the resolved view
        /// model and returning the TResult it yields when it closes.
        /// </summary>
        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModelType = vmResolver.ResolveType<TViewModel>();
            return await Navigation.Navigate<TParameter, TResult>(viewModelType, param, presentationBundle, cancellationToken);
        }
    }
}

// Stand-in for MvvmCross (not served here): the navigation service interface.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Unlike the MvvmCross interface, this one declares no BeforeNavigate, AfterNavigate,
    /// BeforeClose, AfterClose or presentation-change events. It also lacks the generic
    /// Navigate&lt;TViewModel&gt; overloads that take a parameter or return a result.
    /// </summary>
    public interface IMvxNavigationService
    {
        Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<TResult> Navigate<TResult>(IMvxViewModelResult<TResult> viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<TResult> Navigate<TParameter, TResult>(IMvxViewModel<TParameter, TResult> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<TResult> Navigate<TResult>(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<TResult> Navigate<TParameter, TResult>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Navigate(string path, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate<TParameter>(string path, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<TResult> Navigate<TResult>(string path, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<TResult> Navigate<TParameter, TResult>(string path, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) where TViewModel : IMvxViewModel;

        Task<bool> CanNavigate(string path);
        Task<bool> CanNavigate(Type viewModelType);

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default);

        Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default);
    }
}
